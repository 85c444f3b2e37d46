// Stand-in for the iOS AppTrackingTransparency namespace. The status stays NotDetermined until the
// app asks; the user's answer to the prompt is a setting of the host's part.
namespace AppTrackingTransparency;

public enum ATTrackingManagerAuthorizationStatus
{
    NotDetermined,
    Restricted,
    Denied,
    Authorized
}

public static class ATTrackingManager
{
    /// <summary>What the user answers when prompted; NotDetermined leaves the prompt unanswered.</summary>
    public static ATTrackingManagerAuthorizationStatus UserAnswer { get; set; } = ATTrackingManagerAuthorizationStatus.Denied;

    /// <summary>The stored answer; the host's part may reset it, as the Settings app does.</summary>
    public static ATTrackingManagerAuthorizationStatus TrackingAuthorizationStatus { get; set; }

    /// <summary>Prompts only while the status is NotDetermined; an answer is kept.</summary>
    public static Task<ATTrackingManagerAuthorizationStatus> RequestTrackingAuthorizationAsync()
    {
        if (TrackingAuthorizationStatus == ATTrackingManagerAuthorizationStatus.NotDetermined)
            TrackingAuthorizationStatus = UserAnswer;
        return Task.FromResult(TrackingAuthorizationStatus);
    }
}
