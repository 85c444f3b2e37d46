/*
 * Native ad loader delegate whose receive and failure callbacks are empty, so no ad is stored.
 */
using MT.Admob;
using MT.Admob.UMP;
using Foundation;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class MyAdLoaderDelegate : NSObject, INativeAdLoaderDelegate
{
    public void DidFailToReceiveAd (AdLoader adLoader, NSError error)
    {
        
    }

    public void DidReceiveNativeAd (AdLoader adLoader, NativeAd nativeAd)
    {
        
    }
}
