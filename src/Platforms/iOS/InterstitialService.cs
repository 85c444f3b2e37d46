/*
 * Loads and presents interstitial ads on iOS through an AdsLoader queue that always uses the key
 * "default". LoadInterstitial sends a request only when the loader reports room for another ad.
 * The completion callback checks again, then attaches this service as the delegate and a
 * paid-event handler, queues the ad and notifies CaltaFen. ShowInterstitial takes a queued ad,
 * removes it from the queue and presents it on the current view controller. The delegate overrides
 * forward presentation events to the matching MOnInterstitial methods.
 */
using Foundation;
using UIKit;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using System;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class InterstitialService(CaltaFen mTAdmobImplementation) : GADFullScreenContentDelegate
    {
        private CaltaFen _mTAdmobImplementation = mTAdmobImplementation;

        /// <summary>
        /// Holds the queued interstitials. Every call in this class uses the single key "default".
        /// </summary>
        private readonly AdsLoader<GADInterstitialAd> _mAdsLoader = new();

        public void EmptyAdList() => _mAdsLoader.EmptyList("default");

        public void LoadInterstitial(string adUnit)
        {
            if(!CrossCaltaFen.Current.IsEnabled) return;

            // No request is sent unless the loader reports that it can accept another ad under
            // "default".
            if (_mAdsLoader.CanLoadAds("default"))
            {
                var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);
                if (request != null)
                    GADInterstitialAd.Load(adUnit, request, InterstitialLoaded);
            }
        }
        private void InterstitialLoaded(GADInterstitialAd interstitialAd, NSError error)
        {
            // The check is repeated because other loads may have filled the queue while this
            // request was pending. In that case both the ad and any error are dropped without
            // notifying CaltaFen.
            if (_mAdsLoader.CanLoadAds("default"))
            {
                if(error == null && interstitialAd != null)
                {
                    // Presentation callbacks for this ad reach the overrides below.
                    interstitialAd.Delegate = this;

                    // The response info is read through a lambda, so the handler gets it from the
                    // ad whenever a paid event is raised.
                    interstitialAd.PaidEventHandler = MTPaidEvents.Create(_mTAdmobImplementation, MTAdFormat.Interstitial,
                        interstitialAd.AdUnitID, () => interstitialAd.ResponseInfo);
                    var myInterstitial = new MyAd<GADInterstitialAd>(interstitialAd);

                    _mAdsLoader.AddMyAd(myInterstitial, "default");

                    _mTAdmobImplementation.MOnInterstitialLoaded();

                    return;
                }

                // A success with a null ad also lands here, reported with an empty NSError.
                _mTAdmobImplementation.MOnInterstitialFailedToLoad(error ?? new NSError());
            }
        }

        internal bool IsLoaded() => _mAdsLoader.IsAdLoaded("default");

        public void ShowInterstitial()
        {
            if(!CrossCaltaFen.Current.IsEnabled) return;

            if (_mAdsLoader.IsAdLoaded("default"))
            {
                var interstitial = _mAdsLoader.GetAd("default");
                if (interstitial is null)
                {
                    if (CrossCaltaFen.Current.DebugMode)
                        Console.WriteLine("Interstitial not loaded");

                    return;
                }

                var rootViewController = _mTAdmobImplementation.GetViewController();

                if(rootViewController == null)
                {
                    if (CrossCaltaFen.Current.DebugMode)
                        Console.WriteLine("No view controller available to present the ad");
                    return;
                }

                // The ad is taken out of the queue before CanPresent is checked, so an ad that
                // cannot be presented is discarded rather than retried.
                _mAdsLoader.RemoveAd(interstitial, "default");
                
                if (interstitial.MyAdvert.CanPresent(rootViewController, out NSError error))
                {
                    interstitial.MyAdvert.Present(rootViewController);
                }
                else
                    _mTAdmobImplementation.MOnInterstitialFailedToShow(error ?? new NSError());
            }
            else
            {
                if (CrossCaltaFen.Current.DebugMode)
                    Console.WriteLine("Interstitial not loaded");
            }
        }

        #region IFullScreenContentDelegate
        public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad) => _mTAdmobImplementation.MOnInterstitialOpened();

        public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error) => _mTAdmobImplementation.MOnInterstitialFailedToShow(error);

        public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad) => _mTAdmobImplementation.MOnInterstitialClosed();

        public override void AdDidRecordClick(GADFullScreenPresentingAd ad) => _mTAdmobImplementation.MOnInterstitialClicked();

        public override void AdDidRecordImpression(GADFullScreenPresentingAd ad) => _mTAdmobImplementation.MOnInterstitialImpression();

        #endregion

        /// <summary>
        /// Returns the loader's count for the "default" key, as reported by GetLoadedAds.
        /// </summary>
        internal int GetNumberOfInterstitialsLoaded() => _mAdsLoader.GetLoadedAds("default");
    }
}
