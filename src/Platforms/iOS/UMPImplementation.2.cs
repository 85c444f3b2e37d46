/*
 * Drives the iOS consent and ad start-up sequence: a consent-info update is requested, the consent
 * form is shown when the SDK needs it, App Tracking Transparency is optionally asked, and only
 * then is the Mobile Ads SDK started. The constructor stores the settings, builds the three
 * ad-format services and runs the consent flow, unless startup consent is turned off, in which
 * case InitialiseConsent must be called later. InitAds is where the SDK is started, and
 * _adsInitialised keeps repeated completion callbacks from starting it again. Native and app-open
 * ad managers exist only after that start completes. The remaining members report consent state,
 * show the privacy options form, or forward calls to the ad services with the "default" key.
 */
using Foundation;
using MT.UMP.iOS;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using UIKit;
using AppTrackingTransparency;

namespace Plugin.CaltaFen.Platforms.iOS;
/// <summary>
///UMPImplementation  class used by iOS for consent implementation
/// </summary>
internal class UMPImplementation
{
    private readonly CaltaFen _caltaFen;
    private readonly string? _openAdsId;
    /// <summary>
    /// _nativeAdManager and _appOpenAdManager stay null until the Start callback in InitAds runs,
    /// so callers reach them through null-conditional access.
    /// </summary>
    private NativeAdManager? _nativeAdManager;
    /// <summary>
    /// Set only inside the Start completion callback; once true, later InitAds calls skip starting
    /// the SDK.
    /// </summary>
    private bool _adsInitialised;
    private UMPRequestParameters? _requestParameters;
    private AppOpenAdManager? _appOpenAdManager;
    internal AdMInterstitialService AdManagerInterstitialService;
    internal AdMRewardService AdManagerRewardedService;
    internal AdMRewardInterstitialService AdManagerRewardInterstitialService;
    /// <summary>
    /// Default native ad unit, replaced only when the constructor receives a non-empty nativeAdsId.
    /// </summary>
    private readonly string? _nativeAdsId = @"ca-app-pub-3940256099942544/3986624511";
    private bool _tagForUnderAgeOfConsent;
    private string[]? _testDeviceIds;
    private UMPDebugGeography _geography;
    /// <summary>
    /// When false, the constructor's call to InternalInitialiseConsent returns early, and consent
    /// runs only after InitialiseConsent is called.
    /// </summary>
    private readonly bool _initialiseConsentAtStartup;
    /// <summary>
    /// Records whether the latest consent run came from InitialiseConsent (true) or from the
    /// constructor (false).
    /// </summary>
    private bool _manualRequest = false;
    /// <summary>
    /// Chooses whether each path into InitAds goes through the ATT prompt first.
    /// </summary>
    private readonly bool _handleTrackingAuthorization;

    public UMPImplementation(CaltaFen caltaFen, string? nativeAdsId = null, string? openAdsId = null, 
        bool tagForUnderAgeOfConsent = false, string[]? testDeviceIds = null, 
        UMPDebugGeography geography = UMPDebugGeography.Disabled,
        bool initialiseConsentAtStartup = true, bool handleTrackingAuthorization = true)
    {
        // Without a licence the constructor returns before any field is set, so _caltaFen and the
        // three ad services stay null; later members that read _caltaFen, such as GdprApplies or
        // InitAds, then throw rather than fail quietly.
        if (!caltaFen.IsLicensed)
        {
            Console.WriteLine("The plugin is not licensed and some features will not be available!");
            return;
        }

        _caltaFen = caltaFen;
        _openAdsId = openAdsId;
        if (!string.IsNullOrEmpty(nativeAdsId))
            _nativeAdsId = nativeAdsId;
        _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent;
        _testDeviceIds = testDeviceIds;
        _geography = geography;
        _initialiseConsentAtStartup = initialiseConsentAtStartup;
        _handleTrackingAuthorization = handleTrackingAuthorization;

        AdManagerInterstitialService = new AdMInterstitialService(caltaFen);
        AdManagerRewardedService = new AdMRewardService(caltaFen);
        AdManagerRewardInterstitialService = new AdMRewardInterstitialService(caltaFen);

        //when this is called from the constructor this is not a manual request
        InternalInitialiseConsent(false, tagForUnderAgeOfConsent, testDeviceIds, geography);
    }

