namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Whether the app must offer an entry point to the privacy options form.
    /// </summary>
    public enum PrivacyOptionStatus
    {
        Unknown,
        NotRequired,
        Required
    }
}
