namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Predefined banner sizes for MAUI
    /// </summary>
    public enum BannerSize
    {
        /// <summary>
        /// Banner of 320x50
        /// </summary>
        Banner,
        /// <summary>
        /// Large Banner of 320x100
        /// </summary>
        LargeBanner,
        /// <summary>
        /// Medium Retangle size of 300x250
        /// </summary>
        MediumRectangle,
        /// <summary>
        /// Banner of 468x60
        /// </summary>
        FullBanner,
        /// <summary>
        /// Banner of 728x90
        /// </summary>
        Leaderboard,
        /// <summary>
        /// AnchoredAdaptive
        /// </summary>
        AnchoredAdaptive,
        /// <summary>
        /// InlineAdaptive
        /// </summary>
        InlineAdaptive,
        /// <summary>
        /// Smart the height will be 32, 50, or 90 on phones and and 50 or 90 on tablets
        /// </summary>
        Smart,
    }
}
