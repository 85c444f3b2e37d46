/*
 * Covers the App Tracking Transparency prompt that a licensed Init raises before starting the SDK.
 * The constructor resets the tracking status to not determined and sets the answer the prompt will
 * give, which tests change to play the user. The base class removes the usage description each
 * time, so a test adds one when it wants a prompt. Because the answer arrives after Init returns,
 * WaitFor polls for the first event.
 */
using AppTrackingTransparency;
using Foundation;
using Plugin.CaltaFen.Extra;
using UIKit;
using Xunit;

namespace CaltaFen.Tests;

public class TrackingTests : PluginTest
{
    public TrackingTests()
    {
        ATTrackingManager.TrackingAuthorizationStatus = ATTrackingManagerAuthorizationStatus.NotDetermined;
        ATTrackingManager.UserAnswer = ATTrackingManagerAuthorizationStatus.Authorized;
    }

    [Fact]
    public void Ads_start_once_the_user_has_answered_the_tracking_prompt()
    {
        BeginLicensed();
        NSBundle.MainBundle.InfoDictionary["NSUserTrackingUsageDescription"] = "Ads that match your interests.";

        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);
        // Nothing is raised yet, because starting the SDK waits for the user's answer.
        Assert.Empty(Events);

        WaitFor(() => Events.Count > 0);
        Assert.Equal(new[] { "OnMobileAdsInitialized" }, EventNames);
        Assert.True(Admob.IsTrackingAuthorized);
        Assert.True(Admob.RequestTrackingAuthorizationAsync().Result);
        Assert.True(Admob.GetTrackingAuthorizationStatus());
    }

    [Fact]
    public void Without_usage_description_there_is_no_prompt()
    {
        BeginLicensed();
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);

        // Without a usage description the request returns false and the system status stays not
        // determined, so no prompt was shown.
        Assert.False(Admob.RequestTrackingAuthorizationAsync().Result);
        Assert.False(Admob.IsTrackingAuthorized);
        Assert.Equal(ATTrackingManagerAuthorizationStatus.NotDetermined, ATTrackingManager.TrackingAuthorizationStatus);
    }

    [Fact]
    public void Unanswered_prompt_is_asked_again_when_the_app_returns()
    {
        BeginLicensed();
        NSBundle.MainBundle.InfoDictionary["NSUserTrackingUsageDescription"] = "Ads that match your interests.";
        ATTrackingManager.UserAnswer = ATTrackingManagerAuthorizationStatus.NotDetermined;
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);
        WaitFor(() => Events.Count > 0);
        Assert.False(Admob.IsTrackingAuthorized);

        ATTrackingManager.UserAnswer = ATTrackingManagerAuthorizationStatus.Authorized;
        // Sending the app to the background and back to active asks again while the first prompt
        // went unanswered, and this time the answer is authorised.
        UIApplication.SharedApplication.ApplicationState = UIApplicationState.Background;
        UIApplication.SharedApplication.ApplicationState = UIApplicationState.Active;

        WaitFor(() => Admob.IsTrackingAuthorized == true);
    }

    [Fact]
    public void Unlicensed_plugin_does_not_prompt()
    {
        NSBundle.MainBundle.InfoDictionary["NSUserTrackingUsageDescription"] = "Ads that match your interests.";
        // An unlicensed Init does not prompt, even with a usage description present.
        Admob.Init();

        Assert.False(Admob.RequestTrackingAuthorizationAsync().Result);
        Assert.Equal(ATTrackingManagerAuthorizationStatus.NotDetermined, ATTrackingManager.TrackingAuthorizationStatus);
    }
}
