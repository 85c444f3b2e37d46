/*
 * Checks start-up. An unlicensed Init still starts the SDK and allows banners. Calls made before
 * Init throw InvalidOperationException. An empty or malformed licence key leaves the plug-in
 * unlicensed, yet the SDK still starts and no consent-update success event is raised.
 */
using MT.GMA.iOS;
using Xunit;

namespace CaltaFen.Tests;

public class InitTests : PluginTest
{
    [Fact]
    public void Init_unlicensed_starts_the_sdk_and_opens_banners()
    {
        Admob.Init();

        Assert.Equal(new[] { "OnMobileAdsInitialized" }, EventNames);
        // IsMobileAdsReady exists only on the concrete class, so the interface is cast to reach
        // it.
        var plugin = (Plugin.CaltaFen.CaltaFen)Admob;
        Assert.True(plugin.IsMobileAdsReady);
        Assert.True(Admob.CanLoadBanners);
        Assert.True(Admob.IsPluginInitialised);
        Assert.False(Admob.IsLicensed);
    }

    [Fact]
    public void Calls_before_init_throw()
    {
        Assert.Throws<InvalidOperationException>(() => Admob.LoadInterstitial("unit"));
        Assert.Throws<InvalidOperationException>(() => Admob.IsRewardedLoaded());
    }

    [Theory]
    [InlineData("")]
    [InlineData("not-a-key")]
    [InlineData("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA")]
    public void Licence_check_refuses_a_missing_or_malformed_key(string key)
    {
        Admob.Init(key);

        Assert.False(Admob.IsLicensed);
        Assert.Contains("OnMobileAdsInitialized", EventNames);
        Assert.DoesNotContain("OnConsentInfoUpdateSuccess", EventNames);
    }
}
