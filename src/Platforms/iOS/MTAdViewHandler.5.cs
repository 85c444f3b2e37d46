/*
 * Binds a native banner view to the MAUI ad view and requests banner ads. Connecting subscribes to
 * the virtual view's consent-updated and ads-initialised events and to the banner's received and
 * failed events, then loads at once. Each of those two virtual-view events triggers another load,
 * and disconnecting unsubscribes all four handlers. LoadAd sends a request only when the view
 * shows ads, MTAdmob.SubscribedtoRemoveAdsProduct is false and MTAdmob.RemoveAds is true. It keeps
 * VirtualView.IsBannerAdLoaded and MTAdmob.BannerLoaded in step with the outcome.
 */
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using MT.Admob;
using Plugin.CaltaFen.Extensions;

namespace Plugin.CaltaFen.Platforms.iOS;

using Plugin.CaltaFen.Extra;

internal partial class MTAdViewHandler : ViewHandler<IMTAdView, BannerView>, IMTAdViewHandler
{
    private void Current_OnConsentInfoUpdateSuccess(object sender, EventArgs e)
    {
        LoadAd();
    }
  
    private void Current_OnMobileAdsInitialized(object sender, EventArgs e)
    {
        LoadAd();
    }

	protected override void ConnectHandler(BannerView platformView)
	{
		base.ConnectHandler(platformView);
		RegisterEvents();

		 LoadAd();
	}

    protected override void DisconnectHandler(BannerView platformView)
    {
        UnregisterEvents();
       
        base.DisconnectHandler(platformView);
    }

    private void RegisterEvents()
    {
        // Removing the handlers first means a repeated registration never attaches a handler
        // twice, since removing one that is not attached does nothing.
        UnregisterEvents();
        VirtualView.OnConsentInfoUpdated += Current_OnConsentInfoUpdateSuccess;
        VirtualView.OnAdmobInitialised += Current_OnMobileAdsInitialized;

        // Set the delegate
        PlatformView.AdReceived += _adView_AdReceived;
        PlatformView.ReceiveAdFailed += _adView_ReceiveAdFailed;
    }

    private void UnregisterEvents()
    {
        VirtualView.OnConsentInfoUpdated -= Current_OnConsentInfoUpdateSuccess;
        VirtualView.OnAdmobInitialised -= Current_OnMobileAdsInitialized;

        PlatformView.AdReceived -= _adView_AdReceived;
        PlatformView.ReceiveAdFailed -= _adView_ReceiveAdFailed;
    }

    private void _adView_AdReceived(object sender, EventArgs e)
    {
        MTAdmob.BannerLoaded = true;
        PlatformView.Hidden = false;
        VirtualView?.OnAdLoaded(new OnLoadEventArgs { ResponseId = PlatformView?.ResponseInfo?.ResponseId });
    }

    private void _adView_ReceiveAdFailed(object sender, BannerViewErrorEventArgs e)
    {
        Console.WriteLine($"Failed ad: {e.P1.LocalizedDescription}");
            PlatformView.Hidden = false;
       Console.WriteLine($"Failed ad: {e.P1.LocalizedDescription}");
        // LoadAd marked the banner loaded when it sent the request; the failure takes that back.
        MTAdmob.BannerLoaded = false;
        VirtualView.IsBannerAdLoaded = false;
        VirtualView?.OnAdFailedToLoad(new MTAdmobErrorOccurredEventArgs()
        {
            ErrorCode = (int)e.P1.Code,
            Message = e.P1.Description
        });
    }
    

    public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
    {
	    try
	    {
	        if (VirtualView.ShowAds && !MTAdmob.SubscribedtoRemoveAdsProduct && MTAdmob.RemoveAds)
	        {
                // The root view controller is refreshed on every load, so the banner uses whatever
                // controller is current at that moment.
                PlatformView.RootViewController = Platform.GetCurrentViewController();
                PlatformView.AdUnitId = VirtualView.AdsId;
	            PlatformView.LoadRequest(Request.GetDefaultRequest());
	            // Marked loaded as soon as the request is sent; _adView_AdReceived sets
	            // BannerLoaded again on arrival, and _adView_ReceiveAdFailed clears both.
	            VirtualView.IsBannerAdLoaded = true;
	            MTAdmob.BannerLoaded = true;
	        }
	        else
	        {
	            VirtualView.IsBannerAdLoaded = false;
	            MTAdmob.BannerLoaded = false;
	        }
	    }
	    catch (Exception ex)
	    {
	        // Exceptions are only written to the console; any flags not yet set by the failing
	        // call keep their earlier values.
	        Console.WriteLine($"Error Occured: {ex.Message}");
	    }
    }

    public void Destroy()
    {
        // Only disposes the native banner; event handlers are detached separately in
        // DisconnectHandler.
        PlatformView?.Dispose();
    }
}
