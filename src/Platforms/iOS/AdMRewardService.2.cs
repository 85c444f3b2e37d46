/*
 * Loads rewarded ads into named queues and shows them, reporting each load, reward and full-screen
 * event to the CaltaFen instance passed in. LoadReward sends the SDK request; RewardedLoaded
 * handles the result, sets verification options and this delegate, then queues the ad. ShowReward
 * presents an ad from the queue and removes it, and DidEarnReward reports the reward through the
 * shared _currentAd field.
 */
using System;
using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Platforms.iOS;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class AdMRewardService : GADFullScreenContentDelegate
{
    private readonly CaltaFen _mTAdmobImplementation;
    /// <summary>
    /// A single loader holds the ads for all queues, each call naming its queue.
    /// </summary>
    readonly AdsLoader<GADRewardedAd> _mAdsLoader = new AdsLoader<GADRewardedAd>();
    /// <summary>
    /// Set just before presenting and read by DidEarnReward, which clears it after reporting.
    /// </summary>
    GADRewardedAd _currentAd;
    public AdMRewardService(CaltaFen mTAdmobImplementation)
    {
        _mTAdmobImplementation = mTAdmobImplementation;
    }

    public void EmptyRewardedAdsList(string queueId = "default")
    {
        _mAdsLoader.EmptyList(queueId);
    }

    public void LoadReward(string adUnit, MTRewardedAdOptions options = null, string queueId = "default")
    {
        // Disabled plugin: no load, no event.
        if (!CrossCaltaFen.Current.IsEnabled) return;

        // Loading starts only if the loader accepts more ads for this queue; a null request below
        // also ends the call silently.
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            var request = CaltaFen.GetAdMRequest(CollapsibleBannerMode.None);
            if (request != null)
            {
                // Completion is asynchronous; queue id and options are captured for
                // RewardedLoaded.
                GADRewardedAd.Load(adUnit, request, (rewardedAd, error) =>
                {
                    RewardedLoaded(rewardedAd, error, queueId, options);
                });
            }
        }
    }

    void RewardedLoaded(GADRewardedAd rewardedAd, NSError error, string queueId, MTRewardedAdOptions options)
    {
        // Re-checked since the queue may have changed during the load; a refused result is
        // discarded without an event.
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            if (error == null && rewardedAd != null)
            {
                // Verification options are set only when options were given.
                if (options != null)
                {
                    rewardedAd.ServerSideVerificationOptions = new GADServerSideVerificationOptions()
                    {
                        UserIdentifier = options.UserId,
                        CustomRewardText = options.CustomData
                    };
                }
                // Required for the full-screen overrides below to receive this ad's events.
                rewardedAd.Delegate = this;
                var myAd = new MyAd<GADRewardedAd>(rewardedAd);
                _mAdsLoader.AddMyAd(myAd, queueId);
                _mTAdmobImplementation.MOnRewardLoaded();
            }
            else
            {
                // No ad and no error raises nothing.
                if (error != null)
                {
                    _mTAdmobImplementation.MOnRewardFailedToLoad(new MTEventArgs()
                    {
                        ErrorCode = (int)error.Code,
                        ErrorMessage = error.Description,
                        ErrorDomain =  error.Domain
                    });
                }
            }
        }
    }

    public bool IsLoaded(string queueId = "default")
    {
        return _mAdsLoader.IsAdLoaded(queueId);
    }

    public void ShowReward(string queueId = "default")
    {
        if (!CrossCaltaFen.Current.IsEnabled) return;
        if (_mAdsLoader.IsAdLoaded(queueId))
        {
            var myAd = _mAdsLoader.GetAd(queueId);
            // Failing CanPresent skips the show, yet the ad is still removed below.
            if (myAd != null && myAd.MyAdvert.CanPresent(_mTAdmobImplementation.GetViewController(),out var error))
            {
                var currentController = _mTAdmobImplementation.GetViewController();
                _currentAd = myAd.MyAdvert;
                // DidEarnReward is passed as the reward handler; it relies on _currentAd set on
                // the line above.
                myAd.MyAdvert.Present(currentController, DidEarnReward);
            }

            // Runs after every show attempt, so each queued ad is used for at most one attempt.
            _mAdsLoader.RemoveAd(myAd, queueId);
        }
        else
        {
            if (CrossCaltaFen.Current.DebugMode)  Console.WriteLine("Rewarded not loaded");
        }
    }

    void DidEarnReward()
    {
        // The null-conditional covers both a cleared field and an ad with no reward.
        if (_currentAd?.AdReward != null)
        {
            _mTAdmobImplementation.MOnUserEarnedReward( new MTEventArgs
                {
                    RewardAmount =
                        (int) _currentAd.AdReward.Amount, RewardType = _currentAd.AdReward.Type
                });
                // Prevents a second report for the same ad.
                _currentAd = null;
        }
    }

    /// <summary>
    /// Tells the delegate that the ad will present full screen content.
    /// </summary>
    public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardOpened();
    }

    /// <summary>
    /// Tells the delegate that the ad failed to present full screen content.
    /// </summary>
    public override void DidFailToPresentFullScreenContent
        (GADFullScreenPresentingAd ad, NSError error)
    {
        _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs { ErrorCode = (int)error.Code, ErrorDomain = error.Domain, ErrorMessage = error.LocalizedDescription });
    }

    /// <summary>
    /// Tells the delegate that the ad dismissed full screen content.
    /// </summary>
    public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardClosed();
    }

    /// <summary>
    /// Tells the delegate that an impression has been recorded for the ad.
    /// </summary>
    public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardImpression();
    }

    /// <summary>
    /// Tells the delegate that a click has been recorded for the ad.
    /// </summary>
    public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardedClicked();
    }

    /// <summary>
    /// Returns the loader's count of ads for the queue.
    /// </summary>
    internal int GetNumberOfRewardedLoaded(string queueId = "default")
    {
        return _mAdsLoader.GetLoadedAds(queueId);
    }
}
