namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Publisher privacy personalization state applied to the request configuration.
    /// </summary>
    public enum MTPublisherPrivacyPersonalizationState
    {
        Default = 0,
        Enabled,
        Disabled
    }
}
