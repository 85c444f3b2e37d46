using Plugin.CaltaFen.Extra;
using System.Collections.Generic;

namespace Plugin.CaltaFen.Interfaces
{
    /// <summary>
    /// Contract shared by the platform implementations. Rewarded and rewarded-interstitial calls
    /// take a queueId that defaults to "default", the same name AdsLoader creates its first queue
    /// under. Keep the two spellings equal so the default calls reach the queue that always exists.
    /// Interstitial and every Ad Manager call take no queueId. Cached full-screen ads follow the
    /// AdsLoader rules. An ad expires once it is more than 60 minutes old. While unlicensed, one
    /// cached ad in any queue of a loader blocks further loads by that loader. When licensed,
    /// MaximumNumberOfAdsCached caps each queue on its own, and 0 or less removes the cap. For
    /// example, with a licence and MaximumNumberOfAdsCached = 2, "default" and "bonus" may each
    /// hold two rewarded ads. Without a licence, only one ad can exist across both.
    /// </summary>
    public interface IMTAdmob
    {
        /// <summary>
        /// This is a default interface member. Implementing classes get it without declaring it,
        /// but it is reachable only through an IMTAdmob-typed reference. A class that declares a
        /// public IsLicensed of its own replaces it. Otherwise every implementation reports the one
        /// static License.IsLicensed value.
        /// </summary>
        public bool IsLicensed { get => License.IsLicensed; }

        /// <summary>
        /// If set to false after initialisation, it'll cancel the display of all kind of ads (interstitial, rewarded and banners)
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// IsPluginInitialised will be true if the plugin has been initialised via the Init() method
        /// </summary>
        bool IsPluginInitialised { get; }

        /// <summary>
        /// IsConsentInitialised will be true when the EEA Consent wall has been displayed or not depending if the Consent is required or if the InitialiseConsentAtStartup property is set to false or if the method InitialiseConsent() has been called
        /// </summary>
        bool IsConsentInitialised { get; }

        /// <summary>
        /// If you set this to true, the Ads will be display without asking for user consent.
        /// It is useful to set it to true if users will be eligible to remove Ads by purchasing or watching Ads or if you need a custom Consent screen beginning the initialisation.
        /// The default value is false
        /// </summary>
        bool SkipConsent { get; set; }

        /// <summary>
        /// Calling this property to true will debug the plugin on the console and also will open AdInspector when it is closed
        /// </summary>
        bool DebugMode { get; set; }

        /// <summary>
        /// Calling this property to false will prevent displaying app open ads which by default is true
        /// </summary>
        bool AreOpenAdsEnabled { get; set; }

        /// <summary>
        /// Calling this property to with a positive number will set the number of minutes between the displaying of an open ads during an app session
        /// </summary>
        int MinutesBetweenOpenAds { get; set; }

        /// <summary>
        /// If this property is set to true, all Native format ads will be replaced by Ad Manager ads rather than normal AdMob ads.
        /// This are Ad Manager ads which could also contains AdMob ads
        /// The Ad Manager ad formats are the same than the ones for AdMob
        /// </summary>
        bool UseAdManagerForNativeAds { get; set; }

        /// <summary>
        /// Allow to change the position in the corner of the AdChoices icon for native ads
        /// </summary>
        AdChoicesCorner AdChoicesCorner { get; set; }

        /// <summary>
        /// Get-only in the contract, unlike the settable flags around it, so only the
        /// implementation decides its value.
        /// </summary>
        bool CanLoadBanners { get; }

        /// <summary>
        /// Allows to change the BannerAdsId. Note if you are binding the BannerSize to a control
        /// It is better that you change this value prior to bind BannerSize to a control
        /// </summary>
        string BannerAdsId { get; set; }

        /// <summary>
        /// Setting this to true will allow to select ads resulting from accumulation of user data. Only used if consent is not given.
        /// Default value is false
        /// </summary>
        bool UserPersonalizedAds { get; set; }

        /// <summary>
        /// Setting this to true will prevent advertising system to treat user data for serving personalized ads.
        /// Default value is false.
        /// </summary>
        bool UseRestrictedDataProcessing { get; set; }

