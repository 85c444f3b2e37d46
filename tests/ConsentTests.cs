/*
 * Tests of the plugin's consent flow over the User Messaging Platform stub. Each test calls Init
 * or InitialiseConsent with a debug geography, then checks the raised events, the plugin's consent
 * status and ad permissions, and the IAB TCF keys in the standard user defaults. The stub decides
 * each outcome: in the EEA consent is required and its form stores the answers, and a missing app
 * ID in Info.plist fails the update with code 2.
 */
using Foundation;
using MT.UMP.iOS;
using Plugin.CaltaFen.Extra;
using Xunit;

namespace CaltaFen.Tests;

public class ConsentTests : PluginTest
{
    /// <summary>
    /// The stub UMP writes and removes its TCF keys here, so the tests can read and write consent
    /// answers directly.
    /// </summary>
    private static NSUserDefaults Defaults => NSUserDefaults.StandardUserDefaults;

    [Fact]
    public void Eea_user_gives_consent_through_the_form_and_ads_start()
    {
        BeginLicensed();

        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Assert.Equal(new[] { "OnConsentInfoUpdateSuccess", "OnMobileAdsInitialized" }, EventNames);
        Assert.Equal(ConsentStatus.Obtained, Admob.GetConsentStatus());
        // Ten '1' characters are what the stub form stores when consent was Required, and a
        // gdprApplies value of 1 marks the EEA.
        Assert.Equal("1111111111", Defaults.StringForKey("IABTCF_PurposeConsents"));
        Assert.Equal(1, Defaults.IntForKey("IABTCF_gdprApplies"));
        Assert.Equal(PrivacyOptionStatus.Required, Admob.PrivacyOptionStatus);
        Assert.True(Admob.IsConsentInitialised);
        Assert.True(Admob.CanLoadBanners);
        Assert.NotNull(Plugin.CaltaFen.CaltaFen.GetRequest());
        Assert.True(Admob.CanShowPersonalisedAds());
        Assert.True(Admob.CanShowNonPersonalisedAds());
        Assert.False(Admob.CanShowLimitedAds());
    }

    [Fact]
    public void Outside_the_eea_consent_is_not_required_and_ads_start()
    {
        BeginLicensed();

        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);

