using BrivoTor.Localization;
using BrivoTor.Services;

namespace BrivoTor.Pages;

// Text fronts the SettingsPage parts use. Each is a thin view of AppLocalization ("Settings page"
// section); where two fronts name the same text they read the same key.

internal static class Localized
{
    internal static class Common
    {
        public static string OK => AppLocalization.Instance.Get("/common/ok");
    }

    internal static class SettingsLocations
    {
        public static string InstallationLocation => AppLocalization.Instance.Get("Settings.Locations.InstallationLocation");
        public static string InstallationLocations => AppLocalization.Instance.Get("Settings.Locations.InstallationLocations");
        public static string LocationLoadedFormat => AppLocalization.Instance.Get("Settings.Locations.LocationLoadedFormat");
        public static string LocationLimitReachedFormat(int limit) => AppLocalization.Instance.Format("Settings.Locations.LocationLimitReachedFormat", limit);
        public static string FolderOpenFailedTitle => AppLocalization.Instance.Get("Settings.Locations.FolderOpenFailedTitle");
        public static string FolderOpenFailedBody => AppLocalization.Instance.Get("Settings.Locations.FolderOpenFailedBody");
        public static string FolderErrorTitle => AppLocalization.Instance.Get("Settings.Locations.FolderErrorTitle");
    }

    internal static class SettingsGitHubToken
    {
        public static string TokenSavedAndUnverified => AppLocalization.Instance.Get("Settings.GitHubToken.SavedAndUnverified");
        public static string TokenStoreUnavailable => AppLocalization.Instance.Get("Settings.GitHubToken.StoreUnavailable");
    }
}

internal static class LocalizedStrings
{
    public static string GitHubTokenSavedPlaceholder => AppLocalization.Instance.Get("Settings.GitHubToken.SavedPlaceholder");
    public static string GitHubTokenPlaceholder => AppLocalization.Instance.Get("Settings.GitHubToken.Placeholder");
    public static string GitHubTokenValid => AppLocalization.Instance.Get("Settings.GitHubToken.Valid");
    public static string GitHubTokenInvalid => AppLocalization.Instance.Get("Settings.GitHubToken.Invalid");
    public static string GitHubTokenUnknown => AppLocalization.Instance.Get("Settings.GitHubToken.Unknown");
    public static string GitHubTokenNoStatus => AppLocalization.Instance.Get("Settings.GitHubToken.NoStatus");
    public static string GitHubTokenRemoved => AppLocalization.Instance.Get("Settings.GitHubToken.Removed");
    public static string GitHubTokenRemoveFailed => AppLocalization.Instance.Get("Settings.GitHubToken.RemoveFailed");
    public static string GitHubTokenCreationLaunchFailed => AppLocalization.Instance.Get("Settings.GitHubToken.CreationLaunchFailed");
    public static string ActionResetSuccess => AppLocalization.Instance.Get("Settings.Advanced.ResetSucceeded");
    public static string ActionResetError => AppLocalization.Instance.Get("Settings.Advanced.ResetFailed");
    public static string CancelledGeneric => AppLocalization.Instance.Get("Settings.Advanced.Cancelled");
}

internal static class L
{
    public static string Common_Cancel => AppLocalization.Instance.Get("Settings.Common.Cancel");
    public static string JavaLocation_Switch_Title => AppLocalization.Instance.Get("Settings.Locations.SwitchTitle");
    public static string JavaLocation_Switch_Body => AppLocalization.Instance.Get("Settings.Locations.SwitchBody");
    public static string JavaLocation_Switch_Primary => AppLocalization.Instance.Get("Settings.Locations.SwitchPrimary");
    public static string JavaLocation_Remove_Title => AppLocalization.Instance.Get("Settings.Locations.RemoveTitle");
    public static string JavaLocation_Remove_Body => AppLocalization.Instance.Get("Settings.Locations.RemoveBody");
    public static string JavaLocation_Remove_Primary => AppLocalization.Instance.Get("Settings.Locations.RemovePrimary");
    public static string Settings_Advanced_ResetConfirm_Title => AppLocalization.Instance.Get("Settings.Advanced.ResetConfirmTitle");
    public static string Settings_Advanced_ResetConfirm_Body => AppLocalization.Instance.Get("Settings.Advanced.ResetConfirmBody");
    public static string Settings_Advanced_ResetConfirm_Primary => AppLocalization.Instance.Get("Settings.Advanced.ResetConfirmPrimary");
    public static string Settings_Advanced_ResetFailed => AppLocalization.Instance.Get("Settings.Advanced.ResetFailed");
    public static string Settings_Advanced_OpenLogsFailed => AppLocalization.Instance.Get("Settings.Advanced.OpenLogsFailed");
    public static string Settings_Advanced_OpenLogsFailError => AppLocalization.Instance.Get("Settings.Advanced.OpenLogsError");
    public static string Settings_Advanced_GitHubTokenOpenFailed => AppLocalization.Instance.Get("Settings.GitHubToken.CreationLaunchFailed");
    public static string Settings_Advanced_DiagnosticsExportFailed => AppLocalization.Instance.Get("Settings.Advanced.DiagnosticsExportFailed");
    public static string Settings_Advanced_DiagnosticsExported(string archivePath) => AppLocalization.Instance.Format("Settings.Advanced.DiagnosticsExportedFormat", archivePath);
}

internal static class SettingsTextExtensions
{
    /// <summary>
    /// The string itself is the key, e.g. "/settings/validationEmpty".Loc().
    /// </summary>
    public static string Loc(this string key) => AppLocalization.Instance.Get(key);
}

/// <summary>
/// Plain constants, not texts: the folder picker's filter and the JDK configuration file name.
/// </summary>
internal static class JMP_Strings
{
    public const string folderPickerFilter = "*";
    public const string configFile = AppConfigFiles.JavaManager;
}
