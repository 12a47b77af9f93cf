using BrivoTor.Localization;

namespace BrivoTor.Services;

/// <summary>
/// Texts of the app-update status, read from AppLocalization.
/// </summary>
internal static class UpdateStrings
{
    public static string AvailableUnknownVersion => Get(nameof(AvailableUnknownVersion));
    public static string AvailableUpdateVersionPrefix => Get(nameof(AvailableUpdateVersionPrefix));
    public static string AvailableUpdateVersionSuffix => Get(nameof(AvailableUpdateVersionSuffix));
    public static string CheckFailed => Get(nameof(CheckFailed));
    public static string Checking => Get(nameof(Checking));
    public static string DownloadFailed => Get(nameof(DownloadFailed));
    public static string DownloadingUpdate => Get(nameof(DownloadingUpdate));
    public static string DownloadingUpdatePrefix => Get(nameof(DownloadingUpdatePrefix));
    public static string InstallFailed => Get(nameof(InstallFailed));
    public static string InstallingUpdate => Get(nameof(InstallingUpdate));
    public static string PercentSuffix => Get(nameof(PercentSuffix));
    public static string RestartDeferred => Get(nameof(RestartDeferred));
    public static string RestartWhenReady => Get(nameof(RestartWhenReady));
    public static string ShowLastCheckPrefix => Get(nameof(ShowLastCheckPrefix));
    public static string ShowLastCheckSuffix => Get(nameof(ShowLastCheckSuffix));
    public static string StaleUnchecked => Get(nameof(StaleUnchecked));
    public static string UpToDate => Get(nameof(UpToDate));

    private static string Get(string name) => AppLocalization.Instance.Get("Update." + name);
}

/// <summary>
/// Messages of the Velopack client adapter.
/// </summary>
internal static class CoreText
{
    public static string MissingNativeUpdate => AppLocalization.Instance.Get("Update.MissingNativeUpdate");
    public static string MissingNativeRestartAsset => AppLocalization.Instance.Get("Update.MissingNativeRestartAsset");
}

/// <summary>
/// Texts of the toast notifications; each member reads the key of its own name.
/// </summary>
internal static class Res
{
    public static string UserNotification_Error_BatchItemsEmpty => Get(nameof(UserNotification_Error_BatchItemsEmpty));
    public static string UserNotification_Error_BatchItemsMixed => Get(nameof(UserNotification_Error_BatchItemsMixed));
    public static string UserNotification_Message_AppUpdatePrepared => Get(nameof(UserNotification_Message_AppUpdatePrepared));
    public static string UserNotification_Message_AppUpdatePreparedWithVersion => Get(nameof(UserNotification_Message_AppUpdatePreparedWithVersion));
    public static string UserNotification_Message_DownloadCompletionSuffix => Get(nameof(UserNotification_Message_DownloadCompletionSuffix));
    public static string UserNotification_Message_ListItemSuffix => Get(nameof(UserNotification_Message_ListItemSuffix));
    public static string UserNotification_Message_ListOther => Get(nameof(UserNotification_Message_ListOther));
    public static string UserNotification_Message_ListPairSeparator => Get(nameof(UserNotification_Message_ListPairSeparator));
    public static string UserNotification_Message_ListSeparator => Get(nameof(UserNotification_Message_ListSeparator));
    public static string UserNotification_Message_ListSuffix => Get(nameof(UserNotification_Message_ListSuffix));
    public static string UserNotification_Message_NeedUsageDecision => Get(nameof(UserNotification_Message_NeedUsageDecision));
    public static string UserNotification_Message_ReviewBeforeRestart => Get(nameof(UserNotification_Message_ReviewBeforeRestart));
    public static string UserNotification_Message_UpdateCompletionSuffix => Get(nameof(UserNotification_Message_UpdateCompletionSuffix));
    public static string UserNotification_Message_UpdateSuffix => Get(nameof(UserNotification_Message_UpdateSuffix));
    public static string UserNotification_Title_AppUpdateAvailable => Get(nameof(UserNotification_Title_AppUpdateAvailable));
    public static string UserNotification_Title_AppUpdatePrepared => Get(nameof(UserNotification_Title_AppUpdatePrepared));
    public static string UserNotification_Title_JavaBatchDownloaded => Get(nameof(UserNotification_Title_JavaBatchDownloaded));
    public static string UserNotification_Title_JavaBatchUpdated => Get(nameof(UserNotification_Title_JavaBatchUpdated));
    public static string UserNotification_Title_JavaDownloaded => Get(nameof(UserNotification_Title_JavaDownloaded));
    public static string UserNotification_Title_JavaUpgraded => Get(nameof(UserNotification_Title_JavaUpgraded));

    private static string Get(string key) => AppLocalization.Instance.Get(key);
}

/// <summary>
/// Texts of the services. Partial: the pages add their own members in their own file.
/// </summary>
public static partial class AppText
{
    /// <summary>
    /// Java operation messages; the Log* members are message templates for the logger, not
    /// localized texts.
    /// </summary>
    public static class Operation
    {
        public static string ShuttingDown() => Get(nameof(ShuttingDown));
        public static string AlreadyQueued() => Get(nameof(AlreadyQueued));
        public static string UpdateSafetyFailed() => Get(nameof(UpdateSafetyFailed));
        public static string VerificationFailed() => Get(nameof(VerificationFailed));
        public static string Finalizing() => Get(nameof(Finalizing));
        public static string Migrating() => Get(nameof(Migrating));
        public static string DeletingPrevious() => Get(nameof(DeletingPrevious));
        public static string Configuring() => Get(nameof(Configuring));

        public static string LogQueued() => "Java operation {OperationId} queued: {Kind} {Distribution} {Version}";
        public static string LogStarted() => "Java operation {OperationId} started";
        public static string LogSucceeded() => "Java operation {OperationId} succeeded in {ElapsedMs} ms";
        public static string LogCancelled() => "Java operation {OperationId} cancelled";
        public static string LogFailed() => "Java operation {OperationId} failed: {Kind} {Distribution} after {ElapsedMs} ms";

        private static string Get(string name) => AppLocalization.Instance.Get("Operation." + name);
    }
}
