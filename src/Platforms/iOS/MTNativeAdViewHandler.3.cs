/*
 * Maps the IMTNativeAdView virtual view to the SDK's NativeAdView on iOS. Connect and disconnect
 * only defer to the base handler, and ShowNativeAd has an empty body, so no native ad is loaded or
 * shown here.
 */
using CoreGraphics;
using Foundation;
using MTAdmob.Google.MobileAds;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;

using Plugin.CaltaFen;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTNativeAdViewHandler : ViewHandler<IMTNativeAdView, NativeAdView>, IMTNativeAdViewHandler
    {
        protected override void ConnectHandler(NativeAdView platformView)
        {
            base.ConnectHandler(platformView);
        }

        protected override void DisconnectHandler(NativeAdView platformView)
        {
            base.DisconnectHandler(platformView);
        }

        public void ShowNativeAd()
        {

        }
    }
}
