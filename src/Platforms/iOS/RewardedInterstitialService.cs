/*
 * Loads rewarded interstitial ads into named queues held by an AdsLoader, shows them from those
 * queues, and relays load, show, reward, impression and click events to the CaltaFen instance.
 * Loading is skipped when the plugin is disabled or the queue refuses more ads, and the load
 * callback checks the queue again before storing the ad. Each stored ad gets this object as its
 * full-screen delegate and a paid event handler, so its presentation events arrive in the
 * overrides below. Showing takes an ad out of its queue before presenting it, and keeps it in
 * _currentAd until its reward is reported.
 */
using System;
using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class RewardedInterstitialService : GADFullScreenContentDelegate
    {
        readonly CaltaFen _mTAdmobImplementation;
        /// <summary>
        /// One loader holds every queue; the queueId passed to each method picks the queue, and it
        /// defaults to "default".
        /// </summary>
        readonly AdsLoader<GADRewardedInterstitialAd> _mAdsLoader = new AdsLoader<GADRewardedInterstitialAd>();

        public
        RewardedInterstitialService(CaltaFen mTAdmobImplementation)
        {
            _mTAdmobImplementation = mTAdmobImplementation;
        }

        public void EmptyRewardedInterstitialAdsList(string queueId = "default")
        {
            _mAdsLoader.EmptyList(queueId);
        }

        /// <summary>
        /// Holds the ad being presented so the reward callback can read its reward; it is cleared
        /// only after a reward is reported.
        /// </summary>
        GADRewardedInterstitialAd? _currentAd;

        public void LoadRewardedInterstitial(string adUnit, MTRewardedAdOptions? options = null, string queueId = "default")
        {
            if (!CrossCaltaFen.Current.IsEnabled)
            {
                return;
            }
            // When the queue cannot take more ads, no request is made and no failure event is
            // raised.
            if (_mAdsLoader.CanLoadAds(queueId))
            {
                var request = CaltaFen.GetRequest();
                if (request != null)
                {
                    GADRewardedInterstitialAd.Load(adUnit, request, (rewardedInterstitialAd, error) =>
                    {
                        RewardedInterstitialLoaded(rewardedInterstitialAd, error, queueId, options);
                    });
                }
            }
        }

        void RewardedInterstitialLoaded(GADRewardedInterstitialAd? rewardedInterstitialAd, NSError? error, string queueId, MTRewardedAdOptions? options)
        {
            if (!_mAdsLoader.CanLoadAds(queueId))
            {
                return;
                //this is because if we load manual & empty queue. The ad we loaded will try to be added to queue we dont want to add to if we just loaded and emptied
            }
            if (error == null && rewardedInterstitialAd != null)
            {
                // With options, the user id and custom data travel as server-side verification
                // settings, which are set before the ad is queued.
                if (options != null)
                {
                    var ssv = new GADServerSideVerificationOptions();
                    ssv.UserIdentifier = options.UserId;
                    ssv.CustomRewardText = options.CustomData;
                    rewardedInterstitialAd.ServerSideVerificationOptions = ssv;
                }
                // Pointing the ad's delegate here is what makes the full-screen overrides below
                // fire for it.
                rewardedInterstitialAd.Delegate = this;

                rewardedInterstitialAd.PaidEventHandler = MTPaidEvents.Create(_mTAdmobImplementation, MTAdFormat.RewardedInterstitial, rewardedInterstitialAd.AdUnitID, ()=> rewardedInterstitialAd.ResponseInfo);

                var myAd = new MyAd<GADRewardedInterstitialAd>(rewardedInterstitialAd);
                _mAdsLoader.AddMyAd(myAd, queueId);

                _mTAdmobImplementation.MOnRewardLoaded();

                return;
            }

            // A callback with neither an ad nor an error raises no event.
            if (error != null)
            {
                _mTAdmobImplementation.MOnRewardFailedToLoad(new() { ErrorCode = (int)error.Code, ErrorMessage = error.Description, ErrorDomain = error.Domain });
            }
        }

        public bool IsRewardedInterstitialLoaded(string queueId = "default")
        {
            
            return _mAdsLoader.IsAdLoaded(queueId);
        }

        public void ShowRewardedInterstitial(string queueId = "default")
        {
            try
            {
                if (!CrossCaltaFen.Current.IsEnabled)
                {
                    return;
                }
                if (_mAdsLoader.IsAdLoaded(queueId))
                {
                    // IsAdLoaded and GetAd are separate calls, so the result of GetAd is still
                    // checked for null.
                    var myAd = _mAdsLoader.GetAd(queueId);
                    if (myAd == null)
                    {
                        return;
                    }

                    var viewController = _mTAdmobImplementation.GetViewController();
                    if (viewController == null)
                    {
                        if (CrossCaltaFen.Current.DebugMode)
                        {
                            Console.WriteLine("No view controller available to present the ad");
                        }
                        return;
                    }
                    // Removal happens before the CanPresent check, so an ad that cannot be
                    // presented is dropped from the queue rather than kept for a later try.
                    _mAdsLoader.RemoveAd(myAd, queueId);
                    if (myAd.MyAdvert.CanPresent(viewController, out var error))
                    {
                        _currentAd = myAd.MyAdvert;
                        myAd.MyAdvert.Present(viewController,
                        () =>
                        {
                            // The reward is reported only if the ad exposes a reward when this
                            // callback runs; otherwise _currentAd keeps pointing at this ad until
                            // the next successful show replaces it.
                            if (_currentAd != null && _currentAd.AdReward != null)
                            {
                                _mTAdmobImplementation.MOnUserEarnedReward(new()
                                {
                                    RewardAmount = (int)_currentAd.AdReward.Amount,
                                    RewardType = _currentAd.AdReward.Type
                                });
                                _currentAd = null;
                            }
                        });
                    }
                    else
                    {
                        // CanPresent may give no error object, so each field is read with ?. and
                        // may be null.
                        _mTAdmobImplementation.MOnRewardFailedToShow(new()
                        {
                            ErrorCode = (int?)error?.Code,
                            ErrorDomain = error?.Domain,
                            ErrorMessage = error?.LocalizedDescription
                        });
                    }
                }
                else
                {
                    if (CrossCaltaFen.Current.DebugMode)
                    {
                        Console.WriteLine("Rewarded not loaded");
                    }
                }
            }
            catch (Exception)
            {
                //Do not ever trace or log after exiting the application, Will eventually crash and generate report!!!
                //Ignore all exceptions
            }
        }

        public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine("WillPresentFullScreenContent");
            }
            _mTAdmobImplementation.MOnRewardOpened();
        }
        public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine("DidFailToPresentFullScreenContent");
            }
            // A failure after Present was called goes out through the same failure event as a
            // failed CanPresent check.
            _mTAdmobImplementation.MOnRewardFailedToShow(new(){ ErrorCode=(int)error.Code, ErrorDomain= error.Domain, ErrorMessage=error.LocalizedDescription});
        }
        public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine("DidDismissFullScreenContent");
            }
            // Fires for any ad whose delegate is this object, whichever queue it came from.
            _mTAdmobImplementation.MOnRewardClosed();
        }
        public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine("DidRecordImpression");
            }
            _mTAdmobImplementation.MOnRewardImpression();
        }

        public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                Console.WriteLine("DidRecordClick");
            }
            _mTAdmobImplementation.MOnRewardedClicked();
        }

        /// <summary>
        /// Returns what the shared loader reports for this one queueId only.
        /// </summary>
        internal int GetNumberOfRewardedInterstitialsLoaded(string queueId = "default")
        {
            return _mAdsLoader.GetLoadedAds(queueId);
        }
    }
}