        Assert.Equal(new[] { "OnMobileAdsInitialized" }, EventNames);
        Assert.Equal(ConsentStatus.NotRequired, Admob.GetConsentStatus());
        // The stub reports NotRequired and presents no form, so no purpose consents are stored.
        Assert.Null(Defaults.StringForKey("IABTCF_PurposeConsents"));
        Assert.True(Admob.CanLoadBanners);
        Assert.False(Admob.CanShowPersonalisedAds());
    }

    [Fact]
    public void Skipped_consent_starts_ads_without_the_form()
    {
        BeginLicensed();
        Admob.SkipConsent = true;

        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Assert.Equal(new[] { "OnMobileAdsInitialized" }, EventNames);
        Assert.Equal(ConsentStatus.Unknown, Admob.GetConsentStatus());
        Assert.Null(Defaults.StringForKey("IABTCF_PurposeConsents"));
    }

    [Fact]
    public void Consent_left_for_later_starts_nothing_until_the_app_asks()
    {
        BeginLicensed();
        Admob.Init(initialiseConsentAtStartup: false);
        Assert.Empty(Events);
        Assert.Null(Plugin.CaltaFen.CaltaFen.GetRequest());

        // The geography is passed here and not to Init, because this call runs the consent update.
        Admob.InitialiseConsent(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Assert.Equal(new[] { "OnConsentInfoUpdateSuccess", "OnMobileAdsInitialized" }, EventNames);
        Assert.Equal(ConsentStatus.Obtained, Admob.GetConsentStatus());
    }

    [Fact]
    public void Consent_form_call_initialises_consent_once()
    {
        BeginLicensed();
        Admob.Init(initialiseConsentAtStartup: false, geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Admob.InitialiseAndShowConsentForm();
        Admob.InitialiseAndShowConsentForm();

        Assert.Equal(new[] { "OnConsentInfoUpdateSuccess", "OnMobileAdsInitialized" }, EventNames);
    }

    [Fact]
    public void Update_error_is_reported_and_ads_start_only_on_an_earlier_consent()
    {
        BeginLicensed();
        // Without the app ID the stub's consent update fails with error code 2, which is checked
        // below.
        NSBundle.MainBundle.InfoDictionary.Remove("GADApplicationIdentifier");

        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        var failure = (MTEventArgs)Assert.Single(Events).Args;
        Assert.Equal("OnConsentInfoUpdateFailure", Events[0].Name);
        Assert.Equal(2, failure.ErrorCode);
        Assert.False(Admob.CanLoadBanners);

        // The second Init, with the ID restored, stores consent in the user defaults. After
        // Relaunch the ID is removed again, so the third Init fails its update while that earlier
        // consent is still stored.
        NSBundle.MainBundle.InfoDictionary["GADApplicationIdentifier"] = "ca-app-pub-3940256099942544~1458002511";
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);
        Relaunch();
        NSBundle.MainBundle.InfoDictionary.Remove("GADApplicationIdentifier");
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Assert.Equal(new[] { "OnConsentInfoUpdateFailure", "OnConsentInfoUpdateSuccess", "OnMobileAdsInitialized" }, EventNames);
    }

    [Fact]
    public void Privacy_options_form_updates_the_status_or_reports_its_error()
    {
        BeginLicensed();
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);
        // Setting the status to Unknown first shows that ShowPrivacyOptionsForm itself sets it
        // back to Required.
        Admob.PrivacyOptionStatus = PrivacyOptionStatus.Unknown;

        Admob.ShowPrivacyOptionsForm();
        Assert.Equal(PrivacyOptionStatus.Required, Admob.PrivacyOptionStatus);

        // Outside the EEA the stub marks privacy options as NotRequired, so the form call fails
        // with code 7 and the status stays Unknown.
        Admob.InitialiseConsent(geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);
        Admob.PrivacyOptionStatus = PrivacyOptionStatus.Unknown;
        Admob.ShowPrivacyOptionsForm();

        Assert.Equal(PrivacyOptionStatus.Unknown, Admob.PrivacyOptionStatus);
        Assert.Equal(7, ((MTEventArgs)Events.Single(e => e.Name == "OnConsentFormLoadFailure").Args).ErrorCode);
    }

    [Fact]
    public void Reset_forgets_the_consent()
    {
        BeginLicensed();
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Admob.Reset();

        Assert.Equal(ConsentStatus.Unknown, Admob.GetConsentStatus());
        // The stub's Reset removes the gdprApplies, purpose and vendor consent keys.
        Assert.Null(Defaults.StringForKey("IABTCF_VendorConsents"));
        Assert.False(Admob.CanShowNonPersonalisedAds());
    }

    [Fact]
    public void Unlicensed_consent_calls_keep_their_defaults()
    {
        // This test never calls BeginLicensed, unlike the others; the stub's own status staying
        // Unknown shows that no consent update reached it.
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_EEA);

        Admob.InitialiseAndShowConsentForm();
        Admob.ShowPrivacyOptionsForm();

        Assert.Equal(new[] { "OnMobileAdsInitialized" }, EventNames);
        Assert.Equal(ConsentStatus.Unknown, Admob.GetConsentStatus());
        Assert.Equal(UMPConsentStatus.Unknown, UMPConsentInformation.SharedInstance.ConsentStatus);
        Assert.Null(Admob.CanShowPersonalisedAds());
        Assert.Null(Admob.CanShowNonPersonalisedAds());
        Assert.Null(Admob.CanShowLimitedAds());
        Assert.False(Admob.IsAdManagerInterstitialLoaded());
        Assert.Equal(0, Admob.GetNumberOfAdManagerRewardedLoaded());
    }

    /// <summary>
    /// Each string is a TCF bit string whose nth character stands for purpose n. Row one refuses
    /// purpose 1 and expects only limited ads; row two refuses purpose 3 and expects only
    /// non-personalised ads. Rows three and four cover purposes 2, 7, 9 and 10 by legitimate
    /// interest instead of consent. Non-personalised and personalised ads are expected only when
    /// vendor legitimate interests are also set.
    /// </summary>
    [Theory]
    [InlineData("0111111111", "", false, true, false, false)]
    [InlineData("1101111111", "", false, false, true, false)]
    [InlineData("1011110100", "0100001011", true, false, true, true)]
    [InlineData("1011110100", "0100001011", false, false, false, false)]
    public void Ad_choices_follow_the_stored_tcf_answers(string purposeConsents, string purposeInterests, bool vendorInterest, bool limited, bool nonPersonalised, bool personalised)
    {
        BeginLicensed();
        Admob.Init(geography: DebugGeography.DEBUG_GEOGRAPHY_NOT_EEA);
        // The answers are written after Init, so the checks below must read the defaults when they
        // are called.
        Defaults.SetString(purposeConsents, "IABTCF_PurposeConsents");
        Defaults.SetString(new string('1', 755), "IABTCF_VendorConsents");
        Defaults.SetString(purposeInterests, "IABTCF_PurposeLegitimateInterests");
        Defaults.SetString(vendorInterest ? new string('1', 755) : "", "IABTCF_VendorLegitimateInterests");

        Assert.Equal(limited, Admob.CanShowLimitedAds());
        Assert.Equal(nonPersonalised, Admob.CanShowNonPersonalisedAds());
        Assert.Equal(personalised, Admob.CanShowPersonalisedAds());
    }
}