        /// <summary>
        /// Indicates whether the publisher has configured their Google Ad Manager Publisher Console to apply personalization settings for users in the EEA.
        /// Defaults to nil (Unspecified), which means the publisher has not declared any state. To disable personalization, set to .nonPersonalized.
        /// </summary>
        MTPublisherPrivacyPersonalizationState PublisherPrivacyPersonalizationState { get; set; }

        /// <summary>
        /// Indicates whether you want to comply with the Families Policies.
        /// Setting this property to true will not track your users to avoid including any ad from third parties.
        /// </summary>
        bool ComplyWithFamilyPolicies { get; set; }

        /// <summary>
        /// Indicates the status of the privacy options form which need to be shown to users located in the EEA or UK
        /// </summary>
        PrivacyOptionStatus PrivacyOptionStatus { get; set; }

        /// <summary>
        /// If set to yes, this property will set the COPPA flag on AdRequests estb to true
        /// </summary>
        MTTagForChildDirectedTreatment TagForChildDirectedTreatment { get; set; }

        /// <summary>
        /// Set this value to yes, to apply TFUA (Tag for under age of consent) to all your ads, and that way comply to GDPR.
        /// </summary>
        MTTagForUnderAgeOfConsent TagForUnderAgeOfConsent { get; set; }

        /// <summary>
        /// Set this property to one of the different Maxad Content Rating available.
        /// G: General audiences
        /// PG: Parental guidance  unspecified
        /// T: Teen
        /// MA: Mature audience
        /// Default value is unspecified
        /// </summary>
        MTMaxAdContentRating MaxAdContentRating { get; set; }

        /// <summary>
        /// Set this property with a list of TestDevices to get only test ads, without any impact on Ads metrics.
        /// </summary>
        List<string> TestDevices { get; set; }

        /// <summary>
        /// Sets the maximum number of Ads Interstitial or Reweard to load. The default is 1.
        /// </summary>
        int MaximumNumberOfAdsCached { get; set; }

        /// <summary>
        /// Set the banner collapsible default value you want to apply if none is set by the Ad Download URL server
        /// The Default mode is None.
        /// </summary>
        CollapsibleBannerMode DefaultBannerMode { get; set; }

        /// <summary>
        /// Sets content URL for targeting purposes.
        /// </summary>
        string ContentUrl { get; set; }

        /// <summary>
        /// Sets neighboring content URLs for targeting purposes.
        /// </summary>
        List<string> NeighboringContentUrls { get; set; }

        /// <summary>
        /// Sets custom targeting parameters (key-value pairs) for targeting purposes.
        /// </summary>
        Dictionary<string, string> CustomTargeting { get; set; }

        /// <summary>
        /// Get AdMob inspector which offer some insight about your preferences, the Ads you have seen recently and the Ads impact.
        /// It also contains some information about your device.
        /// </summary>
        void OpenAdInspector();

        /// <summary>
        /// Event called when the AdInspector Intance is closed
        /// </summary>
        event System.EventHandler<MTEventArgs> OnAdInspectorClosed;

        /// <summary>
        /// Called when a paid impression for an ad occurred. Contains the value of the ad.
        /// Available only for full screen ads (interstitial, rewarded, app open, etc.).
        /// </summary>
        event System.EventHandler<MTPaidEventArgs> OnAdPaid;
        #region Interstitial Methods and Events
        /// <summary>
        /// Will be true if at least one interstitial can be shown
        /// </summary>
        /// <returns></returns>
        bool IsInterstitialLoaded();

        /// <summary>
        /// Returns the number of interstitial ads loaded.
        /// </summary>
        int GetNumberOfInterstitialsLoaded();

        /// <summary>
        /// Load an Interstitial Ad
        /// </summary>
        /// <param name="adUnit>"></param>
        void LoadInterstitial(string adUnit);

        /// <summary>
        /// Show an Interstitial Ad
        /// </summary>
        void ShowInterstitial();

        /// <summary>
        /// Empty the list of Interstitial Ads
        /// </summary>
        void EmptyInterstitialAdsList();

        /// <summary>
        /// This event will be called when the Interstitial Ad is loaded
        /// </summary>
        event System.EventHandler OnInterstitialLoaded;

