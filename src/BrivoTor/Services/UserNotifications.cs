namespace BrivoTor.Services;

public enum UserNotificationTrigger
{
    JavaDownloadCompleted,
    JavaUpdateCompleted,
    JavaUpdatesFound,
    AppUpdateAvailable,
    /// <summary>
    /// Has no settings key of its own among the notification settings, unlike the other triggers.
    /// </summary>
    AppUpdateReadyToRestart
}

public static class NotificationActions
{
    /// <summary>
    /// Action strings travel with a notification and are matched exactly when it is activated, so
    /// their values must stay fixed.
    /// </summary>
    public const string ShowHome = "ShowHome";
    public const string ShowSettings = "ShowSettings";
    public const string ShowAppUpdateRestart = "ShowAppUpdateRestart";

    /// <summary>
    /// Names of the toast arguments that carry the action and the target path.
    /// </summary>
    public const string Argument = "action";
    public const string TargetPathArgument = "targetPath";

    /// <summary>
    /// The action assumed for a notification that carries none.
    /// </summary>
    public const string Open = ShowHome;
}
