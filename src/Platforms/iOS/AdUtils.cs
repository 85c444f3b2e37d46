/*
 * Reads IAB TCF consent values that a consent tool stores in NSUserDefaults, and decides whether
 * GDPR applies and which kind of ads (personalized, non-personalized or limited) the stored
 * choices allow. The three CanShow methods read the same four strings, where each position holds
 * '1' or '0' for one purpose or vendor. They differ only in how they treat the storage purposes,
 * and all three require purposes 2, 7, 9 and 10 through consent or legitimate interest. Purpose
 * and vendor numbers are 1-based, so HasAttribute checks the character at index minus one.
 */
using Foundation;

namespace Plugin.CaltaFen.Platforms.iOS;

internal static partial class AdUtils
{
    internal static bool GDPRApplies() {
        var defaults = NSUserDefaults.StandardUserDefaults;
        // IntForKey returns 0 for a missing key, so an absent value counts as not applying.
        var gdprApplies = defaults.IntForKey("IABTCF_gdprApplies"); // 1 means applies, 0 means not
        return gdprApplies == 1;
    }
    /// <summary>
    /// Unlike the helpers below, this takes a 0-based index: index 0 reads purpose 1. A missing
    /// string or an out-of-range index yields false.
    /// </summary>
    internal static bool HasConsentForPurposeN(int index) {
        var defaults = NSUserDefaults.StandardUserDefaults;
        var purposeConsents = defaults.StringForKey("IABTCF_PurposeConsents"); // A string of 1s and 0s
        return !string.IsNullOrEmpty(purposeConsents) && index >= 0 && index < purposeConsents.Length
            && purposeConsents[index] == '1';
    }

    /// <summary>
    /// Requires consent for storage purposes 1, 3 and 4 plus vendor consent, and each of purposes
    /// 2, 7, 9 and 10 covered by consent or legitimate interest. Example: PurposeConsents
    /// "1111111111" together with a '1' at the vendor's position in VendorConsents passes.
    /// </summary>
    internal static bool CanShowPersonalizedAds(int vendorId = 755) {
        var storageConsent = new List<int> { 1, 3, 4 };
        var requiredPurposes = new List<int> { 2, 7, 9, 10 };
        var defaults = NSUserDefaults.StandardUserDefaults;
        // Missing keys become empty strings, for which HasAttribute returns false for any positive
        // index.
        var purposeConsent = defaults.StringForKey("IABTCF_PurposeConsents") ?? "";
        var vendorConsent = defaults.StringForKey("IABTCF_VendorConsents") ?? "";
        var vendorLi = defaults.StringForKey("IABTCF_VendorLegitimateInterests") ?? "";
        var purposeLi = defaults.StringForKey("IABTCF_PurposeLegitimateInterests") ?? "";
        var hasVendorConsent = HasAttribute(vendorConsent, vendorId);
        var hasVendorLi = HasAttribute(vendorLi, vendorId);
        return HasConsentFor(storageConsent, purposeConsent, hasVendorConsent) &&
            HasConsentOrLegitimateInterestFor(requiredPurposes, purposeConsent, purposeLi,
            hasVendorConsent, hasVendorLi);
    }

    /// <summary>
    /// Same checks as CanShowPersonalizedAds, except only purpose 1 needs consent among the storage
    /// purposes.
    /// </summary>
    internal static bool CanShowNonPersonalisedAds(int vendorId = 755) {
        var storageConsent = new List<int> { 1 };
        var requiredPurposes = new List<int> { 2, 7, 9, 10 };
        var defaults = NSUserDefaults.StandardUserDefaults;
        var purposeConsent = defaults.StringForKey("IABTCF_PurposeConsents") ?? "";
        var vendorConsent = defaults.StringForKey("IABTCF_VendorConsents") ?? "";
        var vendorLi = defaults.StringForKey("IABTCF_VendorLegitimateInterests") ?? "";
        var purposeLi = defaults.StringForKey("IABTCF_PurposeLegitimateInterests") ?? "";
        var hasVendorConsent = HasAttribute(vendorConsent, vendorId);
        var hasVendorLi = HasAttribute(vendorLi, vendorId);
        return HasConsentFor(storageConsent, purposeConsent, hasVendorConsent) &&
            HasConsentOrLegitimateInterestFor(requiredPurposes, purposeConsent, purposeLi,
            hasVendorConsent, hasVendorLi);
    }

    /// <summary>
    /// Requires purpose 1 to be explicitly refused ('0' at position 1) instead of consented, with
    /// no vendor check for it; an empty or missing string fails that test.
    /// </summary>
    internal static bool CanShowLimitedAds(int vendorId = 755)
    {
        var storageConsent = new List<int> { 1 };
        var requiredPurposes = new List<int> { 2, 7, 9, 10 };
        var defaults = NSUserDefaults.StandardUserDefaults;
        var purposeConsent = defaults.StringForKey("IABTCF_PurposeConsents") ?? "";
        var vendorConsent = defaults.StringForKey("IABTCF_VendorConsents") ?? "";
        var vendorLi = defaults.StringForKey("IABTCF_VendorLegitimateInterests") ?? "";
        var purposeLi = defaults.StringForKey("IABTCF_PurposeLegitimateInterests") ?? "";
        var hasVendorConsent = HasAttribute(vendorConsent, vendorId);
        var hasVendorLi = HasAttribute(vendorLi, vendorId);
        return HasNegateAttribute(purposeConsent, storageConsent[0]) &&
               HasConsentOrLegitimateInterestFor(requiredPurposes, purposeConsent, purposeLi,
                   hasVendorConsent, hasVendorLi);
    }

    /// <summary>
    /// Example: input "1011" and index 3 give true, since the length 4 is at least 3 and input[2]
    /// is '1'; index 5 gives false because the string is too short.
    /// </summary>
    static bool HasAttribute(string input, int index) => input.Length >= index && input[index - 1] == '1';
    
    static bool HasNegateAttribute(string input, int index) => !string.IsNullOrEmpty(input) && input.Length >= index &&
                                                               input[index - 1] == '0';

    static bool HasConsentFor(List<int> purposes, string purposeConsent, bool hasVendorConsent)
        => purposes.TrueForAll(p => HasAttribute(purposeConsent, p)) && hasVendorConsent;

    /// <summary>
    /// A purpose passes through legitimate interest only when the vendor also has legitimate
    /// interest, or through consent only when the vendor also has consent; purpose legitimate
    /// interest paired with vendor consent does not count.
    /// </summary>
    static bool HasConsentOrLegitimateInterestFor(List<int> purposes, string purposeConsent, string purposeLi,
        bool hasVendorConsent, bool hasVendorLi) => purposes.TrueForAll(p =>
            (HasAttribute(purposeLi, p) && hasVendorLi) || (HasAttribute(purposeConsent, p) && hasVendorConsent));
}
