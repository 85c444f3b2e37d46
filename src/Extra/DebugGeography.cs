namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Debug geography for consent testing. The numbers are cast straight to the UMP values, so
    /// they cannot change.
    /// </summary>
    public enum DebugGeography
    {
        DEBUG_GEOGRAPHY_DISABLED = 0,
        DEBUG_GEOGRAPHY_EEA = 1,
        DEBUG_GEOGRAPHY_NOT_EEA = 2
    }
}
