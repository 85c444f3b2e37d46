/*
 * Keeps a process-wide list of loaded native ads together with their local load times. LoadAd
 * builds a loader for one native ad on the current window's root controller and makes this object
 * its delegate. A received ad is appended to the list, and either outcome sets
 * MTAdmob.NativeLoaded and calls MTAdmob.NativeCallback. The destroy methods dispose of ads and
 * remove them from the list, either all of them or those past a given age.
 */
using MT.Admob;
using Foundation;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class MyNativeAd
{
    public NativeAd NativeAd;
    public DateTime LoadTime;

    public MyNativeAd(NativeAd nAd)
    {
        NativeAd = nAd;
        LoadTime = DateTime.Now;
    }
}

internal class NativeAdManager : NSObject, INativeAdLoaderDelegate
{
    /// <summary>
    /// Static, so every manager instance and the native view handler share this one list.
    /// </summary>
    internal static List<MyNativeAd> NativeAds = new List<MyNativeAd>();
    private readonly CaltaFen _caltaFen;
    private readonly string _nativeAdsId;
    private AdLoader _adLoader;

    public NativeAdManager(CaltaFen caltaFen, string nativeAdsId = null)
    {
        _caltaFen = caltaFen;
        _nativeAdsId = nativeAdsId ?? "ca-app-pub-3940256099942544/3986624511";
    }

    public void DestroyAllAds()
    {
        // Iterates over a copy because Remove changes the list during the loop.
        foreach (var nAd in NativeAds.ToList())
        {
            nAd.NativeAd.Dispose();
            NativeAds.Remove(nAd);
        }
    }

    public void DestroyExpiredAds(double hours = 1)
    {
        // Removes ads the given hours old or more; example: with one hour, loaded at 09:00, removed
        // by a call at 10:00 or later.
        foreach (var nAd in NativeAds.Where(x => (DateTime.Now - x.LoadTime).TotalHours >= hours).ToList())
        {
            nAd.NativeAd.Dispose();
            NativeAds.Remove(nAd);
        }
    }

    public void LoadAd()
    {
        // Replaces any previous loader, so only the newest one is kept in the field.
        _adLoader = new AdLoader(_nativeAdsId,
            Platform.GetCurrentWindow().RootViewController,
            new[]
            {
                AdLoaderAdType.Native
            },
            null
        )
        {
            Delegate = this
        };
        _adLoader.LoadRequest(Request.GetDefaultRequest());
    }

    public void DidFailToReceiveAd(AdLoader adLoader, NSError error)
    {
        OnNativeAdLoadFinished();
    }

    public void DidReceiveNativeAd(AdLoader adLoader, NativeAd nativeAd)
    {
        NativeAds.Add(new MyNativeAd(nativeAd));
        OnNativeAdLoadFinished();
    }

    private void OnNativeAdLoadFinished()
    {
        MTAdmob.NativeLoaded = true;
        MTAdmob.NativeCallback();
    }
}
