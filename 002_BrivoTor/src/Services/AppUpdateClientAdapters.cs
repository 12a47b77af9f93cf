using Velopack;
using Velopack.Locators;

namespace BrivoTor.Services;

// Keeps Velopack SDK types isolated from the app's update domain services.
internal sealed record AppUpdateClientAsset(string Version, object NativeAsset);

internal sealed record AppUpdateClientPlan(string Version, object NativeUpdate);

internal sealed class VelopackAppUpdateClientFactory : IAppUpdateClientFactory
{
    public IAppUpdateClient Create()
    {
        // Each call builds a new UpdateManager pointed at the feed for the current process
        // architecture.
        return new VelopackAppUpdateClient(new UpdateManager(AppMetadata.UpdateFeedUrl));
    }
}
