// Stand-in for the Google Mobile Ads SDK binding (MT.GMA.iOS): banner and native ad views and the
// native ad loader. A banner request is filled at once, or fails without an ad unit or root view
// controller; native ads are built from the request and ad unit. Nothing is drawn.
using CoreGraphics;
using Foundation;
using UIKit;

namespace MT.GMA.iOS;

public readonly record struct GADAdSize(CGSize Size);

public static class GADAdSizeFunctions
{
    public static GADAdSize GADAdSizeFromCGSize(CGSize size) => new(size);

    /// <summary>The given width, with a height of about a sixth of it, between 50 and 90.</summary>
    public static GADAdSize GADCurrentOrientationAnchoredAdaptiveBannerAdSizeWithWidth(double width)
        => new(new CGSize(width, Math.Clamp(Math.Round(width / 6), 50, 90)));
}

public class GADBannerViewDelegate : NSObject
{
    public virtual void DidReceiveAd(GADBannerView bannerView)
    {
    }

    public virtual void DidFailToReceiveAd(GADBannerView bannerView, NSError error)
    {
    }

    public virtual void WillPresentScreen(GADBannerView bannerView)
    {
    }

    public virtual void DidRecordImpression(GADBannerView bannerView)
    {
    }

    public virtual void DidRecordClick(GADBannerView bannerView)
    {
    }

    public virtual void DidDismissScreen(GADBannerView bannerView)
    {
    }
}

public class GADBannerView : UIView
{
    public GADBannerView()
    {
    }

    public GADBannerView(GADAdSize adSize, CGPoint origin) : base(new CGRect(origin.X, origin.Y, adSize.Size.Width, adSize.Size.Height))
    {
        AdSize = adSize;
    }

    public GADAdSize AdSize { get; set; }

    public string? AdUnitID { get; set; }

    public UIViewController? RootViewController { get; set; }

    public GADBannerViewDelegate? Delegate { get; set; }

    public GADPaidEventHandler? PaidEventHandler { get; set; }

    public GADResponseInfo? ResponseInfo { get; private set; }

    /// <summary>A filled banner is shown at once, so its impression follows the ad.</summary>
    public void LoadRequest(GADRequest request)
    {
        // The request is ignored and the delegate is called synchronously, while the SDK loads
        // banners asynchronously and reports an impression only once the banner is on screen.
        var missing = string.IsNullOrEmpty(AdUnitID) ? "ad unit ID" : RootViewController == null ? "root view controller" : null;
        if (missing != null)
        {
            Delegate?.DidFailToReceiveAd(this, new NSError(GADMobileAds.ErrorDomain, 0, $"Invalid request: the banner has no {missing}."));
            return;
        }
        ResponseInfo = new GADResponseInfo();
        Delegate?.DidReceiveAd(this);
        Delegate?.DidRecordImpression(this);
        PaidEventHandler?.Invoke(GADAdValue.Impression);
    }

    /// <summary>A tap on a loaded banner records a click and opens its landing screen.</summary>
    public void Tap()
    {
        if (ResponseInfo == null || RootViewController == null)
            return;
        Delegate?.DidRecordClick(this);
        Delegate?.WillPresentScreen(this);
        RootViewController.PresentViewController(new GADAdScreenViewController(() => { }, () => Delegate?.DidDismissScreen(this)), true, null);
    }
}

/// <summary>
/// Adds nothing here, while the SDK's Ad Manager banner also has members of its own, such as valid
/// ad sizes and an app event delegate.
/// </summary>
public class GAMBannerView : GADBannerView
{
}

public class GADMediaView : UIView
{
}

public class GADNativeAdImage(UIImage image) : NSObject
{
    public UIImage Image { get; } = image;
}

public class GADNativeAdDelegate : NSObject
{
    public virtual void DidRecordImpression(NativeAd nativeAd)
    {
    }

    public virtual void DidRecordClick(NativeAd nativeAd)
    {
    }

    public virtual void DidRecordSwipeGestureClick(NativeAd nativeAd)
    {
    }

    public virtual void WillPresentScreen(NativeAd nativeAd)
    {
    }

    public virtual void WillDismissScreen(NativeAd nativeAd)
    {
    }

    public virtual void DidDismissScreen(NativeAd nativeAd)
    {
    }
}

