using MT.GMA.iOS;

namespace Plugin.CaltaFen.Platforms.iOS
{
    /// <summary>
    /// Holds a loaded native ad and relays its delegate callbacks to CaltaFen.
    /// </summary>
    internal class MyNativeAd : GADNativeAdDelegate
    {
        public readonly NativeAd NativeAd;
        private readonly CaltaFen? _caltaFen;

        public DateTime LoadTime;

        public MyNativeAd(NativeAd nAd, CaltaFen? caltaFen)
        {
            NativeAd = nAd;
            _caltaFen = caltaFen;
            // Local clock time of wrapping, for callers that need to judge the ad's age.
            LoadTime = DateTime.Now;
            // Registering in the constructor means events from the ad's first display reach this
            // object.
            NativeAd.Delegate = this;
        }

        public override void
            DidRecordImpression(NativeAd nativeAd)
        {
            // These callbacks dereference _caltaFen, so it must be non-null when the wrapped ad
            // can raise events.
            _caltaFen.MOnNativeAdImpression();
        }

        public override void DidRecordClick(NativeAd nativeAd)
        {
            _caltaFen.MOnNativeAdClicked();
        }

        public override void DidRecordSwipeGestureClick(NativeAd nativeAd)
        {
        }

        public override void WillPresentScreen(NativeAd nativeAd)
        {
            // A click reports clicked; opening is reported once, when the screen is presented.
            _caltaFen.MOnNativeAdOpened();
        }

        public override void WillDismissScreen(NativeAd nativeAd)
        {
        }

        public override void DidDismissScreen(NativeAd nativeAd)
        {
            // Closing is reported once per dismissal, when it has finished.
            _caltaFen.MOnNativeAdClosed();
        }
    }
}
