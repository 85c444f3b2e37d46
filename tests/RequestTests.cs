/*
 * Checks how the plug-in's settings are turned into an ad request. Some settings travel on the
 * request itself: extras, content URL, neighbouring URLs and custom targeting. Others are written
 * to the SDK's shared request configuration or to the user defaults when GetRequest builds the
 * request. Each test therefore reads both places after that call.
 */
using Foundation;
using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;
using Xunit;

namespace CaltaFen.Tests;

public class RequestTests : PluginTest
{
    public RequestTests() => Admob.Init();

    /// <summary>
    /// Returns the additional parameters from the request's GADExtras, or null when no extras were
    /// attached.
    /// </summary>
    private static NSDictionary? Extras(GADRequest request) => ((GADExtras?)request.AdNetworkExtrasFor(typeof(GADExtras)))?.AdditionalParameters;

    [Fact]
    public void Request_carries_the_plugin_settings()
    {
        Admob.UserPersonalizedAds = false;
        Admob.UseRestrictedDataProcessing = true;
        Admob.ComplyWithFamilyPolicies = true;
        Admob.MaxAdContentRating = MTMaxAdContentRating.MaxAdContentRatingMa;
        Admob.ContentUrl = "https://example.org/article";
        Admob.NeighboringContentUrls = new() { "https://example.org/a", "https://example.org/b" };
        Admob.CustomTargeting = new() { ["section"] = "sport" };
        Admob.TestDevices = new() { "device-1" };
        Admob.TagForChildDirectedTreatment = MTTagForChildDirectedTreatment.TagForChildDirectedTreatmentTrue;
        Admob.PublisherPrivacyPersonalizationState = MTPublisherPrivacyPersonalizationState.Disabled;

        var request = Plugin.CaltaFen.CaltaFen.GetRequest()!;

        var extras = Extras(request)!;
        // Turning personalised ads off and restricted data processing on each add a flag of "1" to
        // the extras, under npa and rdp.
        Assert.Equal("1", extras["npa"]?.ToString());
        Assert.Equal("1", extras["rdp"]?.ToString());
        // Restricted processing is also stored as gad_rdp in the standard user defaults.
        Assert.True(NSUserDefaults.StandardUserDefaults.BoolForKey("gad_rdp"));
        var configuration = GADMobileAds.SharedInstance.RequestConfiguration;
        Assert.Equal("G", configuration.MaxAdContentRating);
        Assert.Equal(MTMaxAdContentRating.MaxAdContentRatingMa, Admob.MaxAdContentRating);
        Assert.Equal(new[] { "device-1" }, configuration.TestDeviceIdentifiers);
        Assert.True(configuration.TagForChildDirectedTreatment);
        Assert.Equal(GADPublisherPrivacyPersonalizationState.Disabled, configuration.PublisherPrivacyPersonalizationState);
        Assert.Equal("https://example.org/article", request.ContentURL);
        Assert.Equal(new[] { "https://example.org/a", "https://example.org/b" }, request.NeighboringContentURLs);
        Assert.Equal("sport", request.CustomTargeting!["section"]?.ToString());
    }

    [Fact]
    public void Personalised_request_without_options_has_no_extras()
    {
        Admob.UserPersonalizedAds = true;
        // A content URL of only whitespace is not set on the request.
        Admob.ContentUrl = " ";
        Admob.MaxAdContentRating = MTMaxAdContentRating.MaxAdContentRatingT;

        var request = Plugin.CaltaFen.CaltaFen.GetRequest(CollapsibleBannerMode.Top)!;

        // With personalised ads on, no extras are attached even though a collapsible mode was
        // asked for, because collapsible positions are added only when licensed.
        Assert.Null(Extras(request));
        Assert.Null(request.ContentURL);
        Assert.Null(request.CustomTargeting);
        Assert.Equal("T", GADMobileAds.SharedInstance.RequestConfiguration.MaxAdContentRating);
        Assert.Equal(GADPublisherPrivacyPersonalizationState.Default, GADMobileAds.SharedInstance.RequestConfiguration.PublisherPrivacyPersonalizationState);
    }
}