        /// <summary>
        /// This event will be called when the Interstitial Ad has failed to load
        /// </summary>
        event System.EventHandler<MTEventArgs> OnInterstitialFailedToLoad;

        /// <summary>
        /// This event will eb called when the Interstitial Ad is opened
        /// </summary>
        event System.EventHandler OnInterstitialOpened;

        /// <summary>
        /// This event will be called when the Interstitial Ad is closed
        /// </summary>
        event System.EventHandler OnInterstitialClosed;

        /// <summary>
        /// This event will be called when the Interstitial Ad has failed to show
        /// </summary>
        event System.EventHandler<MTEventArgs> OnInterstitialFailedToShow;

        // Optional ad events (you can bind only the events you need)

        /// <summary>
        /// Called when an impression occurs on the ad.
        /// </summary>
        event System.EventHandler OnInterstitialImpression;

        /// <summary>
        /// Called when a click is recorded for an ad.
        /// </summary>
        event System.EventHandler OnInterstitialClicked;

        #endregion

        #region Rewarded
        /// <summary>
        /// Return true if a Rewarded Ad can be loaded
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        /// <returns></returns>
        bool IsRewardedLoaded(string queueId = "default");

        /// <summary>
        /// Returns the number of rewarded ads loaded.
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        int GetNumberOfRewardedLoaded(string queueId = "default");

        /// <summary>
        /// Loads a Rewarded or Rewarded Interstitial Ad
        /// </summary>
        /// <param name="adUnit>"></param>
        /// <param name="options">Allows to specify customdata and userId which can be used with server side verification (SSV)</param>
        void LoadRewarded(string adUnit, MTRewardedAdOptions options = null, string queueId = "default");

        /// <summary>
        /// Show a Rewarded Ad
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        void ShowRewarded(string queueId = "default");

        /// <summary>
        /// Empty the list of Rewarded Ads which have been loaded. This list corresponds to the queueId.
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        void EmptyRewardedAdsList(string queueId = "default");

        /// <summary>
        /// This event will be called when the Rewarded Ad is loaded
        /// </summary>
        event System.EventHandler OnRewardedLoaded;

        /// <summary>
        /// This event will be called when the Rewarded Ad is failed to be loaded
        /// </summary>
        event System.EventHandler<MTEventArgs> OnRewardedFailedToLoad;

        /// <summary>
        /// This event will be called when the Rewarded Ad is opened
        /// </summary>
        event System.EventHandler OnRewardedOpened;

        /// <summary>
        /// This event will be called when the Rewarded Ad is closed
        /// </summary>
        event System.EventHandler OnRewardedClosed;

        /// <summary>
        /// This event will be called when the Rewarded Ad failed to show
        /// </summary>
        event System.EventHandler<MTEventArgs> OnRewardedFailedToShow;

        // Optional ad events (you can bind only the events you need)

        /// <summary>
        /// Called when an impression occurs on the ad.
        /// </summary>
        event System.EventHandler OnRewardedImpression;

        /// <summary>
        /// Called when a click is recorded for an ad.
        /// </summary>
        event System.EventHandler OnRewardedClicked;

        /// <summary>
        /// This event will be called when the Rewarded Ad show earned some reward
        /// </summary>
        event System.EventHandler<MTEventArgs> OnUserEarnedReward;

        # endregion

        #region Rewarded Interstitial
        /// <summary>
        /// Return true if a Rewarded Interstitial Ad can be loaded
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        /// <returns></returns>
        bool IsRewardInterstitialLoaded(string queueId = "default");

        /// <summary>
        /// Returns the number of rewarded interstitial ads loaded.
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        int GetNumberOfRewardedInterstitialsLoaded(string queueId = "default");

        /// <summary>
        /// Loads a Rewarded Ad
        /// </summary>
        /// <param name="adUnit>"></param>
        /// <param name="options">Allows to specify customdata and userId which can be used with server side verification (SSV)</param>
        void LoadRewardInterstitial(string adUnit, MTRewardedAdOptions options = null, string queueId = "default");

        /// <summary>
        /// Show a Reward Interstitial Ad
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        void ShowRewardInterstitial(string queueId = "default");

