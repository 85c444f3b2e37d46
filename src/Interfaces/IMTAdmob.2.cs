/*
 * Declares the contract for a MAUI ad plugin. It covers global settings for consent, content
 * rating, child-directed tagging and caching. It also covers interstitial, rewarded and
 * rewarded-interstitial ads in AdMob and Ad Manager variants, native ads, and app-open ads, which
 * are configured only through Init and AreOpenAdsEnabled. Init takes a MauiAppCompatActivity with
 * the app ID and optional IDs, license and consent flags, and InitialiseConsent can also be called
 * on its own. Each full-screen format has the same shape: a loaded check, a count, a load by ad
 * unit, a show and a method to empty its list. Load and Show return void, so outcomes arrive only
 * through the matching events.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Plugin.CaltaFen.Extra;
namespace Plugin.CaltaFen.Interfaces
{
    public interface IMTAdmob
    {
        #region Properties

        bool IsEnabled { get; set; }
        bool IsPluginInitialised { get; }
        bool IsConsentInitialised { get; }
        bool SkipConsent { get; set; }
        bool DebugMode { get; set; }
        bool AreOpenAdsEnabled { get; set; }
        bool UseAdManagerForNativeAds { get; set; }
        AdChoicesCorner AdChoicesCorner { get; set; }
        bool CanLoadBanners { get; }
        string BannerAdsId { get; set; }
        bool UserPersonalizedAds { get; set; }
        bool UseRestrictedDataProcessing { get; set; }
        bool ComplyWithFamilyPolicies { get; set; }
        MTTagForChildDirectedTreatment TagForChildDirectedTreatment { get; set; }
        MTTagForUnderAgeOfConsent TagForUnderAgeOfConsent { get; set; }
        MTMaxAdContentRating MaxAdContentRating { get; set; }
        List<string> TestDevices { get; set; }
        int MaximumNumberOfAdsCached { get; set; }
        CollapsibleBannerMode DefaultBannerMode { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Default interface member: it has a body, so implementers need not supply it, and it
        /// reads License.IsLicensed on every access instead of storing a value. It is reachable
        /// only through an IMTAdmob reference unless the implementing class declares its own
        /// IsLicensed.
        /// </summary>
        public bool IsLicensed => License.IsLicensed;
        #region Interstitial

        bool IsInterstitialLoaded();
        int GetNumberOfInterstitialsLoaded();
        void LoadInterstitial(string adUnit);
        void ShowInterstitial();
        void EmptyInterstitialAdsList();
        #endregion

        #region Rewarded Video

        bool IsRewardedLoaded();
        int GetNumberOfRewardedLoaded();
        /// <summary>
        /// When omitted, options is a real null, because the null-forgiving operator only silences
        /// nullable warnings, so implementations must accept null here.
        /// </summary>
        void LoadRewarded(string adUnit, MTRewardedAdOptions options = null!);
        void ShowRewarded();
        void EmptyRewardedAdsList();
        #endregion

        #region Rewarded Interstitial

        bool IsRewardInterstitialLoaded();
        int GetNumberOfRewardedInterstitialsLoaded();
        void LoadRewardInterstitial(string adUnit, MTRewardedAdOptions options = null!);
        void ShowRewardInterstitial();
        void EmptyRewardInterstitialAdsList();
        #endregion

        string GetAdContentRatingString();
        void SetAppMuted(bool muted);
        void SetAppVolume(float volume);
        /// <summary>
        /// Every parameter after appId is optional. String defaults are null, and geography
        /// defaults to DEBUG_GEOGRAPHY_DISABLED, so a minimal call passes just the activity and the
        /// app ID.
        /// </summary>
        void Init(MauiAppCompatActivity activity, string appId, string license = null!, string nativeAdsId = null!,
            string openAdsId = null!, bool enableOpenAds = false, bool tagForUnderAgeOfConsent = false, string testDeviceId = null!, bool forceTesting = false,
            DebugGeography geography = DebugGeography.DEBUG_GEOGRAPHY_DISABLED, bool initialiseConsentAtStartup = true,
            bool debugMode = false);
        /// <summary>
        /// Unlike in Init, these flags are nullable types, so an omitted argument arrives as null
        /// and can be told apart from an explicit false or a chosen geography.
        /// </summary>
        void InitialiseConsent(bool? tagForUnderAgeOfConsent = null, string testDeviceId = null!,
            bool? forceTesting = null, DebugGeography? geography = null);

        #region Events
        /// <summary>
        /// Success, open, close, impression and click events use plain EventHandler. The failure
        /// events and OnUserEarnedReward use EventHandler&lt;MTEventArgs&gt; and are the only ones
        /// that carry a payload.
        /// </summary>
        event EventHandler OnInterstitialLoaded;
        event EventHandler<MTEventArgs> OnInterstitialFailedToLoad;
        event EventHandler OnInterstitialOpened;
        event EventHandler OnInterstitialClosed;
        event EventHandler<MTEventArgs> OnInterstitialFailedToShow;
        event EventHandler OnInterstitialImpression;
        event EventHandler OnInterstitialClicked;

        event EventHandler OnRewardedLoaded;
        event EventHandler<MTEventArgs> OnRewardedFailedToLoad;
        event EventHandler OnRewardedOpened;
        event EventHandler OnRewardedClosed;
        event EventHandler<MTEventArgs> OnRewardedFailedToShow;
        event EventHandler OnRewardedImpression;
        event EventHandler OnRewardedClicked;
        event EventHandler<MTEventArgs> OnUserEarnedReward;

        event EventHandler OnAppOpenAdLoaded;
        event EventHandler OnAppOpenOpened;
        event EventHandler OnAppOpenClosed;
        event EventHandler<MTEventArgs> OnAppOpenFailedToLoad;
        event EventHandler<MTEventArgs> OnAppOpenFailedToShow;
        event EventHandler OnAppOpenImpression;
        event EventHandler OnAppOpenClicked;

        event EventHandler OnNativeAdLoaded;
        event EventHandler OnNativeAdOpened;
        event EventHandler OnNativeAdClosed;
        event EventHandler<MTEventArgs> OnNativeAdFailedToLoad;
        event EventHandler<MTEventArgs> OnNativeAdFailedToShow;
        event EventHandler OnNativeAdImpression;
        event EventHandler OnNativeAdClicked;
        #endregion

        void InitialiseAndShowConsentForm();
        void ShowPrivacyOptionsForm();
        void Reset();
        /// <summary>
        /// Consent queries return nullable values, so callers must treat null as a third outcome
        /// besides a status, true or false.
        /// </summary>
        ConsentStatus? GetConsentStatus();
        bool? CanShowPersonalisedAds();
        bool? CanShowNonPersonalisedAds();
        bool? CanShowLimitedAds();
        void OnResume();

        #region Consent Events
        event EventHandler OnConsentInfoUpdateSuccess;
        event EventHandler<MTEventArgs> OnConsentInfoUpdateFailure;
        event EventHandler<MTEventArgs> OnConsentFormDismissed;
        event EventHandler OnConsentFormLoadSuccess;
        event EventHandler<MTEventArgs> OnConsentFormLoadFailure;
        event EventHandler OnMobileAdsInitialized;
        #endregion
        /// <summary>
        /// These take no ad unit, and in this interface native ads get their ID only through Init's
        /// nativeAdsId parameter.
        /// </summary>
        void LoadNativeAd();
        void LoadNativeAds(int numberOfAds);

        // Ad Manager Interstitial

        bool IsAdManagerInterstitialLoaded();
        /// <summary>
        /// The Ad Manager members mirror the AdMob interstitial, rewarded and rewarded-interstitial
        /// groups one to one, including the same optional MTRewardedAdOptions on the rewarded
        /// loads.
        /// </summary>
        int GetNumberOfAdManagerInterstitialsLoaded();
        void LoadAdManagerInterstitial(string adUnit);
        void ShowAdManagerInterstitial();
        void EmptyAdManagerInterstitialAdsList();

        // Ad Manager Rewarded

        bool IsAdManagerRewardedLoaded();
        int GetNumberOfAdManagerRewardedLoaded();
        void LoadAdManagerRewarded(string adUnit, MTRewardedAdOptions options = null!);
        void ShowAdManagerRewarded();
        void EmptyAdManagerRewardedAdsList();

        // Ad Manager Rewarded Interstitial

        bool IsAdManagerRewardInterstitialLoaded();
        int GetNumberOfAdManagerRewardInterstitialsLoaded();
        void LoadAdManagerRewardInterstitial(string adUnit, MTRewardedAdOptions options = null!);
        void ShowAdManagerRewardInterstitial();
        void EmptyAdManagerRewardInterstitialAdsList();
        #endregion
    }
}
