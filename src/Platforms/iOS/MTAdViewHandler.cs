/*
 * Bridges a cross-platform ad view to a Google Mobile Ads banner on iOS. CreatePlatformView builds
 * an adaptive banner using the view's ad unit ID or the shared default. ConnectHandler then wires
 * the delegate, the paid-event handler and subscriptions to the shared instance's initialization
 * and consent events, and loads at once if banners are allowed. Every load goes through LoadAd,
 * which attaches the topmost visible controller and skips overlapping requests using a flag that
 * only the nested delegate's receive or fail callbacks clear. DisconnectHandler unsubscribes and
 * drops the banner reference.
 */
using System.ComponentModel;
using CoreGraphics;
using Foundation;
using Microsoft.Maui.Handlers;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using UIKit;
using GADAdSizeFunctions = MT.GMA.iOS.GADAdSizeFunctions;
using GADBannerView = MT.GMA.iOS.GADBannerView;
using GADBannerViewDelegate = MT.GMA.iOS.GADBannerViewDelegate;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class MTAdViewHandler : ViewHandler<IMTAdView, GADBannerView>, IMTAdViewHandler
{
    private string _adUnitId = string.Empty;
    private GADBannerView _adView;
    private MTGADBannerViewDelegate _adViewDelegate;
    private bool _isAdsLoading;
    private EventHandler _receiveAdFailedHandler;

    public static PropertyMapper<IMTAdView, MTAdViewHandler> MTAdViewMapper =
        new PropertyMapper<IMTAdView, MTAdViewHandler>(ViewMapper);

    public MTAdViewHandler() : base(MTAdViewMapper)
    {
    }

    public MTAdViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
    {
    }

    /// <summary>
    /// Reloads after a consent info update, but only when the shared instance is both enabled and
    /// licensed.
    /// </summary>
    private void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
    {
        if (CrossCaltaFen.Current.IsEnabled && CrossCaltaFen.Current.IsLicensed)
        {
            LoadAd(CrossCaltaFen.Current.DefaultBannerMode);
        }
    }


    /// <summary>
    /// Unlike the consent path, the load after SDK initialization checks only IsEnabled.
    /// </summary>
    private void Current_OnMobileAdsInitialized(object sender, EventArgs e)
    {
        if (CrossCaltaFen.Current.IsEnabled)
        {
            LoadAd(CrossCaltaFen.Current.DefaultBannerMode);
        }
    }

    protected override void ConnectHandler(GADBannerView platformView)
    {
        base.ConnectHandler(platformView);

        _adView = platformView;

        // Reuses the delegate made in CreatePlatformView, so a new one is created here only if
        // none exists yet.
        _adViewDelegate ??= new MTGADBannerViewDelegate(VirtualView, this);
        platformView.Delegate = _adViewDelegate;

        // The response-info lambda is evaluated when a paid event fires, so it reports the
        // response of the ad loaded by then rather than the state at connect time.
        platformView.PaidEventHandler = MTPaidEvents.Create((CaltaFen)CrossCaltaFen.Current, MTAdFormat.Banner,
            platformView.AdUnitID, () => platformView.ResponseInfo);

        // Both subscriptions are removed in Destroy; without that, the shared instance's events
        // would keep referencing this handler after disconnect.
        CrossCaltaFen.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        CrossCaltaFen.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;

        // Load automatically when initialized
        if (CrossCaltaFen.Current.CanLoadBanners)
        {
            LoadAd(CrossCaltaFen.Current.DefaultBannerMode);
        }
    }

    protected override void DisconnectHandler(GADBannerView platformView)
    {
        // Unsubscribes first; any late event still reaching LoadAd returns early once _adView is
        // null.
        Destroy();

        platformView.Delegate = null;
        _adView = null;

        base.DisconnectHandler(platformView);
    }

    protected override GADBannerView CreatePlatformView()
    {
        // The view's own AdsId wins, and an empty one falls back to the shared BannerAdsId; an
        // empty result is only reported in debug mode, not rejected.
        _adUnitId = !string.IsNullOrEmpty(VirtualView.AdsId) ? VirtualView.AdsId : CrossCaltaFen.Current.BannerAdsId;
        if (string.IsNullOrEmpty(_adUnitId) && CrossCaltaFen.Current.DebugMode)
        {
            Console.WriteLine("You must set the adsID before using it");
        }

        UIViewController visibleController = GetVisibleViewController();

        // The anchored adaptive size spans the full screen width in the current orientation, and
        // the SDK picks the height for that width.
        GADAdSize adSize =
            GADAdSizeFunctions.GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(
                UIScreen.MainScreen.Bounds.Size.Width);
        _adView = new GADBannerView(adSize, new CGPoint(0, 0))
        {
            AdUnitID = _adUnitId,
            RootViewController = visibleController
        };
        _adViewDelegate = new MTGADBannerViewDelegate(VirtualView, this);
        _adView.Delegate = _adViewDelegate;

        return _adView;
    }

    /// <summary>
    /// Finds the controller that ad screens are presented from. It follows the key window's
    /// presented chain to its top, so root, then a modal, then a sheet yields the sheet. Without a
    /// key window or root, it falls back to the app delegate window's root, looks one presented
    /// level deep and unwraps a navigation or tab controller to its visible or selected child; null
    /// means no root was found.
    /// </summary>
    private UIViewController GetVisibleViewController()
    {
        UIWindow window = UIApplication.SharedApplication.KeyWindow;

        if (window != null)
        {
            UIViewController rootController = window.RootViewController;
            while (rootController?.PresentedViewController != null)
            {
                rootController = rootController.PresentedViewController;
            }

            if (rootController != null)
            {
                return rootController;
            }
        }

        UIViewController rootViewController =
            UIApplication.SharedApplication.Delegate?.GetWindow()?.RootViewController;
        if (rootViewController == null)
        {
            return null;
        }


        if (rootViewController.PresentedViewController == null)
        {
            return rootViewController;
        }

        if (rootViewController.PresentedViewController is UINavigationController navCtrlr)
        {
            return navCtrlr.VisibleViewController;
        }

        if (rootViewController.PresentedViewController is UITabBarController tabCtrlr)
        {
            return tabCtrlr.SelectedViewController;
        }

        return rootViewController.PresentedViewController;
    }

    /// <summary>
    /// Returns without requesting while a request is pending, before a banner exists, when no
    /// controller is visible, or when CaltaFen.GetRequest gives null for the mode.
    /// </summary>
    public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
    {
        if (_isAdsLoading || _adView == null)
        {
            return;
        }

        // The root controller is refreshed on every call because the top controller can change
        // between loads.
        UIViewController visibleController = GetVisibleViewController();
        _adView.RootViewController = visibleController;
        if (visibleController == null)
        {
            return;
        }

        GADRequest gadRequest = CaltaFen.GetRequest(bannerMode);
        if (gadRequest == null)
        {
            return;
        }

        // Set just before LoadRequest and reset by DidReceiveAd or DidFailToReceiveAd, so a reload
        // while one request is in flight is ignored.
        _isAdsLoading = true;
        _adView.LoadRequest(gadRequest);
    }

    public void Destroy()
    {
        CrossCaltaFen.Current.OnMobileAdsInitialized -= Current_OnMobileAdsInitialized;
        CrossCaltaFen.Current.OnConsentInfoUpdateSuccess -= Current_OnConsentInfoUpdateSuccess;
    }

    /// <summary>
    /// Forwards banner callbacks to the virtual view's events and keeps the handler so it can reset
    /// the loading flag.
    /// </summary>
    internal class MTGADBannerViewDelegate : GADBannerViewDelegate
    {
        private readonly IMTAdView _virtualView;
        private readonly MTAdViewHandler _mtAdViewHandler;

        public MTGADBannerViewDelegate(IMTAdView virtualView, MTAdViewHandler mtAdViewHandler)
        {
            _virtualView = virtualView;
            _mtAdViewHandler = mtAdViewHandler;
        }

        public override void DidReceiveAd(GADBannerView bannerView)
        {
            _mtAdViewHandler._isAdsLoading = false;
            _virtualView.AdLoaded(bannerView, EventArgs.Empty);
        }

        public override void DidFailToReceiveAd(GADBannerView bannerView, NSError error)
        {
            _mtAdViewHandler._isAdsLoading = false;
            // A null error yields a null code, message and domain in the event args.
            _virtualView.AdFailedToLoad(bannerView, new MTEventArgs { ErrorCode = (int?)error?.Code, ErrorMessage = error?.Description, ErrorDomain = error?.Domain});
        }

        public override void WillPresentScreen(GADBannerView bannerView)
        {
            _virtualView.AdOpened(bannerView, EventArgs.Empty);
        }

        public override void DidRecordImpression(GADBannerView bannerView)
        {
            _virtualView.AdImpression(bannerView, EventArgs.Empty);
        }

        public override void DidRecordClick(GADBannerView bannerView)
        {
            _virtualView.AdClicked(bannerView, EventArgs.Empty);
        }

        public override void DidDismissScreen(GADBannerView bannerView)
        {
            _virtualView.AdClosed(bannerView, EventArgs.Empty);
        }
    }
}
