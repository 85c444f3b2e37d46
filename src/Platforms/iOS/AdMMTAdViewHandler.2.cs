/*
 * Drives an iOS ad-manager banner for an IAdMMTAdView. Connecting the handler subscribes to
 * MTAdsManager's consent and initialization events, and both re-run the AdsId and Position
 * mappings. MapAdsId and MapAdSize end in LoadAd, which prepares the banner and sends a request
 * that can carry a collapsible direction. The nested delegate passes load, failure, presentation,
 * impression and click callbacks back to the view. Disconnecting removes the subscriptions and
 * disposes the delegate and the banner.
 */
using Foundation;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using System;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class AdMMTAdViewHandler : ViewHandler<IAdMMTAdView, MT.GMA.iOS.GAMBannerView>
    {
        /// <summary>
        /// Acts only when the event's sender is an IAdMMTAdView and ignores any other sender.
        /// Re-running the AdsId mapping lets MapAdsId load an ad once its preconditions hold.
        /// </summary>
        void Current_OnMobileAdsInitialized(object sender, EventArgs e)
        {
            if (sender is IAdMMTAdView view)
            {
                view?.Handler?.UpdateValue(nameof(view.AdsId));
                view?.Handler?.UpdateValue(nameof(view.Position));
            }
        }

        /// <summary>
        /// Does the same refresh as the initialization handler, but after a consent update.
        /// </summary>
        void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
        {
            if (sender is IAdMMTAdView view)
            {
                view?.Handler?.UpdateValue(nameof(view.AdsId));
                view?.Handler?.UpdateValue(nameof(view.Position));
            }
        }

        protected override void ConnectHandler(MT.GMA.iOS.GAMBannerView platformView)
        {
            base.ConnectHandler(platformView);

            // DisconnectHandler must remove these subscriptions on the shared manager; otherwise
            // the events keep this handler reachable and it keeps being called after
            // disconnection.
            MTAdsManager.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;
            MTAdsManager.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
        }

        protected override void DisconnectHandler(MT.GMA.iOS.GAMBannerView platformView)
        {
            base.DisconnectHandler(platformView);

            MTAdsManager.Current.OnConsentInfoUpdateSuccess -= Current_OnConsentInfoUpdateSuccess;
            MTAdsManager.Current.OnMobileAdsInitialized -= Current_OnMobileAdsInitialized;

            PlatformView?.Delegate?.Dispose();
            PlatformView?.Dispose();
        }

        public static void MapAdsId(AdMMTAdViewHandler handler, IAdMMTAdView view)
        {
            // Nothing loads until MTAdsManager has a TestDeviceId and the view has a non-empty
            // AdsId.
            if (MTAdsManager.Current.TestDeviceId == null || string.IsNullOrEmpty(view.AdsId))
                return;

            // Reloads only when the unit id changes, so mapping the same id again, for example
            // after both manager events fire, sends no second request.
            if (handler.PlatformView.AdUnitId != view.AdsId)
            {
                handler.PlatformView.AdUnitId = view.AdsId;
                handler.LoadAd();
            }
        }

        public static void MapAdSize(AdMMTAdViewHandler handler, IAdMMTAdView view)
        {
            // A view with no Parent is skipped; once it has one, every call reloads the ad.
            if (view.Parent == null)
                return;

            handler.LoadAd();
        }

        private void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
        {
            // The root view controller and delegate are set only when missing, so later loads
            // reuse them. The fallback is the application window's root controller, and it stays
            // null if any link in that chain is null.
            if (PlatformView.RootViewController == null)
            {
                PlatformView.RootViewController = UIApplication.SharedApplication?.Delegate?.GetWindow()?.RootViewController;
            }

            if (PlatformView.Delegate == null)
                PlatformView.Delegate = new MTGAMBannerViewDelegate(VirtualView, this);

            var request = MT.GMA.iOS.GAMRequest.Create();

            // With Top or Bottom the request carries a collapsible extra parameter for that
            // direction; with None a plain request is sent.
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
        /// Unlike DisconnectHandler, this leaves the manager event subscriptions in place.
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
        /// Load, failure and presentation callbacks go through the handler's current VirtualView,
        /// while impression and click use the view captured in the constructor.
        /// </summary>
        internal class MTGAMBannerViewDelegate : MT.GMA.iOS.GADBannerViewDelegate
        {
            IAdMMTAdView _virtualView;
            AdMMTAdViewHandler _mtAdViewHandler;

            public MTGAMBannerViewDelegate(IAdMMTAdView virtualView, AdMMTAdViewHandler mtAdViewHandler)
            {
                _virtualView = virtualView;
                _mtAdViewHandler = mtAdViewHandler;
            }

            public override void DidReceiveAd(MT.GMA.iOS.GADBannerView bannerView)
            {
                ((IAdMMTAdView)_mtAdViewHandler?.VirtualView)?.OnAdLoaded(new EventArgs());

                // Invalidating the measure lets layout resize the view once an ad has arrived.
                ViewExtensions.InvalidateMeasure((IAdMMTAdView)_mtAdViewHandler?.VirtualView);
            }

            public override void DidFailToReceiveAd(MT.GMA.iOS.GADBannerView bannerView, NSError error)
            {
                // Copies the NSError into MTEventArgs with the code cast to int; the reward fields
                // keep their default values.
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
