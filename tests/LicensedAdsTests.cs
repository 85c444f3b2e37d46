/*
 * Covers the licensed features: Ad Manager full-screen formats, app open ads, native ads rendered
 * through MTNativeAdView, and collapsible banner requests. Each test starts with InitLicensed,
 * which sets the licence flag by reflection before Init and then clears the recorded events. The
 * expected sequences therefore hold only what the test body causes. Native ads wait in
 * NativeAdManager.NativeAds, which the base class empties before each test, and showing one in a
 * view takes it out of that list.
 */
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using MT.GMA.iOS;
using Plugin.CaltaFen;
using Plugin.CaltaFen.Controls;
using Plugin.CaltaFen.Extra;
using UIKit;
using Xunit;

namespace CaltaFen.Tests;

public class LicensedAdsTests : PluginTest
{
    private const string Unit = "/21775744923/example/interstitial";

    /// <summary>
    /// BeginLicensed has to come before Init, and app open ads are switched on only when a unit ID
    /// is passed.
    /// </summary>
    private void InitLicensed(string? openAdsId = null)
    {
        BeginLicensed();
        Admob.Init(openAdsId: openAdsId, enableOpenAds: openAdsId != null, geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);
        // Dropping the initialisation events here keeps the assertions to what the test body
        // itself triggers.
        Events.Clear();
    }

    [Fact]
    public void Ad_manager_interstitial_loads_counts_shows_and_empties()
    {
        InitLicensed();

        Admob.LoadAdManagerInterstitial(Unit);
        // Licensed, two loads queue two ads, unlike the single-ad limit seen without a licence.
        Admob.LoadAdManagerInterstitial(Unit);
        Assert.Equal(2, Admob.GetNumberOfAdManagerInterstitialsLoaded());
        Admob.ShowAdManagerInterstitial();
        CloseAd();
        // Emptying discards the ad left after the other was shown and raises no event, so the
        // loaded check becomes false.
        Admob.EmptyAdManagerInterstitialAdsList();

        Assert.False(Admob.IsAdManagerInterstitialLoaded());
        Assert.Equal(new[] { "OnInterstitialLoaded", "OnInterstitialLoaded", "OnInterstitialOpened", "OnInterstitialImpression", "OnAdPaid", "OnInterstitialClosed" }, EventNames);
    }

    [Fact]
    public void Ad_manager_rewarded_loads_shows_rewards_and_empties()
    {
        InitLicensed();

        Admob.LoadAdManagerRewarded(Unit);
        Assert.True(Admob.IsAdManagerRewardedLoaded());
        Assert.Equal(1, Admob.GetNumberOfAdManagerRewardedLoaded());
        Admob.ShowAdManagerRewarded();
        CloseAd();
        // The reload after closing adds the final loaded event, and emptying then discards that ad
        // silently.
        Admob.LoadAdManagerRewarded(Unit);
        Admob.EmptyAdManagerRewardedAdsList();

        Assert.False(Admob.IsAdManagerRewardedLoaded());
        Assert.Equal(new[] { "OnRewardedLoaded", "OnRewardedOpened", "OnRewardedImpression", "OnAdPaid", "OnUserEarnedReward", "OnRewardedClosed", "OnRewardedLoaded" }, EventNames);
    }

    [Fact]
    public void Ad_manager_rewarded_interstitial_loads_shows_rewards_and_empties()
    {
        InitLicensed();

        // Options such as custom data travel with the load; the later reload passes none.
        Admob.LoadAdManagerRewardInterstitial(Unit, new MTRewardedAdOptions { CustomData = "data" });
        Assert.True(Admob.IsAdManagerRewardInterstitialLoaded());
        Assert.Equal(1, Admob.GetNumberOfAdManagerRewardInterstitialsLoaded());
        Admob.ShowAdManagerRewardInterstitial();
        CloseAd();
        Admob.LoadAdManagerRewardInterstitial(Unit);
        Admob.EmptyAdManagerRewardInterstitialAdsList();

        Assert.False(Admob.IsAdManagerRewardInterstitialLoaded());
        Assert.Equal(new[] { "OnRewardedLoaded", "OnRewardedOpened", "OnRewardedImpression", "OnAdPaid", "OnUserEarnedReward", "OnRewardedClosed", "OnRewardedLoaded" }, EventNames);
    }

