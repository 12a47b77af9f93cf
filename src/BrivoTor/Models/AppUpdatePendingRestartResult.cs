/*
 * Reports whether an update awaiting restart is ready; None is a shared not-ready instance with no
 * version or link.
 */
namespace BrivoTor.Models;

public sealed record AppUpdatePendingRestartResult(
    bool IsReady,
    string? AvailableVersion = null,
    string? ReleaseNotesUrl = null)
{
    public static AppUpdatePendingRestartResult None { get; } = new(false);
}
