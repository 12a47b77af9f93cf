/*
 * Immutable update snapshot that adds a progress percentage and a restart-deferral flag to the
 * check-result fields.
 */
namespace BrivoTor.Models;

public sealed record AppUpdateState(
    AppUpdateStatus Status,
    string Message,
    string? AvailableVersion = null,
    string? ReleaseNotesUrl = null,
    string? DiagnosticReason = null,
    DateTimeOffset? CheckedAt = null,
    int ProgressPercent = 0,
    bool IsRestartDeferred = false)
{
    /// <summary>
    /// Shared starting state before any check, with zero progress and no deferral.
    /// </summary>
    public static AppUpdateState NotChecked { get; } = new(
        AppUpdateStatus.NotChecked,
        "Check for the latest release before applying an update.");
}
