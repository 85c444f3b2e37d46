using Foundation;
using MT.Admob;

namespace Plugin.CaltaFen.Platforms.iOS;

/// <summary>
/// Presentation, impressions and clicks, which come while the ad is on screen, set IsAppOpenAdShown;
/// a failed presentation and a dismissal clear it.
/// </summary>
internal class MyAppOpenAd: AppOpenAd
{
    public override void DidPresentFullScreenContent (FullScreenPresentingAd ad)
    {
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
        MTAdmob.IsAppOpenAdShown = true;        
    }

    public override void DidRecordImpression (FullScreenPresentingAd ad)
    {
        MTAdmob.IsAppOpenAdShown = true;               
    }
}
