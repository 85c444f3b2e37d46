/*
 * Loads and presents Google Mobile Ads interstitials on iOS, keeping loaded ads in an AdsLoader
 * list and reporting lifecycle events back to the CaltaFen instance. LoadInterstitial starts a
 * load only when ads are enabled and the loader accepts more. The load callback makes this object
 * the ad's delegate, hooks up paid events, stores the ad and notifies CaltaFen. ShowInterstitial
 * takes a stored ad, removes it from the list and presents it on CaltaFen's view controller, and
 * the delegate overrides forward the events that follow.
 */
using System;
using Plugin.CaltaFen.Extra;
using MT.GMA.iOS;
using Foundation;
using UIKit;
using Console = System.Console;

namespace Plugin.CaltaFen.Platforms.iOS;

/// <summary>
/// Every callback and delegate event is reported to the CaltaFen instance passed in here.
/// </summary>
class AdMInterstitialService(CaltaFen mTAdmobImplementation) : GADFullScreenContentDelegate
{
	private CaltaFen _mTAdmobImplementation = mTAdmobImplementation;

	private readonly AdsLoader<GADInterstitialAd> _mAdsLoader = new();

	public void EmptyAdList()
	{
		_mAdsLoader.EmptyList();
	}

	public void LoadInterstitial(string adUnit)
	{
		if (!CrossCaltaFen.Current.IsEnabled)
		{
			//Ads are disabled.
			return;
		}

		if (_mAdsLoader.CanLoadAds())
		{
			var request = CaltaFen.GetAdMRequest();
			// With a null request no load starts and no failure event is raised.
			if (request is not null)
			{
				GADInterstitialAd.Load(adUnit, request, InterstitialLoaded);
			}
		}
	}

	private void InterstitialLoaded(GADInterstitialAd interstitialAd, NSError error)
	{
		// CanLoadAds is checked again in the callback, so a result that arrives when the loader no
		// longer accepts ads is dropped without any event.
		if (_mAdsLoader.CanLoadAds())
		{
			if (error == null && interstitialAd != null)
			{
				// Making this service the delegate routes the full-screen events below back to
				// CaltaFen.
				interstitialAd.Delegate = this;

				interstitialAd.PaidEventHandler = MTPaidEvents.Create(
					_mTAdmobImplementation,
					MTAdFormat.Interstitial,
					interstitialAd.AdUnitID,
					() => interstitialAd.ResponseInfo);

				var mAd = new MyAd<GADInterstitialAd>(interstitialAd);

				_mAdsLoader.AddMyAd(mAd);

				_mTAdmobImplementation.MOnInterstitialLoaded();
			}
			else
			{
				// If the SDK returns neither an ad nor an error, a new NSError is passed so the
				// failure handler still gets one.
				_mTAdmobImplementation.MOnInterstitialFailedToLoad(error ?? new NSError());
			}
		}
	}

	internal bool  IsLoaded()
	{
		return _mAdsLoader.IsAdLoaded();
	}

	public void ShowInterstitial()
	{
		if (!CrossCaltaFen.Current.IsEnabled)
		{
			//Ads are disabled.
			return;
		}

		if (_mAdsLoader.IsAdLoaded())
		{
			var ad = _mAdsLoader.GetAd();

			if (ad == null)
			{
				// Handle the case where no interstitial is available
				if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("Interstitial not loaded");
				return;
			}

			var viewController = _mTAdmobImplementation.GetViewController();

			if (viewController == null)
			{
				// Handle the case where ViewController is not available
				if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("No view controller available to present the ad");
				return;
			}

			// The ad is removed before the CanPresent check, so an ad that cannot be presented is
			// discarded rather than kept for a later attempt.
			_mAdsLoader.RemoveAd(ad);

			if (ad.MyAdvert.CanPresent(viewController, out var error))
			{
				ad.MyAdvert.Present(viewController);
			}
			else
			{
				_mTAdmobImplementation.MOnInterstitialFailedToShow(error ?? new NSError());
			}
		}
		else
		{
			// Handle the case where the ad is not loaded
			if (CrossCaltaFen.Current.DebugMode) Console.WriteLine("Interstitial not loaded");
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
		return _mAdsLoader.GetLoadedAds();
	}
}