        /// <summary>
        /// Empty the list of Rewarded Ads which have been loaded. This list corresponds to the queueId.
        /// </summary>
        /// <param name="queueId">Type of Ad queue to show. Default is "default".</param>
        void EmptyRewardInterstitialAdsList(string queueId = "default");

        #endregion

        /// <summary>
        /// Get the current set Ad Content Rating
        /// </summary>
        /// <returns></returns>
        string GetAdContentRatingString();

        /// <summary>
        /// Set to true all kind of Ads Sound
        /// </summary>
        /// <param name="muted"></param>
        void SetAppMuted(bool muted);

        /// <summary>
        /// Set all Ads sound to a specific level
        /// </summary>
        /// <param name="volume"></param>
        void SetAppVolume(float volume);

        /// <summary>
        /// Return the SDK version
        /// </summary>
        /// <returns></returns>
        string GetSdkVersion();

        #region Init Methods
        /// <summary>
        /// Initialise the Ads plugin. It is recommended to call this method on App constructor with user interface thread.
        /// On Android, this method needs some info from the main App Activity and that's why we recommend to use the App contructor.
        /// Nevertheless, if None is displayed when you want to show a Consent Form, please see other Way of init plugin in the README.
        /// </summary>
        /// <param name="license"></param>
        /// <param name="nativeAdsId"></param>
        /// <param name="openAdsId"></param>
        /// <param name="enableOpenAds"></param>
        /// <param name="tagForUnderAgeOfConsent"></param>
        /// <param name="testDeviceIds"></param>
        /// <param name="geography"></param>
        /// <param name="initialiseConsentAtStartup"></param>
        /// <param name="debugMode"></param>
        /// <param name="handleTrackingAuthorization">If set to true (default), the request to show the App Tracking Transparency will be tracker automatically (like in previous versions). If set to false, you have to bind or launch the method RequestTrackingAuthorizationAsync() at the appropriated time. This property is applicable to IOS only, as Android does not track users by default.</param>
        void Init(string license = null, string? nativeAdsId = null, string? openAdsId = null, bool enableOpenAds = false, bool tagForUnderAgeOfConsent = false, string[] testDeviceIds = null, DebugGeography geography = DebugGeography.DEBUG_GEOGRAPHY_DISABLED, bool initialiseConsentAtStartup = true, bool debugMode = false, bool handleTrackingAuthorization = true);

        /// <summary>
        /// Initialisation of the Consent from EEA (European Economic Area) or UK.
        /// There is no need to call this if you are binding a BannerAdView to one property of the BannerSize enumeration or if you have
        /// subscribed to one of the first event of any full screen ads type (Interstitial, Rewarded and ReawardInterstitial).
        /// The INTERSTITIAL Size binding is an exception and need to Init Consent.
        /// In the other hand, if you have clicked a button to show the interstitail ads and, that is the first time after the application has been launched,
        /// you can call this method.
        /// </summary>
        /// <param name="tagForUnderAgeOfConsent">Set this value to true apply TFUA (Tag for under age of consent) to all your ads</param>
        /// <param name="testDeviceIds">string array of test device (simulator) ids used to test the Consent form</param>
        /// <param name="forceTesting"></param>
        /// <param name="geography">Setting this property in view of testing the Consent form with a location in or out of CFEU.</param>
        void InitialiseConsent(bool? tagForUnderAgeOfConsent = null, string[] testDeviceIds = null, bool? forceTesting = null, DebugGeography? geography = null);
        #endregion

        #region App Open
        /// <summary>
        /// This event will be called when the AppOpen Ad is loaded
        /// </summary>
        event System.EventHandler OnAppOpenAdLoaded;

        /// <summary>
        /// This event will be called when the AppOpen Ad is open
        /// </summary>
        event System.EventHandler OnAppOpenOpened;

        /// <summary>
        /// This event will be called when the AppOpen Ad is closed
        /// </summary>
        event System.EventHandler OnAppOpenClosed;

        /// <summary>
        /// This event will be called when the AppOpen Ad has failed to load
        /// </summary>
        event System.EventHandler<MTEventArgs> OnAppOpenFailedToLoad;