    /// <summary>
    /// Entry point for running consent later. Null arguments keep the values stored earlier, so
    /// calling it with no arguments reuses the constructor's settings.
    /// </summary>
    public void InitialiseConsent(bool? tagForUnderAgeOfConsent = null, string[]? testDeviceIds = null, UMPDebugGeography? geography = null)
    {
        InternalInitialiseConsent(true, tagForUnderAgeOfConsent, testDeviceIds, geography);
    }

    private void InternalInitialiseConsent(bool manualRequest, bool? tagForUnderAgeOfConsent = null, string[]? testDeviceIds = null, UMPDebugGeography? geography = null)
    {
        _manualRequest = manualRequest;
        // Non-null arguments overwrite the stored settings and persist for later runs; nulls leave
        // them unchanged.
        if (tagForUnderAgeOfConsent != null) _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent.Value;
        if (testDeviceIds != null) _testDeviceIds = testDeviceIds;
        if(geography != null) _geography = geography.Value;

        // Example: with initialiseConsentAtStartup false, the constructor call (manualRequest
        // false) stops here, while a later InitialiseConsent call (true) continues.
        if(!_initialiseConsentAtStartup && !_manualRequest)
            return;

        // SkipConsent bypasses the consent SDK entirely; InitAds also accepts SkipConsent, so ads
        // start without any consent status.
        if (CrossCaltaFen.Current.SkipConsent)
        {
            InitAds();
            return;
        }

        // With no consent SDK instance the flow stops here without starting ads.
        if (UMPConsentInformation.SharedInstance == null)
        {
            if (CrossCaltaFen.Current.DebugMode)
                Console.WriteLine("Consent module is not available. Try on a real device.");
            return;
        }

        var debugSettings = new UMPDebugSettings();

        // A null or empty device list leaves the debug settings' identifiers untouched.
        if (_testDeviceIds != null && _testDeviceIds.Length > 0)
            debugSettings.TestDeviceIdentifiers = _testDeviceIds;

        debugSettings.Geography = _geography;
        _requestParameters = new UMPRequestParameters();
        _requestParameters.TagForUnderAgeOfConsent = _tagForUnderAgeOfConsent;
        _requestParameters.DebugSettings = debugSettings;

        if (UMPConsentInformation.SharedInstance != null)
        {
            // The callback has three outcomes: an error, consent not required, or form
            // presentation. The last two always end in InitAds, while the error path reaches it
            // only when CanRequestAds is true.
            UMPConsentInformation.SharedInstance.RequestConsentInfoUpdate(_requestParameters, async (requestConsentError) =>
            {
                if (requestConsentError != null)
                {
                    var errorArgs = new MTEventArgs()
                    {
                        ErrorCode = (int?)requestConsentError.Code,
                        ErrorMessage = requestConsentError.Description,
                        ErrorDomain = requestConsentError.Domain
                    };
                    _caltaFen.MOnConsentInfoUpdateFailure(errorArgs);
                    // A failed update does not block ads while the SDK still reports
                    // CanRequestAds; passing true also raises the consent success event once the
                    // SDK has started.
                    if (UMPConsentInformation.SharedInstance.CanRequestAds)
                    {
                        if (_handleTrackingAuthorization)
                        {
                            await RequestTrackingAuthorizationThenInitAdsAsync(true);
                        }
                        else
                        {
                            InitAds(true);
                        }
                    }

                    return;
                }

                // With NotRequired, no form is loaded and InitAds receives false, so the consent
                // success event is not raised.
                if (UMPConsentInformation.SharedInstance.ConsentStatus == UMPConsentStatus.NotRequired)
                {
                    if (_handleTrackingAuthorization)
                    {
                        await RequestTrackingAuthorizationThenInitAdsAsync(false);
                    }
                    else
                    {
                        InitAds();
                    }
                    return;
                }

                // With no view controller the form cannot be shown, and nothing further happens in
                // this run.
                var view = _caltaFen.GetViewController();
                if (view is not null)
                {
                    // The callback receives null when loading and presenting produced no error,
                    // and this is handled as success.
                    UMPConsentForm.LoadAndPresentIfRequired(view, async (e) =>
                    {
                        if (e is not null)
                        {
                            // Error code 7 is handled as a non-failure: no failure event is
                            // raised, PrivacyOptionStatus is not refreshed, and ads initialise
                            // with isConsentObtained false.
                            if (e.Code == 7)
                            {
                                if (_handleTrackingAuthorization)
                                {
                                    await RequestTrackingAuthorizationThenInitAdsAsync(false);
                                }
                                else
                                {
                                    InitAds();
                                }
                                return;
                            }
                            else
                            {
                                // Other errors raise the form failure event, then fall through to
                                // the same status refresh and ad start as a success.
                                _caltaFen.MOnConsentFormLoadFailure(new MTEventArgs()
                                {
                                    ErrorCode = (int?)e.Code,
                                    ErrorMessage = e.Description,
                                    ErrorDomain = e.Domain
                                });
                            }
                        }

                        // Refreshed after the form step so the app can tell whether privacy
                        // options must be offered to the user.
                        _caltaFen.PrivacyOptionStatus = GetPrivacyOptionStatus(UMPConsentInformation.SharedInstance.PrivacyOptionsRequirementStatus);
                        if (_handleTrackingAuthorization)
                        {
                            await RequestTrackingAuthorizationThenInitAdsAsync(true);
                        }
                        else
                        {
                            InitAds(true);
                        }
                    });
                }
            });

            return;
        }

        if (CrossCaltaFen.Current.DebugMode)
            Console.WriteLine("Consent module is not available (SharedInstance is null). Try on a real device.");
    }