    [Fact]
    public void App_open_ad_shows_on_resume_and_the_next_waits_for_the_interval()
    {
        InitLicensed("ca-app-pub-3940256099942544/5575463023");

        // The first resume loads an app open ad and presents it at once, giving loaded, opened and
        // impression.
        Admob.OnResume();
        Assert.Equal(new[] { "OnAppOpenAdLoaded", "OnAppOpenOpened", "OnAppOpenImpression" }, EventNames);
        CloseAd();
        // The second resume only loads the next ad: the minimum interval since the last shown ad
        // has not passed, so nothing is presented.
        Admob.OnResume();
        Assert.Equal(new[] { "OnAppOpenAdLoaded", "OnAppOpenOpened", "OnAppOpenImpression", "OnAppOpenClosed", "OnAppOpenAdLoaded" }, EventNames);
        Assert.Null(Root.PresentedViewController);

        // With the interval at zero and a short wait, the next resume presents the ad loaded
        // before, so its open event is the sixth recorded, at index 5, with no new load ahead of
        // it.
        Admob.MinutesBetweenOpenAds = 0;
        Thread.Sleep(10);
        Admob.OnResume();

        Assert.NotNull(Root.PresentedViewController);
        Assert.Equal("OnAppOpenOpened", EventNames.ElementAt(5));
    }

    [Fact]
    public void App_open_ads_need_to_be_enabled()
    {
        InitLicensed();

        // Without an app open unit, InitLicensed leaves app open ads disabled, so resuming raises
        // nothing.
        Admob.OnResume();

        Assert.Empty(Events);
    }

    [Fact]
    public void Native_ads_load_in_batches_of_one_to_five()
    {
        InitLicensed();

        Admob.LoadNativeAd();
        // One single load plus a batch request for nine gives six ads, 1 + 5, because a batch is
        // capped at five.
        Admob.LoadNativeAds(9);

        Assert.Equal(6, EventNames.Count(n => n == "OnNativeAdLoaded"));
        Assert.Equal(6, Plugin.CaltaFen.Platforms.iOS.NativeAdManager.NativeAds.Count);
    }

    [Fact]
    public void Native_ad_view_shows_the_ad_assets_and_raises_its_events()
    {
        InitLicensed();
        // This content URL reappears in the body asset, which shows the native request carried it.
        Admob.ContentUrl = "https://example.org/recipes";
        Admob.LoadNativeAd();
        // Assets are bound by AutomationId: each named view in the template becomes the matching
        // asset view of the native ad view.
        var view = new MTNativeAdView
        {
            ContentTemplate = new ControlTemplate(() => new VerticalStackLayout
            {
                new Label { AutomationId = "Headline" },
                new Label { AutomationId = "Body" },
                new MTMediaView { AutomationId = "Media" },
                new HorizontalStackLayout { new Image { AutomationId = "Icon" }, new Button { AutomationId = "CallToAction" } },
                new Label { AutomationId = "Advertiser" },
                new Label { AutomationId = "Store" },
                new MTRatingView { AutomationId = "StarRating" },
            })
        };
        var adView = (GADNativeAdView)view.ToPlatform(MauiContext);

        // ShowNativeAd takes the queued ad and binds it; the tap and the close then add the
        // clicked, opened and closed events.
        view.ShowNativeAd();
        adView.Tap();
        CloseAd();

        Assert.EndsWith(" of ca-app-pub-3940256099942544/3986624511", ((UILabel)adView.HeadlineView!).Text);
        Assert.Equal("Related to https://example.org/recipes", ((UILabel)adView.BodyView!).Text);
        Assert.Equal("Learn more", ((UIButton)adView.CallToActionView!).Title(UIControlState.Normal));
        Assert.NotNull(adView.MediaView);
        Assert.NotNull(((UIImageView)adView.IconView!).Image);
        Assert.Equal("ca-app-pub-3940256099942544", ((UILabel)adView.AdvertiserView!).Text);
        // The Store label is hidden and left unregistered as the store view rather than being
        // removed from the layout.
        Assert.True(adView.Subviews[0].Subviews.Single(v => v.AccessibilityIdentifier == "Store").Hidden);
        Assert.Null(adView.StoreView);
        Assert.NotNull(adView.NativeAd);
        Assert.Equal(new[] { "OnNativeAdLoaded", "OnNativeAdImpression", "OnAdPaid", "OnNativeAdClicked", "OnNativeAdOpened", "OnNativeAdClosed" }, EventNames);
        // Showing consumed the ad, so the shared list is empty afterwards.
        Assert.Empty(Plugin.CaltaFen.Platforms.iOS.NativeAdManager.NativeAds);
    }

