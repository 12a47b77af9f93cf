/*
 * Adapts Velopack's update manager to the app's update-client interface. Each Velopack result is
 * wrapped with its version string in a plan or asset object, and later calls unwrap it again.
 * Callers check for updates to get a plan, download that plan to get an asset, then apply the
 * asset and restart; an asset from PendingRestart can also be applied.
 */
using Velopack;

namespace BrivoTor.Services;

internal sealed class VelopackAppUpdateClient : IAppUpdateClient
{
    private readonly UpdateManager _manager;

    public VelopackAppUpdateClient(UpdateManager manager)
    {
        _manager = manager;
    }

    public AppUpdateClientAsset? PendingRestart
    {
        get
        {
            var pendingRestart = _manager.UpdatePendingRestart;
            return pendingRestart is null
                ? null
                : new AppUpdateClientAsset(pendingRestart.Version.ToString(), pendingRestart);
        }
    }

    public async Task<AppUpdateClientPlan?> CheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        // WaitAsync stops the wait on cancellation, but the check itself gets no token and keeps
        // running.
        var nativeUpdate = await _manager.CheckForUpdatesAsync().WaitAsync(cancellationToken);
        return nativeUpdate is null
            ? null
            : new AppUpdateClientPlan(nativeUpdate.TargetFullRelease.Version.ToString(), nativeUpdate);
    }

    public async Task<AppUpdateClientAsset> DownloadUpdateAsync(
        AppUpdateClientPlan update,
        Action<int>? progress,
        CancellationToken cancellationToken)
    {
        // Only plans made by CheckForUpdatesAsync carry an UpdateInfo; any other plan throws here.
        var nativeUpdate = update.NativeUpdate as UpdateInfo
            ?? throw new InvalidOperationException(CoreText.MissingNativeUpdate);

        await _manager.DownloadUpdatesAsync(nativeUpdate, progress, cancellationToken);
        return new AppUpdateClientAsset(
            nativeUpdate.TargetFullRelease.Version.ToString(),
            nativeUpdate.TargetFullRelease);
    }

    public void ApplyUpdateAndRestart(AppUpdateClientAsset update, string[] restartArgs)
    {
        // Assets from PendingRestart or DownloadUpdateAsync hold a VelopackAsset; any other asset
        // throws before the restart.
        if (update.NativeAsset is not VelopackAsset nativeAsset)
        {
            throw new InvalidOperationException(CoreText.MissingNativeRestartAsset);
        }

        _manager.ApplyUpdatesAndRestart(nativeAsset, restartArgs);
    }
}