    /// <summary>
    /// Requests App Tracking Transparency authorization, then initialises ads.
    /// ATT is a separate system prompt that is NOT covered by the GDPR flag.
    /// </summary>
    private async Task RequestTrackingAuthorizationThenInitAdsAsync(bool isConsentObtained = false)
    {
        await RequestTrackingAuthorizationAsync();

        // Now initialise ads — the ATT result is already in _caltaFen.IsTrackingAuthorized
        InitAds(isConsentObtained);
    }

    /// <summary>
    /// Requests App Tracking Transparency (ATT) authorization from the user.
    /// This prompts the system-level tracking consent dialog required by iOS 14+.
    /// </summary>
    public async Task<bool> RequestTrackingAuthorizationAsync()
    {
        // Every path stores the result in _caltaFen.IsTrackingAuthorized before returning, so the
        // .Value reads below never see null.
        try
        {
            // Check if iOS version supports ATT (iOS 14+)
            if (!UIDevice.CurrentDevice.CheckSystemVersion(14, 0))
            {
                // ATT not available on older iOS — tracking is allowed by default
                _caltaFen.IsTrackingAuthorized = true;
                return true;
            }

            var currentStatus = ATTrackingManager.TrackingAuthorizationStatus;

            // If authorization has already been determined, return cached result
            if (currentStatus != ATTrackingManagerAuthorizationStatus.NotDetermined)
            {
                _caltaFen.IsTrackingAuthorized = currentStatus == ATTrackingManagerAuthorizationStatus.Authorized;
                return _caltaFen.IsTrackingAuthorized.Value;
            }

            // User has not yet been asked — wait briefly, then request authorization.
            await Task.Delay(2000);
            // Shows the system prompt; any result other than Authorized maps to false.
            var newStatus = await ATTrackingManager.RequestTrackingAuthorizationAsync();
            _caltaFen.IsTrackingAuthorized = newStatus == ATTrackingManagerAuthorizationStatus.Authorized;

            if (_caltaFen.DebugMode)
                Console.WriteLine($"[CaltaFen] ATT status: {newStatus} -> Authorized={_caltaFen.IsTrackingAuthorized}");

            return _caltaFen.IsTrackingAuthorized.Value;
        }
        catch (Exception ex)
        {
            if (_caltaFen.DebugMode)
                Console.WriteLine($"[CaltaFen] Error requesting tracking authorization: {ex.Message}");
            // Fail safe: assume tracking not authorized on error
            _caltaFen.IsTrackingAuthorized = false;
            return false;
        }
    }

