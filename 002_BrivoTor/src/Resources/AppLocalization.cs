using System.Globalization;

namespace BrivoTor.Localization;

/// <summary>
/// The one store of the app's UI texts: key → English text. Every text front (Res, AppText,
/// Strings, L, Loc, …) reads its texts from here, so the same text is kept once.
/// </summary>
public sealed class AppLocalization
{
    public static AppLocalization Instance { get; } = new();

    private static readonly Dictionary<string, string> Texts = new(StringComparer.Ordinal)
    {
        // ── Services and models ──────────────────────────────────────────────
        ["Update.AvailableUnknownVersion"] = "A BrivoTor update is available.",
        ["Update.AvailableUpdateVersionPrefix"] = "BrivoTor ",
        ["Update.AvailableUpdateVersionSuffix"] = " is available.",
        ["Update.CheckFailed"] = "Couldn't check for updates.",
        ["Update.Checking"] = "Checking for updates…",
        ["Update.DownloadFailed"] = "The update couldn't be downloaded.",
        ["Update.DownloadingUpdate"] = "Downloading the update…",
        ["Update.DownloadingUpdatePrefix"] = "Downloading BrivoTor ",
        ["Update.InstallFailed"] = "The update couldn't be installed.",
        ["Update.InstallingUpdate"] = "Installing the update…",
        ["Update.PercentSuffix"] = "% downloaded",
        ["Update.RestartDeferred"] = "The update will be installed when BrivoTor restarts.",
        ["Update.RestartWhenReady"] = "Restart BrivoTor to finish updating.",
        ["Update.ShowLastCheckPrefix"] = "BrivoTor ",
        ["Update.ShowLastCheckSuffix"] = " was available at the last check.",
        ["Update.StaleUnchecked"] = "BrivoTor hasn't checked for updates recently.",
        ["Update.UpToDate"] = "BrivoTor is up to date.",
        ["Update.MissingNativeUpdate"] = "The update plan was not created by the update service.",
        ["Update.MissingNativeRestartAsset"] = "No downloaded update is ready to install.",
        ["Operation.ShuttingDown"] = "BrivoTor is closing, so no new Java operation can start.",
        ["Operation.AlreadyQueued"] = "This Java runtime is already queued or being installed.",
        ["Operation.UpdateSafetyFailed"] = "The previous installation can't be removed safely, so the update did not start.",
        ["Operation.VerificationFailed"] = "The runtime was installed in an unexpected folder.",
        ["Operation.Finalizing"] = "Finishing…",
        ["Operation.Migrating"] = "Moving environment references…",
        ["Operation.DeletingPrevious"] = "Removing the previous version…",
        ["Operation.Configuring"] = "Saving the configuration…",
        ["Operation.State.Queued"] = "Queued",
        ["Operation.State.QueuedPosition"] = "Queued, position {0}",
        ["Operation.State.Preparing"] = "Preparing…",
        ["Operation.State.WaitingForAdministrator"] = "Waiting for administrator approval…",
        ["Operation.State.Downloading"] = "Downloading…",
        ["Operation.State.Verifying"] = "Verifying…",
        ["Operation.State.Extracting"] = "Extracting…",
        ["Operation.State.Installing"] = "Installing…",
        ["Operation.State.MigratingEnvironment"] = "Moving environment references…",
        ["Operation.State.RemovingPreviousInstallation"] = "Removing the previous version…",
        ["Operation.State.Finalizing"] = "Finishing…",
        ["Operation.State.Cancelling"] = "Cancelling…",
        ["Operation.State.Failed"] = "Failed",
        ["Operation.Transfer.Total"] = "of {0}",
        ["Operation.Transfer.Rate"] = "{0}/s",
        ["ThirdPartyLicense.Unknown"] = "Unknown licence",
        ["UserNotification_Action_DownloadAppUpdate"] = "Download update",
        ["UserNotification_Action_OpenOverview"] = "Open overview",
        ["UserNotification_Action_RestartToUpdate"] = "Restart to update",
        ["UserNotification_Error_BatchItemsEmpty"] = "A notification batch needs at least one item.",
        ["UserNotification_Error_BatchItemsMixed"] = "All items of a notification batch must have its kind and batch id.",
        ["UserNotification_Message_AppUpdatePrepared"] = "Restart BrivoTor to finish updating.",
        ["UserNotification_Message_AppUpdatePreparedWithVersion"] = "Restart BrivoTor to finish updating to version {0}.",
        ["UserNotification_Message_DownloadCompletionSuffix"] = "is ready to use.",
        ["UserNotification_Message_ListItemSuffix"] = " more",
        ["UserNotification_Message_ListOther"] = " and ",
        ["UserNotification_Message_ListPairSeparator"] = " and ",
        ["UserNotification_Message_ListSeparator"] = ", ",
        ["UserNotification_Message_ListSuffix"] = ".",
        ["UserNotification_Message_NeedUsageDecision"] = "are ready. Choose which one to use",
        ["UserNotification_Message_ReviewBeforeRestart"] = "were updated. Restart the apps that use them",
        ["UserNotification_Message_UpdateCompletionSuffix"] = "was updated.",
        ["UserNotification_Message_UpdateSuffix"] = "is installed.",
        ["UserNotification_Title_AppUpdateAvailable"] = "BrivoTor update available",
        ["UserNotification_Title_AppUpdatePrepared"] = "BrivoTor update ready",
        ["UserNotification_Title_JavaBatchDownloaded"] = "{0} Java runtimes downloaded",
        ["UserNotification_Title_JavaBatchUpdated"] = "{0} Java runtimes updated",
        ["UserNotification_Title_JavaDownloaded"] = "Java runtime downloaded",
        ["UserNotification_Title_JavaUpgraded"] = "Java runtime updated",
        ["Validation_InvalidInstallation_Title"] = "Invalid installation folder",
        ["InstallLocation_Invalid_Description"] = "Choose an existing folder on a local or network drive.",
        ["InstallLocation_Invalid_PermissionDenied_Description"] = "BrivoTor isn't allowed to read this folder.",
        ["InstallLocation_NeedsElevation_Title"] = "Administrator approval needed",
        ["InstallLocation_NeedsElevation_Description"] = "Installing into this folder asks for administrator approval each time.",

        // App self-update service (VelopackAppUpdateService)
        ["/update/notConfigured"] = "Updates are available in the installed app only.",
        ["/update/reasonNotInstalled"] = "This copy of BrivoTor was not installed by its installer, so it cannot update itself.",
        ["/update/upToDate"] = "BrivoTor is up to date.",
        ["/update/available"] = "A new version of BrivoTor is available.",
        ["/update/readyToRestart"] = "The update is downloaded and is installed when BrivoTor restarts.",
        ["/update/checkFailed"] = "Could not check for updates.",
        ["/update/downloadFailed"] = "Could not download the update.",
        ["/update/reasonNoPlan"] = "Check for updates before downloading.",
        ["/update/reasonNothingToApply"] = "No downloaded update is waiting to be installed.",
        ["/update/reasonNetwork"] = "The update server could not be reached. Check your network connection.",
        ["/update/reasonTls"] = "The secure connection to the update server failed.",
        ["/update/reasonTimeout"] = "The update server did not answer in time.",
        ["/update/reasonInvalidFeed"] = "The update server sent a release list that could not be read.",
        ["/update/reasonHttpStatus"] = "The update server answered with HTTP status {0}.",


        // ── App, MainWindow, onboarding and controls ─────────────────────────

        // ── Settings page ────────────────────────────────────────────────────

        // ── Home page ────────────────────────────────────────────────────────

    };

    public string Get(string key) => Texts.TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);
}
