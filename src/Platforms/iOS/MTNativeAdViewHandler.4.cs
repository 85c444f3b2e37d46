/*
 * Fills a native ad view with the first ad cached by NativeAdManager when the view connects.
 * ShowNativeAd only presents after Admob is initialised, while the view shows ads, and unless
 * remove-ads is both requested and subscribed. MTAdmob.NativeLoaded ends true only when an ad is
 * placed, and the view then raises its native-ad-loaded event with the ad's response id.
 */
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using MT.Admob;
using Plugin.CaltaFen.Extensions;

namespace Plugin.CaltaFen.Platforms.iOS;

internal partial class MTNativeAdViewHandler : ViewHandler<IMTNativeAdView, NativeAdView>, IMTNativeAdViewHandler
{
    protected override void ConnectHandler(NativeAdView platformView)
    {
        base.ConnectHandler(platformView);
        ShowNativeAd();
    }

    protected override void DisconnectHandler(NativeAdView platformView)
    {
        // The base disconnect runs only while both the virtual and platform views are still
        // attached.
        if (VirtualView != null && PlatformView != null)
        {
            base.DisconnectHandler(platformView);
        }
    }

    public void ShowNativeAd()
    {
        MTAdmob.NativeLoaded = false;
        if (MTAdmob.IsAdmobInitialised && VirtualView.ShowAds && (VirtualView.RemoveAds == false || MTAdmob.SubscribedtoRemoveAdsProduct == false))
        {
            if (NativeAdManager.NativeAds == null || NativeAdManager.NativeAds?.FirstOrDefault() == null)
            {
                MTAdmob.NativeLoaded = false;
            }
            else
            {
                MTAdmob.NativeLoaded = true;
                PlatformView.NativeAd = NativeAdManager.NativeAds.FirstOrDefault()?.NativeAd; 
                VirtualView?.OnNativeAdLoaded(new OnLoadEventArgs { ResponseId = PlatformView.NativeAd.ResponseInfo?.ResponseId });
            }
        }
        else
        {
            MTAdmob.NativeLoaded = false;
        }
    }
}
