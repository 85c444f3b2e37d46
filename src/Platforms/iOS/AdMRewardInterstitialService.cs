/*
 * Loads rewarded interstitial ads on iOS into named queues kept by an AdsLoader, shows them, and
 * reports each step to the CaltaFen instance as events. Loading checks the global enabled flag and
 * the queue's capacity, builds a request, and the load callback checks capacity again before it
 * attaches verification options, this object as delegate and a paid-event handler, then queues the
 * ad. Showing takes an ad off its queue before presenting it. The reward is reported through the
 * presentation callback, which reads the `_currentAd` field. The delegate overrides forward
 * present, failure, dismiss, impression and click notifications to matching handlers.
 */
using System;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class AdMRewardInterstitialService : GADFullScreenContentDelegate
{
    private readonly CaltaFen _mTAdmobImplementation;
    /// <summary>
    /// Set just before Present so the reward callback can read its AdReward, and cleared once the
    /// reward is reported.
    /// </summary>
    private GADRewardedInterstitialAd _currentAd;
    /// <summary>
    /// Ads are stored per queue id, and every public method uses the "default" queue unless told
    /// otherwise.
    /// </summary>
    private readonly AdsLoader<GADRewardedInterstitialAd> _mAdsLoader = new();

    public AdMRewardInterstitialService(CaltaFen mTAdmobImplementation)
    {
        _mTAdmobImplementation = mTAdmobImplementation;
    }

    public void EmptyRewardedInterstitialAdsList(string queueId = "default")
    {
        _mAdsLoader.EmptyList(queueId);
    }

    public void LoadRewardedInterstitial(string adUnit, MTRewardedAdOptions options = null, string queueId = "default")
    {
        // When disabled, loading is skipped without raising any failure event.
        if (!CrossCaltaFen.Current.IsEnabled) return;

        if(_mAdsLoader.CanLoadAds(queueId))
        {
            var request = CaltaFen.GetAdMRequest(CollapsibleBannerMode.None);
            // A null request ends the load silently, with neither a loaded nor a failed event.
            if (request == null) return;

            // The queueId and options are captured so the callback files the ad in the queue it
            // was requested for.
            GADRewardedInterstitialAd.Load(adUnit, request, (rewardedInterstitialAd, error) => RewardedInterstitialLoaded(rewardedInterstitialAd, error, queueId, options));
        }
    }

    private void RewardedInterstitialLoaded(GADRewardedInterstitialAd rewardedInterstitialAd, Foundation.NSError error, string queueId, MTRewardedAdOptions options)
    {
        // Capacity is checked again because other loads for this queue may have filled it while
        // this one was pending; an ad arriving at a full queue is dropped without any event.
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            // A null ad with a null error raises neither the loaded nor the failed event.
            if (error == null && rewardedInterstitialAd != null)
            {
                if (options != null)
                {
                    rewardedInterstitialAd.ServerSideVerificationOptions = new GADServerSideVerificationOptions()
                    {
                        UserIdentifier = options.UserId,
                        CustomRewardText = options.CustomData,
                    };
                }

                // Routes this ad's full-screen notifications to the overrides below.
                rewardedInterstitialAd.Delegate = this;

                // ResponseInfo is read through a lambda, so its value is taken when the paid event
                // fires.
                rewardedInterstitialAd.PaidEventHandler = MTPaidEvents.Create(_mTAdmobImplementation, MTAdFormat.RewardedInterstitial, rewardedInterstitialAd.AdUnitID, () => rewardedInterstitialAd.ResponseInfo);

                var myAd = new MyAd<GADRewardedInterstitialAd>(rewardedInterstitialAd);
                // The ad is queued before MOnRewardLoaded, so IsLoaded already counts it when
                // handlers run.
                _mAdsLoader.AddMyAd(myAd, queueId);
                _mTAdmobImplementation.MOnRewardLoaded();
            }
            else if (error != null)
            {
                _mTAdmobImplementation.MOnRewardFailedToLoad(new MTEventArgs
                {
                    ErrorCode = (int)error.Code,
                    ErrorMessage = error.Description,
                    ErrorDomain = error.Domain,
                });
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
                var ad = _mAdsLoader.GetAd(queueId);
                if (ad == null)
                    return;

                var viewController = _mTAdmobImplementation.GetViewController();
                if (viewController == null)
                {
                    if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("No view controller available to present the ad");
                    return;
                }
                // The ad leaves its queue before CanPresent, so an ad that cannot be presented is
                // discarded and not retried. A missing view controller above returns first and
                // leaves the ad queued.
                _mAdsLoader.RemoveAd(ad, queueId);

                if (ad.MyAdvert.CanPresent(viewController, out var error))
                {
                    _currentAd = ad.MyAdvert;
                    ad.MyAdvert.Present(viewController, () => {
                        // The reward is raised only if AdReward is set, and clearing `_currentAd`
                        // keeps it from being reported twice for this ad.
                        if (_currentAd != null && _currentAd.AdReward != null)
                        {
                            _mTAdmobImplementation.MOnUserEarnedReward(new MTEventArgs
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
                    // The out error may be null here, so each field is mapped through
                    // null-conditional access.
                    _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
                    {
                        ErrorCode = (int?)error?.Code,
                        ErrorDomain = error?.Domain,
                        ErrorMessage = error?.LocalizedDescription,
                    });
                }
            }
            else
            {
                if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("Rewarded not loaded");
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("WillPresentFullScreenContent");
        _mTAdmobImplementation.MOnRewardOpened();
    }

    /// <summary>
    /// Raises the same event as a CanPresent failure, so handlers see both failures alike.
    /// </summary>
    public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, Foundation.NSError error)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidFailToPresentFullScreenContent");
        _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
        {
            ErrorCode = (int)error.Code,
            ErrorDomain = error.Domain,
            ErrorMessage = error.LocalizedDescription,
        });
    }

    public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidDismissFullScreenContent");
        _mTAdmobImplementation.MOnRewardClosed();
    }

    public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidRecordImpression");
        _mTAdmobImplementation.MOnRewardImpression();
    }

    public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("DidRecordClick");
        _mTAdmobImplementation.MOnRewardedClicked();
    }

    /// <summary>
    /// Returns the count of ads waiting in the given queue.
    /// </summary>
    internal int GetNumberOfRewardedInterstitialsLoaded(string queueId = "default")
    {
        return _mAdsLoader.GetLoadedAds(queueId);
    }
}
