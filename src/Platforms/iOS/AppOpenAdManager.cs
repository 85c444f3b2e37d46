/*
 * Manages a single iOS app-open ad: ShowAdIfAvailable checks the enable flags, consent and whether
 * an ad is already showing, then either presents a cached, unexpired ad or calls LoadAd. A
 * successful load stores the ad with its load time and immediately tries ShowAds. ShowAds also
 * requires MinutesBetweenOpenAds to have passed since the last presentation. When a presentation
 * fails or is dismissed, the delegate callbacks clear the cached ad and start a new load, so the
 * cycle repeats. Each outcome is reported to the owning CaltaFen through its MOnAppOpen methods.
 */
using Foundation;
using MT.GMA.iOS;
using MT.UMP.iOS;
using Plugin.CaltaFen.Extra;
using UIKit;
using System;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class AppOpenAdManager : GADFullScreenContentDelegate
    {
        public bool IsLoadingAd;
        public bool IsShowingAd;

        /// <summary>
        /// Loaded ads expire after this interval. For example, an ad loaded at 10:00 is usable at
        /// 13:59 but not at 14:00, because the check is strictly less than 4 hours.
        /// </summary>
        private TimeSpan timeoutInterval = TimeSpan.FromHours(4);
        private DateTime _loadTime;
        /// <summary>
        /// Starts at default(DateTime), so the first throttle check sees a huge elapsed time and
        /// passes.
        /// </summary>
        private DateTime _lastShowAds;
        private readonly string _openAdsId;
        /// <summary>
        /// Only one ad is held at a time, and a new load replaces it.
        /// </summary>
        public MyAppOpenAd AppOpenAd;
        private readonly CaltaFen _caltaFen;

        /// <summary>
        /// Creates an instance of AppOpenManager.
        /// </summary>
        public AppOpenAdManager(CaltaFen caltaFen, string openAdsId)
        {
            _openAdsId = openAdsId;
            _caltaFen = caltaFen;
        }

        /// <summary>
        /// Shows the ad if available.
        /// </summary>
        public void ShowAdIfAvailable()
        {
            if (!_caltaFen.AreOpenAdsEnabled || !_caltaFen.IsEnabled) return;

            // Unless SkipConsent is set, ads are shown only when consent is Obtained or
            // NotRequired. Any other status, such as Unknown or Required, returns without loading.
            if(!CrossCaltaFen.Current.SkipConsent && UMPConsentInformation.SharedInstance.ConsentStatus != UMPConsentStatus.Obtained && UMPConsentInformation.SharedInstance.ConsentStatus != UMPConsentStatus.NotRequired)
                return;

            if (IsShowingAd) return;

            if (!IsAdAvailable())
            {
                LoadAd();
            }
            else
            {
                ShowAds();
            }
        }

        /// <summary>
        /// Load an app open ad.
        /// </summary>
        public void LoadAd()
        {
            if (!_caltaFen.AreOpenAdsEnabled || !_caltaFen.IsEnabled || _openAdsId is null)
                return;

            // The old ad is dropped before the request, so IsAdAvailable stays false until the
            // callback stores a new one.
            AppOpenAd = null;
            IsShowingAd = false;
            IsLoadingAd = true;
            
            var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);
            if (request != null)
            {
                GADAppOpenAd.Load(_openAdsId, request, delegate (GADAppOpenAd ad, NSError error)
                {
                    if (error != null)
                    {
                        IsLoadingAd = false;
                        AppOpenAd = null;
                        
                        _caltaFen.MOnAppOpenFailedToLoad(error);

                        return;
                    }

                    // A null ad without an error is still reported as a load failure, with an
                    // empty NSError so listeners always get an error object.
                    if (ad == null)
                    {
                        IsLoadingAd = false;
                        AppOpenAd = null;

                        _caltaFen.MOnAppOpenFailedToLoad(new NSError());

                        return;
                    }

                    // This manager is passed in so the wrapped ad can route its presentation
                    // events back here.
                    AppOpenAd = new MyAppOpenAd(ad, _caltaFen, this);
                    IsLoadingAd = false;
                    _loadTime = DateTime.Now;

                    _caltaFen.MOnAppOpenAdLoaded();

                    // The ad is shown as soon as it loads, subject to the throttle and expiry
                    // checks in ShowAds.
                    ShowAds();
                });
            }
        }

        private void ShowAds()
        {
            // If the last ad was shown fewer than MinutesBetweenOpenAds ago, the call returns and
            // the loaded ad stays cached for a later ShowAdIfAvailable.
            if (!_caltaFen.AreOpenAdsEnabled || !_caltaFen.IsEnabled || !CanShowANewOpenAd())
                return;

            if (AppOpenAd != null)
            {
                if (WasLoadTimeLessThanNHoursAgo(timeoutInterval.TotalHours))
                {
                    UIViewController presenter = _caltaFen.GetViewController();
                    // Without a view controller nothing is presented, and the ad is kept.
                    if(presenter != null)
                    {
                        AppOpenAd.PresentFromRootViewController(presenter);

                        IsShowingAd = true;
                        
                        _lastShowAds = DateTime.Now;
                    }
                }
            }
        }
        #region GADFullScreenContentDelegate
        public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad) => _caltaFen.MOnAppOpenOpened();
        #endregion

        public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
        {
            _caltaFen.MOnAppOpenFailedToShow(error);

            AppOpenAd = null;
            IsShowingAd = false;

            // Reloading here keeps an ad ready for the next ShowAdIfAvailable. Because
            // _lastShowAds was set at the last presentation, the load callback's ShowAds is
            // normally held back by the throttle.
            LoadAd();
        }

        public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
        {
            _caltaFen.MOnAppOpenClosed();

            AppOpenAd = null;
            IsShowingAd = false;

            LoadAd();
        }
        public override void AdDidRecordClick(GADFullScreenPresentingAd ad) => _caltaFen.MOnAppOpenClicked();
        public override void AdDidRecordImpression(GADFullScreenPresentingAd ad) => _caltaFen.MOnAppOpenImpression();

        /// <summary>
        /// The comparison is strict: with a setting of 5, the next ad may appear only once more
        /// than 5 minutes have elapsed.
        /// </summary>
        private bool CanShowANewOpenAd() => (DateTime.Now - _lastShowAds).TotalMinutes > _caltaFen.MinutesBetweenOpenAds;

        public bool IsAdAvailable() => AppOpenAd != null && WasLoadTimeLessThanNHoursAgo(timeoutInterval.TotalHours);

        private bool WasLoadTimeLessThanNHoursAgo(double numHours) => (DateTime.Now - _loadTime).TotalHours < numHours;
    }
}
