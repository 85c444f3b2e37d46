/*
 * Shows a cross-platform banner ad view as a Google Mobile Ads GAMBannerView on iOS.
 * CreatePlatformView fixes the native ad size from the view's AdSize, and the mapper copies AdsId
 * onto the native view. ConnectHandler installs a delegate that forwards native ad callbacks to
 * the virtual view. It then either loads the ad at once or, if consent is not yet initialised,
 * waits for plugin events that load it on the main thread. DisconnectHandler removes those
 * subscriptions and the delegate.
 */
using CoreGraphics;
using MT.GMA.iOS;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.ApplicationModel;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using UIKit;
using System;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class AdMMTAdViewHandler : ViewHandler<IAdMMTAdView, GAMBannerView>
{

    /// <summary>
    /// MapAdSize has an empty body, so the size is applied only once, in CreatePlatformView.
    /// </summary>
    public static PropertyMapper<IAdMMTAdView, AdMMTAdViewHandler> Mapper =

          new PropertyMapper<IAdMMTAdView, AdMMTAdViewHandler>(ViewMapper)
          {
              [nameof(IAdMMTAdView.AdsId)] = MapAdsId,
              [nameof(IAdMMTAdView.AdSize)] = MapAdSize
          };

    public AdMMTAdViewHandler() : base(Mapper)
    {

    }
    public AdMMTAdViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
    {

    }

    private void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
    {
        if (VirtualView != null)
        {
            // LoadAd sets properties on a UIKit view, so the call is posted to the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                LoadAd(VirtualView.BannerMode);
            });
        }
    }
    private void Current_OnMobileAdsInitialized(object sender, EventArgs e)
    {
        // Do the ad loading after the MobileAds are initialized
        if (VirtualView != null)
        {
            // Either this event or the consent event can start a load; both stay subscribed until
            // DisconnectHandler.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                LoadAd(VirtualView.BannerMode);
            });
        }
    }

    protected override void ConnectHandler(GAMBannerView platformView)
    {
        base.ConnectHandler(platformView);

        // The delegate is set before any load so that callbacks from the first request reach the
        // virtual view.
        platformView.Delegate = new MTGAMBannerViewDelegate(VirtualView, this);
        // When consent is already initialised the ad loads now; otherwise loading is deferred to
        // the two plugin events.
        if (CrossCaltaFen.Current.IsConsentInitialised)
        {
            LoadAd(VirtualView.BannerMode);
        }
        else
        {
            CrossCaltaFen.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;
            CrossCaltaFen.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        }
    }

    protected override void DisconnectHandler(GAMBannerView platformView)
    {
        // An event keeps references to its subscribers, so without these removals the shared
        // CrossCaltaFen.Current instance could still call LoadAd on this handler after disconnect.
        CrossCaltaFen.Current.OnConsentInfoUpdateSuccess -= Current_OnConsentInfoUpdateSuccess;
        CrossCaltaFen.Current.OnMobileAdsInitialized -= Current_OnMobileAdsInitialized;
        platformView.Delegate = null;
        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// Keeps the virtual view and maps each native ad callback to one of its event methods.
    /// </summary>
    internal class MTGAMBannerViewDelegate : GADBannerViewDelegate
    {
        private readonly IAdMMTAdView _virtualView;
        private readonly AdMMTAdViewHandler _mtAdViewHandler;
        public MTGAMBannerViewDelegate(IAdMMTAdView virtualView, AdMMTAdViewHandler mtAdViewHandler
)
        {
            _virtualView = virtualView;
            _mtAdViewHandler = mtAdViewHandler;
        }

        public override void DidReceiveAd(GADBannerView bannerView)
        {
            _virtualView.AdLoaded(bannerView, EventArgs.Empty);
        }
        public override void DidFailToReceiveAd(GADBannerView bannerView, Foundation.NSError error)
        {
            // The NSError is flattened into MTEventArgs, and its native integer code is cast to
            // int.
            _virtualView.AdFailedToLoad(bannerView, new MTEventArgs { ErrorMessage = error.LocalizedDescription, ErrorCode = (int)error.Code, ErrorDomain = error.Domain });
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


    protected override GAMBannerView CreatePlatformView()
    {
        var platformHandler = new GAMBannerView();
        // A 320x50 banner is the fallback when AdSize matches none of the branches below.
        GADAdSize adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CGSize(320, 50));

        if (VirtualView.AdSize == BannerSize.Smart)
        {
            // Smart and AnchoredAdaptive both take the full screen width in the current
            // orientation. For example, a screen 390 points wide gives an adaptive banner 390
            // wide, with the SDK choosing the height.
            adSize = GADAdSizeFunctions.GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(UIScreen.MainScreen.Bounds.Width);
        }
        else if (VirtualView.AdSize == BannerSize.Banner)
        {
            adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CGSize(320, 50));
        }
        else if (VirtualView.AdSize == BannerSize.MediumRectangle)
        {
            adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CGSize(300, 250));
        }
        else if (VirtualView.AdSize == BannerSize.FullBanner)
        {
            adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CGSize(468, 60));
        }
        else if (VirtualView.AdSize == BannerSize.Leaderboard)
        {
            adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CGSize(728, 90));
        }
        else if (VirtualView.AdSize == BannerSize.LargeBanner)
        {
            adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CGSize(320, 100));
        }
        else if (VirtualView.AdSize == BannerSize.AnchoredAdaptive)
        {
            adSize = GADAdSizeFunctions.GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(UIScreen.MainScreen.Bounds.Width);
        }

        platformHandler.AdSize = adSize;
        return platformHandler;
    }

    public static void MapAdsId(AdMMTAdViewHandler handler, IAdMMTAdView view)
    {
        handler.PlatformView.AdUnitID = view.AdsId;
    }
    public static void MapAdSize(AdMMTAdViewHandler handler, IAdMMTAdView view)
    {
    }

    /// <summary>
    /// Follows PresentedViewController links to the topmost controller. It returns null when there
    /// is no key window.
    /// </summary>
    public UIViewController? GetVisibleViewController()
    {
        var rootController = UIApplication.SharedApplication.KeyWindow?.RootViewController;

        while (rootController?.PresentedViewController != null)
        {
            rootController = rootController.PresentedViewController;
        }

        return rootController;
    }

    /// <summary>
    /// Nothing loads when AdsId is null or empty, or when GetAdMRequest returns null.
    /// </summary>
    void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
    {
        if (!string.IsNullOrEmpty(VirtualView.AdsId))
        {
            // The visible controller is looked up on each load, so content opened from an ad click
            // is shown from whatever screen is currently on top.
            PlatformView.RootViewController = GetVisibleViewController();
            // The ad unit is set again here so a deferred load uses the current AdsId.
            PlatformView.AdUnitID = VirtualView.AdsId;
            var request = CaltaFen.GetAdMRequest(bannerMode);
            if (request != null)
            {
                PlatformView.LoadRequest(request);
            }
        }
        else
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine("AdsId is empty. Cannot load the ad");
            }
        }
    }

    public void Destroy()
    {
        // Lets callers release the event subscriptions and the delegate without waiting for MAUI
        // to disconnect the handler.
        DisconnectHandler(PlatformView);
    }

}
