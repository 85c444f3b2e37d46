namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Where a collapsible banner expands from; None asks for a normal banner.
    /// </summary>
    public enum CollapsibleBannerMode
    {
        None = 0,
        Top,
        Bottom
    }
}
