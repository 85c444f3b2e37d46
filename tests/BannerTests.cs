/*
 * Tests of the plugin's banner views on the stub platform. Each test hooks a recorder to a
 * banner's six ad events through reflection, turns the banner into its platform view so its
 * handler connects, then drives the plugin and checks the recorded events and the SDK view's ad
 * unit or size. An event that carries an error message is recorded as its name followed by that
 * message, so failures can be matched by their text.
 */
using Microsoft.Maui.Platform;
using MT.GMA.iOS;
using Plugin.CaltaFen.Controls;
using Plugin.CaltaFen.Extra;
using Xunit;

namespace CaltaFen.Tests;

public class BannerTests : PluginTest
{
    private const string Unit = "ca-app-pub-3940256099942544/2934735716";
    /// <summary>
    /// Event names in the order they were raised, for the banners placed in one test.
    /// </summary>
    private readonly List<string> _bannerEvents = new();

    private T Place<T>(T banner) where T : Microsoft.Maui.Controls.View
    {
        foreach (var name in new[] { "AdsLoaded", "AdsFailedToLoad", "AdsImpression", "AdsClicked", "AdsOpened", "AdsClosed" })
        {
            var bannerEvent = typeof(T).GetEvent(name)!;
            EventHandler<EventArgs> record = (_, e) => _bannerEvents.Add(e is MTEventArgs { ErrorMessage: { } message } ? $"{name}: {message}" : name);
            // An event's handler type may differ from EventHandler<EventArgs>, so a delegate of
            // the event's own type is built from the lambda's target and method.
            bannerEvent.AddEventHandler(banner, Delegate.CreateDelegate(bannerEvent.EventHandlerType!, record.Target, record.Method));
        }
        // Converting to the platform view connects the banner's handler; the tests then read the
        // SDK view from Handler.PlatformView.
        banner.ToPlatform(MauiContext);
        return banner;
    }

    [Fact]
    public void Banner_takes_the_global_ad_unit_and_raises_the_sdk_events()
    {
        Admob.Init();
        Admob.BannerAdsId = Unit;
        var banner = Place(new MTAdView());
        var bannerView = (GADBannerView)banner.Handler!.PlatformView!;

        bannerView.Tap();
        CloseAd();

        Assert.Equal(Unit, bannerView.AdUnitID);
        Assert.Same(Root, bannerView.RootViewController);
        Assert.Equal(new[] { "AdsLoaded", "AdsImpression", "AdsClicked", "AdsOpened", "AdsClosed" }, _bannerEvents);
    }

    [Fact]
    public void Banner_placed_before_init_loads_when_ads_are_ready_and_again_on_request()
    {
        var banner = Place(new MTAdView { AdsId = Unit });
        Assert.Empty(_bannerEvents);

        Admob.Init();
        banner.LoadAd();

        // One load comes when Init makes ads ready and a second comes from LoadAd, each followed
        // by an impression.
        Assert.Equal(new[] { "AdsLoaded", "AdsImpression", "AdsLoaded", "AdsImpression" }, _bannerEvents);
    }

    [Fact]
    public void Disconnected_banner_no_longer_follows_the_plugin()
    {
        var banner = Place(new MTAdView { AdsId = Unit });
        // Disconnecting before Init must keep the later initialisation from reaching this banner.
        banner.Handler!.DisconnectHandler();

        Admob.Init();

        Assert.Empty(_bannerEvents);
    }

    [Fact]
    public void Banner_without_ad_unit_fails_with_the_sdk_error()
    {
        Admob.Init();
        Admob.BannerAdsId = null;

        Place(new MTAdView());

        Assert.Contains("Code=0 \"Invalid request: the banner has no ad unit ID.\"", Assert.Single(_bannerEvents));
        Assert.StartsWith("AdsFailedToLoad", _bannerEvents[0]);
    }

    /// <summary>
    /// AnchoredAdaptive and Smart expect width 390, the width of UIScreen.MainScreen.Bounds in the
    /// stub.
    /// </summary>
    [Theory]
    [InlineData(BannerSize.Banner, 320, 50)]
    [InlineData(BannerSize.LargeBanner, 320, 100)]
    [InlineData(BannerSize.MediumRectangle, 300, 250)]
    [InlineData(BannerSize.FullBanner, 468, 60)]
    [InlineData(BannerSize.Leaderboard, 728, 90)]
    [InlineData(BannerSize.AnchoredAdaptive, 390, 65)]
    [InlineData(BannerSize.Smart, 390, 65)]
    [InlineData(BannerSize.InlineAdaptive, 320, 50)]
    public void Ad_manager_banner_size_follows_its_setting(BannerSize size, double width, double height)
    {
        Admob.Init();

        var banner = Place(new AdMMTAdView { AdsId = Unit, AdSize = size });

        Assert.Equal(new CoreGraphics.CGSize(width, height), ((GAMBannerView)banner.Handler!.PlatformView!).AdSize.Size);
        Assert.Equal(new[] { "AdsLoaded", "AdsImpression" }, _bannerEvents);
    }

    [Fact]
    public void Ad_manager_banner_loads_on_request_and_not_without_ad_unit()
    {
        // An empty AdsId must load nothing, even after Init, until an ad unit is set and LoadAd is
        // called.
        var banner = Place(new AdMMTAdView { AdsId = "" });
        Admob.Init();
        Assert.Empty(_bannerEvents);

        banner.AdsId = Unit;
        banner.LoadAd(CollapsibleBannerMode.Bottom);

        Assert.Equal(Unit, ((GAMBannerView)banner.Handler!.PlatformView!).AdUnitID);
        Assert.Equal(new[] { "AdsLoaded", "AdsImpression" }, _bannerEvents);
    }
}
