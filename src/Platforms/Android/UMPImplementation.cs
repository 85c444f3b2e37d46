using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using Android.Runtime;
using AndroidX.Fragment.App;
using Microsoft.Maui;
using Plugin.CaltaFen.Extra;
using Xamarin.Google.UserMesssagingPlatform;
using Activity = Android.App.Activity;
using Object = Java.Lang.Object;

namespace Plugin.CaltaFen.Platforms.Android;

/// <summary>
/// Bridges the User Messaging Platform consent flow to the Mobile Ads SDK: it receives the consent
/// callbacks, starts the SDK once ads may be requested, and owns the AdManager full-screen ad
/// services.
/// </summary>
internal class UMPImplementation
    : global::Android.Gms.Ads.Hack.RewardedInterstitialAdLoadCallback,
        IConsentInformationOnConsentInfoUpdateSuccessListener,
        IConsentInformationOnConsentInfoUpdateFailureListener,
        IConsentFormOnConsentFormDismissedListener,
        UserMessagingPlatform.IOnConsentFormLoadSuccessListener,
        UserMessagingPlatform.IOnConsentFormLoadFailureListener,
        IOnInitializationCompleteListener
{
    private readonly CaltaFen? _caltaFen;
    private readonly MauiAppCompatActivity _currentActivity;
    private IConsentInformation? _consentInformation;
    private bool _adsInitialised;
    private readonly string _appId;
    private readonly string _openAdsId;
    private bool _tagForUnderAgeOfConsent;
    private string _testDeviceId;
    private bool _forceTesting;
    private DebugGeography _geography;
    private readonly string _nativeAdsId = "ca-app-pub-3940256099942544/2247696110";
    private readonly bool _initialiseConsentAtStartup;
    private AppOpenAdManager? _appOpenAdManager;
    private NativeAdManager? _nativeAdManager;
    private bool _manualRequest;
    internal AdMInterstitialService? AdManagerInterstitialService;
    internal AdMRewardService? AdManagerRewardedService;
    internal AdMRewardInterstitialService? AdManagerRewardInterstitialService;
    public UMPImplementation(CaltaFen caltaFen, MauiAppCompatActivity activity, string appId,
        string? nativeAdsId = default, string? openAdsId = default, bool tagForUnderAgeOfConsent = false,
        string? testDeviceId = default, bool forceTesting = false,
        DebugGeography geography = DebugGeography.DEBUG_GEOGRAPHY_DISABLED, bool initialiseConsentAtStartup = true)
    {
        // When unlicensed the constructor returns at once, so the activity, consent information
        // and AdManager services stay null; members that use them with "!" will then throw.
        if (!caltaFen.IsLicensed)
        {
            System.Console.WriteLine("The plugin is not licensed and some features will not be available!");
            return;
        }

        _caltaFen = caltaFen;
        _currentActivity = activity;
        _appId = appId;
        // A null open ads id is stored as is, and the app-open manager is only created later when
        // open ads are enabled.
        _openAdsId = openAdsId;
        // A null native id keeps the field's default ad unit.
        if (nativeAdsId is not null)
        {
            _nativeAdsId = nativeAdsId;
        }

        _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent;
        _testDeviceId = testDeviceId;
        _forceTesting = forceTesting;
        _geography = geography;
        _initialiseConsentAtStartup = initialiseConsentAtStartup;

        AdManagerInterstitialService = new AdMInterstitialService(caltaFen);
        AdManagerRewardedService = new AdMRewardService(caltaFen);
        AdManagerRewardInterstitialService = new AdMRewardInterstitialService(caltaFen);

        // The startup call counts as automatic, so the consent form is shown only if
        // initialiseConsentAtStartup is true.
        InternalInitialiseConsent(false);
    }

    /// <summary>
    /// Initialises the consent process and initialises the ads.
    /// </summary>
    public void InitialiseConsent(bool? tagForUnderAgeOfConsent = null, string? testDeviceId = null,
        bool? forceTesting = null, DebugGeography? geography = null)
    {
        InternalInitialiseConsent(true, tagForUnderAgeOfConsent, testDeviceId, forceTesting, geography);
    }

    /// <summary>
    /// Null arguments keep the values already stored, so a manual call only overrides what it
    /// passes.
    /// </summary>
    private void InternalInitialiseConsent(bool manualRequest, bool? tagForUnderAgeOfConsent = null,
        string? testDeviceId = null,
        bool? forceTesting = null, DebugGeography? geography = null)
    {
        // Read by the success callback to decide whether the form may be shown, then cleared there
        // or in the failure callback.
        _manualRequest = manualRequest;
        if (tagForUnderAgeOfConsent.HasValue)
        {
            _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent.Value;
        }

        if (testDeviceId is not null)
        {
            _testDeviceId = testDeviceId;
        }

        if (forceTesting.HasValue)
        {
            _forceTesting = forceTesting.Value;
        }

        if (geography.HasValue)
        {
            _geography = geography.Value;
        }

        // Fetched before the skip check so that CanRequestAds and the status queries have an
        // object even when consent is skipped.
        _consentInformation = UserMessagingPlatform.GetConsentInformation(_currentActivity);
        var builder =
            new ConsentDebugSettings.Builder(_currentActivity);
        if (!string.IsNullOrEmpty(_testDeviceId))
        {
            builder.AddTestDeviceHashedId(_testDeviceId);
        }

        if (_forceTesting)
        {
            builder.SetForceTesting(true);
        }

        if (_geography != DebugGeography.DEBUG_GEOGRAPHY_DISABLED)
        {
            builder.SetDebugGeography((int)_geography);
        }

        // Skipping consent goes straight to ad initialisation without contacting the messaging
        // platform, so the debug settings built above go unused.
        if (CrossCaltaFen.Current.SkipConsent)
        {
            SetConsentAndInitiliseAds();
            return;
        }

        var debugSettings = builder.Build();

        var request = new ConsentRequestParameters.Builder()
            .SetConsentDebugSettings(debugSettings)
            .SetTagForUnderAgeOfConsent(_tagForUnderAgeOfConsent)
            .SetAdMobAppId(_appId)
            .Build();
        // This instance takes both the success and the failure callback.
        _consentInformation?.RequestConsentInfoUpdate(_currentActivity,
            request,
            this,
            this);
    }

    /// <summary>
    /// Checks if the consent process has been completed and ad requests can be made.
    /// </summary>
    /// <returns>True if the consent process has been completed and ad requests can be made.</returns>
    public bool CanRequestAds()
    {
        return _consentInformation!.CanRequestAds();
    }

    /// <summary>
    /// Guarded so the SDK and the ad managers are created only once, however many consent callbacks
    /// reach here.
    /// </summary>
    public void InitAds()
    {
        if (_adsInitialised)
        {
            return;
        }

        MobileAds.Initialize(_currentActivity, this);
        // Set right after the initialise call rather than in its completion callback, so a second
        // call during startup is also ignored.
        _adsInitialised = true;

        if (_caltaFen != null && _caltaFen.AreOpenAdsEnabled)
        {
            _appOpenAdManager = new AppOpenAdManager(_currentActivity, _caltaFen, _openAdsId);
        }

        _nativeAdManager = new NativeAdManager(_currentActivity, _caltaFen, _nativeAdsId);
    }

    /// <summary>
    /// Runs after the consent info update; CanRequestAds is checked straight away because consent
    /// gathered earlier may already allow ads before any form appears.
    /// </summary>
    public void OnConsentInfoUpdateSuccess()
    {
        if (_initialiseConsentAtStartup || _manualRequest)
        {
            UserMessagingPlatform.LoadAndShowConsentFormIfRequired(_currentActivity, this);
        }

        // When the form is shown and consent is only given later, ads start from
        // OnConsentFormDismissed instead.
        if (CanRequestAds())
        {
            SetConsentAndInitiliseAds();
        }

        _manualRequest = false;
    }

    /// <summary>
    /// Consent is recorded before InitAds, and the success event is raised only after the SDK start
    /// has been requested.
    /// </summary>
    private void SetConsentAndInitiliseAds()
    {
        _caltaFen?.SetConsentInitialisation();
        InitAds();
        _caltaFen?.MOnConsentInfoUpdateSuccess();
    }

    public void OnConsentInfoUpdateFailure(FormError error)
    {
        _manualRequest = false;
        if (CrossCaltaFen.Current.DebugMode)
        {
            System.Console.WriteLine(
                $"OnConsentInfoUpdateFailure: {error?.Message} {error?.ErrorCodeData()}");
        }

        _caltaFen?.MOnConsentInfoUpdateFailure(error);
    }

    /// <summary>
    /// On error the method returns early, so MOnConsentFormDismissed is raised only when the form
    /// closed without an error, and then with a null error.
    /// </summary>
    public void OnConsentFormDismissed(FormError error)
    {
        if (error is not null)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                System.Console.WriteLine($"OnConsentFormDismissed: {error.Message} {error.ErrorCodeData()}");
            }

            return;
        }

        // Fetched again so the check below sees the state left by the form.
        _consentInformation = UserMessagingPlatform.GetConsentInformation(_currentActivity);
        if (CanRequestAds())
        {
            SetConsentAndInitiliseAds();
        }

        _caltaFen?.MOnConsentFormDismissed(error);
    }

    public void OnConsentFormLoadSuccess(IConsentForm? consentForm)
    {
        _caltaFen?.MOnConsentFormLoadSuccess();
    }

    public void OnConsentFormLoadFailure(FormError? error)
    {
        _caltaFen?.MOnConsentFormLoadFailure(error);
    }

    public void ShowPrivacyOptionsForm()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                System.Console.WriteLine("This feature is only available in the licensed version of the plugin");
            }

            return;
        }

        // The form is shown only when the platform reports it as required; a null result, meaning
        // unlicensed or no consent information, shows nothing.
        if (IsPrivacyOptionsRequired() is { } isPrivacyOptionsRequired && isPrivacyOptionsRequired)
        {
            UserMessagingPlatform.ShowPrivacyOptionsForm(_currentActivity, this);
        }
    }

    /// <summary>
    /// Resets the consent status.
    /// </summary>
    public void Reset()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return;
        }

        _consentInformation?.Reset();
    }

    /// <summary>
    /// Gets the consent status
    /// </summary>
    /// <returns>The ConsentStatus.</returns>
    public ConsentStatus? GetConsentStatus()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return null;
        }

        return (ConsentStatus?)_consentInformation?.ConsentStatus;
    }

    public bool? IsPrivacyOptionsRequired()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return null;
        }

        return _consentInformation?.PrivacyOptionsRequirementStatus ==
               ConsentInformationPrivacyOptionsRequirementStatus.Required;
    }

    /// <summary>
    /// If the GDPR applies to this user.
    /// </summary>
    /// <returns>True if the GDPR applies to this user.</returns>
    public bool? GdprApplies()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return null;
        }

        return AdUtils.GDPRApplies(_currentActivity);
    }

    /// <summary>
    /// If non personalised ads can be shown.
    /// </summary>
    /// <returns>True if non personalised ads can be shown.</returns>
    public bool? CanShowNonPersonalisedAds()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return null;
        }

        // The same number is passed to all three AdUtils checks.
        return AdUtils.CanShowNonPersonalisedAds(_currentActivity, 755);
    }

    /// <summary>
    /// If personalised ads can be shown.
    /// </summary>
    /// <returns>True if personalised ads can be shown.</returns>
    public bool? CanShowPersonalisedAds()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return null;
        }

        return AdUtils.CanShowPersonalizedAds(_currentActivity, 755);
    }

    /// <summary>
    /// If limited ads can be shown.
    /// </summary>
    /// <returns>True if limited ads can be shown.</returns>
    public bool? CanShowLimitedAds()
    {
        if (_caltaFen is not { IsLicensed: true })
        {
            return null;
        }

        return AdUtils.CanShowLimitedAds(_currentActivity, 755);
    }

    /// <summary>
    /// The app-open ad is loaded only after the SDK reports that it has finished starting.
    /// </summary>
    public void OnInitializationComplete(IInitializationStatus p0)
    {
        _caltaFen?.MOnMobileAdsInitialized();
        _appOpenAdManager?.LoadAd();
    }

    internal void OnResume()
    {
        _appOpenAdManager?.ShowAdIfAvailable();
    }

    internal void LoadNativeAd()
    {
        // Unlicensed use only logs in debug mode and still calls the manager; the manager is null
        // only when InitAds has not run.
        if (_caltaFen is not { IsLicensed: true } && CrossCaltaFen.Current.DebugMode)
        {
            System.Console.WriteLine("This feature is only available in the licensed version of the plugin");
        }

        _nativeAdManager?.LoadAd();
    }

    internal void LoadNativeAds(int numberOfAds)
    {
        if (_caltaFen is not { IsLicensed: true } && CrossCaltaFen.Current.DebugMode)
        {
            System.Console.WriteLine("This feature is only available in the licensed version of the plugin");
        }

        _nativeAdManager?.LoadAds(numberOfAds);
    }

    /// <summary>
    /// Call this method to check if an interstitial ad has been loaded.
    /// </summary>
    /// <returns>True if any Interstitial ad has been loaded.</returns>
    public bool IsAdManagerInterstitialLoaded()
    {
        return AdManagerInterstitialService!.IsLoaded();
    }

    /// <summary>
    /// Call this method to get the number of loaded(ready to be shown) AdManager interstitial ads.
    /// </summary>
    /// <returns>The number of loaded(ready to be shown) AdManager interstitial ads.</returns>
    public int GetNumberOfAdManagerInterstitialsLoaded()
    {
        return AdManagerInterstitialService!.GetNumberOfInterstitialsLoaded();
    }

    /// <summary>
    /// Call this method to load an AdManager interstitial ad.
    /// </summary>
    /// <param name="adUnit">The AdMob Interstitial ad unit.</param>
    public void LoadAdManagerInterstitial(string adUnit)
    {
        AdManagerInterstitialService!.LoadInterstitial(adUnit);
    }

    /// <summary>
    /// Call this method to show an AdManager interstitial ad.
    /// </summary>
    public void ShowAdManagerInterstitial()
    {
        AdManagerInterstitialService!.ShowInterstitial();
    }

    /// <summary>
    /// Call this method to empty the AdManager interstitial the loaded ads list.
    /// </summary>
    public void EmptyAdManagerInterstitialAdsList()
    {
        AdManagerInterstitialService!.EmptyAdList();
    }

    /// <summary>
    /// Call this method to check if a rewarded ad has been loaded.
    /// </summary>
    /// <returns>True if any rewarded ad has been loaded.</returns>
    public bool IsAdManagerRewardedLoaded()
    {
        return AdManagerRewardedService!.IsLoaded();
    }

    /// <summary>
    /// Call this method to get the number of loaded(ready to be shown) AdManager rewarded ads.
    /// </summary>
    /// <returns>The number of loaded(ready to be shown) AdManager rewarded ads.</returns>
    public int GetNumberOfAdManagerRewardedLoaded()
    {
        return AdManagerRewardedService!.GetNumberOfRewardedLoaded();
    }

    /// <summary>
    /// Call this method to load an AdManager rewarded ad.
    /// </summary>
    /// <param name="adUnit">The AdManager rewarded ad unit.</param>
    public void LoadAdManagerRewarded(string adUnit, MTRewardedAdOptions? options = null)
    {
        AdManagerRewardedService!.LoadReward(adUnit, options);
    }

    /// <summary>
    /// Call this method to show an AdManager rewarded ad.
    /// </summary>
    public void ShowAdManagerRewarded()
    {
        AdManagerRewardedService!.ShowReward();
    }

    /// <summary>
    /// Call this method to empty the AdManager rewarded the loaded ads list.
    /// </summary>
    public void EmptyAdManagerRewardedAdsList()
    {
        AdManagerRewardedService!.EmptyRewardedAdsList();
    }

    /// <summary>
    /// Call this method to check if an AdManager rewarded interstitial ad has been loaded.
    /// </summary>
    /// <returns>True if any AdManager rewarded interstitial ad has been loaded.</returns>
    public bool IsAdManagerRewardInterstitialLoaded()
    {
        return AdManagerRewardInterstitialService!.IsLoaded();
    }

    /// <summary>
    /// Call this method to get the number of loaded(ready to be shown) AdManager rewarded interstitial ads.
    /// </summary>
    /// <returns>The number of loaded(ready to be shown) AdManager rewarded interstitial ads.</returns>
    public int GetNumberOfAdManagerRewardInterstitialsLoaded()
    {
        return AdManagerRewardInterstitialService!.GetNumberOfRewardedInterstitialsLoaded();
    }

    /// <summary>
    /// Call this method to load an AdManager rewarded interstitial ad.
    /// </summary>
    /// <param name="adUnit">The AdManager rewarded interstitial ad unit.</param>
    /// <param name="options">The optional options.</param>
    public void LoadAdManagerRewardInterstitial(string adUnit, MTRewardedAdOptions? options = null)
    {
        AdManagerRewardInterstitialService!.LoadRewardInterstitial(adUnit, options);
    }

    /// <summary>
    /// Call this method to show an AdManager rewarded interstitial ad.
    /// </summary>
    public void ShowAdManagerRewardInterstitial()
    {
        AdManagerRewardInterstitialService!.ShowRewardInterstitial();
    }

    /// <summary>
    /// Call this method to empty the AdManager rewarded interstitial the loaded ads list.
    /// </summary>
    public void EmptyAdManagerRewardInterstitialAdsList()
    {
        AdManagerRewardInterstitialService!.EmptyRewardInterstitialAdsList();
    }
}
