namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// The desired app-requested aspect ratio for returned media content (used when loading native ads).
    /// </summary>
    public enum AdMediaAspectRatio
    {
        /// <summary>
        /// No explicit values, so inserting a member renumbers every member after it.
        /// </summary>
        Landscape,  // Primarily landscape images.	
        Portrait,  // Primarily portrait images.
        Square,  // Square-shaped images.
        Any, // Any image orientation.
    }
}