        /// <summary>
        /// This event will be called when the AppOpen Ad has failed to show
        /// </summary>
        event System.EventHandler<MTEventArgs> OnAppOpenFailedToShow;

        /// <summary>
        /// Called when an impression occurs on the ad.
        /// </summary>
        event System.EventHandler OnAppOpenImpression;

        /// <summary>
        /// Called when a click is recorded for an ad.
        /// </summary>
        event System.EventHandler OnAppOpenClicked;
        #endregion

        #region Native methods and events
        /// <summary>
        /// This event will be called when the Native Ad is loaded
        /// </summary>
        event System.EventHandler OnNativeAdLoaded;

        /// <summary>
        /// This event will be called when the Native Ad is open
        /// </summary>
        event System.EventHandler OnNativeAdOpened;

        /// <summary>
        /// This event will be called when the Native Ad is closed
        /// </summary>
        event System.EventHandler OnNativeAdClosed;

        /// <summary>
        /// This event will be called when the Native Ad has failed to load
        /// </summary>
        event System.EventHandler<MTEventArgs> OnNativeAdFailedToLoad;

        /// <summary>
        /// This event will be called when the Native Ad has failed to show
        /// </summary>
        event System.EventHandler<MTEventArgs> OnNativeAdFailedToShow;

        /// <summary>
        /// Called when an impression occurs on the ad.
        /// </summary>
        event System.EventHandler OnNativeAdImpression;

        /// <summary>
        /// Called when a click is recorded for an ad.
        /// </summary>
        event System.EventHandler OnNativeAdClicked;
        #endregion

        #region Consent Form Methods and Events
        /// <summary>
        /// Method used to obtain user consent for serving personalized Ads.
        /// </summary>
        void InitialiseAndShowConsentForm();

        /// <summary>
        /// Method used to obtain user consent for serving personalized Ads from of Europe in certain contitions.
        /// </summary>
        void ShowPrivacyOptionsForm();

        /// <summary>
        /// Method used by developers to reset the Consent to the original status
        /// </summary>
        void Reset();

        /// <summary>
        /// Returns the Consent Status
        /// </summary>
        /// <returns></returns>
        ConsentStatus? GetConsentStatus();

        /// <summary>
        /// Returns true if personalised ads can be shown
        /// </summary>
        /// <returns></returns>
        public bool? CanShowPersonalisedAds();

        /// <summary>
        /// Returns true if non personalised ads can be shown
        /// </summary>
        /// <returns></returns>
        public bool? CanShowNonPersonalisedAds();

        /// <summary>
        /// Returns true if only limited ads can be shown
        /// </summary>
        /// <returns></returns>
        public bool? CanShowLimitedAds();

        /// <summary>
        /// It will be called when the consent has been successfully displayed
        /// </summary>
        event System.EventHandler OnConsentInfoUpdateSuccess;

        /// <summary>
        /// It will be called when the consent has failed to be displayed
        /// </summary>
        event System.EventHandler<Extra.MTEventArgs> OnConsentInfoUpdateFailure;

        /// <summary>
        /// This event is called when the consent has been shown.
        /// </summary>
        event System.EventHandler<MTEventArgs> OnConsentFormDismissed;

        /// <summary>
        /// Called when the consent form has been loaded successfully.
        /// The developer has to call the ShowAndShowConsentForm() method, otherwise the form will never be displayed.
        /// Available since version 1.1.4.4-pre
        /// </summary>
        event System.EventHandler OnConsentFormLoadSuccess;

        /// <summary>
        /// Called when the consent form has failed to load.
        /// </summary>
        event System.EventHandler<MTEventArgs> OnConsentFormLoadFailure;

        /// <summary>
        /// This event is called when the Google Mobile Ads SDK has been initialized and adapter initialization (if any) has completed.
        /// </summary>
        event System.EventHandler OnMobileAdsInitialized;
        #endregion

        #region OnResume Method
        /// <summary>
        /// Inform the plugin that the app is has been restored and is currently in foreground.
        /// Ads requested after this method has been called will be sent with the most recent ad content URL.
        /// For more information about ad content URLs, see https://developers.google.com/ad-manager/mobile-ads-sdk/ios/targeting#content_urls
        /// </summary>
        void OnResume();
        #endregion