    /// <summary>
    /// Maps the SDK's privacy options status to the plugin's enum; any value outside the three
    /// known ones becomes Unknown.
    /// </summary>
    private PrivacyOptionStatus GetPrivacyOptionStatus(UMPPrivacyOptionsRequirementStatus status)
    {
        if (status == UMPPrivacyOptionsRequirementStatus.Unknown)
            return PrivacyOptionStatus.Unknown;

        if(status == UMPPrivacyOptionsRequirementStatus.NotRequired)
            return PrivacyOptionStatus.NotRequired;

        if(status == UMPPrivacyOptionsRequirementStatus.Required)
            return PrivacyOptionStatus.Required;
        
        return PrivacyOptionStatus.Unknown;
    }

    /// <summary>
    /// Starts the SDK only when SkipConsent is set or the consent status is Obtained or
    /// NotRequired. With Required or Unknown, or with a null SharedInstance and no SkipConsent, the
    /// call does nothing.
    /// </summary>
    public void InitAds(bool isConsentObtained = false)
    {
        if (CrossCaltaFen.Current.SkipConsent || (UMPConsentInformation.SharedInstance != null &&
             (UMPConsentInformation.SharedInstance.ConsentStatus == UMPConsentStatus.Obtained || UMPConsentInformation.SharedInstance.ConsentStatus == UMPConsentStatus.NotRequired)))
        {
            if (!_adsInitialised)
            {
                // Inside the completion callback, events fire in this order: consent success (only
                // when isConsentObtained is true), consent initialisation, then SDK initialised.
                // The ad managers are created after these events.
                GADMobileAds.SharedInstance.Start(status =>
                {
                    if (isConsentObtained)
                        _caltaFen.MOnConsentInfoUpdateSuccess();
                    _caltaFen.SetConsentInitialisation();
                    _caltaFen.MOnMobileAdsInitialized();

                    // The app-open manager is created only when open ads are enabled; OnResume
                    // does nothing while it is null.
                    if (_caltaFen.AreOpenAdsEnabled)
                    {
                        _appOpenAdManager = new AppOpenAdManager(_caltaFen, _openAdsId);
                    }

                    _nativeAdManager = new NativeAdManager(_caltaFen, _nativeAdsId);
                    _adsInitialised = true;
                });
            }

        }
    }

    /// <summary>
    /// Presents the form over the current view controller. On success it refreshes
    /// PrivacyOptionStatus; on error it raises the form failure event and leaves the status as it
    /// was.
    /// </summary>
    internal void ShowPrivacyOptionsForm()
    {
        UMPConsentForm.PresentPrivacyOptionsForm(_caltaFen.GetViewController(), (e) =>
        {
            if (e is not null)
            {
                _caltaFen.MOnConsentFormLoadFailure(new MTEventArgs()
                {
                    ErrorCode = (int?)e.Code,
                    ErrorMessage = e.Description,
                    ErrorDomain = e.Domain
                });
                return;
            }
            _caltaFen.PrivacyOptionStatus = GetPrivacyOptionStatus(UMPConsentInformation.SharedInstance.PrivacyOptionsRequirementStatus);
        });
    }

    /// <summary>
    /// Clears consent state on the SDK side and does nothing when SharedInstance is null.
    /// _adsInitialised is not touched, so an SDK that has already started stays started.
    /// </summary>
    internal void Reset()
    {
        UMPConsentInformation.SharedInstance?.Reset();
    }

    /// <summary>
    /// SkipConsent reports Unknown instead of any SDK value. A null SharedInstance or an unlisted
    /// status also falls through to Unknown, so this never actually returns null.
    /// </summary>
    internal ConsentStatus? GetConsentStatus()
    {
       if (CrossCaltaFen.Current.SkipConsent)
            return ConsentStatus.Unknown;

        switch (UMPConsentInformation.SharedInstance?.ConsentStatus)
        {
            case UMPConsentStatus.Unknown:
                return ConsentStatus.Unknown;
            case UMPConsentStatus.Required:
                return ConsentStatus.Required;
            case UMPConsentStatus.NotRequired:
                return ConsentStatus.NotRequired;
            case UMPConsentStatus.Obtained:
                return ConsentStatus.Obtained;
        }

        return ConsentStatus.Unknown;
    }

    /// <summary>
    /// Each of these four queries returns null when the plugin is unlicensed and otherwise
    /// delegates to AdUtils.
    /// </summary>
    public bool? GdprApplies()
    {
        if (!_caltaFen.IsLicensed)
            return null;

        return AdUtils.GDPRApplies();
    }

