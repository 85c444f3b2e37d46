/*
 * Loads, pools and shows interstitial ads on iOS through the Google Mobile Ads SDK, keeping every
 * ad under the single key "default" in an AdsLoader. LoadInterstitial starts an asynchronous load,
 * and InterstitialLoaded, as its callback, stores the ad, makes this object its delegate and
 * reports success or failure to the owning CaltaFen instance. ShowInterstitial takes the pooled
 * ad, presents it from the owner's view controller when the SDK allows it, and then drops it from
 * the pool. The delegate overrides forward opening, dismissal, click and impression events to the
 * same owner.
 */
using MT.GMA.iOS;
using Foundation;
using Plugin.CaltaFen.Extra;
using System;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class AdMInterstitialService : GADFullScreenContentDelegate
    {
        private CaltaFen _mTAdmobImplementation;
        private readonly AdsLoader<GADInterstitialAd> _mAdsLoader = new();

        public AdMInterstitialService(CaltaFen mTAdmobImplementation)
        {
            _mTAdmobImplementation = mTAdmobImplementation;
        }

        public void EmptyAdList()
        {
            _mAdsLoader.EmptyList("default");
        }

        public void LoadInterstitial(string adUnit)
        {
            // While the plugin is disabled nothing is requested, and no loaded or failed event is
            // raised.
            if (!CrossCaltaFen.Current.IsEnabled)
            {
                return;
            }

            if (_mAdsLoader.CanLoadAds("default"))
            {
                var request = CaltaFen.GetAdMRequest(CollapsibleBannerMode.None);
                // A null request means no load starts and no failure event is raised.
                if (request != null)
                {
                    GADInterstitialAd.Load(adUnit, request, InterstitialLoaded);
                }
            }
        }

        private void InterstitialLoaded(GADInterstitialAd interstitialAd, NSError error)
        {
            // The check is repeated in the callback, so a load that completes once the loader no
            // longer accepts ads is dropped without raising either event.
            if (_mAdsLoader.CanLoadAds("default"))
            {
                if (error == null && interstitialAd != null)
                {
                    // Setting the delegate routes this ad's full-screen events to the overrides
                    // below.
                    interstitialAd.Delegate = this;
                    var ad = new MyAd<GADInterstitialAd>(interstitialAd);
                    _mAdsLoader.AddMyAd(ad, "default");
                    _mTAdmobImplementation.MOnInterstitialLoaded();
                }
                else
                {
                    // If the SDK returns no ad and no error, an empty NSError is passed, so the
                    // failure handler never receives null.
                    _mTAdmobImplementation.MOnInterstitialFailedToLoad(error ?? new NSError());
                }
            }
        }

        internal bool IsLoaded()
        {
            return _mAdsLoader.IsAdLoaded("default");
        }

        public void ShowInterstitial()
        {
            if (!CrossCaltaFen.Current.IsEnabled)
            {
                return;
            }

            if (_mAdsLoader.IsAdLoaded("default"))
            {
                var ad = _mAdsLoader.GetAd("default");
                if (ad == null)
                {
                    if (CrossCaltaFen.Current.DebugMode)
                    {
                        Console.WriteLine("Interstitial not loaded");
                    }
                    return;
                }

                bool canPresent = ad.MyAdvert.CanPresent(
                    _mTAdmobImplementation.GetViewController(),
                    out NSError error);

                // The error is only logged; canPresent alone decides whether the ad is shown.
                if (error is not null && CrossCaltaFen.Current.DebugMode)
                {
                    Console.WriteLine("CanPresentFromRootViewController error: " + error.LocalizedDescription);
                }

                if (canPresent)
                {
                    UIViewController vController = _mTAdmobImplementation.GetViewController();
                    ad.MyAdvert.Present(vController);
                }

                // The ad leaves the pool whether or not it was presented, so each loaded ad gets a
                // single show attempt.
                _mAdsLoader.RemoveAd(ad, "default");
            }
            else
            {
                if (CrossCaltaFen.Current.DebugMode)
                {
                    Console.WriteLine("Interstitial not loaded");
                }
            }
        }

        public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
        {
            _mTAdmobImplementation.MOnInterstitialOpened();
        }

        public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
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
            // Reports the loader's count for the "default" key, the only key this class uses.
            int numberOfAdsLoaded = _mAdsLoader.GetLoadedAds("default");
            return numberOfAdsLoaded;
        }
    }
}
