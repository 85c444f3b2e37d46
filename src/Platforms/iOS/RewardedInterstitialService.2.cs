/*
 * Loads, queues and presents rewarded interstitial ads and forwards their lifecycle to the owning
 * CaltaFen object through its MOn callbacks. Loaded ads are kept per queue id in an AdsLoader,
 * with "default" used when no id is given. A load finishes in a completion callback that stores
 * the ad, makes this object its full-screen delegate and raises the loaded event. Show takes the
 * ad from its queue, presents it and reports the reward from the presentation callback, while
 * open, fail, dismiss, impression and click events arrive through the delegate overrides.
 */
using Foundation;
using Plugin.CaltaFen.Extra;

using MT.GMA.iOS;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class RewardedInterstitialService : GADFullScreenContentDelegate
{
    private readonly CaltaFen _mTAdmobImplementation;
    /// <summary>
    /// Holds the ad being presented so the reward callback can read its AdReward; it is cleared
    /// once a reward has been reported.
    /// </summary>
    private GADRewardedInterstitialAd? _currentAd;
    private readonly AdsLoader<GADRewardedInterstitialAd> _mAdsLoader = new();

    public RewardedInterstitialService(CaltaFen mTAdmobImplementation)
    {
        _mTAdmobImplementation = mTAdmobImplementation;
    }

    public void EmptyRewardedInterstitialAdsList(string queueId = "default")
    {
        _mAdsLoader.EmptyList(queueId);
    }

    public void LoadRewardedInterstitial(string adUnit, MTRewardedAdOptions? options = null, string queueId = "default")
    {
        // Loading happens only while the plugin is enabled and the AdsLoader accepts more ads for
        // this queue; a null request also skips the load without raising any event.
        if (!CrossCaltaFen.Current.IsEnabled)
            return;
        if (!_mAdsLoader.CanLoadAds(queueId))
            return;
        var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);
        if (request != null)
            GADRewardedInterstitialAd.Load(adUnit, request, (rewardedInterstitialAd, error) => RewardedInterstitialLoaded(rewardedInterstitialAd, error, queueId, options));
    }

    private void RewardedInterstitialLoaded(GADRewardedInterstitialAd? rewardedInterstitialAd, NSError? error, string queueId, MTRewardedAdOptions? options)
    {
        // CanLoadAds is checked again because the queue may have changed while the request was in
        // flight; when it refuses, or when both ad and error are null, the result is dropped
        // without any event.
        if (_mAdsLoader.CanLoadAds(queueId))
        {
            if (error == null && rewardedInterstitialAd != null)
            {
                // Server-side verification data is attached only when options are given, mapping
                // UserId and CustomData onto the SDK options.
                if (options != null)
                {
                    rewardedInterstitialAd.ServerSideVerificationOptions = new GADServerSideVerificationOptions
                    {
                        UserIdentifier = options.UserId,
                        CustomRewardText = options.CustomData
                    };
                }
                // The delegate is set before the ad is stored, so the full-screen overrides below
                // receive its events once it is presented.
                rewardedInterstitialAd.Delegate = this;
                var myAd = new MyAd<GADRewardedInterstitialAd>(rewardedInterstitialAd);
                _mAdsLoader.AddMyAd(myAd, queueId);
                _mTAdmobImplementation.MOnRewardLoaded();
            }
            else if (error != null)
            {
                _mTAdmobImplementation.MOnRewardFailedToLoad(new MTEventArgs
                {
                    ErrorCode = (int)error.Code,
                    ErrorMessage = error.Description,
                    ErrorDomain = error.Domain
                });
            }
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
                return;
            if (_mAdsLoader.IsAdLoaded(queueId))
            {
                var myAd = _mAdsLoader.GetAd(queueId);
                NSError? error = null;
                // CanPresent checks the ad against the current view controller and fills error
                // when the ad cannot be shown; that error feeds the failed-to-show event below.
                if (myAd != null && myAd.MyAdvert.CanPresent(_mTAdmobImplementation.GetViewController(), out error))
                {
                    var viewController = _mTAdmobImplementation.GetViewController();
                    _currentAd = myAd.MyAdvert;
                    myAd.MyAdvert.Present(viewController, () =>
                    {
                        // The reward event fires only if the SDK has set AdReward on the presented
                        // ad; the amount is cast to int for the event args.
                        if (_currentAd is { AdReward: not null })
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
                else if (myAd != null)
                {
                    _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
                    {
                        ErrorCode = (int?)error?.Code,
                        ErrorDomain = error?.Domain,
                        ErrorMessage = error?.LocalizedDescription
                    });
                }
                // The ad is removed from its queue even when it could not be presented, so an ad
                // that fails CanPresent is never offered again; its failure is reported.
                _mAdsLoader.RemoveAd(myAd, queueId);
            }
            else if (CrossCaltaFen.Current.DebugMode)
            {
                // Only in debug mode is a missing ad noted, and then only on the console; no event
                // is raised.
                Console.WriteLine(@"Rewarded not loaded");
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode)
            Console.WriteLine(@"WillPresentFullScreenContent");
        _mTAdmobImplementation.MOnRewardOpened();
    }

    public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
    {
        if (CrossCaltaFen.Current.DebugMode)
            Console.WriteLine(@"DidFailToPresentFullScreenContent");
        // Failures that occur after presentation starts arrive here and raise the same
        // failed-to-show event as a CanPresent refusal.
        _mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
        {
            ErrorCode = (int)error.Code,
            ErrorDomain = error.Domain,
            ErrorMessage = error.LocalizedDescription
        });
    }

    public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode)
            Console.WriteLine(@"DidDismissFullScreenContent");
        _mTAdmobImplementation.MOnRewardClosed();
    }

    public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode)
            Console.WriteLine(@"DidRecordImpression");
        _mTAdmobImplementation.MOnRewardImpression();
    }

    public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
        if (CrossCaltaFen.Current.DebugMode)
            Console.WriteLine(@"DidRecordClick");
        _mTAdmobImplementation.MOnRewardedClicked();
    }

    /// <summary>
    /// Counts the ads currently queued under queueId, as reported by the AdsLoader.
    /// </summary>
    internal int GetNumberOfRewardedInterstitialsLoaded(string queueId = "default")
    {
        return _mAdsLoader.GetLoadedAds(queueId);
    }
}
