/*
 * Exercises the interstitial, rewarded and rewarded interstitial ads without a licence, each on a
 * freshly relaunched plug-in whose events the base class records in order. The constructor calls
 * Init before each test body, so recorded sequences begin with the initialisation event. Tests
 * load an ad, present it over the root view controller, then dismiss it with CloseAd to trigger
 * the close callbacks. They check both the queue counters and the exact event order, so reordering
 * callbacks in the plug-in breaks these tests.
 */
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using Xunit;

namespace CaltaFen.Tests;

public class FullScreenAdsTests : PluginTest
{
    private const string Unit = "ca-app-pub-3940256099942544/4411468910";

    /// <summary>
    /// Init runs for every test because the base constructor has just replaced the plug-in, and
    /// calls made before Init throw.
    /// </summary>
    public FullScreenAdsTests() => Admob.Init();

    [Fact]
    public void Interstitial_loads_shows_and_closes()
    {
        Admob.LoadInterstitial(Unit);
        Assert.True(Admob.IsInterstitialLoaded());
        Assert.Equal(1, Admob.GetNumberOfInterstitialsLoaded());

        Admob.ShowInterstitial();
        Assert.IsType<GADAdScreenViewController>(Root.PresentedViewController);
        // Showing takes the ad out of the queue, so the count falls from one to zero while the ad
        // is still on screen.
        Assert.Equal(0, Admob.GetNumberOfInterstitialsLoaded());
        CloseAd();

        Assert.Equal(new[] { "OnMobileAdsInitialized", "OnInterstitialLoaded", "OnInterstitialOpened", "OnInterstitialImpression", "OnAdPaid", "OnInterstitialClosed" }, EventNames);
    }

    [Fact]
    public void Interstitial_without_ad_unit_fails_with_the_sdk_error()
    {
        // An empty unit ID is not refused up front; the failure comes back as the load-failed
        // event carrying the SDK's own domain, code and message.
        Admob.LoadInterstitial("");

        var failure = Assert.IsType<MTEventArgs>(Assert.Single(Events, e => e.Name == "OnInterstitialFailedToLoad").Args);
        Assert.Equal(0, failure.ErrorCode);
        Assert.Equal("com.google.admob", failure.ErrorDomain);
        Assert.Contains("ad unit ID is missing", failure.ErrorMessage);
        Assert.False(Admob.IsInterstitialLoaded());
    }

    [Fact]
    public void Unlicensed_cache_holds_one_ad()
    {
        Admob.LoadInterstitial(Unit);
        Admob.LoadInterstitial(Unit);

        // While unlicensed, the second load adds no second ad, so the count stays at one; the
        // licensed test of the same flow counts two.
        Assert.Equal(1, Admob.GetNumberOfInterstitialsLoaded());
        Admob.EmptyInterstitialAdsList();
        Assert.False(Admob.IsInterstitialLoaded());
    }

    [Fact]
    public void Disabled_plugin_neither_loads_nor_shows()
    {
        Admob.LoadInterstitial(Unit);
        // Disabling after one load blocks both paths: the second load adds nothing and the show
        // presents nothing, so the first ad is still queued.
        Admob.IsEnabled = false;

        Admob.LoadInterstitial(Unit);
        Admob.ShowInterstitial();

        Assert.Null(Root.PresentedViewController);
        Assert.Equal(1, Admob.GetNumberOfInterstitialsLoaded());
        Assert.DoesNotContain("OnInterstitialOpened", EventNames);
    }

    [Fact]
    public void Show_without_loaded_ad_does_nothing()
    {
        // Show calls on empty queues return without presenting anything and without throwing.
        Admob.ShowInterstitial();
        Admob.ShowRewarded();

        Assert.Null(Root.PresentedViewController);
    }

    [Fact]
    public void Rewarded_queues_load_separately_and_reward_the_user()
    {
        Admob.LoadRewarded(Unit, new MTRewardedAdOptions { UserId = "user" });
        // This load into the "bonus" queue, while the default queue already holds an ad, leaves
        // "bonus" empty; the same load after the default ad is shown and closed fills it.
        Admob.LoadRewarded(Unit, queueId: "bonus");
        Assert.True(Admob.IsRewardedLoaded());
        Assert.Equal(0, Admob.GetNumberOfRewardedLoaded("bonus"));

        Admob.ShowRewarded();
        CloseAd();
        Admob.LoadRewarded(Unit, queueId: "bonus");
        Assert.Equal(1, Admob.GetNumberOfRewardedLoaded("bonus"));
        Assert.False(Admob.IsRewardedLoaded());
        Admob.ShowRewarded("bonus");
        CloseAd();

        // Each of the two shows raises one reward event with the amount and type the SDK reports,
        // here 10 and "coins".
        var rewards = Events.Where(e => e.Name == "OnUserEarnedReward").Select(e => (MTEventArgs)e.Args).ToList();
        Assert.Equal(2, rewards.Count);
        Assert.All(rewards, r => Assert.Equal((10, "coins"), (r.RewardAmount, r.RewardType)));
        Assert.Equal(2, EventNames.Count(n => n == "OnRewardedClosed"));
    }

    [Fact]
    public void Rewarded_interstitial_loads_shows_and_rewards()
    {
        Admob.LoadRewardInterstitial(Unit);
        Assert.Equal(1, Admob.GetNumberOfRewardedInterstitialsLoaded());

        Admob.ShowRewardInterstitial();
        CloseAd();

        // Rewarded interstitials report through the rewarded event names rather than events of
        // their own.
        Assert.Equal(new[] { "OnMobileAdsInitialized", "OnRewardedLoaded", "OnRewardedOpened", "OnRewardedImpression", "OnAdPaid", "OnUserEarnedReward", "OnRewardedClosed" }, EventNames);
        Assert.False(Admob.IsRewardInterstitialLoaded());
    }

    [Fact]
    public void Rewarded_without_ad_unit_fails_to_load()
    {
        // Null unit IDs for both rewarded formats each raise the shared rewarded load-failed
        // event, two in all.
        Admob.LoadRewarded(null);
        Admob.LoadRewardInterstitial(null);

        Assert.Equal(2, EventNames.Count(n => n == "OnRewardedFailedToLoad"));
    }
}
