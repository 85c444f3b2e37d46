using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    /// <summary>
    /// Handles the lifecycle, loading, and presentation of Google AdMob Rewarded Ads.
    /// Inherits from GADFullScreenContentDelegate to listen for overlay events.
    /// </summary>
    internal class RewardService : GADFullScreenContentDelegate
    {
        #region Fields

        /// <summary>
        /// Reference to the central CaltaFen implementation used to raise events.
        /// </summary>
        private readonly CaltaFen mTAdmobImplementation;

        /// <summary>
        /// Queue manager holding the loaded rewarded ads, grouped by queue ID.
        /// </summary>
        private readonly AdsLoader<GADRewardedAd> mAdsLoader = new();

        /// <summary>
        /// The rewarded ad currently being presented.
        /// </summary>
        private GADRewardedAd? currentAd;

        #endregion

        #region ctor

        /// <summary>
        /// Constructor mapping the main plugin tracking structure into this adapter core.
        /// </summary>
        public RewardService(CaltaFen mTAdmobImplementation)
        {
            this.mTAdmobImplementation = mTAdmobImplementation;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears out any unshown ad instances from the given queue.
        /// </summary>
        public void EmptyRewardedAdsList(string queueId = "default")
        {
            mAdsLoader.EmptyList(queueId);
        }

        /// <summary>
        /// Requests a new rewarded ad for the given ad unit.
        /// Attaches Server-Side Verification (SSV) options if passed.
        /// </summary>
        public void LoadRewarded(string adUnit, MTRewardedAdOptions? options = null, string queueId = "default")
        {
            // When the plugin is disabled, the call returns without any event, so the host gets no
            // failure callback.
            if (!CrossCaltaFen.Current.IsEnabled)
            {
                return;
            }

            if (mAdsLoader.CanLoadAds(queueId))
            {
                // Rewarded ads request with CollapsibleBannerMode.None because the collapsible
                // mode only applies to banners. A null request ends the load without raising any
                // event.
                var request = CaltaFen.GetRequest(CollapsibleBannerMode.None);

                if (request is not null)
                {
                    GADRewardedAd.Load(adUnit, request, (rewardedAd, error) =>
                    {
                        RewardedLoaded(rewardedAd, error, queueId, options);
                    });
                }
            }
        }

        /// <summary>
        /// Completion handler for a rewarded ad load request.
        /// </summary>
        private void RewardedLoaded(GADRewardedAd rewardedAd, NSError error, string queueId, MTRewardedAdOptions? options)
        {
            // The queue is checked again when the load completes, because other loads may have
            // filled it while this request was in flight. A surplus ad is discarded without
            // raising the loaded or failed event.
            if (mAdsLoader.CanLoadAds(queueId))
            {
                if (error == null && rewardedAd != null)
                {
                    // Configure server-side verification if options were provided
                    if (options is not null)
                    {
                        // Verification options are attached only when the ad finishes loading, so
                        // the user ID and custom data are fixed per ad at load time, not at show
                        // time.
                        var verificationOptions = new GADServerSideVerificationOptions();
                        verificationOptions.UserIdentifier = options.UserId;
                        verificationOptions.CustomRewardText = options.CustomData;

                        rewardedAd.ServerSideVerificationOptions = verificationOptions;
                    }

                    // Every queued ad shares this service as its delegate, so the presentation,
                    // dismissal, impression and click callbacks cannot tell which queue or ad they
                    // came from.
                    rewardedAd.Delegate = this;
                    MyAd<GADRewardedAd> myAd = new(rewardedAd);

                    mAdsLoader.AddMyAd(myAd, queueId);

                    mTAdmobImplementation.MOnRewardLoaded();
                }
                else
                {
                    // A null ad with no error raises no event, so the host sees neither loaded nor
                    // failed for that request.
                    if (error is not null)
                    {
                        mTAdmobImplementation.MOnRewardFailedToLoad(new()
                        {
                            ErrorCode = (int)error.Code,
                            ErrorMessage = error.Description,
                            ErrorDomain = error.Domain,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a rewarded ad is ready in the given queue.
        /// </summary>
        public bool IsRewardedLoaded(string queueId = "default")
        {
            return mAdsLoader.IsAdLoaded(queueId);
        }

        /// <summary>
        /// Takes an ad from the queue and presents it on the current UIViewController.
        /// </summary>
        public void ShowRewarded(string queueId = "default")
        {
            if (!CrossCaltaFen.Current.IsEnabled)
            {
                return;
            }

            if (mAdsLoader.IsAdLoaded(queueId))
            {
                var myAd = mAdsLoader.GetAd(queueId);
                NSError? presentError = null;

                // The view controller is fetched once for CanPresent and again for Present, so the
                // two calls can receive different controllers.
                if (myAd is not null && myAd.MyAdvert.CanPresent(mTAdmobImplementation.GetViewController(), out presentError))
                {
                    var root = mTAdmobImplementation.GetViewController();

                    // This must be set before Present, since DidEarnReward reads it to build the
                    // reward event. Presenting a second ad before the reward arrives replaces it.
                    currentAd = myAd.MyAdvert;

                    // Handler called when the user earns the reward
                    myAd.MyAdvert.Present(root, DidEarnReward);
                }
                else if (myAd is not null)
                {
                    mTAdmobImplementation.MOnRewardFailedToShow(new()
                    {
                        ErrorCode = (int?)presentError?.Code,
                        ErrorDomain = presentError?.Domain,
                        ErrorMessage = presentError?.LocalizedDescription,
                    });
                }

                // The ad leaves the queue whether or not it was presented, so an ad that
                // CanPresent rejects is dropped, never retried, and its failure is reported. When
                // GetAd returns null, the null is what gets passed to RemoveAd.
                mAdsLoader.RemoveAd(myAd, queueId);
            }
            else if (CrossCaltaFen.Current.DebugMode)
            {
                // This log is written only in debug mode, and no failure event is raised when the
                // queue is empty.
                System.Console.WriteLine("Rewarded not loaded");
            }
        }

        /// <summary>
        /// Called when the user earns the reward of the presented ad.
        /// </summary>
        private void DidEarnReward()
        {
            if (currentAd?.AdReward is not null)
            {
                mTAdmobImplementation.MOnUserEarnedReward(new()
                {
                    RewardAmount = (int)(NSNumber)currentAd.AdReward.Amount,
                    RewardType = currentAd.AdReward.Type,
                });

                // Clearing here limits the reward event to one per presented ad. It stays set when
                // the ad has no reward object, and the next presentation overwrites it.
                currentAd = null;
            }
        }

        /// <summary>
        /// Fired when the ad is about to present full-screen content.
        /// </summary>
        public override void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
        {
            mTAdmobImplementation.MOnRewardOpened();
        }

        /// <summary>
        /// Fired when the ad fails to present full-screen content.
        /// </summary>
        public override void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
        {
            mTAdmobImplementation.MOnRewardFailedToShow(new()
            {
                ErrorCode = (int)error.Code,
                ErrorDomain = error.Domain,
                ErrorMessage = error.LocalizedDescription,
            });
        }

        /// <summary>
        /// Fired when the full-screen content is dismissed.
        /// </summary>
        public override void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
        {
            mTAdmobImplementation.MOnRewardClosed();
        }

        /// <summary>
        /// Fired when an impression is recorded for the ad.
        /// </summary>
        public override void AdDidRecordImpression(GADFullScreenPresentingAd ad)
        {
            mTAdmobImplementation.MOnRewardImpression();
        }

        /// <summary>
        /// Fired when a click is recorded for the ad.
        /// </summary>
        public override void AdDidRecordClick(GADFullScreenPresentingAd ad)
        {
            mTAdmobImplementation.MOnRewardedClicked();
        }

        #endregion

        #region Internal

        /// <summary>
        /// Returns the number of rewarded ads loaded in the given queue.
        /// </summary>
        internal int GetNumberOfRewardedLoaded(string queueId = "default")
        {
            return mAdsLoader.GetLoadedAds(queueId);
        }

        #endregion
    }
}
