/*
 * Loads rewarded interstitial ads into named queues and shows them on request, passing every load,
 * reward and full-screen event to the CaltaFen instance given at construction.
 * LoadRewardedInterstitial sends an SDK request whose asynchronous result goes to
 * RewardedInterstitialLoaded, which configures the ad, makes this object its delegate and adds it
 * to the queue. ShowRewardedInterstitial takes an ad from the queue, presents it and then removes
 * it. The reward is read in the present callback through _currentAd, and the delegate overrides
 * report opening, show failure, dismissal, impressions and clicks.
 */
using System;
using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Platforms.iOS;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class AdMRewardInterstitialService : GADFullScreenContentDelegate
{
    /// <summary>
    /// Receives every event this service raises and supplies the view controller that ads are
    /// checked against and presented from.
    /// </summary>
    private readonly CaltaFen _mTAdmobImplementation;
    /// <summary>
    /// Holds the ad being presented so the reward callback can read its AdReward, and is cleared
    /// once the reward has been reported.
    /// </summary>
    private GADRewardedInterstitialAd _currentAd;
    /// <summary>
    /// One loader serves all queues; every call names the queue it acts on, with "default" when
    /// none is given.
    /// </summary>
    private readonly AdsLoader<GADRewardedInterstitialAd> _mAdsLoader = new AdsLoader<GADRewardedInterstitialAd>();

    public AdMRewardInterstitialService(CaltaFen mTAdmobImplementation)
    {
        _mTAdmobImplementation = mTAdmobImplementation;
    }

    public void EmptyRewardedInterstitialAdsList(string queueId = "default")
    {
        _mAdsLoader.EmptyList(queueId);
    }

    public void LoadRewardedInterstitial(string adUnit, MTRewardedAdOptions options = null,string queueId = "default")
    {
        // When the plugin is disabled no request is sent and no event is raised.
        if (!CrossCaltaFen.Current.IsEnabled) return;

        // A load starts only if the loader allows more ads in this queue; otherwise the call does
        // nothing.
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            var request = CaltaFen.GetAdMRequest(CollapsibleBannerMode.None);
            // A null request ends the call without a load attempt or a failure event.
            if (request != null)
            {
                // The SDK answers later on its own callback, so the queue id and options are
                // captured here to route the result to the queue that asked for it.
                GADRewardedInterstitialAd.Load(adUnit, request, (rewardedInterstitialAd, error) =>
                {
                    RewardedInterstitialLoaded(rewardedInterstitialAd,error, queueId, options);
                });
            }
        }
    }

    void RewardedInterstitialLoaded(GADRewardedInterstitialAd rewardedInterstitialAd, NSError error, string queueId,MTRewardedAdOptions options)
    {
        // Checked again because the queue may have changed while the load was in flight; if it now
        // refuses, the ad is dropped and no event is raised.
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            if (error == null && rewardedInterstitialAd != null)
            {
                // Server-side verification data is attached only when options were passed, before
                // the ad is queued.
                if (options != null)
                {
                    rewardedInterstitialAd.ServerSideVerificationOptions = new GADServerSideVerificationOptions()
                    {
                        UserIdentifier = options.UserId,
                        CustomRewardText = options.CustomData
                    };
                }
                // Makes the override methods below receive this ad's full-screen events once it is
                // shown.
                rewardedInterstitialAd.Delegate = this;
                var myAd = new MyAd<GADRewardedInterstitialAd>(rewardedInterstitialAd);
                _mAdsLoader.AddMyAd(myAd, queueId);
                _mTAdmobImplementation.MOnRewardLoaded();
            }
            else
            {
                // A null ad that comes with no error raises no event at all.
                if (error != null)
                {
                    _mTAdmobImplementation.MOnRewardFailedToLoad(new MTEventArgs()
                    {
                        ErrorCode = (int)error.Code, ErrorMessage = error.Description, ErrorDomain = error.Domain
                    });
                }
            }
        }
    }

    public bool IsLoaded(string queueId = "default")
    {
        return _mAdsLoader.IsAdLoaded(queueId);
    }

    public void ShowRewardedInterstitial(string queueId = "default")
    {
        try
        {
            if (!CrossCaltaFen.Current.IsEnabled) return;
            if (_mAdsLoader.IsAdLoaded(queueId))
            {
                var myAd = _mAdsLoader.GetAd(queueId);
                // If CanPresent fails for the current view controller, nothing is shown and no
                // event is raised here.
                if (myAd != null && myAd.MyAdvert.CanPresent(_mTAdmobImplementation.GetViewController(),out var error))
                {
                        var currentController = _mTAdmobImplementation.GetViewController();
                        // Stored before Present so the reward callback, which runs later, can
                        // reach the ad.
                        _currentAd = myAd.MyAdvert;
                        myAd.MyAdvert.Present(currentController, () =>
                        {
                            if (_currentAd != null && _currentAd.AdReward != null)
                            {
                                _mTAdmobImplementation.MOnUserEarnedReward( new MTEventArgs
                                    {
                                        RewardAmount =
                                            (int) _currentAd.AdReward.Amount, RewardType = _currentAd.AdReward.Type
                                    });
                                    // Clearing the field means a repeated callback finds null and
                                    // reports no second reward.
                                    _currentAd = null;
                            }
                        });
                }

                // The ad leaves the queue after any show attempt, presented or not, so the next
                // show needs another loaded ad.
                _mAdsLoader.RemoveAd(myAd, queueId);
            }
            else
            {
                if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("Rewarded not loaded");
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Tells the delegate that the ad will present full screen content.
    /// </summary>
    public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("WillPresentFullScreenContent");
        _mTAdmobImplementation.MOnRewardOpened();
    }

    /// <summary>
    /// Tells the delegate that the ad failed to present full screen content.
    /// </summary>
    public override void DidFailToPresentFullScreenContent
        (GADFullScreenPresentingAd ad, NSError error)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidFailToPresentFullScreenContent");
        _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
            { ErrorCode = (int)error.Code, ErrorDomain = error.Domain, ErrorMessage = error.LocalizedDescription });
    }

    /// <summary>
    /// Tells the delegate that the ad dismissed full screen content.
    /// </summary>
    public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidDismissFullScreenContent");
        _mTAdmobImplementation.MOnRewardClosed();
    }

    /// <summary>
    /// Tells the delegate that an impression has been recorded for the ad.
    /// </summary>
    public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidRecordImpression");
        _mTAdmobImplementation.MOnRewardImpression();
    }

    /// <summary>
    /// Tells the delegate that a click has been recorded for the ad.
    /// </summary>
    public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidRecordClick");
        _mTAdmobImplementation.MOnRewardedClicked();
    }

    /// <summary>
    /// Returns the loader's count for the given queue.
    /// </summary>
    internal int GetNumberOfRewardedInterstitialsLoaded(string queueId = "default")
    {
        return _mAdsLoader.GetLoadedAds(queueId);
    }
}
