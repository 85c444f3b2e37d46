/*
 * Wraps a loaded GADAppOpenAd and makes the given AppOpenAdManager its delegate, so the ad's
 * callbacks go to that manager. The ad is presented from a view controller the caller supplies.
 */
using MT.GMA.iOS;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class MyAppOpenAd
    {
        public CaltaFen? CaltaFen;
        internal AppOpenAdManager? AdManager;
        private readonly GADAppOpenAd _ad;

        protected internal MyAppOpenAd(GADAppOpenAd ad, CaltaFen? caltaFen, AppOpenAdManager appOpenAdManager)
        {
            _ad = ad;
            _ad.Delegate = appOpenAdManager;
            CaltaFen = caltaFen;
            AdManager = appOpenAdManager;
        }

        public void PresentFromRootViewController(UIViewController? viewController)
        {
            _ad.Present(viewController);
        }
    }
}
