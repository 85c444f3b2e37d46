/*
 * Subclasses the SDK's AppOpenAd and overrides its full-screen callbacks for presenting, failing
 * to present, dismissing, clicks and impressions. Each override writes one debug line and does
 * nothing more, and none calls the base implementation.
 */
using System.Diagnostics;
using UIKit;
using Foundation;
using MTAdmob.Google.MobileAds;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MyAppOpenAd : AppOpenAd
    {
        public override void DidPresentFullScreenContent(FullScreenPresentingAd ad)
        {
            Debug.WriteLine($"appOpenAd DidPresentFullScreenContent");
        }

        /// <summary>
        /// The NSError is not logged, so only the fact of the failure reaches debug output.
        /// </summary>
        public override void DidFailToPresentFullScreenContent(FullScreenPresentingAd ad, NSError error)
        {
            Debug.WriteLine($"appOpenAd DidFailToPresentFullScreenContent");
        }

        public override void DidDismissFullScreenContent(FullScreenPresentingAd ad)
        {
            Debug.WriteLine($"appOpenAd DidDismissFullScreenContent");
        }

        public override void DidRecordClick(FullScreenPresentingAd ad)
        {
            Debug.WriteLine($"appOpenAd DidRecordClick");
        }

        public override void DidRecordImpression(FullScreenPresentingAd ad)
        {
            Debug.WriteLine($"appOpenAd DidRecordImpression");
        }
    }
}
