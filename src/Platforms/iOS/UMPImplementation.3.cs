/*
 * Runs the UMP consent flow, then starts Google Mobile Ads and the app-open and native ad
 * managers. The constructor builds a manager only for each non-blank ad id and, by default, starts
 * a consent-info request at once. InitialiseConsent starts the same request later, with per-call
 * overrides of the stored under-age tag, test devices and debug geography. RequestConsentCompleted
 * either starts ads when consent allows requests, or loads and shows the consent form, whose
 * completion also starts ads. InitAds is skipped after Reset or once Mobile Ads has been started.
 * The remaining methods forward resume, privacy-options and native-ad calls to the managers, and
 * do nothing when a manager was not built.
 */
using Foundation;
using MT.Admob;
using MT.Admob.UMP;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class UMPImplementation
{
    private readonly CaltaFen _caltaFen;
    private readonly string _openAdsId;
    private NativeAdManager _nativeAdManager;
    private bool _adsInitialised;
    private RequestParameters _requestParameters;
    private AppOpenAdManager _appOpenAdManager;
    private readonly string _nativeAdsId;
    private bool _tagForUnderAgeOfConsent = false;
    private string[] _testDeviceIds;
    private DebugGeography _geography;
    private readonly bool _initialiseConsentAtStartup;
    /// <summary>
    /// Records whether the latest consent request came from InitialiseConsent (true) or from the
    /// constructor (false).
    /// </summary>
    private bool _manualRequest;

    public UMPImplementation(CaltaFen caltaFen, string nativeAdsId = null, string openAdsId = null,
        bool tagForUnderAgeOfConsent = false, string[] testDeviceIds = null,
        DebugGeography geography = DebugGeography.Disabled,
        bool initialiseConsentAtStartup = true)
    {
        _caltaFen = caltaFen;
        _nativeAdsId = nativeAdsId;
        _openAdsId = openAdsId;
        _tagForUnderAgeOfConsent = tagForUnderAgeOfConsent;
        _testDeviceIds = testDeviceIds;
        _geography = geography;
        _initialiseConsentAtStartup = initialiseConsentAtStartup;

        // A null or blank id leaves the manager null, so the null-conditional calls further down
        // do nothing.
        if (!string.IsNullOrWhiteSpace(_openAdsId))
        {
            _appOpenAdManager = new AppOpenAdManager(caltaFen, _openAdsId);
        }

        if (!string.IsNullOrWhiteSpace(_nativeAdsId))
        {
            _nativeAdManager = new NativeAdManager(caltaFen, _nativeAdsId);
        }

        if (_initialiseConsentAtStartup)
        {
            InternalInitialiseConsent(false, _tagForUnderAgeOfConsent, _testDeviceIds, _geography);
        }
    }

    public void InitialiseConsent(bool? tagForUnderAgeOfConsent = null, string[] testDeviceIds = null,
        DebugGeography? geography = null)
    {
        // Null arguments fall back to the values stored by the constructor.
        InternalInitialiseConsent(true, tagForUnderAgeOfConsent, testDeviceIds, geography);
    }

    private void InternalInitialiseConsent(bool manualRequest, bool? tagForUnderAgeOfConsent = null, string[] testDeviceIds = null,
        DebugGeography? geography = null)
    {
        _manualRequest = manualRequest;

        // Create a UMPRequestParameters object.
        _requestParameters = new RequestParameters
        {
            TagForUnderAgeOfConsent = tagForUnderAgeOfConsent ?? _tagForUnderAgeOfConsent,

            // For testing purposes, you can force a UMPDebugGeography of EEA or NOT_EEA.
            DebugSettings = new DebugSettings()
            {
                TestDeviceIdentifiers = testDeviceIds ?? _testDeviceIds,
                Geography = geography ?? _geography
            }
        };

        // Request an update for the consent information.
        _caltaFen.RequestConsentPending = true;
        // RequestConsentPending stays true until the callback. On success it is cleared only if
        // ads may be requested, so it stays true while the consent form is shown.
        ConsentInformation.SharedInstance.RequestConsentInfoUpdate(_requestParameters, RequestConsentCompleted);
    }

    public void InitAds(bool isConsentObtained = false)
    {
        if (_adsInitialised || MTAdmob.UmpResetCalled)
        {
            return;
        }

        // Test device ids and the under-age tag are pushed to the SDK only when test ads are in
        // use.
        if (MTAdmob.AreTestAds())
        {
            // Set the Tag for under Age of Consent. Here false means users are not ùnder age.
            MobileAds.SharedInstance.RequestConfiguration.TagForUnderAgeOfConsent = _tagForUnderAgeOfConsent;
            // Here we are using test Ads
            MobileAds.SharedInstance.RequestConfiguration.TestDeviceIdentifiers = _testDeviceIds;
            MTAdmob.RequestConfiguration.TestDeviceIdentifiers = _testDeviceIds;
        }

        // With no iOS app id, Mobile Ads is not started and _adsInitialised stays false, so a
        // later call runs this branch again. The ads callback still fires, marked as pending.
        if (string.IsNullOrEmpty(_caltaFen.iOSAdsAppId)) // we are using test ads only
        {
            MTAdmob.IsAdmobInitialised = false;
            _caltaFen.PendingAdvertCallback = true;
            _caltaFen.AdsCallback();
        }
        else
        {
            _adsInitialised = true;
            // _adsInitialised is set before Start, so a second InitAds call made while the SDK is
            // still starting returns early.
            MobileAds.SharedInstance.Start(s =>
            {
                MTAdmob.IsAdmobInitialised = true;
                _caltaFen.PendingAdvertCallback = false;
                _caltaFen.AdsCallback();
            });
        }

        // Ad loads begin right after Start is called, without waiting for its completion callback,
        // and they also run on the no-app-id path.
        if (_openAdsId != null)
        {
            _appOpenAdManager?.LoadAd();
        }

        // Only null is checked here; a blank id never built a manager, so the call does nothing.
        if (_nativeAdsId != null)
        {
            _nativeAdManager?.LoadAd();
        }
    }

    void RequestConsentCompleted(NSError requestConsentError)
    {
        if (requestConsentError != null)
        {
            // The success event is raised even on error, ahead of the failure event, so its
            // subscribers run on both outcomes.
            _caltaFen.OnConsentInfoUpdateSuccess(new MTEventArgs());

            Console.WriteLine($"UMP Consent error: {requestConsentError.LocalizedDescription}");
            
            _caltaFen.RequestConsentPending = false;
            
            _caltaFen.OnConsentInfoUpdateFailed(new MTAdmobErrorOccurredEventArgs()
            {
                ErrorCode = (int)requestConsentError.Code,
                Message = requestConsentError.LocalizedDescription
            });
        }
        else
        {
            _caltaFen.OnConsentInfoUpdateSuccess(new MTEventArgs());
            Console.WriteLine("UMP Consent Success");
			

            if (ConsentInformation.SharedInstance.CanRequestAds)
            {
                _caltaFen.RequestConsentPending = false;
                InitAds();
            }
            else
            {
                // If ads may not be requested and no form is available, nothing more happens: ads
                // stay unstarted and RequestConsentPending stays true.
                if (ConsentInformation.SharedInstance.FormStatus == FormStatus.Available)
                {
                    ConsentForm.Load(OnConsentFormLoadCompleted);
                }
            }
        }
    }

    private void OnConsentFormLoadCompleted(ConsentForm form, NSError e)
    {
        if (e != null)
        {
            Console.WriteLine($"Error During Consent Form Load: {e.Code}-{e.LocalizedDescription}");
        }

        // If form is null nothing is presented, and InitAds is not reached from this path.
        form?.PresentFromViewController(
            Platform.GetCurrentViewController(),
            OnConsentPresentFromViewControllerCompleted);
    }

    private void OnConsentPresentFromViewControllerCompleted(NSError e)
    {
        if (e != null)
        {
            Console.WriteLine($"Consent Present From View Controller Error: {e.Code}-{e.LocalizedDescription}");
        }

        // Ads start once the form closes, whether or not presentation failed; InitAds does not
        // check consent itself.
        InitAds();
    }

    internal void ShowPrivacyOptionsForm()
    {
        // The form passed to this callback is ignored; presentation uses MTAdmob.PopupConsentForm
        // instead.
        ConsentForm.Load((_, e) =>
        {
            if (e != null)
            {
                Console.WriteLine($"Error During Consent Form Load: {e.Code}-{e.LocalizedDescription}");
            }

            _caltaFen.OnFormShown(new MTEventArgs());
            MTAdmob.FormIsShowing = true;

            ((ConsentForm)MTAdmob.PopupConsentForm)?.PresentFromViewController(Platform.GetCurrentViewController(),
                result =>
                {
                    // A dismissal by the user, matched by its localized message text, is treated
                    // like success and raises the plain dismissed event.
                    if (result != null && result.LocalizedDescription != "Operation terminated by the user.")
                    {
                        _caltaFen.OnFormDismissed(new MTAdmobErrorOccurredEventArgs()
                        {
                            ErrorCode = (int)result.Code,
                            Message = result.DebugDescription
                        });
                        MTAdmob.IsUmpConsentActivityRunning = false;
                        MTAdmob.FormIsShowing = false;
                    }
                    else
                    {
                        _caltaFen.OnFormDismissed(new MTEventArgs());
                        MTAdmob.IsUmpConsentActivityRunning = false;
                        MTAdmob.FormIsShowing = false;
                        // e is the load error from the outer callback, not the presentation
                        // result.
                        if (e != null)
                        {
                            Console.WriteLine($"Consent Present From View Controller Error: {e.Code}-{e.LocalizedDescription}");
                        }
                    }
                }
            );
        });
    }

    internal void Reset()
    {
        ConsentInformation.SharedInstance.Reset();
        // Once this flag is set, InitAds returns early and AppOpenAdManager presents nothing.
        MTAdmob.UmpResetCalled = true;
    }

    internal void OnResume()
    {
        MTAdmob.IsAppOpenAdShown = false;
        _appOpenAdManager?.ShowAdIfAvailable();
    }

    internal void LoadNativeAd()
    {
        _nativeAdManager?.LoadAd();
    }
    internal void LoadNativeAds(int numberOfAds)
    {
        _nativeAdManager?.LoadAds(numberOfAds);
    }
    internal void DestroyAllNativeAds()
    {
        _nativeAdManager?.DestroyAllAds();
    }
    internal void DestroyExpiredNativeAds(double hours)
    {
        // Ads as old as the given number of hours, or older, are disposed and removed.
        _nativeAdManager?.DestroyExpiredAds(hours);
    }
}
