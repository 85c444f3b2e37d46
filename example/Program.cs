// The host's part: what the iOS app around the plug-in does. Its entry point starts the app, whose
// AppDelegate makes the key window and initialises the plug-in; then, as the app's buttons would,
// it shows an interstitial and a rewarded ad (each closed as a user closes it) and a page with a
// banner. The plug-in's events are printed as they come.
using System.Reflection;
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using Plugin.CaltaFen;
using Plugin.CaltaFen.Controls;
using Plugin.CaltaFen.Extra;
using UIKit;

// The app's Info.plist.
NSBundle.MainBundle.InfoDictionary["GADApplicationIdentifier"] = "ca-app-pub-3940256099942544~1458002511";
NSBundle.MainBundle.InfoDictionary["NSUserTrackingUsageDescription"] = "Ads that match your interests.";

UIApplication.Main(args, null, typeof(AppDelegate));

var admob = CrossCaltaFen.Current;
var root = UIApplication.SharedApplication.KeyWindow!.RootViewController!;

Console.WriteLine("[button] Show interstitial");
admob.LoadInterstitial("ca-app-pub-3940256099942544/4411468910");
Console.WriteLine($"Interstitials loaded: {admob.GetNumberOfInterstitialsLoaded()}");
admob.ShowInterstitial();
root.DismissViewController(true, null);

Console.WriteLine("[button] Show rewarded");
admob.LoadRewarded("ca-app-pub-3940256099942544/1712485313");
admob.ShowRewarded();
root.DismissViewController(true, null);

Console.WriteLine("[page] Banners");
var banner = new MTAdView();
var adManagerBanner = new AdMMTAdView { AdsId = "/21775744923/example/fixed-size-banner", AdSize = BannerSize.MediumRectangle };
foreach (var adEvent in typeof(MTAdView).GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
    AppDelegate.Print(banner, adEvent, "banner ");
foreach (var adEvent in typeof(AdMMTAdView).GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
    AppDelegate.Print(adManagerBanner, adEvent, "Ad Manager banner ");
var page = new ContentPage { Content = new VerticalStackLayout { banner, adManagerBanner } };
root.View.AddSubview((UIView)page.ToPlatform(AppDelegate.MauiContext!));

Console.WriteLine("[user] Taps the banner, then closes what it opened");
((MT.GMA.iOS.GADBannerView)banner.Handler!.PlatformView!).Tap();
root.DismissViewController(true, null);

class AppDelegate : UIApplicationDelegate
{
    public static IMauiContext? MauiContext;

    public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
    {
        var app = MauiApp.CreateBuilder().UseUIKitHandlers().UseCaltaFen().Build();
        MauiContext = new MauiContext(app.Services);
        Window = new UIWindow(UIScreen.MainScreen.Bounds) { RootViewController = new UIViewController() };
        Window.MakeKeyAndVisible();

        var admob = CrossCaltaFen.Current;
        foreach (var pluginEvent in typeof(Plugin.CaltaFen.Interfaces.IMTAdmob).GetEvents())
            Print(admob, pluginEvent, "");
        admob.BannerAdsId = "ca-app-pub-3940256099942544/2934735716";
        admob.Init(debugMode: true);
        Console.WriteLine($"SDK {admob.GetSdkVersion()}, licensed: {admob.IsLicensed}");
        return true;
    }

    /// <summary>Prints the event with what its arguments carry each time it is raised.</summary>
    public static void Print(object source, EventInfo sourceEvent, string prefix)
    {
        EventHandler<EventArgs> print = (_, e) => Console.WriteLine($"  event {prefix}{sourceEvent.Name}{Describe(e)}");
        sourceEvent.AddEventHandler(source, Delegate.CreateDelegate(sourceEvent.EventHandlerType!, print.Target, print.Method));
    }

    private static string Describe(EventArgs e) => e switch
    {
        MTEventArgs { ErrorCode: not null } error => $": error {error.ErrorCode} {error.ErrorMessage}",
        MTEventArgs { RewardType: not null } reward => $": {reward.RewardAmount} {reward.RewardType}",
        MTPaidEventArgs paid => $": {paid.Value} {paid.CurrencyCode} from {paid.AdFormat} {paid.AdUnitId}",
        _ => ""
    };
}
