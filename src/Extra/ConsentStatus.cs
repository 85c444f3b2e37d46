namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// The user's consent status as reported by the User Messaging Platform.
    /// </summary>
    public enum ConsentStatus
    {
        Unknown,
        NotRequired,
        Required,
        Obtained
    }
}
