using Foundation;
using MT.Admob;

namespace Plugin.CaltaFen.Platforms.iOS;

/// <summary>
/// Every callback except presentation clears IsAppOpenAdShown, including clicks and impressions.
/// </summary>
internal class MyAppOpenAd: AppOpenAd
{
    public override void DidPresentFullScreenContent (FullScreenPresentingAd ad)
    {
        // The only callback that sets the flag.
        MTAdmob.IsAppOpenAdShown = true;   
    }

    public override void DidFailToPresentFullScreenContent (FullScreenPresentingAd ad, NSError error)
    {
        MTAdmob.IsAppOpenAdShown = false;       
    }

    public override void DidDismissFullScreenContent (FullScreenPresentingAd ad)
    {
        MTAdmob.IsAppOpenAdShown = false;        
    }

    public override void DidRecordClick (FullScreenPresentingAd ad)
    {
        MTAdmob.IsAppOpenAdShown = false;        
    }

    public override void DidRecordImpression (FullScreenPresentingAd ad)
    {
        MTAdmob.IsAppOpenAdShown = false;               
    }
}
