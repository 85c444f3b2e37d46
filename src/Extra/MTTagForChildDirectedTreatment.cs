namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// Child-directed treatment tag applied to the request configuration.
    /// </summary>
    public enum MTTagForChildDirectedTreatment
    {
        TagForChildDirectedTreatmentUnspecified,
        TagForChildDirectedTreatmentFalse,
        TagForChildDirectedTreatmentTrue
    }
}
