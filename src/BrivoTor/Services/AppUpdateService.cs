/*
 * Contracts for the app's self-update. IAppUpdateService is the public surface: the last check
 * result, any update pending a restart, check, download with integer progress, and apply with
 * restart. The internal IAppUpdateClient has the same steps with explicit objects: a check yields
 * a nullable plan, a download turns a plan into an asset, and applying takes that asset. Its
 * factory's Create may return null.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Sources;

namespace BrivoTor.Services;

public interface IAppUpdateService
{
    AppUpdateCheckResult LastResult { get; }

    AppUpdatePendingRestartResult GetPendingRestartUpdate();

    Task<AppUpdateCheckResult> CheckForUpdatesAsync(
        CancellationToken cancellationToken = default);

    Task<AppUpdateDownloadResult> DownloadUpdateAsync(
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default);

    void ApplyUpdateAndRestart(string[]? restartArgs = null);
}

internal interface IAppUpdateClient
{
    AppUpdateClientAsset? PendingRestart { get; }

    Task<AppUpdateClientPlan?> CheckForUpdatesAsync(CancellationToken cancellationToken);

    Task<AppUpdateClientAsset> DownloadUpdateAsync(
        AppUpdateClientPlan update,
        Action<int>? progress,
        CancellationToken cancellationToken);

    void ApplyUpdateAndRestart(AppUpdateClientAsset update, string[]? restartArgs);
}

internal interface IAppUpdateClientFactory
{
    IAppUpdateClient? Create();
}
