/*
 * Immutable update-download outcome with the same fields as the check result, minus the timestamp.
 */
namespace BrivoTor.Models;

public sealed record AppUpdateDownloadResult(
    AppUpdateStatus Status,
    string Message,
    string? AvailableVersion = null,
    string? ReleaseNotesUrl = null,
    string? DiagnosticReason = null);
