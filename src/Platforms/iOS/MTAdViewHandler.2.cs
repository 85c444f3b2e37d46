/*
 * Drives a standard iOS banner for an IMTAdView and implements IMTAdViewHandler. Connecting
 * subscribes to MTAdsManager's consent and initialization events, and their handlers re-run the
 * AdsId and Position mappings. Disconnecting removes those subscriptions and disposes the delegate
 * and the banner. LoadAd prepares the banner on first use and sends a request with the optional
 * collapsible direction, and the nested delegate forwards ad callbacks to the view.
 */
using Foundation;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using System;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTAdViewHandler : ViewHandler<IMTAdView, MT.GMA.iOS.GADBannerView>, IMTAdViewHandler
    {
        /// <summary>
        /// Refreshes only when the sender is an IMTAdView and does nothing for any other sender.
        /// </summary>
        void Current_OnMobileAdsInitialized(object sender, EventArgs e)
        {
            if (sender is IMTAdView view)
            {
                view?.Handler?.UpdateValue(nameof(view.AdsId));
                view?.Handler?.UpdateValue(nameof(view.Position));
            }
        }

        /// <summary>
        /// Does the same AdsId and Position refresh as the initialization handler, but after a
        /// consent update.
        /// </summary>
        void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
        {
            if (sender is IMTAdView view)
            {
                view?.Handler?.UpdateValue(nameof(view.AdsId));
                view?.Handler?.UpdateValue(nameof(view.Position));
            }
        }

        protected override void ConnectHandler(MT.GMA.iOS.GADBannerView platformView)
        {
            base.ConnectHandler(platformView);

            if (PlatformView != null)
            {
                PlatformView.AddGestureRecognizer(new UITapGestureRecognizer((tap) =>
                {
                }));
            }

            // DisconnectHandler removes these again; while they stay attached, the shared manager
            // keeps this handler reachable and keeps calling it.
            MTAdsManager.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;
            MTAdsManager.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        }

        protected override void DisconnectHandler(MT.GMA.iOS.GADBannerView platformView)
        {
            base.DisconnectHandler(platformView);

            MTAdsManager.Current.OnConsentInfoUpdateSuccess -= Current_OnConsentInfoUpdateSuccess;
            MTAdsManager.Current.OnMobileAdsInitialized -= Current_OnMobileAdsInitialized;

            PlatformView?.Delegate?.Dispose();
            PlatformView?.Dispose();
        }

        /// <summary>
        /// The bannerMode argument is not read here; the direction comes from
        /// VirtualView.CollapsibleExpandDirection. The root view controller and delegate are
        /// assigned only when missing, and the root controller falls back to the application
        /// window's root, which stays null if any link in that chain is null.
        /// </summary>
        public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
        {
            if (PlatformView.RootViewController == null)
            {
                PlatformView.RootViewController = UIApplication.SharedApplication?.Delegate?.GetWindow()?.RootViewController;
            }

            if (PlatformView.Delegate == null)
                PlatformView.Delegate = new MTGADBannerViewDelegate(VirtualView, this);

            var request = MT.GMA.iOS.GADRequest.Create();

            // Top or Bottom adds a collapsible extra parameter naming that direction, and None
            // sends the request without extras.
            if (VirtualView.CollapsibleExpandDirection != CollapsibleBannerMode.None)
            {
                if (VirtualView.CollapsibleExpandDirection == CollapsibleBannerMode.Top)
                {
                    if (request.GetExtraParameters() == null)
                        request.SetExtraParameters(new NSDictionary<NSString, NSObject>((NSString)"collapsible", (NSString)"top"));
                    else
                        request.GetExtraParameters().SetValueForKey((NSString)"collapsible", (NSString)"top");
                }
                else if (VirtualView.CollapsibleExpandDirection == CollapsibleBannerMode.Bottom)
                {
                    if (request.GetExtraParameters() == null)
                        request.SetExtraParameters(new NSDictionary<NSString, NSObject>((NSString)"collapsible", (NSString)"bottom"));
                    else
                        request.GetExtraParameters().SetValueForKey((NSString)"collapsible", (NSString)"bottom");
                }
            }

            PlatformView.Load(request);
        }

        /// <summary>
        /// Disposes the delegate and the banner like DisconnectHandler does, but leaves the manager
        /// subscriptions attached.
        /// </summary>
        public void Destroy()
        {
            if (this?.PlatformView != null)
            {
                this?.PlatformView?.Delegate?.Dispose();
                this?.PlatformView?.Dispose();
            }
        }

        /// <summary>
        /// Load, failure and presentation reach the handler's current VirtualView, while impression
        /// and click go to the view captured when the delegate was created.
        /// </summary>
        internal class MTGADBannerViewDelegate : MT.GMA.iOS.GADBannerViewDelegate
        {
            IMTAdView _virtualView;
            MTAdViewHandler _mtAdViewHandler;

            public MTGADBannerViewDelegate(IMTAdView virtualView, MTAdViewHandler mtAdViewHandler)
            {
                _virtualView = virtualView;
                _mtAdViewHandler = mtAdViewHandler;
            }

            public override void DidReceiveAd(MT.GMA.iOS.GADBannerView bannerView)
            {
                ((IMTAdView)_mtAdViewHandler?.VirtualView)?.OnAdLoaded(new EventArgs());

                // Invalidating the measure makes layout pick up the loaded ad's size.
                ViewExtensions.InvalidateMeasure((IMTAdView)_mtAdViewHandler?.VirtualView);
            }

            public override void DidFailToReceiveAd(MT.GMA.iOS.GADBannerView bannerView, NSError error)
            {
                // Turns the NSError into MTEventArgs with the code cast to int, the domain, and
                // the localized description.
                _mtAdViewHandler?.VirtualView?.OnAdFailedToLoad(new CaltaFen.Extra.MTEventArgs
                {
                    ErrorCode = (int)error.Code,
                    ErrorDomain = error.Domain,
                    ErrorMessage = error.LocalizedDescription,
                });
            }

            public override void WillPresentScreen(MT.GMA.iOS.GADBannerView bannerView)
            {
                _mtAdViewHandler?.VirtualView?.WillPresentScreen();
            }

            public override void DidRecordImpression(MT.GMA.iOS.GADBannerView bannerView)
            {
                _virtualView?.OnAdImpression();
            }

            public override void DidRecordClick(MT.GMA.iOS.GADBannerView bannerView)
            {
                _virtualView?.OnAdClicked();
            }

            public override void DidDismissScreen(MT.GMA.iOS.GADBannerView bannerView)
            {
            }
        }
    }
}