    public bool? CanShowNonPersonalisedAds()
    {
        if (!_caltaFen.IsLicensed)
            return null;

        return AdUtils.CanShowNonPersonalisedAds(755);
    }

    public bool? CanShowPersonalisedAds()
    {
        if (!_caltaFen.IsLicensed)
            return null;

        return AdUtils.CanShowPersonalizedAds(755);
    }

    public bool? CanShowLimitedAds()
    {
        if (!_caltaFen.IsLicensed)
            return null;

        return AdUtils.CanShowLimitedAds(755);
    }

    /// <summary>
    /// Called on app resume; shows an app-open ad only after InitAds has created the manager with
    /// open ads enabled.
    /// </summary>
    internal void OnResume()
    {
        _appOpenAdManager?.ShowAdIfAvailable();
    }

    internal void LoadNativeAd()
    {
        // The licence check only logs a message; the load is still attempted whenever the native
        // manager exists.
        if (!_caltaFen.IsLicensed)
            Console.WriteLine("This feature is only available in the licensed version of the plugin");

        _nativeAdManager?.LoadAd();
    }

    internal void LoadNativeAds(int numberOfAds)
    {
        if (!_caltaFen.IsLicensed)
            Console.WriteLine("This feature is only available in the licensed version of the plugin");

        _nativeAdManager?.LoadAd();
    }


    #region Ad Manager Interstitial

    /// <summary>
    /// These wrappers use null-conditional calls, so while a service is null they return false or 0
    /// and ignore load, show and empty requests.
    /// </summary>
    public bool IsAdManagerInterstitialLoaded()
    {
        return AdManagerInterstitialService?.IsLoaded() ?? false;
    }

    public int GetNumberOfAdManagerInterstitialsLoaded()
    {
        return AdManagerInterstitialService?.GetNumberOfInterstitialsLoaded() ?? 0;
    }

    public void LoadAdManagerInterstitial(string adUnit)
    {
        AdManagerInterstitialService?.LoadInterstitial(adUnit);
    }

    public void ShowAdManagerInterstitial()
    {
        AdManagerInterstitialService?.ShowInterstitial();
    }

    public void EmptyAdManagerInterstitialAdsList()
    {
        AdManagerInterstitialService?.EmptyAdList();
    }

    #endregion

    #region Ad Manager Reward

    /// <summary>
    /// Every rewarded and rewarded-interstitial wrapper passes the fixed key "default", so all of
    /// them address the same entry in their service.
    /// </summary>
    public bool IsAdManagerRewardedLoaded()
    {
        return AdManagerRewardedService?.IsLoaded("default") ?? false;
    }

    public int GetNumberOfAdManagerRewardedLoaded()
    {
        return AdManagerRewardedService?.GetNumberOfRewardedLoaded("default") ?? 0;
    }

    /// <summary>
    /// options carries CustomData and UserId for server-side verification and may be null.
    /// </summary>
    public void LoadAdManagerRewarded(string adUnit, MTRewardedAdOptions? options = null)
    {
        AdManagerRewardedService?.LoadReward(adUnit, options, "default");
    }

    public void ShowAdManagerRewarded()
    {
        AdManagerRewardedService?.ShowReward("default");
    }

    public void EmptyAdManagerRewardedAdsList()
    {
        AdManagerRewardedService?.EmptyRewardedAdsList("default");
    }

    #endregion

    #region Ad Manager Reward Interstitial
    public bool IsAdManagerRewardInterstitialLoaded()
    {
        return AdManagerRewardInterstitialService?.IsLoaded("default") ?? false;
    }

    public int GetNumberOfAdManagerRewardInterstitialsLoaded()
    {
        return AdManagerRewardInterstitialService?.GetNumberOfRewardedInterstitialsLoaded("default") ?? 0;
    }

    public void LoadAdManagerRewardInterstitial(string adUnit, MTRewardedAdOptions? options = null)
    {
        AdManagerRewardInterstitialService?.LoadRewardedInterstitial(adUnit, options, "default");
    }

    public void ShowAdManagerRewardInterstitial()
    {
        AdManagerRewardInterstitialService?.ShowRewardedInterstitial("default");
    }

    public void EmptyAdManagerRewardInterstitialAdsList()
    {
        AdManagerRewardInterstitialService?.EmptyRewardedInterstitialAdsList("default");
    }


    #endregion
}