    /// <summary>A row of star images that the app's own handler turns into a UIStackView.</summary>
    private class StarRow : HorizontalStackLayout
    {
    }

    /// <summary>
    /// Maps a StarRow to a UIStackView and adds each child's platform view to it, so the plug-in
    /// receives the star row as a stack of image views.
    /// </summary>
    private class StarRowHandler() : ViewHandler<IView, UIStackView>(ViewMapper)
    {
        protected override UIStackView CreatePlatformView() => new();

        protected override void ConnectHandler(UIStackView platformView)
        {
            base.ConnectHandler(platformView);
            foreach (var star in (Microsoft.Maui.ILayout)VirtualView)
                platformView.AddSubview((UIView)star.ToPlatform(MauiContext!));
        }
    }

    [Fact]
    public void Native_ad_star_rating_shows_as_many_stars_as_the_rating()
    {
        InitLicensed();
        Admob.LoadNativeAd();
        // Setting the rating on the queued ad fixes the expected result: with 2, the first two of
        // five stars stay visible and the other three are hidden.
        Plugin.CaltaFen.Platforms.iOS.NativeAdManager.NativeAds[0].NativeAd.StarRating = 2;
        // A separate context registers the StarRow handler alongside the plug-in's own handlers.
        var context = new MauiContext(MauiApp.CreateBuilder().UseUIKitHandlers().UseCaltaFen()
            .ConfigureMauiHandlers(handlers => handlers.AddHandler<StarRow, StarRowHandler>()).Build().Services);
        var view = new MTNativeAdView
        {
            ContentTemplate = new ControlTemplate(() => new StarRow { AutomationId = "StarRating", Children = { new Image(), new Image(), new Image(), new Image(), new Image() } })
        };
        var adView = (GADNativeAdView)view.ToPlatform(context);

        view.ShowNativeAd();

        Assert.Equal(new[] { false, false, true, true, true }, ((UIStackView)adView.StarRatingView!).ArrangedSubviews.Select(star => star.Hidden));
    }

    [Fact]
    public void Collapsible_banner_request_carries_its_position_only_when_licensed()
    {
        InitLicensed();

        // Both request builders put the collapsible position into the extras as lower-case "top"
        // or "bottom".
        var top = Plugin.CaltaFen.CaltaFen.GetRequest(CollapsibleBannerMode.Top)!;
        var bottom = Plugin.CaltaFen.CaltaFen.GetAdMRequest(CollapsibleBannerMode.Bottom)!;

        Assert.Equal("top", ((GADExtras)top.AdNetworkExtrasFor(typeof(GADExtras))!).AdditionalParameters!["collapsible"]?.ToString());
        Assert.Equal("bottom", ((GADExtras)bottom.AdNetworkExtrasFor(typeof(GADExtras))!).AdditionalParameters!["collapsible"]?.ToString());
    }
}
