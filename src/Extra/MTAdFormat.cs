namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// The format of the ad that produced a paid event.
    /// </summary>
    public enum MTAdFormat
    {
        Banner,
        Interstitial,
        Rewarded,
        RewardedInterstitial,
        Native
    }
}
