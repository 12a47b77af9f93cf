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

        // ── App, MainWindow, onboarding and controls ─────────────────────────

        // ── Settings page ────────────────────────────────────────────────────
        ["/common/ok"] = "OK",
        ["Settings.Common.Cancel"] = "Cancel",
        ["Settings.Locations.InstallationLocation"] = "1 installation location",
        ["Settings.Locations.InstallationLocations"] = " installation locations",
        ["Settings.Locations.LocationLoadedFormat"] = "{0} is now the active location.",
        ["Settings.Locations.FolderOpenFailedTitle"] = "Couldn't open the folder",
        ["Settings.Locations.FolderOpenFailedBody"] = "The folder may have been moved or deleted, or you may not have access to it.",
        ["Settings.Locations.FolderErrorTitle"] = "This folder can't be used",
        ["Settings.Locations.SwitchTitle"] = "Switch to this location?",
        ["Settings.Locations.SwitchBody"] = "Running downloads and updates are cancelled, and Home shows the Java installations in this location.",
        ["Settings.Locations.SwitchPrimary"] = "Switch",
        ["Settings.Locations.RemoveTitle"] = "Remove this location?",
        ["Settings.Locations.RemoveBody"] = "BrivoTor stops managing the Java installations in this location. The folder and its files stay on disk.",
        ["Settings.Locations.RemovePrimary"] = "Remove",
        ["/settings/ManagementPathRequired"] = "At least one location is required",
        ["/settings/ManagementPathRequiredDesc"] = "BrivoTor needs at least one location to manage Java installations. Add another location before removing this one.",
        ["Settings.GitHubToken.Placeholder"] = "Paste a GitHub personal access token",
        ["Settings.GitHubToken.SavedPlaceholder"] = "A token is saved. Paste a new one to replace it",
        ["Settings.GitHubToken.SavedAndUnverified"] = "A token is saved. Select Test to check it with GitHub.",
        ["Settings.GitHubToken.StoreUnavailable"] = "Windows secure storage can't be read right now, so the token can't be used or changed.",
        ["Settings.GitHubToken.Valid"] = "GitHub token is valid",
        ["Settings.GitHubToken.Invalid"] = "GitHub token is not valid",
        ["Settings.GitHubToken.Unknown"] = "GitHub token status is unknown",
        ["Settings.GitHubToken.NoStatus"] = "No GitHub token saved",
        ["Settings.GitHubToken.Removed"] = "The GitHub token was removed.",
        ["Settings.GitHubToken.RemoveFailed"] = "The GitHub token couldn't be removed from Windows secure storage.",
        ["Settings.GitHubToken.CreationLaunchFailed"] = "The GitHub token page couldn't be opened in your browser.",
        ["/settings/validationEmpty"] = "Enter a token first.",
        ["/settings/validationChecking"] = "Checking the token with GitHub…",
        ["/settings/validationValidReady"] = "The token is valid and saved.",
        ["/settings/validationRateLimitedReady"] = "GitHub accepted the token but is limiting requests right now. The token is saved.",
        ["/settings/validationRateLimited"] = "GitHub is limiting requests right now. Try again later.",
        ["/settings/validationInvalid"] = "GitHub rejected this token. Check that it was copied completely and hasn't expired.",
        ["/settings/validationForbidden"] = "GitHub refused access with this token.",
        ["/settings/validationUnavailable"] = "GitHub couldn't be reached to check the token. Try again later.",
        ["/settings/validationSaveFailed"] = "The token couldn't be read from or saved to Windows secure storage.",
        ["/settings/validationValid"] = "The saved token is valid.",
        ["/settings/validationStoredInvalid"] = "GitHub rejected the saved token. Paste a new one.",
        ["/settings/validationNoTokenSaved"] = "No token is saved.",
        ["Settings.Advanced.ResetConfirmTitle"] = "Reset app data?",
        ["Settings.Advanced.ResetConfirmBody"] = "This removes your settings, the saved GitHub token, the list of Java locations and the legal acknowledgements, then restarts BrivoTor. Installed Java runtimes are not deleted.",
        ["Settings.Advanced.ResetConfirmPrimary"] = "Reset and restart",
        ["Settings.Advanced.ResetSucceeded"] = "App data was reset.",
        ["Settings.Advanced.ResetFailed"] = "App data couldn't be reset.",
        ["Settings.Advanced.Cancelled"] = "The reset took too long and was cancelled.",
        ["Settings.Advanced.OpenLogsFailed"] = "The logs folder couldn't be opened.",
        ["Settings.Advanced.OpenLogsError"] = "Something went wrong while opening the logs folder.",
        ["Settings.Advanced.DiagnosticsExportedFormat"] = "Diagnostics exported to {0}",
        ["Settings.Advanced.DiagnosticsExportFailed"] = "Diagnostics couldn't be exported.",

        // ── Home page ────────────────────────────────────────────────────────

    };

    public string Get(string key) => Texts.TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);
}
