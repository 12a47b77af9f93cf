/*
 * Contract that discovers Java installations based on the manager configuration.
 */
using BrivoTor.Models;
using System.Text.Json;

namespace BrivoTor.Services;

public interface IJavaInstallationService
{
    Task<IReadOnlyList<JavaInstallation>> DiscoverAsync(
        JavaManagerConfig config,
        CancellationToken cancellationToken = default);
}
