/*
 * Loads rewarded ads into per-queue lists held by an AdsLoader, presents them on request, and
 * forwards load, show, reward, click, impression and dismissal events to the owning CaltaFen
 * instance. LoadReward starts an asynchronous SDK load, and its callback, RewardedLoaded,
 * configures the ad and adds it to the named queue. ShowReward later takes the ad out of that
 * queue and presents it. This object is set as each loaded ad's full-screen delegate, so the
 * overrides at the bottom receive that ad's callbacks. The ad being presented is kept in
 * _currentAd so the reward callback can read its reward.
 */
using CoreFoundation;
using Foundation;
using Microsoft.Maui.Platform;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using UIKit;
using ObjCRuntime;
using Plugin.CaltaFen.Platforms.iOS;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class AdMRewardService(CaltaFen mTAdmobImplementation) : GADFullScreenContentDelegate
{
    private readonly CaltaFen _mTAdmobImplementation = mTAdmobImplementation;
    /// <summary>
    /// Holds the most recently presented ad for DidEarnReward and is cleared once its reward is
    /// reported; presenting another ad overwrites it.
    /// </summary>
    private GADRewardedAd? _currentAd;
    private readonly AdsLoader<GADRewardedAd> _mAdsLoader = new();

    public void EmptyRewardedAdsList(string queueId = "default")
    {
        _mAdsLoader.EmptyList(queueId);
    }

    /// <summary>
    /// Returns without loading when the plugin is disabled, when the queue cannot take more ads, or
    /// when no request could be built; the result arrives later through RewardedLoaded, not from
    /// this method.
    /// </summary>
    public void LoadReward(string adUnit, MTRewardedAdOptions? options = null, string queueId = "default")
    {
        if (!CrossCaltaFen.Current.IsEnabled) return;
        
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            var request = CaltaFen.GetAdMRequest(CollapsibleBannerMode.None);

            if (request != null)
            {
                GADRewardedAd.Load(adUnit, request, (rewardedAd, error) => RewardedLoaded(rewardedAd, error, queueId,
                    options));
            }
        }
    }

    private void RewardedLoaded(GADRewardedAd? rewardedAd, NSError? error, string queueId, MTRewardedAdOptions? options)
    {
        // Capacity is checked again because the load is asynchronous and the queue may have filled
        // while it was in flight; a surplus ad is discarded without raising any event.
        if (!_mAdsLoader.CanLoadAds(queueId)) return;

        // If both the error and the ad are null, neither branch runs and no event is raised.
        if (error == null && rewardedAd != null)
        {
            if (options != null)
            {
                rewardedAd.ServerSideVerificationOptions = new GADServerSideVerificationOptions
                {
                    UserIdentifier = options.UserId,
                    CustomRewardText = options.CustomData,
                };
            }
            
            // Setting the delegate routes this ad's full-screen callbacks to the overrides in this
            // class.
            rewardedAd.Delegate = this;
            // The response info is passed as a lambda, so it is read whenever the handler invokes
            // it rather than captured now.
            rewardedAd.PaidEventHandler = MTPaidEvents.Create(_mTAdmobImplementation, MTAdFormat.Rewarded,
                rewardedAd.AdUnitID, () => rewardedAd.ResponseInfo);

            var myAd = new MyAd<GADRewardedAd>(rewardedAd);
        
            _mAdsLoader.AddMyAd(myAd, queueId);
            _mTAdmobImplementation.MOnRewardLoaded();
        }
        else if (error != null)
        {
            _mTAdmobImplementation.MOnRewardFailedToLoad(new MTEventArgs {
                ErrorCode = (int?)error.Code,
                ErrorMessage = error.Description,
                ErrorDomain = error.Domain });
        }
    }

    public bool IsLoaded(string queueId = "default") => _mAdsLoader.IsAdLoaded(queueId);

    public void ShowReward(string queueId = "default")
    {
        if (!CrossCaltaFen.Current.IsEnabled) return;
        
        if (_mAdsLoader.IsAdLoaded(queueId))
        {
            var myAd = _mAdsLoader.GetAd(queueId);
            if (myAd == null) return;
            var viewController = _mTAdmobImplementation.GetViewController();
            if (viewController == null)
            {
                if(CrossCaltaFen.Current.DebugMode) Console.WriteLine("No view controller available to present the ad");
                return;
            }

            // The ad leaves the queue before the CanPresent check, so an ad that cannot be
            // presented is dropped and reported through MOnRewardFailedToShow instead of staying
            // queued.
            _mAdsLoader.RemoveAd(myAd, queueId);
            
            if (myAd.MyAdvert.CanPresent(viewController, out var error))
            {
                // Stored before Present so that DidEarnReward, passed as the reward handler, can
                // find this ad's reward.
                _currentAd = myAd.MyAdvert;
                
                myAd.MyAdvert.Present(viewController, DidEarnReward);
            }
            else
            {
                _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
                {
                    ErrorCode = error is not null ? (int)error.Code : null,
                    ErrorDomain = error?.Domain,
                    ErrorMessage = error?.LocalizedDescription
                });
            }
        }
        else
        {
            if(CrossCaltaFen.Current.DebugMode) Console.WriteLine("Rewarded not loaded");
        }
    }

    /// <summary>
    /// Reports the reward only when _currentAd still holds an ad with a reward, then clears it so
    /// the same reward is not reported twice.
    /// </summary>
    private void DidEarnReward()
    {
        if (_currentAd?.AdReward != null)
        {
            _mTAdmobImplementation.MOnUserEarnedReward(new MTEventArgs {
                RewardAmount = (int)_currentAd.AdReward.Amount,
                RewardType = _currentAd.AdReward.Type });
            
            _currentAd = null;
        }
    }

    /// <summary>
    /// Each override fires for any ad whose Delegate is this service and maps the SDK callback onto
    /// the matching CaltaFen event.
    /// </summary>
    public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardOpened();
    }

    /// <summary>
    /// The CanPresent failure path in ShowReward raises this same event, so both show failures look
    /// alike to listeners.
    /// </summary>
    public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
    {
        _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
        {
            ErrorCode = (int)error.Code,
            ErrorDomain = error.Domain,
            ErrorMessage = error.LocalizedDescription,
        });
    }

    public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardClosed();
    }

    public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardImpression();
    }

    public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
        _mTAdmobImplementation.MOnRewardedClicked();
    }

    internal int GetNumberOfRewardedLoaded(string queueId = "default") => _mAdsLoader.GetLoadedAds(queueId);
}
