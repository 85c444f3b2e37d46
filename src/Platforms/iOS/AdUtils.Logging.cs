/*
 * Logging entry point for purpose and vendor consent and legitimate-interest values.
 */
namespace Plugin.CaltaFen.Platforms.iOS;

internal static partial class AdUtils
{
    internal static void LogConsentDetails(string purposeConsent, 
        string purposeLi, 
        bool hasVendorConsent,
        bool hasVendorLi)
    {
    }
}
