namespace Plugin.CaltaFen.Extra;
/// <summary>
/// EventArgs extra arguments that can be sent with the event
/// </summary>
public class MTEventArgs : EventArgs
{
    /// <summary>
    /// Nullable so that events with no error can leave it unset.
    /// </summary>
    public int? ErrorCode { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorDomain { get; set; }
    /// <summary>
    /// RewardAmount and RewardType are only meaningful for reward events.
    /// </summary>
    public int RewardAmount { get; set; }
    public string? RewardType { get; set; }
}
