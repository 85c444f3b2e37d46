namespace Plugin.CaltaFen.Extra;

/// <summary>
/// A generic argument that passes all the parameters needs for the advert events.
/// </summary>
public class MTEventArgs : EventArgs
{
    /// <summary>
    /// Null when the event has no error code.
    /// </summary>
    public int? ErrorCode;
    public string ErrorMessage;
    public string ErrorDomain;
    public int RewardAmount;
    public string RewardType;
}

/// <summary>
/// Optional values attached to a rewarded ad request; either may be left null.
/// </summary>
public class MTRewardedAdOptions
{
    public string? CustomData { get; set; }
    public string? UserId { get; set; }
}

public class MyAd<T>
{
    /// <summary>
    /// Set at construction and used by the loader to expire ads after 60 minutes.
    /// </summary>
    public DateTime LoadTime;
    public T MyAdvert;

    public MyAd(T advert)
    {
        MyAdvert = advert;
        LoadTime = DateTime.Now;
    }
}
