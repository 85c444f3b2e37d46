/*
 * Loads, stores and presents interstitial ads on iOS, keeping loaded ads in an AdsLoader under the
 * single key "default". LoadInterstitial starts an asynchronous load only when the plugin is
 * enabled and the loader reports room. InterstitialLoaded sets this object as the ad's delegate,
 * stores the ad and notifies the CaltaFen instance. ShowInterstitial takes one stored ad, presents
 * it if it can and then removes it. The delegate overrides pass full-screen lifecycle events back
 * to CaltaFen.
 */
#pragma warning disable IDE0130 // Namespace no coincide con la estructura de carpetas
using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class InterstitialService : GADFullScreenContentDelegate
{
    private CaltaFen _mTAdmobImplementation;
    private readonly AdsLoader<GADInterstitialAd> _mAdsLoader = new();

    public InterstitialService(CaltaFen mTAdmobImplementation)
    {
        _mTAdmobImplementation = mTAdmobImplementation;
    }

    public void EmptyAdList()
    {
        _mAdsLoader.EmptyList("default");
    }
    
	public void LoadInterstitial(string adUnit)
	{
		if (!CrossCaltaFen.Current.IsEnabled) { return; }

		if (_mAdsLoader.CanLoadAds("default"))
		{
			// If GetRequest returns null, no load starts and no failure callback is raised.
			var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);
			if (request != null)
			{
				GADInterstitialAd.Load(adUnit, request, InterstitialLoaded);
			}
		}
	}

    private void InterstitialLoaded(
        GADInterstitialAd? interstitialAd, 
        NSError? error)
    {
        // Capacity is checked again because several loads can be in flight at once; an ad that
        // arrives while CanLoadAds is false is dropped with no event raised.
        if (!_mAdsLoader.CanLoadAds("default"))
        {
            return;
        }

        if (error == null && interstitialAd != null)
        {
            // Registering this object routes the ad's presentation, click and impression events to
            // the overrides below.
            interstitialAd.Delegate = this;

            var ad = new MyAd<GADInterstitialAd>(interstitialAd);
            _mAdsLoader.AddMyAd(ad, "default");

            _mTAdmobImplementation.MOnInterstitialLoaded();
        }
        else
        {
            // If the SDK reports no error but also returns no ad, a new NSError is passed so the
            // failure callback still receives a non-null value.
            _mTAdmobImplementation.MOnInterstitialFailedToLoad(error ?? new NSError());
        }
    }

    internal bool IsLoaded()
    {
        return _mAdsLoader.IsAdLoaded("default");
    }

    public void ShowInterstitial()
    {
        if (!CrossCaltaFen.Current.IsEnabled) { return; }

        if (_mAdsLoader.IsAdLoaded("default"))
        {
            var ad = _mAdsLoader.GetAd("default");
            if (ad == null)
            {
                if (CrossCaltaFen.Current.DebugMode) { Console.WriteLine("Interstitial not loaded"); }
                return;
            }
            var canPresent = ad.MyAdvert.CanPresent(_mTAdmobImplementation.GetViewController(),out var presentError)  ;
            if (presentError != null && CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine($"CanPresentFromRootViewController error: {presentError.LocalizedDescription}");
            }

            if (canPresent)
            {
                var vc = _mTAdmobImplementation.GetViewController();
                ad.MyAdvert.Present(vc);
            }
            // The ad is removed even when canPresent is false, so an ad that cannot be shown is
            // not tried again and a new load is needed.
            _mAdsLoader.RemoveAd(ad, "default");
        }
        else
        {
            if (CrossCaltaFen.Current.DebugMode) { Console.WriteLine("Interstitial not loaded"); }
        }
    }

    public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnInterstitialOpened();
    }
    public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad,NSError error)
    {
        _mTAdmobImplementation.MOnInterstitialFailedToShow(error);
    }

    public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnInterstitialClosed();
    }
    public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnInterstitialClicked();
    }
    public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnInterstitialImpression();
    }
    
    internal int GetNumberOfInterstitialsLoaded()
    {
        return _mAdsLoader.GetLoadedAds("default");
    }

}
