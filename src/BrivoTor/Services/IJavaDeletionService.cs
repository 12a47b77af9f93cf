/*
 * Contract for deleting a Java installation in two steps: AnalyzeAsync inspects a Java home, then
 * DeleteAsync removes an installation together with the environment references chosen for removal.
 */
using BrivoTor.Models;
using System.Text.Json;
using static BrivoTor.Services.JavaInstallerService;

namespace BrivoTor.Services;

public interface IJavaDeletionService
{
    Task<JavaDeletionAnalysis> AnalyzeAsync(
        string javaHome,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        JavaInstallation installation,
        IReadOnlyCollection<EnvironmentReference> referencesToRemove,
        CancellationToken cancellationToken = default);
}
