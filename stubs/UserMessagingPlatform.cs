// Stand-in for the User Messaging Platform binding (MT.UMP.iOS): a consent state machine. The
// debug geography decides whether consent is required (EEA) or not; the consent form, when
// presented, stores the user's consent as the IAB TCF keys in the standard user defaults.
using Foundation;
using UIKit;

namespace MT.UMP.iOS;

public enum UMPConsentStatus
{
    Unknown,
    Required,
    NotRequired,
    Obtained
}

public enum UMPFormStatus
{
    Unknown,
    Available,
    Unavailable
}

public enum UMPPrivacyOptionsRequirementStatus
{
    Unknown,
    NotRequired,
    Required
}

public enum UMPDebugGeography
{
    Disabled = 0,
    EEA = 1,
    NotEEA = 2
}

public class UMPDebugSettings : NSObject
{
    public string[]? TestDeviceIdentifiers { get; set; }

    public UMPDebugGeography Geography { get; set; }
}

public class UMPRequestParameters : NSObject
{
    public bool TagForUnderAgeOfConsent { get; set; }

    public UMPDebugSettings? DebugSettings { get; set; }
}

public class UMPConsentInformation : NSObject
{
    internal const string ErrorDomain = "com.google.ump";
    private static readonly string[] ConsentKeys = { "IABTCF_gdprApplies", "IABTCF_PurposeConsents", "IABTCF_VendorConsents" };

    public static UMPConsentInformation SharedInstance { get; } = new();

    public UMPConsentStatus ConsentStatus { get; private set; }

    public UMPFormStatus FormStatus { get; private set; }

    public UMPPrivacyOptionsRequirementStatus PrivacyOptionsRequirementStatus { get; private set; }

    public bool CanRequestAds => ConsentStatus is UMPConsentStatus.Obtained or UMPConsentStatus.NotRequired;

    /// <summary>
    /// Needs the app ID in Info.plist. In the EEA consent is required unless it is stored;
    /// elsewhere it is not required.
    /// </summary>
    public void RequestConsentInfoUpdate(UMPRequestParameters? parameters, Action<NSError?> completionHandler)
    {
        if (NSBundle.MainBundle.ObjectForInfoDictionary("GADApplicationIdentifier") == null)
        {
            completionHandler(new NSError(ErrorDomain, 2, "Invalid app ID: GADApplicationIdentifier is missing from Info.plist."));
            return;
        }
        var inEea = parameters?.DebugSettings?.Geography == UMPDebugGeography.EEA;
        var defaults = NSUserDefaults.StandardUserDefaults;
        defaults.SetInt(inEea ? 1 : 0, "IABTCF_gdprApplies");
        ConsentStatus = !inEea ? UMPConsentStatus.NotRequired
            : string.IsNullOrEmpty(defaults.StringForKey("IABTCF_PurposeConsents")) ? UMPConsentStatus.Required : UMPConsentStatus.Obtained;
        FormStatus = inEea ? UMPFormStatus.Available : UMPFormStatus.Unavailable;
        PrivacyOptionsRequirementStatus = inEea ? UMPPrivacyOptionsRequirementStatus.Required : UMPPrivacyOptionsRequirementStatus.NotRequired;
        completionHandler(null);
    }

    /// <summary>Forgets the stored consent and the statuses.</summary>
    public void Reset()
    {
        foreach (var key in ConsentKeys)
            NSUserDefaults.StandardUserDefaults.RemoveObject(key);
        ConsentStatus = UMPConsentStatus.Unknown;
        FormStatus = UMPFormStatus.Unknown;
        PrivacyOptionsRequirementStatus = UMPPrivacyOptionsRequirementStatus.Unknown;
    }

    /// <summary>The user consents to every purpose and vendor (vendor 755 among them).</summary>
    internal void StoreConsent()
    {
        NSUserDefaults.StandardUserDefaults.SetString(new string('1', 10), "IABTCF_PurposeConsents");
        NSUserDefaults.StandardUserDefaults.SetString(new string('1', 755), "IABTCF_VendorConsents");
        ConsentStatus = UMPConsentStatus.Obtained;
    }
}

public static class UMPConsentForm
{
    /// <summary>
    /// Presents the form when consent is required, and the user consents. Before a consent info
    /// update there is no form.
    /// </summary>
    public static void LoadAndPresentIfRequired(UIViewController? viewController, Action<NSError?> completionHandler)
    {
        var information = UMPConsentInformation.SharedInstance;
        if (information.ConsentStatus == UMPConsentStatus.Unknown)
        {
            completionHandler(new NSError(UMPConsentInformation.ErrorDomain, 7, "No consent form is available."));
            return;
        }
        if (information.ConsentStatus == UMPConsentStatus.Required)
        {
            if (viewController == null)
            {
                completionHandler(InvalidViewController());
                return;
            }
            information.StoreConsent();
        }
        completionHandler(null);
    }

    /// <summary>Presents the privacy options when they are required; the user keeps their choices.</summary>
    public static void PresentPrivacyOptionsForm(UIViewController? viewController, Action<NSError?> completionHandler)
    {
        if (UMPConsentInformation.SharedInstance.PrivacyOptionsRequirementStatus != UMPPrivacyOptionsRequirementStatus.Required)
            completionHandler(new NSError(UMPConsentInformation.ErrorDomain, 7, "The privacy options form is not required."));
        else
            completionHandler(viewController == null ? InvalidViewController() : null);
    }

    private static NSError InvalidViewController() => new(UMPConsentInformation.ErrorDomain, 9, "A view controller is required to present the form.");
}
