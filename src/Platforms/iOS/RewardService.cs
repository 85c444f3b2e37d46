/*
 * Loads and shows Google Mobile Ads rewarded ads on iOS. Loaded ads are kept in named queues
 * inside an AdsLoader, and every load, show, reward and full-screen event is passed on to the
 * owning CaltaFen instance. LoadRewarded starts an asynchronous load, and its completion,
 * RewardedLoaded, stores the ad in the requested queue. ShowRewarded takes the next ad out of that
 * queue and presents it. DidEarnReward reads _currentAd, so it depends on ShowRewarded having set
 * that field just before presenting.
 */
using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class RewardService:GADFullScreenContentDelegate
{
    #region Private members
		private readonly CaltaFen _mTAdmobImplementation;
		/// <summary>
		/// Holds the ad now being presented so the reward callback can read its reward; only one
		/// presentation is tracked at a time.
		/// </summary>
		private GADRewardedAd _currentAd;
		private readonly AdsLoader<GADRewardedAd> _mAdsLoader = new AdsLoader<GADRewardedAd>();
	#endregion

	public RewardService(CaltaFen mTAdmobImplementation)
	{
		_mTAdmobImplementation = mTAdmobImplementation;
	}

	public void EmptyRewardedAdsList(string queueId = "default")
	{
				_mAdsLoader.EmptyList(queueId);
	}

	public void LoadRewarded(string adUnit, MTRewardedAdOptions options = null, string queueId = "default")
	{
		if (!CrossCaltaFen.Current.IsEnabled)
			return;

		// We shouldn't load more ads if you've maxed out for that queue
		if (!_mAdsLoader.CanLoadAds(queueId)) return;

		var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);

		if (request == null) return;

		// The completion runs later, so queueId and options are captured to file the ad under the
		// queue it was requested for.
		GADRewardedAd.Load(adUnit, request, (rewardedAd, error) => RewardedLoaded(rewardedAd, error, queueId, options));
	}

	/// <summary>
	/// The queue limit is checked again because other loads may have filled the queue while this
	/// one was pending; an ad arriving then is dropped without raising any event.
	/// </summary>
	private void RewardedLoaded(GADRewardedAd rewardedAd, NSError error, string queueId, MTRewardedAdOptions options)
	{
		// Maxed out ads for this queue?
		if (!_mAdsLoader.CanLoadAds(queueId)) return;

		// Oh, ok. No error.
		if (error == null && rewardedAd!=null)
		{
			// Server-side verification data is attached only when options are supplied; otherwise
			// the ad keeps its defaults.
			if (options != null)
			{
				rewardedAd.ServerSideVerificationOptions = new GADServerSideVerificationOptions
				{
					UserIdentifier = options.UserId,
					CustomRewardText = options.CustomData
				};
			}

			// One delegate instance serves every ad this service loads, so the overrides below
			// cannot tell which queue an event came from.
			rewardedAd.Delegate = this;

			rewardedAd.PaidEventHandler = MTPaidEvents.Create(_mTAdmobImplementation, MTAdFormat.Rewarded, rewardedAd.AdUnitID, () => rewardedAd.ResponseInfo);

            var myAd = new MyAd<GADRewardedAd>(rewardedAd);

			// Add loaded ad
			_mAdsLoader.AddMyAd(myAd, queueId);

			_mTAdmobImplementation.MOnRewardLoaded();

            return;
		}

		// Shoot, error.
		if (error != null)
			_mTAdmobImplementation.MOnRewardFailedToLoad(new MTEventArgs
			{
				ErrorCode = (int?) error.Code,
				ErrorMessage = error.Description,
				ErrorDomain = error.Domain
			});
	}

	public bool IsRewardedLoaded(string queueId = "default")
	{
		return _mAdsLoader.IsAdLoaded(queueId);
	}

	public void ShowRewarded(string queueId = "default")
	{
		if (!CrossCaltaFen.Current.IsEnabled)
			return;

		if (_mAdsLoader.IsAdLoaded(queueId))
		{
			var ad = _mAdsLoader.GetAd(queueId);
			if (ad == null) return;

			var vc = _mTAdmobImplementation.GetViewController();

			if (vc == null)
			{
				if (CrossCaltaFen.Current.DebugMode)
					Console.WriteLine("No view controller available to present the ad");

				return;
			}

			// Remove the current ad from the list so SizeOfLoadedAds AND GetNumberOfRewardedLoaded would be accurate
			_mAdsLoader.RemoveAd(ad, queueId);

			// The ad has already left the queue, so if it cannot be presented it is discarded and
			// the failure is reported; error may be null here, hence the null-conditional reads.
			if (ad.MyAdvert.CanPresent(vc, out var error))
			{
				_currentAd = ad.MyAdvert;
				ad.MyAdvert.Present(vc, DidEarnReward);
			}
			else
				_mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
				{
					ErrorCode = (int?)error?.Code,
					ErrorDomain = error?.Domain,
					ErrorMessage = error?.LocalizedDescription
				});
		}
		else
		{
			if (CrossCaltaFen.Current.DebugMode)
				Console.WriteLine("Rewarded not loaded");
		}
	}

	private void DidEarnReward()
	{
		if (_currentAd?.AdReward != null)
		{
			_mTAdmobImplementation.MOnUserEarnedReward(new MTEventArgs { RewardAmount = (int)_currentAd.AdReward.Amount, RewardType = _currentAd.AdReward.Type });
			// Clearing the field makes any repeat callback a no-op, so each presented ad reports
			// its reward at most once.
			_currentAd = null;
		}
	}

	#region GADFullScreenContentDelegate
	public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
	{
		_mTAdmobImplementation.MOnRewardOpened();
	}

	public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
	{
		_mTAdmobImplementation.MOnRewardFailedToShow(new MTEventArgs
		{
			ErrorCode = (int)error.Code,
			ErrorDomain = error.Domain,
			ErrorMessage = error.LocalizedDescription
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
	#endregion

	/// <summary>
	/// Counts only ads still waiting in the queue, because ShowRewarded removes an ad before
	/// presenting it.
	/// </summary>
	internal int GetNumberOfRewardedLoaded(string queueId = "default")
	{
		return _mAdsLoader.GetLoadedAds(queueId);
	}
}
