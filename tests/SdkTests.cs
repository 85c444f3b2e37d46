/*
 * Checks the calls the plug-in hands to the SDK: app mute and volume, the ad inspector, the
 * version string, and the paid event of each ad format. The constructor runs Init before each
 * test. The paid test drives interstitial, rewarded, rewarded interstitial and an Ad Manager
 * banner in turn, then compares the recorded paid events by format, unit, value and response ID.
 */
using MT.GMA.iOS;
using Microsoft.Maui.Platform;
using Plugin.CaltaFen.Controls;
using Plugin.CaltaFen.Extra;
using Xunit;

namespace CaltaFen.Tests;

public class SdkTests : PluginTest
{
    public SdkTests() => Admob.Init();

    [Fact]
    public void Mute_and_volume_reach_the_sdk_through_the_objective_c_runtime()
    {
        Admob.SetAppMuted(true);
        Admob.SetAppVolume(0.25f);
        Assert.True(GADMobileAds.SharedInstance.ApplicationMuted);
        Assert.Equal(0.25f, GADMobileAds.SharedInstance.ApplicationVolume);

        // Unmuting leaves the volume that was set earlier unchanged.
        Admob.SetAppMuted(false);
        Assert.False(GADMobileAds.SharedInstance.ApplicationMuted);
        Assert.Equal(0.25f, GADMobileAds.SharedInstance.ApplicationVolume);
    }

    [Fact]
    public void Ad_inspector_reports_its_close_or_its_error()
    {
        Admob.OpenAdInspector();
        // This second open, while the first inspector is still shown, is refused at once, so its
        // close event with code 3 comes first; the first inspector's close follows CloseAd and
        // carries no error code.
        Admob.OpenAdInspector();
        Assert.IsType<GADAdScreenViewController>(Root.PresentedViewController);
        CloseAd();

        var closes = Events.Where(e => e.Name == "OnAdInspectorClosed").Select(e => (MTEventArgs)e.Args).ToList();
        Assert.Equal(2, closes.Count);
        Assert.Equal((3, "The ad inspector is already open."), (closes[0].ErrorCode, closes[0].ErrorMessage));
        Assert.Null(closes[1].ErrorCode);
        Assert.Null(Root.PresentedViewController);
    }

    [Fact]
    public void Ad_inspector_without_view_controller_closes_at_once()
    {
        var window = UIKit.UIApplication.SharedApplication.KeyWindow!;
        var root = window.RootViewController;
        // With no root view controller the inspector has nothing to present from, and the plug-in
        // reports a close with code -1; the finally block restores it for Dispose and the later
        // tests.
        window.RootViewController = null;
        try
        {
            Admob.OpenAdInspector();
        }
        finally
        {
            window.RootViewController = root;
        }

        Assert.Equal(-1, ((MTEventArgs)Events.Single(e => e.Name == "OnAdInspectorClosed").Args).ErrorCode);
    }

    [Fact]
    public void Sdk_version_is_major_minor_patch()
    {
        Assert.Equal("12.2.0", Admob.GetSdkVersion());
    }

    [Fact]
    public void Paid_events_carry_the_value_format_ad_unit_and_response()
    {
        Admob.LoadInterstitial("interstitial-unit");
        Admob.ShowInterstitial();
        CloseAd();
        Admob.LoadRewarded("rewarded-unit");
        Admob.ShowRewarded();
        CloseAd();
        Admob.LoadRewardInterstitial("rewarded-interstitial-unit");
        Admob.ShowRewardInterstitial();
        CloseAd();
        // Turning the banner control into its platform view is enough to raise its paid event,
        // with no show call.
        var banner = new AdMMTAdView { AdsId = "banner-unit" };
        var bannerView = (GAMBannerView)banner.ToPlatform(MauiContext);

        var paid = Events.Where(e => e.Name == "OnAdPaid").Select(e => (MTPaidEventArgs)e.Args).ToList();
        Assert.Equal(new[] { (MTAdFormat.Interstitial, "interstitial-unit"), (MTAdFormat.Rewarded, "rewarded-unit"), (MTAdFormat.RewardedInterstitial, "rewarded-interstitial-unit"), (MTAdFormat.Banner, "banner-unit") },
            paid.Select(p => (p.AdFormat, p.AdUnitId)));
        // Every paid event has the same value, currency and precision, the precision given as the
        // integer of the SDK's enum.
        Assert.All(paid, p => Assert.Equal((0.0001m, "USD", (int)GADAdValuePrecision.Estimated), (p.Value, p.CurrencyCode, p.Precision)));
        Assert.Equal(bannerView.ResponseInfo!.ResponseIdentifier, paid[3].ResponseId);
        // Four distinct response IDs show that each event carries the response of its own ad.
        Assert.Equal(4, paid.Select(p => p.ResponseId).Distinct().Count());
    }
}
