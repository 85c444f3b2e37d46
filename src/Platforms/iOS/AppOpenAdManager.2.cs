/*
 * Loads and presents app-open ads, and acts as their full-screen delegate. ShowAdIfAvailable is
 * the resume entry point. It presents the stored ad if none is showing, the ad is under four hours
 * old and it has not been presented yet; otherwise it asks LoadAd for a new one. LoadAd returns
 * early while a load is running or a fresh ad is held. The load callback stores the ad in
 * MTAdmob.OpenAd, records the load time and presents it at once if MTAdmob.ShouldShowAppOpenAd
 * allows. A failed presentation and a dismissal both clear MTAdmob.OpenAd, and a failure also
 * reloads at once.
 */
using Foundation;
using MT.Admob;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class AppOpenAdManager : FullScreenContentDelegate
{
    public bool IsLoadingAd = false;
    public bool IsShowingAd = false;

    private readonly string _openAdsId;
    private readonly CaltaFen _caltaFen;
    private DateTime _loadTime;
    /// <summary>
    /// True once the current ad has been presented, and reset only when a new ad arrives, so
    /// ShowAdIfAvailable never presents the same ad twice.
    /// </summary>
    private bool _isShown;

    public AppOpenAdManager(CaltaFen caltaFen, string openAdsId)
    {
        _caltaFen = caltaFen;
        _openAdsId = openAdsId;
        IsLoadingAd = false;
        IsShowingAd = false;
    }

    public void ShowAdIfAvailable()
    {
        // Only show ad if there is not already an app open ad currently showing
        // and an ad is available.
        if (!IsShowingAd && IsAdAvailable() && !_isShown)
        {
            ShowAds();
        }
        else
        {
            LoadAd();
        }
    }

    public void LoadAd()
    {
        if (IsLoadingAd || IsAdAvailable())
        {
            return;
        }

        
        // Load an ad.
        IsLoadingAd = true;
        Console.WriteLine($"{DateTime.Now.ToLongTimeString()}: Loading ad {DateTime.Now.ToLongTimeString()}");

        
        var request = Request.GetDefaultRequest();
        AppOpenAd.Load(_openAdsId, request, OnAppOpenAdLoaded);
    }

    

    private void ShowAds()
    {
        // After a consent reset nothing is presented and no reload is started.
        if (MTAdmob.UmpResetCalled)
            return;
        
        var viewController = Platform.GetCurrentViewController();
        if (viewController != null)
        {
            IsShowingAd = true;
            ((AppOpenAd)MTAdmob.OpenAd)?.Present(viewController);
            _isShown = true;
        }
        else
        {
            // With no view controller to present from, this falls back to a load, which returns at
            // once if the stored ad is still fresh.
            LoadAd();
        }
    }

    public override void DidPresentFullScreenContent (FullScreenPresentingAd ad)
    {
        // IsShowingAd is cleared as soon as the ad is on screen, not on dismissal, so _isShown is
        // what stops ShowAdIfAvailable from presenting it again.
        IsShowingAd = false;
        Console.WriteLine("App Open ad presented fullscreen content.");
    }

    /// <summary>
    /// A failed presentation drops the stored ad and triggers a new load.
    /// </summary>
    public override void DidFailToPresentFullScreenContent (FullScreenPresentingAd ad, NSError error)
    {
        IsShowingAd = false;
        Console.WriteLine($"ad failed To present full screen content with error {error.LocalizedDescription}.");
        MTAdmob.OpenAd = null;
        LoadAd();
    }

    public override void DidDismissFullScreenContent (FullScreenPresentingAd ad)
    {
        IsShowingAd = false;
        Console.WriteLine("App Open ad present finished.");
        // A shown ad is used up, so the next resume loads a new one.
        MTAdmob.OpenAd = null;
    }

    public override void DidRecordClick (FullScreenPresentingAd ad)
    {
        Console.WriteLine("Ad recorded a click.");
    }

    public override void DidRecordImpression (FullScreenPresentingAd ad)
    {
        Console.WriteLine("Ad recorded an impression.");
    }

    /// <summary>
    /// On a failed load (ad null) the flag is still set; the next ShowAdIfAvailable, on resume,
    /// loads again.
    /// </summary>
    private void OnAppOpenAdLoaded(AppOpenAd ad, NSError error)
    {
        IsLoadingAd = false;
        if (ad == null)
        {
            MTAdmob.IsAppOpenAdShown = true;
            return;
        }

        // If this check fails the ad is discarded without being stored, so IsAdAvailable stays
        // false and a later call loads again.
        if (MTAdmob.ShouldShowAppOpenAd())
        {
            _isShown = false;
            MTAdmob.IsAppOpenAdShown = true;
            MTAdmob.OpenAd = ad;
            ad.FullScreenContentDelegate = this;
            _loadTime = DateTime.UtcNow;
            Console.WriteLine("Loaded app open ad.");
            ShowAds();
        }
    }

    private bool IsAdAvailable()
    {
        // Example: an ad loaded 3.5 hours ago gives 3.5 < 4 and is available; at exactly 4 hours
        // it is not.
        return MTAdmob.OpenAd != null && WasLoadTimeLessThanNHoursAgo(4);
    }

    private bool WasLoadTimeLessThanNHoursAgo(int numHours)
    {
        TimeSpan dateDifference = DateTime.UtcNow - _loadTime;
        return dateDifference.TotalHours < numHours;
    }
}
