using System.Reflection;
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using MT.UMP.iOS;
using Plugin.CaltaFen;
using Plugin.CaltaFen.Interfaces;
using Plugin.CaltaFen.Platforms.iOS;
using UIKit;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CaltaFen.Tests;

/// <summary>
/// The host app, started once as its entry point would start it, and a fresh plug-in per test.
/// </summary>
public abstract class PluginTest : IDisposable
{
    private static readonly FieldInfo Current = typeof(CrossCaltaFen).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static)!;
    private static readonly FieldInfo Licensed = typeof(License).GetField("_isLicensed", BindingFlags.NonPublic | BindingFlags.Static)!;

    protected static readonly IMauiContext MauiContext;
    protected readonly List<(string Name, EventArgs Args)> Events = new();

    static PluginTest()
    {
        UIApplication.Main(null, null, null);
        var window = new UIWindow(UIScreen.MainScreen.Bounds) { RootViewController = new UIViewController() };
        window.MakeKeyAndVisible();
        MauiContext = new MauiContext(MauiApp.CreateBuilder().UseUIKitHandlers().UseCaltaFen().Build().Services);
    }

    protected PluginTest()
    {
        NSBundle.MainBundle.InfoDictionary["GADApplicationIdentifier"] = "ca-app-pub-3940256099942544~1458002511";
        NSBundle.MainBundle.InfoDictionary.Remove("NSUserTrackingUsageDescription");
        UMPConsentInformation.SharedInstance.Reset();
        NativeAdManager.NativeAds.Clear();
        Relaunch();
    }

    /// <summary>A new launch of the app: a new plug-in, whose events are recorded from now on.</summary>
    protected void Relaunch()
    {
        Current.SetValue(null, null);
        Events.Clear();
        foreach (var pluginEvent in typeof(IMTAdmob).GetEvents())
        {
            EventHandler<EventArgs> record = (_, e) => Events.Add((pluginEvent.Name, e));
            pluginEvent.AddEventHandler(Admob, Delegate.CreateDelegate(pluginEvent.EventHandlerType!, record.Target, record.Method));
        }
    }

    protected static IMTAdmob Admob => CrossCaltaFen.Current;

    protected static UIViewController Root => UIApplication.SharedApplication.KeyWindow!.RootViewController!;

    protected IEnumerable<string> EventNames => Events.Select(e => e.Name);

    /// <summary>Begins behind the licence check, as only a test may.</summary>
    protected static void BeginLicensed() => Licensed.SetValue(null, true);

    /// <summary>Waits for work that goes on after a call returns, such as the tracking prompt.</summary>
    protected static void WaitFor(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline)
            Thread.Sleep(20);
        Assert.True(condition());
    }

    /// <summary>The user closes what is presented over the app.</summary>
    protected static void CloseAd() => Root.DismissViewController(true, null);

    /// <summary>Disabled first, so that closing what is still shown starts no new ad.</summary>
    public void Dispose()
    {
        Admob.IsEnabled = false;
        CloseAd();
        Licensed.SetValue(null, false);
    }
}
