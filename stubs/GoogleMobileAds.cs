// Stand-in for the Google Mobile Ads SDK binding (MT.GMA.iOS). No ad server is reached: every
// load for an ad unit is filled with a local ad, a load without an ad unit fails, and an ad shows
// as a controller presented over the app until the host's part dismisses it as a user would.
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using UIKit;

namespace MT.GMA.iOS;

public delegate void GADInitializationCompletionHandler(GADInitializationStatus status);

public delegate void GADPaidEventHandler(GADAdValue value);

public class GADInitializationStatus : NSObject
{
}

public readonly record struct GADVersionNumber(nint MajorVersion, nint MinorVersion, nint PatchVersion);

public class GADMobileAds : NSObject
{
    internal const string ErrorDomain = "com.google.admob";

    private bool _inspectorOpen;

    public static GADMobileAds SharedInstance { get; } = new();

    public GADRequestConfiguration RequestConfiguration { get; } = new();

    /// <summary>
    /// A fixed version number here, where the SDK reports its own.
    /// </summary>
    public GADVersionNumber VersionNumber { get; } = new(12, 2, 0);

    /// <summary>As set through objc_msgSend on this instance; not muted until then.</summary>
    public bool ApplicationMuted => objc_stub_lookup(Handle, sel_registerName("setApplicationMuted:"), out var muted, out _) != 0 && (int)muted != 0;

    /// <summary>As set through objc_msgSend on this instance; 1 until then.</summary>
    public float ApplicationVolume => objc_stub_lookup(Handle, sel_registerName("setApplicationVolume:"), out _, out var volume) != 0 ? volume : 1;

    /// <summary>
    /// Calls the completion at once with an empty status, while the SDK starts its adapters
    /// asynchronously and reports their states.
    /// </summary>
    public void Start(GADInitializationCompletionHandler? completionHandler) => completionHandler?.Invoke(new GADInitializationStatus());

    /// <summary>
    /// Presents the inspector over the controller; the completion runs when it is closed, or at
    /// once with an error while an inspector is already open.
    /// </summary>
    public void PresentAdInspector(UIViewController viewController, Action<NSError?>? completionHandler)
    {
        if (_inspectorOpen)
        {
            completionHandler?.Invoke(new NSError(ErrorDomain, 3, "The ad inspector is already open."));
            return;
        }
        _inspectorOpen = true;
        viewController.PresentViewController(new GADAdScreenViewController(() => { }, () =>
        {
            _inspectorOpen = false;
            completionHandler?.Invoke(null);
        }), true, null);
    }

    [DllImport("libobjc.A.dylib")]
    private static extern IntPtr sel_registerName(string name);

    [DllImport("libobjc.A.dylib")]
    private static extern int objc_stub_lookup(IntPtr receiver, IntPtr selector, out long intArg, out float floatArg);
}

public class GADRequestConfiguration : NSObject
{
    public bool? TagForChildDirectedTreatment { get; set; }

    public bool? TagForUnderAgeOfConsent { get; set; }

    public string? MaxAdContentRating { get; set; }

    public string[]? TestDeviceIdentifiers { get; set; }

    public GADPublisherPrivacyPersonalizationState PublisherPrivacyPersonalizationState { get; set; }
}

public static class GADMaxAdContentRating
{
    public static NSString General { get; } = new("G");

    public static NSString ParentalGuidance { get; } = new("PG");

    public static NSString Teen { get; } = new("T");

    public static NSString MatureAudience { get; } = new("MA");
}

public enum GADPublisherPrivacyPersonalizationState
{
    Default,
    Enabled,
    Disabled
}

public class GADRequest : NSObject
{
    private readonly Dictionary<Type, NSObject> _extras = new();

    public static GADRequest Request() => new();

    public string? ContentURL { get; set; }

    public string[]? NeighboringContentURLs { get; set; }

    public NSDictionary<NSString, NSObject>? CustomTargeting { get; set; }

    public void RegisterAdNetworkExtras(NSObject extras) => _extras[extras.GetType()] = extras;

    public NSObject? AdNetworkExtrasFor(Type extrasClass) => _extras.GetValueOrDefault(extrasClass);
}

public class GADExtras : NSObject
{
    public NSDictionary? AdditionalParameters { get; set; }
}

public enum GADAdValuePrecision
{
    Unknown,
    Estimated,
    PublisherProvided,
    Precise
}

/// <summary>The value of one impression; every stand-in impression is worth the same estimate.</summary>
public class GADAdValue(decimal value, string currencyCode, GADAdValuePrecision precision) : NSObject
{
    internal static GADAdValue Impression => new(0.0001m, "USD", GADAdValuePrecision.Estimated);

    public decimal Value { get; } = value;

    public string CurrencyCode { get; } = currencyCode;

    public GADAdValuePrecision Precision { get; } = precision;
}

public class GADResponseInfo : NSObject
{
    public string ResponseIdentifier { get; } = Guid.NewGuid().ToString("N");
}

public class GADAdReward(decimal amount, string type) : NSObject
{
    public decimal Amount { get; } = amount;

    public string Type { get; } = type;
}

public class GADServerSideVerificationOptions : NSObject
{
    public string? UserIdentifier { get; set; }

    public string? CustomRewardText { get; set; }
}

/// <summary>
/// The screen of a shown ad: a tap records a click, and dismissing it, as a user closes the ad,
/// tells the ad it was closed.
/// </summary>
public class GADAdScreenViewController : UIViewController
{
    private readonly Action _tapped;
    private readonly Action _dismissed;

    internal GADAdScreenViewController(Action tapped, Action dismissed)
    {
        _tapped = tapped;
        _dismissed = dismissed;
    }

