using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace BrivoTor.Services;

// Keeps Velopack SDK types isolated from the app's update domain services.
internal sealed record AppUpdateClientAsset(string Version, object NativeAsset);

internal sealed record AppUpdateClientPlan(string Version, object NativeUpdate);

internal sealed class VelopackAppUpdateClientFactory(IAppUpdateDiagnostics diagnostics) : IAppUpdateClientFactory
{
    public IAppUpdateClient? Create()
    {
        // Each call builds a new UpdateManager pointed at the feed for the current process
        // architecture, its requests recorded in the update diagnostics. Outside a Velopack
        // install (a development run) there is nothing to update, so no client is built.
        var manager = new UpdateManager(new SimpleWebSource(AppMetadata.UpdateFeedUrl, new DiagnosticsFileDownloader(diagnostics)));
        return manager.IsInstalled ? new VelopackAppUpdateClient(manager) : null;
    }
}
