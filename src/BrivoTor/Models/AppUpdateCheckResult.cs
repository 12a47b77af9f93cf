/*
 * Immutable update-check outcome whose optional version, notes link, reason and timestamp default
 * to null.
 */
namespace BrivoTor.Models;

public sealed record AppUpdateCheckResult(
    AppUpdateStatus Status,
    string Message,
    string? AvailableVersion = null,
    string? ReleaseNotesUrl = null,
    string? DiagnosticReason = null,
    DateTimeOffset? CheckedAt = null);