    public void Tap() => _tapped();

    public override void ViewDidDisappear(bool animated) => _dismissed();
}

public class GADFullScreenContentDelegate : NSObject
{
    public virtual void AdWillPresentFullScreenContent(GADFullScreenPresentingAd ad)
    {
    }

    public virtual void DidFailToPresentFullScreenContent(GADFullScreenPresentingAd ad, NSError error)
    {
    }

    public virtual void AdDidDismissFullScreenContent(GADFullScreenPresentingAd ad)
    {
    }

    public virtual void AdDidRecordClick(GADFullScreenPresentingAd ad)
    {
    }

    public virtual void AdDidRecordImpression(GADFullScreenPresentingAd ad)
    {
    }
}

/// <summary>What interstitial, rewarded, rewarded interstitial and app-open ads share.</summary>
public abstract class GADFullScreenPresentingAd : NSObject
{
    protected GADFullScreenPresentingAd(string adUnitId) => AdUnitID = adUnitId;

    public string AdUnitID { get; }

    public GADResponseInfo ResponseInfo { get; } = new();

    public GADFullScreenContentDelegate? Delegate { get; set; }

    public GADPaidEventHandler? PaidEventHandler { get; set; }

    public bool CanPresent(UIViewController? rootViewController, out NSError? error)
    {
        error = rootViewController == null ? new NSError(GADMobileAds.ErrorDomain, 12, "A root view controller is required to present the ad.") : null;
        return error == null;
    }

    /// <summary>Fills a load for an ad unit with a new ad; a load without an ad unit fails.</summary>
    protected static void Load<TAd>(string? adUnitId, Func<string, TAd> create, Action<TAd?, NSError?> completionHandler) where TAd : class
    {
        // The request is ignored and the completion runs synchronously before Load returns, while
        // the SDK fetches the ad and calls back later.
        if (string.IsNullOrEmpty(adUnitId))
            completionHandler(null, new NSError(GADMobileAds.ErrorDomain, 0, "Invalid request: the ad unit ID is missing."));
        else
            completionHandler(create(adUnitId), null);
    }

    /// <summary>The reward handler runs when the user closes the ad, before it reports the close.</summary>
    protected void PresentScreen(UIViewController? rootViewController, Action? userDidEarnRewardHandler)
    {
        if (!CanPresent(rootViewController, out var error))
        {
            Delegate?.DidFailToPresentFullScreenContent(this, error!);
            return;
        }
        Delegate?.AdWillPresentFullScreenContent(this);
        rootViewController!.PresentViewController(new GADAdScreenViewController(() => Delegate?.AdDidRecordClick(this), () =>
        {
            userDidEarnRewardHandler?.Invoke();
            Delegate?.AdDidDismissFullScreenContent(this);
        }), true, null);
        // Both fire synchronously right after presentation here, while the SDK reports them
        // asynchronously from the shown ad.
        Delegate?.AdDidRecordImpression(this);
        PaidEventHandler?.Invoke(GADAdValue.Impression);
    }
}

public class GADInterstitialAd : GADFullScreenPresentingAd
{
    private GADInterstitialAd(string adUnitId) : base(adUnitId)
    {
    }

    public static void Load(string? adUnitId, GADRequest request, Action<GADInterstitialAd?, NSError?> completionHandler)
        => Load(adUnitId, id => new GADInterstitialAd(id), completionHandler);

    public void Present(UIViewController? rootViewController) => PresentScreen(rootViewController, null);
}

public class GADAppOpenAd : GADFullScreenPresentingAd
{
    private GADAppOpenAd(string adUnitId) : base(adUnitId)
    {
    }

    public static void Load(string? adUnitId, GADRequest request, Action<GADAppOpenAd?, NSError?> completionHandler)
        => Load(adUnitId, id => new GADAppOpenAd(id), completionHandler);

    public void Present(UIViewController? rootViewController) => PresentScreen(rootViewController, null);
}

public class GADRewardedAd : GADFullScreenPresentingAd
{
    private GADRewardedAd(string adUnitId) : base(adUnitId)
    {
    }

    /// <summary>
    /// A fixed reward of 10 coins here, while the SDK takes the reward from the ad unit's settings.
    /// </summary>
    public GADAdReward AdReward { get; } = new(10, "coins");

    /// <summary>
    /// The stub does nothing with these options, while the SDK passes them to the reward's
    /// server-side verification callback.
    /// </summary>
    public GADServerSideVerificationOptions? ServerSideVerificationOptions { get; set; }

    public static void Load(string? adUnitId, GADRequest request, Action<GADRewardedAd?, NSError?> completionHandler)
        => Load(adUnitId, id => new GADRewardedAd(id), completionHandler);

    public void Present(UIViewController? rootViewController, Action userDidEarnRewardHandler) => PresentScreen(rootViewController, userDidEarnRewardHandler);
}

public class GADRewardedInterstitialAd : GADFullScreenPresentingAd
{
    private GADRewardedInterstitialAd(string adUnitId) : base(adUnitId)
    {
    }

    /// <summary>
    /// As in GADRewardedAd, this is a fixed reward rather than one from the ad unit.
    /// </summary>
    public GADAdReward AdReward { get; } = new(10, "coins");

    public GADServerSideVerificationOptions? ServerSideVerificationOptions { get; set; }

    public static void Load(string? adUnitId, GADRequest request, Action<GADRewardedInterstitialAd?, NSError?> completionHandler)
        => Load(adUnitId, id => new GADRewardedInterstitialAd(id), completionHandler);

    public void Present(UIViewController? rootViewController, Action userDidEarnRewardHandler) => PresentScreen(rootViewController, userDidEarnRewardHandler);
}
