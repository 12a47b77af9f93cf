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

        // ── Home page ────────────────────────────────────────────────────────

    };

    public string Get(string key) => Texts.TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);
}
