using CoreFoundation;
using Foundation;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using System;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    /// <summary>
    /// Keeps the native ad view's height in step with the MAUI view's size.
    /// </summary>
    class MTNativeAdViewHandler : ViewHandler<IMTNativeAdView, MT.GMA.iOS.GADNativeAdView>, IMTNativeAdViewHandler
    {
        protected override void ConnectHandler(MT.GMA.iOS.GADNativeAdView platformView)
        {
            base.ConnectHandler(platformView);

            // Re-apply height when the maui outer view changes size.
            VirtualView.SizeChanged += OnVirtualSizeChanged;

            // Now that we are connected to a window, apply native constraints.
            MeasureAndApplyHeight();
        }

        protected override void DisconnectHandler(MT.GMA.iOS.GADNativeAdView platformView)
        {
            // VirtualView may already be cleared, so the unsubscribe is guarded.
            if (VirtualView != null)
                VirtualView.SizeChanged -= OnVirtualSizeChanged;

            PlatformView?.Dispose();

            base.DisconnectHandler(platformView);
        }

        private void OnVirtualSizeChanged(object sender, EventArgs e)
        {
            MeasureAndApplyHeight();
        }

        public void ShowNativeAd()
        {
            // Measuring again after content is shown lets the height follow the ad's assets.
            MeasureAndApplyHeight();
        }

        private void MeasureAndApplyHeight()
        {
            // Without a virtual or platform view there is nothing to size.
            if (VirtualView == null || PlatformView == null)
                return;

            // Dispatch to the next runloop so UIKit has had a chance to settle
            // NSLayoutConstraints and assign us into a window before we measure.
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                // A failure is only logged, because an exception inside the main-queue block would
                // go unhandled.
                try
                {
                    PlatformView.UpdateHeight();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"[MTNativeAdViewHandler] height measure failed: {ex}");
                }
            });
        }
    }
}
