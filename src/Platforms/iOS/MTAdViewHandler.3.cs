/*
 * Hosts a Google Mobile Ads banner inside a MAUI view handler on iOS and loads ads into it. The
 * constructors subscribe to the plugin's initialization and consent events, and each event can
 * trigger LoadAd; ConnectHandler also loads once banners are allowed. CreatePlatformView builds
 * the banner with an ad unit ID and an adaptive size, then attaches a nested delegate. That
 * delegate clears the loading flag and forwards each banner callback to the virtual view. Destroy
 * removes the event subscriptions.
 */
using CoreGraphics;
using Foundation;
using Microsoft.Maui.Handlers;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class MTAdViewHandler : ViewHandler<IMTAdView, GADBannerView>, IMTAdViewHandler
{
    /// <summary>
    /// Built from the base view mapper and shared by every instance created through the
    /// parameterless constructor.
    /// </summary>
    public static PropertyMapper<IMTAdView, MTAdViewHandler> MTAdViewMapper =
        new(ViewHandler.ViewMapper);


    private GADBannerView _adView;
    private MTGADBannerViewDelegate _adViewDelegate;

    private string _adUnitId = string.Empty;
    /// <summary>
    /// Set when a request is sent and cleared by the delegate on success or failure, so LoadAd
    /// issues at most one request at a time.
    /// </summary>
    private bool _isAdsLoading;
    private EventHandler _receiveAdFailedHandler;

    public MTAdViewHandler() : base(MTAdViewMapper)
    {
        // These subscriptions on the shared plugin instance keep this handler reachable from it
        // until Destroy removes them.
        CrossCaltaFen.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        CrossCaltaFen.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;
    }

    public MTAdViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
    {
        CrossCaltaFen.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        CrossCaltaFen.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;
    }

    private void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
    {
        // Consent success loads only when the plugin is both enabled and licensed, while
        // initialization checks only IsEnabled.
        if (CrossCaltaFen.Current.IsEnabled && CrossCaltaFen.Current.IsLicensed)
            LoadAd(CrossCaltaFen.Current.DefaultBannerMode);
    }

    private void Current_OnMobileAdsInitialized(object sender, EventArgs e)
    {
        if (CrossCaltaFen.Current.IsEnabled)
            LoadAd(CrossCaltaFen.Current.DefaultBannerMode);
    }

    protected override void ConnectHandler(GADBannerView platformView)
    {
        base.ConnectHandler(platformView);

        // ConnectHandler runs after CreatePlatformView, so _adView already exists when LoadAd is
        // reached here.
        if (CrossCaltaFen.Current.CanLoadBanners)
            LoadAd(CrossCaltaFen.Current.DefaultBannerMode);
    }

    protected override void DisconnectHandler(GADBannerView platformView)
    {
        base.DisconnectHandler(platformView);
    }

    protected override GADBannerView CreatePlatformView()
    {
        // The view's own AdsId wins; a null or empty value falls back to the plugin-wide
        // BannerAdsId, so AdsId "" with BannerAdsId set uses BannerAdsId.
        _adUnitId = !string.IsNullOrEmpty(VirtualView.AdsId) ? VirtualView.AdsId
            : CrossCaltaFen.Current.BannerAdsId;

        if (string.IsNullOrEmpty(_adUnitId) && CrossCaltaFen.Current.DebugMode)
            Console.WriteLine("You must set the adsID before using it");

        var viewController = GetVisibleViewController();
        // The size comes from the full screen width in the current orientation, not from the width
        // the view is laid out at.
        var adSize = GADAdSizeFunctions.GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(
            UIScreen.MainScreen.Bounds.Size.Width);

        _adView = new GADBannerView(adSize, new CGPoint(0f, 0f))
        {
            AdUnitID = _adUnitId,
            RootViewController = viewController
        };

        // The delegate holds the virtual view and this handler so its callbacks can raise view
        // events and reset the loading flag.
        _adViewDelegate = new MTGADBannerViewDelegate(VirtualView, this);
        _adView.Delegate = _adViewDelegate;

        return _adView;
    }

    private UIViewController GetVisibleViewController()
    {
        // Walks from the key window's root to the topmost presented controller; without a key
        // window or root, it falls back to the app delegate window's root and descends one level
        // into a presented navigation or tab bar controller.
        var window = UIApplication.SharedApplication.KeyWindow;
        if (window != null)
        {
            var vc = window.RootViewController;
            while (vc?.PresentedViewController != null)
                vc = vc.PresentedViewController;

            if (vc != null)
                return vc;
        }

        var rootViewController = UIApplication.SharedApplication.Delegate?.GetWindow()?.RootViewController;


        if (rootViewController == null)
            return null;

        if (rootViewController.PresentedViewController == null)
            return rootViewController;

        if (rootViewController.PresentedViewController is UINavigationController)
            return ((UINavigationController)rootViewController.PresentedViewController).VisibleViewController;

        if (rootViewController.PresentedViewController is UITabBarController)
            return ((UITabBarController)rootViewController.PresentedViewController).SelectedViewController;

        return rootViewController.PresentedViewController;
    }

    public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
    {
        if (_isAdsLoading || _adView == null)
            return;

        var viewController = GetVisibleViewController();
        // Refreshed on every load because the visible controller can change after creation; it is
        // assigned even when null, before the early return.
        _adView.RootViewController = viewController;

        if (viewController == null)
            return;

        // A null request sends nothing and leaves the flag clear, so a later call can try again.
        var request = CaltaFen.GetRequest(bannerMode);

        if (request != null)
        {
            _isAdsLoading = true;
            _adView.LoadRequest(request);
        }
    }

    public void Destroy()
    {
        CrossCaltaFen.Current.OnMobileAdsInitialized -= Current_OnMobileAdsInitialized;
        CrossCaltaFen.Current.OnConsentInfoUpdateSuccess -= Current_OnConsentInfoUpdateSuccess;
    }

    /// <summary>
    ///     MT ADS Google Delegate implementation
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
            // Cleared before notifying the view, so an AdLoaded handler can call LoadAd again.
            _mtAdViewHandler._isAdsLoading = false;
            _virtualView.AdLoaded(bannerView, EventArgs.Empty);
        }

        public override void DidFailToReceiveAd(GADBannerView bannerView, NSError error)
        {
            _mtAdViewHandler._isAdsLoading = false;
            // A null error yields event args whose code, message and domain are all null.
            _virtualView.AdFailedToLoad(bannerView,
                new MTEventArgs
                    { ErrorCode = (int?)error?.Code, ErrorMessage = error?.Description, ErrorDomain = error?.Domain });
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
