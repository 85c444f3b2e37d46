/*
 * Runs the iOS consent flow with Google's User Messaging Platform, then starts the Google Mobile
 * Ads SDK and creates the native and app open ad managers. The constructor or InitialiseConsent
 * calls InternalInitialiseConsent. That method builds request parameters, asks for a consent info
 * update and, when needed, shows the consent form in a view controller found by polling. Each
 * branch of that flow ends in InitAds, either directly or after the App Tracking Transparency
 * prompt when tracking handling is enabled. InitAds starts the SDK only while consent is Obtained
 * or NotRequired, or consent is skipped. The _adsInitialised flag stops the managers from being
 * built again. The remaining public methods forward to the interstitial, rewarded and rewarded
 * interstitial services, which exist only when the plugin is licensed.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using UMPConsentForm=MT.UMP.iOS.UMPConsentForm;
using UMPConsentInformation=MT.UMP.iOS.UMPConsentInformation;
using UMPConsentStatus=MT.UMP.iOS.UMPConsentStatus;
using UMPDebugGeography=MT.UMP.iOS.UMPDebugGeography;
using UMPDebugSettings=MT.UMP.iOS.UMPDebugSettings;
using UMPPrivacyOptionsRequirementStatus=MT.UMP.iOS.UMPPrivacyOptionsRequirementStatus;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class UMPImplementation
    {
        /// <summary>
        /// Owner of the plugin state. It receives the consent and ads events, stores
        /// IsTrackingAuthorized and PrivacyOptionStatus, and supplies the view controller plus the
        /// license and debug flags.
        /// </summary>
        private readonly CaltaFen _caltaFen;
        private readonly string _openAdsId;
        private NativeAdManager _nativeAdManager;
        /// <summary>
        /// Set to true only inside the SDK Start callback, after the managers are created. InitAds
        /// is reached from many consent branches and can also be called publicly, so this flag
        /// keeps later calls from starting the SDK again.
        /// </summary>
        private bool _adsInitialised;
        /// <summary>
        /// Rebuilt on every consent run from the current settings fields, so later calls pick up
        /// values changed through InitialiseConsent.
        /// </summary>
        private MT.UMP.iOS.UMPRequestParameters _requestParameters;
        /// <summary>
        /// Default native ad unit, used when the constructor receives a null or empty nativeAdsId.
        /// </summary>
        private readonly string _nativeAdsId = "ca-app-pub-3940256099942544/3986624511";
        private AppOpenAdManager _appOpenAdManager;

        /// <summary>
        /// These three services are created only on the licensed path of the constructor and stay
        /// null otherwise, which is why every wrapper below uses null-conditional calls.
        /// </summary>
        internal AdMInterstitialService AdManagerInterstitialService;
        internal AdMRewardService AdManagerRewardedService;
        internal AdMRewardInterstitialService AdManagerRewardInterstitialService;

        /// <summary>
        /// The constructor seeds these three consent settings. InitialiseConsent can override each
        /// one on its own, and an omitted argument keeps the stored value.
        /// </summary>
        private bool _tagForUnderAgeOfConsent;
        private string[] _testDeviceIds;
        private UMPDebugGeography _geography;
        /// <summary>
        /// Readonly and assigned only after the license check, so it stays false for an unlicensed
        /// instance.
        /// </summary>
        private readonly bool _initialiseConsentAtStartup;
        /// <summary>
        /// Rewritten on every consent run. It is true only for runs started through
        /// InitialiseConsent, which lets those runs proceed when startup consent is disabled.
        /// </summary>
        private bool _manualRequest;
        /// <summary>
        /// When false, every consent branch calls InitAds directly and the app is left to request
        /// tracking authorization itself.
        /// </summary>
        private readonly bool _handleTrackingAuthorization;


        /// <summary>
        /// Initialises the UMP (User Messaging Platform) implementation with configuration options.
        /// </summary>
        /// <param name="caltaFen">The instance of the CaltaFen class.</param>
        /// <param name="nativeAdsId">The ID for native ads.</param>
        /// <param name="openAdsId">The ID for open ads.</param>
        /// <param name="tagForUnderAgeOfConsent">Indicates whether to tag for under-age of consent.</param>
        /// <param name="testDeviceIds">An array of test device IDs.</param>
        /// <param name="geography">The debug geography for consent location testing.</param>
        /// <param name="initialiseConsentAtStartup">Indicates whether to initialise consent at startup. If false, InitialiseConsent must be called manually.</param>
        /// <param name="handleTrackingAuthorization">Indicates whether the plugin should request the iOS 14.5+ App Tracking Transparency authorization automatically (default true). Set it to false when your app calls RequestTrackingAuthorizationAsync itself, to avoid presenting the tracking dialog twice.</param>
        public UMPImplementation(CaltaFen caltaFen, string nativeAdsId=null, string openAdsId=null, bool tagForUnderAgeOfConsent=false, string[] testDeviceIds=null, UMPDebugGeography geography=UMPDebugGeography.Disabled, bool initialiseConsentAtStartup=true, bool handleTrackingAuthorization=true)
        {
            // Assigned before the license check so that the licence-gated methods such as
            // GdprApplies can still read IsLicensed on an unlicensed instance.
            _caltaFen = caltaFen;
            // The early return leaves the ad services null and the settings at their defaults, and
            // consent is never requested from the constructor.
            if (!caltaFen.IsLicensed)
            {
                Console.WriteLine("The plugin is not licensed and some features will not be available!");
                return;
            }

            _openAdsId = openAdsId;
            // For example, passing null or "" keeps the default native ad unit, while any other
            // string replaces it.
            if (!string.IsNullOrEmpty(nativeAdsId))
            {
                _nativeAdsId = nativeAdsId;
            }

            _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent;
            _testDeviceIds = testDeviceIds;
            _geography = geography;
            _initialiseConsentAtStartup = initialiseConsentAtStartup;
            _handleTrackingAuthorization = handleTrackingAuthorization;

            AdManagerInterstitialService = new AdMInterstitialService(caltaFen);
            AdManagerRewardedService = new AdMRewardService(caltaFen);
            AdManagerRewardInterstitialService = new AdMRewardInterstitialService(caltaFen);

            // Passes manualRequest false, so this startup run goes past the settings update only
            // when initialiseConsentAtStartup is true.
            InternalInitialiseConsent(false, tagForUnderAgeOfConsent, testDeviceIds, geography);
        }

        /// <summary>
        /// Initialises the consent implementation with options for tagging under-age consent, setting test device IDs, and specifying geography.
        /// </summary>
        /// <param name="tagForUnderAgeOfConsent">Indicates whether to tag for under-age of consent.</param>
        /// <param name="testDeviceIds">An array of test device IDs.</param>
        /// <param name="geography">The debug geography for consent location testing.</param>
        public void InitialiseConsent(bool? tagForUnderAgeOfConsent=null, string[] testDeviceIds=null, UMPDebugGeography? geography=null)
        {
            // Marks the run as manual so it proceeds even when startup consent is disabled. For
            // example, InitialiseConsent(geography: g) changes only the geography and keeps the
            // tag and device IDs from the constructor.
            InternalInitialiseConsent(true, tagForUnderAgeOfConsent, testDeviceIds, geography);
        }

        private void InternalInitialiseConsent(bool manualRequest, bool? tagForUnderAgeOfConsent=null, string[] testDeviceIds=null, UMPDebugGeography? geography=null)
        {
            _manualRequest = manualRequest;
            if (tagForUnderAgeOfConsent.HasValue)
            {
                _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent.Value;
            }

            // A null array keeps the previous IDs. An empty array replaces them, but the Length
            // check below then leaves the debug settings without test identifiers.
            if (testDeviceIds != null)
            {
                _testDeviceIds = testDeviceIds;
            }

            if (geography.HasValue)
            {
                _geography = geography.Value;
            }

            // For example, with initialiseConsentAtStartup false the constructor's run stores the
            // settings and stops here, and a later InitialiseConsent call performs the full flow.
            if (!_initialiseConsentAtStartup && !_manualRequest)
            {
                return;
            }

            // Skipping consent bypasses the platform entirely. InitAds then lets Start run because
            // SkipConsent is true, and the consent success event is not raised because
            // isConsentObtained defaults to false.
            if (CrossCaltaFen.Current.SkipConsent)
            {
                InitAds();
                return;
            }

            // With no shared consent instance nothing further happens on this path, so InitAds is
            // not reached and the SDK is not started.
            if (UMPConsentInformation.SharedInstance == null)
            {
                if (CrossCaltaFen.Current.DebugMode)
                {
                    Console.WriteLine("Consent module is not available. Try on a real device.");
                }
                return;
            }

            var debugSettings = new UMPDebugSettings();
            // The property pattern is true only for a non-null array with at least one entry.
            if (_testDeviceIds is { Length: > 0 })
            {

                debugSettings.TestDeviceIdentifiers = _testDeviceIds;

            }

            // The geography is applied on every run, whether or not test devices are set, and it
            // defaults to Disabled.
            debugSettings.Geography = _geography;

            _requestParameters = new MT.UMP.iOS.UMPRequestParameters();
            _requestParameters.TagForUnderAgeOfConsent = _tagForUnderAgeOfConsent;
            _requestParameters.DebugSettings = debugSettings;

            if (UMPConsentInformation.SharedInstance == null)
            {
                if (CrossCaltaFen.Current.DebugMode)
                {
                    Console.WriteLine("Consent module is not available (SharedInstance is null). Try on a real device.");
                }
                return;
            }
            // The async callback runs after the update completes, and every await below happens
            // inside it. Every branch either returns early or ends with an attempt to start ads.
            UMPConsentInformation.SharedInstance.RequestConsentInfoUpdate(_requestParameters, async requestConsentError =>
            {
                LogConsent("Consent info update", requestConsentError);
                if (requestConsentError != null)
                {
                    // The failure event is raised first. Ads are then still attempted if the SDK
                    // reports CanRequestAds, and passing true means the success event also fires
                    // once the SDK starts.
                    _caltaFen.MOnConsentInfoUpdateFailure(new Extra.MTEventArgs
                    {
                        ErrorCode = (int)requestConsentError.Code,
                        ErrorMessage = requestConsentError.Description,
                        ErrorDomain = requestConsentError.Domain
                    });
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

                // No form is needed in this case. Passing no flag means the consent success event
                // is not raised when the SDK starts.
                if (UMPConsentInformation.SharedInstance.ConsentStatus == UMPConsentStatus.NotRequired)
                {
                    if (_handleTrackingAuthorization)
                    {
                        await RequestTrackingAuthorizationThenInitAdsAsync();
                    }
                    else
                    {
                        InitAds();
                    }
                    return;
                }

                // Polls up to 10 times, 500 ms apart, so the wait lasts about five seconds before
                // it gives up with null.
                var viewController = await WaitForViewControllerAsync();
                // Without a view controller no form can be shown, so this path falls back to the
                // same CanRequestAds check as the update failure path.
                if (viewController == null)
                {
                    Console.WriteLine("[CaltaFen] No window to show the consent form in.");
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

                // Presents the form only when the consent status requires one. The callback runs
                // after the form is dismissed, or right away when no form is needed.
                UMPConsentForm.LoadAndPresentIfRequired(viewController, async e =>
                {
                    LogConsent("Consent form", e);
                    if (e != null)
                    {
                        // 7 == there exists no consent form so check if can request ads
                        if (e.Code == 7)
                        {
                            // This branch passes no flag, so the consent success event is not
                            // raised for this no-form case.
                            if (_handleTrackingAuthorization)
                            {
                                await RequestTrackingAuthorizationThenInitAdsAsync();
                            }
                            else
                            {
                                InitAds();
                            }
                            return;
                        }
                        // For any other error the failure event is raised, and control still falls
                        // through to refresh the privacy status and attempt to start ads.
                        _caltaFen.MOnConsentFormLoadFailure(new Extra.MTEventArgs
                        {
                            ErrorCode = (int)e.Code,
                            ErrorMessage = e.Description,
                            ErrorDomain = e.Domain
                        });
                    }
                    // Read after the form step so the app learns whether a privacy options entry
                    // point must be offered.
                    _caltaFen.PrivacyOptionStatus =
                        GetPrivacyOptionStatus(UMPConsentInformation.SharedInstance.PrivacyOptionsRequirementStatus);

                    // InitAds checks the consent status again. For example, if the status is still
                    // Required after the form closes, Start is not called even though true is
                    // passed.
                    if (_handleTrackingAuthorization)
                    {
                        await RequestTrackingAuthorizationThenInitAdsAsync(true);
                    }
                    else
                    {
                        InitAds(true);
                    }
                    return;
                });
            });
        }

        /// <summary>
        /// Requests the App Tracking Transparency authorization and then initialises the ads. If the
        /// user returns from the Settings app without responding to the prompt, the ads are configured
        /// again as soon as the app becomes active, so tracking can be enabled later on.
        /// </summary>
        private async Task RequestTrackingAuthorizationThenInitAdsAsync(bool isConsentObtained = false)
        {
            // Waits for the tracking answer before starting the SDK, so the SDK starts only once
            // the prompt has been resolved or skipped.
            await RequestTrackingAuthorizationAsync();
            InitAds(isConsentObtained);

            // If the status is still NotDetermined after the request, for example because the app
            // went to the background before the prompt was answered, the request is retried on the
            // next activation. The retry does not call InitAds again, because ads were already
            // started above.
            if (UIKit.UIDevice.CurrentDevice.CheckSystemVersion(14, 0) &&
                AppTrackingTransparency.ATTrackingManager.TrackingAuthorizationStatus == AppTrackingTransparency.ATTrackingManagerAuthorizationStatus.NotDetermined &&
                HasTrackingUsageDescription())
            {
                // Declared before it is assigned so the handler can dispose its own registration,
                // which makes the retry fire at most once.
                NSObject observer = null;
                observer = UIKit.UIApplication.Notifications.ObserveDidBecomeActive((_, _) =>
                {
                    observer?.Dispose();
                    // The result is discarded here, because RequestTrackingAuthorizationAsync
                    // already stores it in IsTrackingAuthorized.
                    _ = RequestTrackingAuthorizationAsync();
                });
            }
        }

        /// <summary>
        /// Requests the App Tracking Transparency (ATT) authorization on iOS 14.5+.
        /// Must be called once the app is active so the user can respond to the tracking prompt shown
        /// by the system. The result is exposed on the CaltaFen instance as IsTrackingAuthorized.
        /// </summary>
        /// <returns>True if the user authorized tracking (or the prompt is not required), false otherwise.</returns>
        public async Task<bool> RequestTrackingAuthorizationAsync()
        {
            try
            {
                // The ATT prompt is only available on iOS 14+.
                if (!UIKit.UIDevice.CurrentDevice.CheckSystemVersion(14, 0))
                {
                    // Below iOS 14 no prompt exists, so tracking is recorded as authorized.
                    _caltaFen.IsTrackingAuthorized = true;
                    return true;
                }

                var currentStatus = AppTrackingTransparency.ATTrackingManager.TrackingAuthorizationStatus;
                // An answered status needs no prompt. Authorized maps to true, and every other
                // determined status, such as Denied or Restricted, maps to false.
                if (currentStatus != AppTrackingTransparency.ATTrackingManagerAuthorizationStatus.NotDetermined)
                {
                    _caltaFen.IsTrackingAuthorized = currentStatus == AppTrackingTransparency.ATTrackingManagerAuthorizationStatus.Authorized;
                    return _caltaFen.IsTrackingAuthorized.Value;
                }

                // Without NSUserTrackingUsageDescription in Info.plist iOS won't show the prompt and may terminate the app.
                if (!HasTrackingUsageDescription())
                {
                    Console.WriteLine("[CaltaFen] NSUserTrackingUsageDescription is missing from Info.plist: iOS will not show the tracking dialog.");
                    _caltaFen.IsTrackingAuthorized = false;
                    return false;
                }

                // The prompt can only be shown once the app is active.
                await WaitUntilActiveAsync();

                // Small delay so the prompt shows correctly after other dialogs are dismissed (common iOS workaround).
                await Task.Delay(TimeSpan.FromSeconds(1));
                // Checks again after the delay, because the app may have become inactive during
                // that second.
                await WaitUntilActiveAsync();

                // The system request is started on the main thread, and the awaited result is the
                // user's choice.
                var status = await MainThread.InvokeOnMainThreadAsync(
                    () => AppTrackingTransparency.ATTrackingManager.RequestTrackingAuthorizationAsync());

                _caltaFen.IsTrackingAuthorized = status == AppTrackingTransparency.ATTrackingManagerAuthorizationStatus.Authorized;

                if (_caltaFen.DebugMode)
                {
                    Console.WriteLine($"[CaltaFen] ATT status: {status} -> Authorized={_caltaFen.IsTrackingAuthorized}");
                }

                return _caltaFen.IsTrackingAuthorized.Value;
            }
            catch (Exception ex)
            {
                if (_caltaFen.DebugMode)
                {
                    Console.WriteLine("[CaltaFen] Error requesting tracking authorization: " + ex.Message);
                }
                _caltaFen.IsTrackingAuthorized = false;
                return false;
            }
        }

        /// <summary>
        /// Writes one debug line per consent step with the error domain, code and description when
        /// present, followed by the consent status, the form status and CanRequestAds. If the
        /// shared instance is null, those values print empty.
        /// </summary>
        private static void LogConsent(string step, Foundation.NSError error)
        {
            if (!CrossCaltaFen.Current.DebugMode)
            {
                return;
            }

            var info = UMPConsentInformation.SharedInstance;
            Console.WriteLine($"[CaltaFen] {step}: {(error != null ? $"error {error.Domain} {error.Code}: {error.LocalizedDescription}; " : "")}status {info?.ConsentStatus}, form {info?.FormStatus}, can request ads {info?.CanRequestAds}");
        }

        /// <summary>
        /// Returns true if the app declares NSUserTrackingUsageDescription in its Info.plist,
        /// which is required by iOS to show the tracking authorization dialog.
        /// </summary>
        private static bool HasTrackingUsageDescription()
        {
            // Only the presence of the Info.plist key is tested; its text is not checked.
            return Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("NSUserTrackingUsageDescription") != null;
        }

        /// <summary>
        /// The application state is read on the main thread. If the app is not active, the returned
        /// task completes on the next DidBecomeActive notification, and that observer removes
        /// itself after firing once.
        /// </summary>
        private static Task WaitUntilActiveAsync()
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (UIKit.UIApplication.SharedApplication.ApplicationState == UIKit.UIApplicationState.Active)
                {
                    return Task.CompletedTask;
                }

                var active = new TaskCompletionSource();
                NSObject observer = null;
                observer = UIKit.UIApplication.Notifications.ObserveDidBecomeActive((_, _) =>
                {
                    observer?.Dispose();
                    active.TrySetResult();
                });
                return active.Task;
            });
        }

        /// <summary>
        /// Calls GetViewController on the main thread on each attempt, because no window may exist
        /// yet early in startup.
        /// </summary>
        private async Task<UIKit.UIViewController> WaitForViewControllerAsync()
        {
            var attempt = 0;
            while (attempt < 10)
            {
                var vc = await MainThread.InvokeOnMainThreadAsync(_caltaFen.GetViewController);
                if (vc != null)
                {
                    return vc;
                }

                await Task.Delay(500);
                attempt++;
            }

            return null;
        }

        /// <summary>
        /// Maps the three known platform values one to one, and any other value becomes Unknown.
        /// </summary>
        private Extra.PrivacyOptionStatus GetPrivacyOptionStatus(UMPPrivacyOptionsRequirementStatus status)
        {
            if (status == UMPPrivacyOptionsRequirementStatus.Unknown)
                return Extra.PrivacyOptionStatus.Unknown;
            if (status == UMPPrivacyOptionsRequirementStatus.NotRequired)
                return Extra.PrivacyOptionStatus.NotRequired;
            if (status == UMPPrivacyOptionsRequirementStatus.Required)
                return Extra.PrivacyOptionStatus.Required;

            return Extra.PrivacyOptionStatus.Unknown;
        }

        /// <summary>
        /// Initializes the Google Mobile Ads SDK with optional consent check.
        /// </summary>
        /// <param name="isConsentObtained">Indicates whether consent has been obtained.</param>
        public void InitAds(bool isConsentObtained = false)
        {
            // The debug message appears only while ads are not yet started and the consent status
            // is neither Obtained nor NotRequired. That is the case the next check blocks, apart
            // from a null shared instance.
            if (CrossCaltaFen.Current.DebugMode && !CrossCaltaFen.Current.SkipConsent && !_adsInitialised &&
                !(UMPConsentInformation.SharedInstance?.ConsentStatus is UMPConsentStatus.Obtained or UMPConsentStatus.NotRequired))
            {
                Console.WriteLine($"[CaltaFen] Ads not started: consent status is {UMPConsentInformation.SharedInstance?.ConsentStatus}.");
            }

            if (CrossCaltaFen.Current.SkipConsent || (UMPConsentInformation.SharedInstance !=null &&
                                                         (UMPConsentInformation.SharedInstance.ConsentStatus ==
                                                          UMPConsentStatus.Obtained ||
                                                          UMPConsentInformation.SharedInstance.ConsentStatus ==
                                                          UMPConsentStatus.NotRequired)))
            {
                if (!_adsInitialised)
                {
                    // Inside the Start callback the order is: the consent success event when the
                    // flag is set, then the consent initialisation flag, then the ads initialized
                    // event, and finally the managers. The app open manager is created only when
                    // open ads are enabled, and it may receive a null ad unit ID.
                    MT.GMA.iOS.GADMobileAds.SharedInstance.Start(s =>
                    {
                        if (isConsentObtained)
                        {
                            _caltaFen.MOnConsentInfoUpdateSuccess();
                        }

                        _caltaFen.SetConsentInitialisation();
                        _caltaFen.MOnMobileAdsInitialized();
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

        internal void ShowPrivacyOptionsForm()
        {
            // Unlike the consent flow, this uses the current view controller directly, without
            // polling for one.
            UMPConsentForm.PresentPrivacyOptionsForm(_caltaFen.GetViewController(), e =>
            {
                if (e != null)
                {
                    _caltaFen.MOnConsentFormLoadFailure(new Extra.MTEventArgs
                    {
                        ErrorCode = (int)e.Code,
                        ErrorMessage = e.Description,
                        ErrorDomain = e.Domain
                    });
                    return;
                }

                // On success the privacy requirement status is refreshed. On an error it keeps its
                // previous value.
                _caltaFen.PrivacyOptionStatus =
                    GetPrivacyOptionStatus(UMPConsentInformation.SharedInstance.PrivacyOptionsRequirementStatus);
            });
        }

        /// <summary>
        /// Resets the consent state. Useful for testing or if you need to reset user choices.
        /// </summary>
        internal void Reset()
        {
            // Clears only the platform's stored consent. The _adsInitialised flag and the managers
            // already created are left unchanged.
            UMPConsentInformation.SharedInstance?.Reset();
        }

        internal Extra.ConsentStatus? GetConsentStatus()
        {
            // When consent is skipped, the status is reported as Unknown whatever the platform
            // holds.
            if (CrossCaltaFen.Current.SkipConsent)
            {
                return Extra.ConsentStatus.Unknown;
            }

            // A null shared instance gives a null status, which falls through to Unknown below.
            var status = UMPConsentInformation.SharedInstance?.ConsentStatus;
            if (status.HasValue)
            {
                switch (status.Value)
                {
                    case UMPConsentStatus.Unknown:
                        return Extra.ConsentStatus.Unknown;
                    case UMPConsentStatus.Required:
                        return Extra.ConsentStatus.Required;
                    case UMPConsentStatus.NotRequired:
                        return Extra.ConsentStatus.NotRequired;
                    case UMPConsentStatus.Obtained:
                        return Extra.ConsentStatus.Obtained;
                    default:
                        return Extra.ConsentStatus.Unknown;
                }

            }

            return Extra.ConsentStatus.Unknown;
        }


        /// <summary>
        /// Determines whether the device is located in the EEA AND is subject to GDPR.
        /// </summary>
        public bool? GdprApplies()
        {
            // Returning null rather than false lets callers tell an unlicensed plugin apart from a
            // negative answer.
            if (!_caltaFen.IsLicensed)
            {
                return null;
            }

            return AdUtils.GDPRApplies();
        }

        /// <summary>
        /// Checks if non-personalized ads can be shown based on the consent of the device user.
        /// </summary>
        public bool? CanShowNonPersonalisedAds()
        {
            if (!_caltaFen.IsLicensed)
            {
                return null;
            }

            return AdUtils.CanShowNonPersonalisedAds();
        }

        /// <summary>
        /// Checks if personalized ads can be shown based on the consent of the device user.
        /// </summary>
        public bool? CanShowPersonalisedAds()
        {
            if (!_caltaFen.IsLicensed)
            {
                return null;
            }

            return AdUtils.CanShowPersonalizedAds();
        }

        /// <summary>
        /// Checks if limited ads can be shown based on the consent of the device user.
        /// </summary>
        public bool? CanShowLimitedAds()
        {
            if (!_caltaFen.IsLicensed)
            {
                return null;
            }

            return AdUtils.CanShowLimitedAds();
        }

        // APP OPEN

        internal void OnResume()
        {
            // Does nothing until InitAds has created the app open manager, which happens only when
            // open ads are enabled.
            _appOpenAdManager?.ShowAdIfAvailable();
        }

        // NATIVE
        internal void LoadNativeAd()
        {
            // The notice is only printed. Whether the load runs depends solely on whether InitAds
            // has already created the native manager.
            if (!_caltaFen.IsLicensed)
            {
                Console.WriteLine("This feature is only available in the licensed version of the plugin");
            }
            _nativeAdManager?.LoadAd();
        }

        internal void LoadNativeAds(int numberOfAds)
        {
            if (!_caltaFen.IsLicensed)
            {
                Console.WriteLine("This feature is only available in the licensed version of the plugin");
            }
            // The requested count is passed unchanged to the native manager.
            _nativeAdManager?.LoadAds(numberOfAds);
        }


        //AD MANAGER INTERSTITIAL

        public bool IsAdManagerInterstitialLoaded()
        {
            // Reports false when the service was never created, which is the case for an
            // unlicensed instance.
            return AdManagerInterstitialService?.IsLoaded() ?? false;
        }

        public int GetNumberOfAdManagerInterstitialsLoaded()
        {
            // Reports zero when the service was never created.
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

        // AD MANAGER REWARDED

        public bool IsAdManagerRewardedLoaded()
        {
            return AdManagerRewardedService?.IsLoaded() ?? false;
        }

        public int GetNumberOfAdManagerRewardedLoaded()
        {
            return AdManagerRewardedService?.GetNumberOfRewardedLoaded() ?? 0;
        }

        public void LoadAdManagerRewarded(string adUnit, Extra.MTRewardedAdOptions options = null)
        {
            AdManagerRewardedService?.LoadReward(adUnit, options);
        }

        public void ShowAdManagerRewarded()
        {
            AdManagerRewardedService?.ShowReward();
        }

        public void EmptyAdManagerRewardedAdsList()
        {
            AdManagerRewardedService?.EmptyRewardedAdsList();
        }


        //AD MANAGER REWARDED INTERSTITIAL
        public bool IsAdManagerRewardInterstitialLoaded()
        {
            return AdManagerRewardInterstitialService?.IsLoaded() ?? false;
        }

        public int GetNumberOfAdManagerRewardInterstitialsLoaded()
        {
            return AdManagerRewardInterstitialService?.GetNumberOfRewardedInterstitialsLoaded() ?? 0;
        }

        public void LoadAdManagerRewardInterstitial(string adUnit, Extra.MTRewardedAdOptions options = null)
        {

            AdManagerRewardInterstitialService?.LoadRewardedInterstitial(adUnit, options);
        }

        public void ShowAdManagerRewardInterstitial()
        {
            AdManagerRewardInterstitialService?.ShowRewardedInterstitial();
        }

        public void EmptyAdManagerRewardInterstitialAdsList()
        {
            AdManagerRewardInterstitialService?.EmptyRewardedInterstitialAdsList();
        }
    }
}
