namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Maximum ad content rating; the unset value falls back to General.
    /// </summary>
    public enum MTMaxAdContentRating
    {
        MaxAdContentRatingUnspecified = 0,
        MaxAdContentRatingG,
        MaxAdContentRatingPg,
        MaxAdContentRatingT,
        MaxAdContentRatingMa
    }
}
