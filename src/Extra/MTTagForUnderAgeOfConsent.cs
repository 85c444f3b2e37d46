namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Under-age-of-consent tag applied to the request configuration.
    /// </summary>
    public enum MTTagForUnderAgeOfConsent
    {
        TagForUnderAgeOfConsentUnspecified,
        TagForUnderAgeOfConsentFalse,
        TagForUnderAgeOfConsentTrue
    }
}