public class NativeAd : NSObject
{
    private readonly UIViewController? _rootViewController;
    private bool _impressionRecorded;

    internal NativeAd(string adUnitId, GADRequest request, UIViewController? rootViewController, int number)
    {
        _rootViewController = rootViewController;
        // Headline, body and advertiser are made up from the ad unit, the request and a counter,
        // while the SDK fills them from the ad response.
        Headline = $"Ad {number} of {adUnitId}";
        Body = request.ContentURL != null ? $"Related to {request.ContentURL}" : "Sponsored";
        Advertiser = adUnitId.Split('/')[0];
    }

    public string Headline { get; }

    public string Body { get; }

    public string CallToAction => "Learn more";

    public string? Advertiser { get; }

    public decimal? StarRating { get; set; }

    public string? Store => null;

    public string? Price => null;

    public GADNativeAdImage Icon { get; } = new(new UIImage());

    public GADNativeAdImage[] Images { get; } = { new(new UIImage()) };

    public GADNativeAdDelegate? Delegate { get; set; }

    public GADPaidEventHandler? PaidEventHandler { get; set; }

    public GADResponseInfo ResponseInfo { get; } = new();

    /// <summary>The first time the ad is set on a native ad view, it is shown.</summary>
    internal void RecordImpression()
    {
        if (_impressionRecorded)
            return;
        _impressionRecorded = true;
        Delegate?.DidRecordImpression(this);
        PaidEventHandler?.Invoke(GADAdValue.Impression);
    }

    internal void Tap()
    {
        Delegate?.DidRecordClick(this);
        Delegate?.WillPresentScreen(this);
        _rootViewController?.PresentViewController(new GADAdScreenViewController(() => { }, () =>
        {
            Delegate?.WillDismissScreen(this);
            Delegate?.DidDismissScreen(this);
        }), true, null);
    }
}

public class GADNativeAdView : UIView
{
    private NativeAd? _nativeAd;

    public UIView? HeadlineView { get; set; }

    public UIView? BodyView { get; set; }

    public GADMediaView? MediaView { get; set; }

    public UIView? CallToActionView { get; set; }

    public UIView? StarRatingView { get; set; }

    public UIView? StoreView { get; set; }

    public UIView? PriceView { get; set; }

    public UIView? AdvertiserView { get; set; }

    public UIView? IconView { get; set; }

    public UIView? ImageView { get; set; }

    public NativeAd? NativeAd
    {
        get => _nativeAd;
        set
        {
            _nativeAd = value;
            // Setting the ad records its impression at once here, while the SDK records it when
            // the ad view is on screen.
            value?.RecordImpression();
        }
    }

    /// <summary>A tap on the shown ad records a click and opens its landing screen.</summary>
    public void Tap() => _nativeAd?.Tap();
}

public static class AdLoadAdTypeConstants
{
    public static string Native => "native";
}

public class NativeAdLoaderDelegate : NSObject
{
    public virtual void DidFailToReceiveAd(AdLoader adLoader, NSError error)
    {
    }

    public virtual void DidReceiveNativeAd(AdLoader adLoader, NativeAd nativeAd)
    {
    }

    public virtual void DidFinishLoading(AdLoader adLoader)
    {
    }
}

public class AdLoader(string adUnitId, UIViewController? rootViewController, string[] adTypes, NSObject[]? options) : NSObject
{
    private static int _served;

    public string AdUnitID { get; } = adUnitId;

    public NativeAdLoaderDelegate? Delegate { get; set; }

    /// <summary>Gives the delegate one native ad per request, then finishes.</summary>
    public void LoadRequest(GADRequest request)
    {
        // Options are ignored and the delegate runs synchronously, while the SDK loads
        // asynchronously.
        if (string.IsNullOrEmpty(AdUnitID) || !adTypes.Contains(AdLoadAdTypeConstants.Native))
            Delegate?.DidFailToReceiveAd(this, new NSError(GADMobileAds.ErrorDomain, 0, "Invalid request: no ad unit ID or ad type to load."));
        else
            Delegate?.DidReceiveNativeAd(this, new NativeAd(AdUnitID, request, rootViewController, Interlocked.Increment(ref _served)));
        Delegate?.DidFinishLoading(this);
    }
}
