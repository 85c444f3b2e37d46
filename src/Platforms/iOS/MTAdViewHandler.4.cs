/*
 * Shows a Google Mobile Ads banner on iOS for a MAUI ad view and reports load results back to that
 * view. ConnectHandler hooks the banner's received and failed events. When the view says the ad
 * service is available, it then calls LoadAd. LoadAd picks an ad size from the view's settings and
 * pins the banner to the top or bottom of the view's ParentView with constraints tagged by
 * Identifier. It then lays the parent out and sends a default request. Both event handlers pass an
 * MTAdError to VirtualView.OnAdReceived. Destroy and DisconnectHandler log any exception instead
 * of throwing it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;
using MTAdmob.Google.MobileAds;
using MTAdmob.UMP;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using Plugin.CaltaFen;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Platforms.iOS;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTAdViewHandler : ViewHandler<IMTAdView, BannerView>, IMTAdViewHandler
    {
        /// <summary>
        /// Both CaltaFen.Current handlers subscribed in ConnectHandler only write a debug line.
        /// </summary>
        void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
        {
            Debug.WriteLine($"Current_OnConsentInfoUpdateSuccess!!!");
        }
        private void Current_OnMobileAdsInitialized(object sender, System.EventArgs e)
        {
            Debug.WriteLine($"Current_OnMobileAdsInitialized!!!");

        }


        protected override void ConnectHandler(BannerView platformView)
        {
            base.ConnectHandler(platformView);

            CaltaFen.Current.OnMobileAdsInitialized += Current_OnMobileAdsInitialized;
            CaltaFen.Current.OnConsentInfoUpdateSuccess += Current_OnConsentInfoUpdateSuccess;

            // The banner events are hooked before any LoadAd call, so a quick load result still
            // reaches the handlers.
            RegisterEvents();

            // When VirtualView is null or IsServiceAvailable is false, no request is sent here,
            // and a later LoadAd call is needed before a banner shows.
            if (VirtualView != null && VirtualView.IsServiceAvailable)
            {
                LoadAd();
            }
        }

        protected override void DisconnectHandler(BannerView platformView)
        {
            Debug.WriteLine($"DisconnectHandler");

            base.DisconnectHandler(platformView);
            // An exception from UnregisterEvents is caught and only written to debug output, so
            // the disconnection still completes.
            try
            {
                UnregisterEvents();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"DisconnectHandler ex: {ex.Message}");
            }
        }


        private void RegisterEvents()
        {
            PlatformView.AdReceived += _adView_AdReceived;
            PlatformView.ReceiveAdFailed += _adView_ReceiveAdFailed;


        }

        private void UnregisterEvents()
        {
            Debug.WriteLine($"UnregisterEvents");
        }

        private void _adView_AdReceived(object sender, EventArgs e)
        {
            // Raises the VirtualView event AdRecieved.

            if (VirtualView != null)
            {
                // Success goes through the same OnAdReceived callback as failures and is marked by
                // ErrorCode None.
                VirtualView.OnAdReceived(new MTAdError
                {
                    ErrorCode = MTAdErrorCode.None,
                    ErrorMessage = "Ad Successfully Recieved"
                });

            }
        }

        private void _adView_ReceiveAdFailed(object sender, BannerViewErrorEventArgs e)
        {
            Debug.WriteLine($"Ads _adView_ReceiveAdFailed!!!");

            // Raises the VirtualView event AdRecieved.

            if (VirtualView != null)
            {
                string message = string.Empty;

                // The switch has only a default case, so every error text leads to the message "Ad
                // Failed To Load.Maximum Ad retry reached.".
                switch (e.Error.ToString())
                {

                    default:
                        message = "Maximum Ad retry reached.";
                        break;
                }

                Debug.WriteLine($"Ads _adView_ReceiveAdFailed 1: Error:{e.Error.ToString()}");

                // A failure is told apart from a success only by ErrorCode MaxRetryAttemptReached
                // instead of None.
                VirtualView.OnAdReceived(new MTAdError
                {
                    ErrorCode = MTAdErrorCode.MaxRetryAttemptReached,
                    ErrorMessage = $"Ad Failed To Load.{message}"
                });
            }
        }



        /// <summary>
        /// Reads VirtualView.ParentView and PlatformView throughout, so both must be set before it
        /// runs; constraints are changed before layout, and the request is sent last.
        /// </summary>
        public void LoadAd(Plugin.CaltaFen.Extra.CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
        {
            Debug.WriteLine($"iOS Banner LoadAd 1!!!");

            var request = Request.GetDefaultRequest();
            PlatformView.AdUnitId = VirtualView.AdsUnitID;

            var size = VirtualView.AdSize;
            // An invalid size from the view falls back to AdaptiveBanner, which sends the flow
            // into the adaptive branches below.
            if (!size.IsValidAdSize())
            {
                size = Plugin.CaltaFen.Extra.BannerAdType.AdaptiveBanner;
            }
            Debug.WriteLine($"iOS Banner Load 2!!!");

            NSLayoutConstraint topAnchor;
            NSLayoutConstraint centerAnchor;

            // Screen and status bar heights are truncated to whole points and only feed the inline
            // adaptive maximum height in the bottom branch.
            int screenHeight = (int)UIScreen.MainScreen.Bounds.Size.Height;
            int statusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Height;

            // The vertical constraint of an earlier load is dropped, since it may tie the banner to
            // the other edge; the branch below ties it anew to the parent's top or bottom.
            var earlierTopAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "topAnchor");
            if (earlierTopAnchor != null)
            {
                earlierTopAnchor.Active = false;
            }
          
            if (VirtualView.VerticalAlignment == MTAdmob.Google.MobileAds.Extra.MTBannerAlignment.Bottom)
            {
                var width = (int)VirtualView.AdWidth;
                var height = (int)VirtualView.AdHeight;

                // For a fixed size, a positive AdWidth or AdHeight wins over the size's own value;
                // e.g. AdWidth 0, AdHeight 60 and a 320x50 size give a 320x60 custom size.
                if (size != Plugin.CaltaFen.Extra.BannerAdType.AdaptiveBanner && size != Plugin.CaltaFen.Extra.BannerAdType.PortraitAnchoredAdaptiveBanner)
                {
                    width = width > 0 ? width : (int)size.Width;
                    height = height > 0 ? height : (int)size.Height;
                    var adSize = AdSizeCons.GetCustomAdSize(new CGSize(width, height));

                    PlatformView.AdSize = adSize;

                    // Constraints are looked up by Identifier so that repeated loads update one
                    // constraint instead of stacking new ones; the earlier top anchor was dropped
                    // above, so it is made anew.
                    topAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "topAnchor");
                    centerAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "centerAnchor");

                    // The bottom branch creates no centering constraint; it only resets one left
                    // by an earlier top-aligned load.
                    if (centerAnchor != null)
                    {
                        centerAnchor.Constant = 0;
                    }

                    // A constant of minus the height puts the banner's top that far above the
                    // parent's bottom; with height 60, the banner's bottom edge meets the parent's
                    // bottom edge.
                    if (topAnchor == null)
                    {
                        topAnchor = PlatformView.TopAnchor.ConstraintEqualTo(VirtualView.ParentView.BottomAnchor, -height);
                        topAnchor.Identifier = "topAnchor";
                        topAnchor.Active = true;
                    }
                    else
                    {
                        topAnchor.Constant = -height;
                    }


                }
                else
                {
                    nfloat windowWidth = UIScreen.MainScreen.Bounds.Width;
                    // The check reads VirtualView.AdSize, not the fallback size above; when
                    // IsAdaptiveBanner is set, screen height 844 and status bar 47 give a maximum
                    // height of 797.
                    nfloat maxHeight = VirtualView.AdSize.IsAdaptiveBanner ? (nfloat)(screenHeight - statusBarHeight) : (nfloat)screenHeight;

                    var adSize = BannerView.GetPortraitInlineAdaptiveBannerAdSize(maxWidth: windowWidth, maxHeight: maxHeight);
                    PlatformView.AdSize = adSize;

                    topAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "topAnchor");
                    centerAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "centerAnchor");

                    // The offset uses the height the SDK returned, not AdHeight, so the banner's
                    // bottom sits on the parent's bottom whatever height was chosen.
                    nfloat bottom = (nfloat)(adSize.Size.Height * 1);
                    if (centerAnchor != null)
                    {
                        centerAnchor.Constant = 0;
                    }

                    if (topAnchor == null)
                    {
                        topAnchor = PlatformView.TopAnchor.ConstraintEqualTo(VirtualView.ParentView.BottomAnchor, -bottom);
                        topAnchor.Identifier = "topAnchor";
                        topAnchor.Active = true;
                    }
                    else
                    {
                        topAnchor.Constant = -bottom;
                    }
                }


                // Align at the bottom
            }
            else
            {
                // Align at the top
                var width = (int)VirtualView.BannerLoadWidth;

                AdSize adSize;
                // As in the bottom branch, a positive setting wins over the size's own value, but
                // the width comes from BannerLoadWidth here.
                if (size != Plugin.CaltaFen.Extra.BannerAdType.AdaptiveBanner && size != Plugin.CaltaFen.Extra.BannerAdType.PortraitAnchoredAdaptiveBanner)
                {
                    var height = (int)VirtualView.AdHeight;

                    width = width > 0 ? width : (int)size.Width;
                    height = height > 0 ? height : (int)size.Height;
                    adSize = AdSizeCons.GetCustomAdSize(new CGSize(width, height));

                }
                else
                {
                    // With no BannerLoadWidth, the anchored adaptive size is requested at the full
                    // screen width.
                    if (width == 0)
                    {
                        width = (int)UIScreen.MainScreen.Bounds.Width;
                    }
                    adSize = AdSizeCons.GetPortraitAnchoredAdaptiveBannerAdSizeWithWidth((nfloat)width);
                }

                PlatformView.AdSize = adSize;

                topAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "topAnchor");
                centerAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "centerAnchor");

                // The banner's top edge sits on the parent's top.
                if (topAnchor == null)
                {
                    topAnchor = PlatformView.TopAnchor.ConstraintEqualTo(VirtualView.ParentView.TopAnchor);
                    topAnchor.Identifier = "topAnchor";
                    topAnchor.Active = true;
                }
                else
                {
                    topAnchor.Constant = 0;
                }
                // Only the top branch creates centerAnchor, which centres the banner horizontally
                // in the parent.
                if (centerAnchor == null)
                {
                    centerAnchor = PlatformView.CenterXAnchor.ConstraintEqualTo(VirtualView.ParentView.CenterXAnchor);
                    centerAnchor.Identifier = "centerAnchor";
                    centerAnchor.Active = true;

                }
                else
                {
                    centerAnchor.Constant = 0;
                }

            }
            Debug.WriteLine($"iOS Banner Load 3!!!");


            // Autoresizing-mask constraints are turned off so they don't clash with the anchors
            // set above.
            PlatformView.TranslatesAutoresizingMaskIntoConstraints = false;

            // The width constraint ties the banner's width to the parent's width and, like the
            // others, is found by Identifier, so repeated loads reuse it.
            var widthAnchor = VirtualView.ParentView.Constraints.FirstOrDefault(c => c.Identifier == "widthAnchor");
            if (widthAnchor == null)
            {
                widthAnchor = PlatformView.WidthAnchor.ConstraintEqualTo(VirtualView.ParentView.WidthAnchor, 1);
                widthAnchor.Identifier = "widthAnchor";
                widthAnchor.Active = true;
            }
            else
            {
                widthAnchor.Constant = 0;
            }

            // The layout pass applies the new constraints and ad size before the request goes out.
            VirtualView.ParentView.LayoutIfNeeded();


            Debug.WriteLine($"iOS Banner Load 4!!!");

            PlatformView.LoadRequest(request);

        }

        /// <summary>
        /// Removes the banner from its superview when there is one; any exception is caught and
        /// written to debug output rather than thrown.
        /// </summary>
        public void Destroy()
        {
            try
            {
                if (PlatformView != null)
                {
                    PlatformView.RemoveFromSuperview();
                }
                UnregisterEvents();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Ads Destroy ex:{ex.Message}");

            }

        }
    }
}