        #region Native mobile ads
        /// <summary>
        /// Load a Native Ad
        /// </summary>
        void LoadNativeAd();

        /// <summary>
        /// Loads multiple native ads
        /// </summary>
        /// <param name="numberOfAds"></param>
        void LoadNativeAds(int numberOfAds);
        #endregion

        #region Ad Manager Methods
        /// <summary>
        /// Will be true if at least one ad manager interstitial can be shown
        /// </summary>
        /// <returns></returns>
        bool IsAdManagerInterstitialLoaded();

        /// <summary>
        /// Returns the number of interstitial ads loaded.
        /// </summary>
        int GetNumberOfAdManagerInterstitialsLoaded();

        /// <summary>
        /// Load an Interstitial Ad
        /// </summary>
        /// <param name="adUnit>"></param>
        void LoadAdManagerInterstitial(string adUnit);

        /// <summary>
        /// Show an Interstitial Ad
        /// </summary>
        void ShowAdManagerInterstitial();

        /// <summary>
        /// Empty the list of Interstitial Ads
        /// </summary>
        void EmptyAdManagerInterstitialAdsList();

        /// <summary>
        /// Return true if a Rewarded Ad can be loaded
        /// </summary>
        /// <returns></returns>
        bool IsAdManagerRewardedLoaded();

        /// <summary>
        /// Returns the number of rewarded ads loaded.
        /// </summary>
        int GetNumberOfAdManagerRewardedLoaded();

        /// <summary>
        /// Loads a Rewarded or Rewarded Interstitial Ad
        /// </summary>
        /// <param name="adUnit>"></param>
        /// <param name="options">Allows to specify customdata and userId which can be used with server side verification (SSV)</param>
        void LoadAdManagerRewarded(string adUnit, MTRewardedAdOptions options = null);

        /// <summary>
        /// Show a Rewarded Ad
        /// </summary>
        void ShowAdManagerRewarded();

        /// <summary>
        /// Empty the list of Rewarded Ads which have been loaded.
        /// </summary>
        void EmptyAdManagerRewardedAdsList();


        /// <summary>
        /// Return true if a Rewarded Interstitial Ad can be loaded
        /// </summary>
        /// <returns></returns>
        bool IsAdManagerRewardInterstitialLoaded();

        /// <summary>
        /// Returns the number of rewarded interstitial ads loaded.
        /// </summary>
        int GetNumberOfAdManagerRewardInterstitialsLoaded();

        /// <summary>
        /// Loads a Rewarded Ad
        /// </summary>
        /// <param name="adUnit>"></param>
        /// <param name="options">Allows to specify customdata and userId which can be used with server side verification (SSV)</param>
        void LoadAdManagerRewardInterstitial(string adUnit, MTRewardedAdOptions options = null);

        /// <summary>
        /// Show a Reward Interstitial Ad
        /// </summary>
        void ShowAdManagerRewardInterstitial();

        /// <summary>
        /// Empty the list of Rewarded Ads which have been loaded.
        /// </summary>
        void EmptyAdManagerRewardInterstitialAdsList();

        #endregion

        #region Tracking (iOS only)

        /// <summary>
        /// Will be true if IDFA is tracked by the SDK. This states if the user has authorized users to be tracked
        /// </summary>
        bool? IsTrackingAuthorized { get; }

        /// <summary>
        /// Get thes status of the tracking.
        /// </summary>
        /// <returns>
        /// Returns true if tracking is authorized
        /// Returns false if tracking is not authorized
        /// Returns null if the status is undetermined</returns>
        bool? GetTrackingAuthorizationStatus();


        /// <summary>
        /// Request the authorization status for tracking on iOS.
        /// This method can only be called at runtime. It can not be called if you have set Ad-Hoc distribution on iOS.
        /// </summary>
        /// <returns>An asycn method that return with a boolean value of true if the app can be tracked, otherwise false</returns>
        System.Threading.Tasks.Task<bool> RequestTrackingAuthorizationAsync();
        #endregion

    }
}
