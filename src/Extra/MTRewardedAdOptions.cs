namespace Plugin.CaltaFen.Extra;

/// <summary>
/// Optional options passed with a rewarded ad load; null sends neither value.
/// </summary>
public class MTRewardedAdOptions
{
    /// <summary>
    /// Custom data for server-side verification.
    /// </summary>
    public string? CustomData { get; set; }

    /// <summary>
    /// User id for SSV for more information
    /// https://developers.google.com/admob/ios/ssv
    /// https://developers.google.com/admob/android/ssv
    /// </summary>
    public string? UserId { get; set; }
}
