/*
 * Loads native ads through an AdLoader that reports back to this object as its delegate, and keeps
 * each received ad with its load time in a static list. LoadAd starts a request on the main
 * thread, DidReceiveNativeAd appends the result, GetNativeAd hands ads out oldest first, and the
 * Destroy methods dispose ads that are left or stale.
 */
using CoreGraphics;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class NativeAdManager : NativeAdLoaderDelegate
{
    private readonly CaltaFen _caltaFen;
    private readonly string? _nativeAdsId;
    private AdLoader? _adLoader;

    /// <summary>
    /// Static, so ads loaded by any manager instance share one queue: entries are appended at the
    /// end and taken from index 0.
    /// </summary>
    internal static List<MyNativeAd> NativeAds = new();

    public NativeAdManager(CaltaFen caltaFen, string? nativeAdsId = null)
    {
        _caltaFen = caltaFen;
        _nativeAdsId = nativeAdsId;
    }

    /// <summary>
    /// The ad is removed from the list before it is returned, so the Destroy methods will no longer
    /// dispose it; returns null when the list is empty.
    /// </summary>
    public static NativeAd? GetNativeAd()
    {
        if (NativeAds.Count > 0)
        {
            var myNativeAd = NativeAds[0];
            var nativeAd = myNativeAd.NativeAd;
            NativeAds.RemoveAt(0);
            return nativeAd;
        }
        return null;
    }

    public void DestroyAllAds()
    {
        while (NativeAds.Count > 0)
        {
            NativeAds[0].NativeAd.Dispose();
            NativeAds.RemoveAt(0);
        }
    }

    public void DestroyExpiredAds()
    {
        for (var index = 0; index < NativeAds.Count; index++)
        {
            // An ad loaded at 10:00 is disposed once the clock passes 11:00; the index-- below
            // keeps the loop from skipping the element that shifts into the removed slot.
            if (!(NativeAds[index].LoadTime.AddMinutes(60) < DateTime.Now)) continue;
            NativeAds[index].NativeAd.Dispose();
            NativeAds.RemoveAt(index);
            index--;
        }
    }

    public void LoadAd()
    {
        // A load still in progress is left to finish rather than replaced; when GetLoader returns
        // null because there is no ad unit id, the ?. skips LoadRequest.
        if (_adLoader is { IsLoading: true })
            return;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _adLoader = GetLoader();
            var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);
            if (request != null)
                _adLoader?.LoadRequest(request);
        });
    }

    public AdLoader? GetLoader()
    {
        if (_nativeAdsId == null)
            return null;
        return new AdLoader(_nativeAdsId, _caltaFen.GetViewController(), [AdLoadAdTypeConstants.Native], (GADAdLoaderOptions[]?)null)
        {
            Delegate = this
        };
    }

    public override void DidFailToReceiveAd(AdLoader adLoader, NSError error)
    {
        _caltaFen.MOnNativeAdFailedToLoad(error);
    }

    public override void DidReceiveNativeAd(AdLoader adLoader, NativeAd nativeAd)
    {
        _caltaFen.MOnNativeAdLoaded();

        if (adLoader.IsLoading)
        {
            NativeAds.Add(new MyNativeAd(nativeAd, _caltaFen));
        }
        else
        {
            NativeAds.Add(new MyNativeAd(nativeAd, _caltaFen));
        }
    }
}
