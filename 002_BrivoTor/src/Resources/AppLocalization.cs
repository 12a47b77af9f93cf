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
