/*
 * Backs a cross-platform banner ad view with a native GAMBannerView on iOS. CreatePlatformView
 * fixes the ad size from the virtual view's AdSize, the mapper copies AdsId onto the native view,
 * and ConnectHandler attaches a delegate that passes native ad callbacks back to the virtual view.
 * Loading depends on shared plugin state: if CrossCaltaFen.Current.CanLoadBanners is already true
 * the ad loads at once, otherwise the handler subscribes to the consent-update and SDK-initialized
 * events and loads when either fires. DisconnectHandler removes those subscriptions and the
 * delegate.
 */
using Foundation;
using UIKit;

using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui.Handlers;
using Microsoft.Maui;
using MT.GMA.iOS;
using System;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class AdMMTAdViewHandler : ViewHandler<IAdMMTAdView, GAMBannerView>, IAdMMTAdViewHandler
    {
        /// <summary>
        /// MapAdsId is the only entry that changes the native view; MapAdSize is empty because the
        /// size is applied only when the view is created.
        /// </summary>
        public static PropertyMapper<IAdMMTAdView, AdMMTAdViewHandler> Mapper = new PropertyMapper<IAdMMTAdView, AdMMTAdViewHandler>(ViewMapper)
        {
            [nameof(IAdMMTAdView.AdsId)] = MapAdsId,
            [nameof(IAdMMTAdView.AdSize)] = MapAdSize
        };

        public AdMMTAdViewHandler() :
            base(Mapper)
        {
        }

        public AdMMTAdViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) :
            base(mapper, commandMapper)
        {
        }

        /// <summary>
        /// The handler is not unsubscribed after it runs, so each later raise of this event queues
        /// another load while the handler stays connected.
        /// </summary>
        private void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
        {
            if (VirtualView != null)
            {
                // The load is queued on the main thread, where UIKit views such as the banner must
                // be used.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    LoadAd(VirtualView.BannerMode);
                });
            }
        }

        private void Current_OnMobileAdsInitialized(object sender, EventArgs e)
        {
            if (VirtualView != null)
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    LoadAd(VirtualView.BannerMode);
                });
            }
        }

        protected override void ConnectHandler(GAMBannerView platformView)
        {
            base.ConnectHandler(platformView);
            platformView.Delegate = new MTGAMBannerViewDelegate(VirtualView, this);
            // The lambda reads ResponseInfo when a paid event arrives, so it reflects whichever ad
            // is loaded at that moment rather than the state at connect time.
            platformView.PaidEventHandler = MTPaidEvents.Create((CaltaFen)CrossCaltaFen.Current, MTAdFormat.Banner, VirtualView.AdsId, () => platformView.ResponseInfo);
            if (CrossCaltaFen.Current.CanLoadBanners)
            {
                // Returning here skips the event subscriptions, since no later signal is needed
                // once banners can already load.
                LoadAd(VirtualView.BannerMode);
                return;
            }

            CrossCaltaFen.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;
            CrossCaltaFen.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        }

        protected override void DisconnectHandler(GAMBannerView platformView)
        {
            // Unsubscribing stops the plugin's long-lived events from reaching a handler whose
            // view is gone.
            CrossCaltaFen.Current.OnConsentInfoUpdateSuccess -= Current_OnConsentInfoUpdateSuccess;
            CrossCaltaFen.Current.OnMobileAdsInitialized -= Current_OnMobileAdsInitialized;
            platformView.Delegate = null;
            base.DisconnectHandler(platformView);
        }

        protected override GAMBannerView CreatePlatformView()
        {
            // Default of 320x50, kept when AdSize matches none of the cases below.
            var adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CoreGraphics.CGSize(320, 50));

            if (VirtualView.AdSize == BannerSize.Smart)
            {
                // Smart and AnchoredAdaptive both take the full screen width in the current
                // orientation and let the SDK pick the height.
                adSize = GADAdSizeFunctions.GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(UIKit.UIScreen.MainScreen.Bounds.Width);
            }
            else if (VirtualView.AdSize == BannerSize.Banner)
            {
                adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CoreGraphics.CGSize(320, 50));
            }
            else if (VirtualView.AdSize == BannerSize.MediumRectangle)
            {
                adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CoreGraphics.CGSize(300, 250));
            }
            else if (VirtualView.AdSize == BannerSize.FullBanner)
            {
                adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CoreGraphics.CGSize(468, 60));
            }
            else if (VirtualView.AdSize == BannerSize.Leaderboard)
            {
                adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CoreGraphics.CGSize(728, 90));
            }
            else if (VirtualView.AdSize == BannerSize.LargeBanner)
            {
                adSize = GADAdSizeFunctions.GADAdSizeFromCGSize(new CoreGraphics.CGSize(320, 100));
            }
            else if (VirtualView.AdSize == BannerSize.AnchoredAdaptive)
            {
                adSize = GADAdSizeFunctions.GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(UIKit.UIScreen.MainScreen.Bounds.Width);
            }
            return new GAMBannerView
            {
                AdSize = adSize
            };
        }

        public static void MapAdsId(AdMMTAdViewHandler handler, IAdMMTAdView view)
        {
            handler.PlatformView.AdUnitID = view.AdsId;
        }

        /// <summary>
        /// Left empty, so changing AdSize after creation does not resize the banner.
        /// </summary>
        public static void MapAdSize(AdMMTAdViewHandler handler, IAdMMTAdView view)
        {
        }

        /// <summary>
        /// Walks the presentation chain from the key window's root to the topmost presented
        /// controller; yields null when there is no key window.
        /// </summary>
        public UIViewController GetVisibleViewController()
        {
            UIViewController viewController = UIApplication.SharedApplication.KeyWindow?.RootViewController;
            while (viewController?.PresentedViewController != null)
            {
                viewController = viewController.PresentedViewController;
            }
            return viewController;
        }

        public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
        {
            // An empty id stops the load, and the message is written only in debug mode.
            if (string.IsNullOrEmpty(VirtualView.AdsId))
            {
                if (CrossCaltaFen.Current.DebugMode)
                {
                    Console.WriteLine("AdsId is empty. Cannot load the ad");
                }
                return;
            }
            // Reset on every load so any full-screen content the ad opens is presented from the
            // controller that is currently on top.
            PlatformView.RootViewController = GetVisibleViewController();
            PlatformView.AdUnitID = VirtualView.AdsId;
            GADRequest request = CaltaFen.GetAdMRequest(bannerMode);
            // A null request from GetAdMRequest means nothing is loaded.
            if (request != null)
                PlatformView.LoadRequest(request);
        }

        public void Destroy()
        {
            // Runs the same cleanup as the framework's disconnect, removing the event
            // subscriptions and the delegate.
            this.DisconnectHandler(this.PlatformView);
        }

        /// <summary>
        /// Forwards each native banner callback to the matching method on the virtual view, passing
        /// the native banner as sender.
        /// </summary>
        internal class MTGAMBannerViewDelegate : GADBannerViewDelegate
        {
            readonly IAdMMTAdView _virtualView;
            readonly AdMMTAdViewHandler _mtAdViewHandler;
            public MTGAMBannerViewDelegate(IAdMMTAdView virtualView, AdMMTAdViewHandler mtAdViewHandler)
            {
                _virtualView = virtualView;
                _mtAdViewHandler = mtAdViewHandler;
            }

            public override void DidReceiveAd(GADBannerView bannerView)
            {
                _virtualView.AdLoaded(bannerView, EventArgs.Empty);
            }

            public override void DidFailToReceiveAd(GADBannerView bannerView, NSError error)
            {
                // The NSError is flattened into its code, localized description and domain so
                // shared code can read the failure without iOS types.
                _virtualView.AdFailedToLoad(bannerView, new MTEventArgs()
                {
                    ErrorCode = (int)error.Code,
                    ErrorMessage = error.LocalizedDescription,
                    ErrorDomain = error.Domain
                });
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
}
