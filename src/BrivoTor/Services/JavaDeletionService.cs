using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>Coordinates deletion integrity across filesystem and persistent environment references.</summary>
public sealed class JavaDeletionService : IJavaDeletionService
{
    private readonly IEnvironmentService _environmentService;
    private readonly IJavaInstallerService _installerService;

    /// <summary>Initializes deletion orchestration.</summary>
    /// <param name="environmentService">Persistent reference scanner and remover.</param>
    /// <param name="installerService">Filesystem deleter.</param>
    public JavaDeletionService(IEnvironmentService environmentService, IJavaInstallerService installerService)
    {
        _environmentService = environmentService;
        _installerService = installerService;
    }

    /// <summary>Builds a guarded deletion preview without changing filesystem or persistent state.</summary>
    /// <param name="javaHome">Target installation HOME path.</param>
    /// <param name="cancellationToken">Token for cooperative cancellation.</param>
    /// <returns>Scanned persistent references for preview and explicit confirmation UI.</returns>
    public Task<JavaDeletionAnalysis> AnalyzeAsync(
        string javaHome,
        CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            // The guarded-deletion UI needs an accurate blast radius before any state changes.
            cancellationToken.ThrowIfCancellationRequested();
            // The scan is read-only, so cancelling before or after it leaves no state to undo.
            var references = _environmentService.FindReferences(javaHome);
            cancellationToken.ThrowIfCancellationRequested();
            return new JavaDeletionAnalysis(javaHome, references);
        }, cancellationToken);
    }

    /// <summary>Removes remaining references then deletes only a validated installation subtree.</summary>
    /// <param name="installation">Installation target already validated by the manager policy.</param>
    /// <param name="referencesToRemove">Explicit user-confirmed scanned references.</param>
    /// <param name="cancellationToken">Token for cooperative cancellation.</param>
    /// <returns>Task completing after persistent and filesystem cleanup succeed.</returns>
    public async Task DeleteAsync(
        JavaInstallation installation,
        IReadOnlyCollection<EnvironmentReference> referencesToRemove,
        CancellationToken cancellationToken = default)
    {
        // Revalidate at the final destructive boundary, even after UI confirmation.
        _installerService.ValidateDeleteTarget(installation.HomePath, installation.RootPath);
        // Only User and Machine scopes are routed; a reference with any other scope is dropped
        // from both arrays and never removed.
        var userReferences = referencesToRemove.Where(reference =>
            reference.Scope is EnvironmentScope.User).ToArray();
        var machineReferences = referencesToRemove.Where(reference =>
            reference.Scope is EnvironmentScope.Machine).ToArray();
        // With no user-scoped references the persistent state is untouched before the filesystem
        // delete, so a failure below leaves nothing half-done on this side.
        if (userReferences.Length > 0)
        {
            // User-scoped references are removed before the installer handles the machine-scoped ones.
            await _environmentService.RemoveReferencesAsync(installation.HomePath, userReferences, cancellationToken);
        }

        // Machine-scoped references travel with the filesystem delete, so their removal and the
        // directory removal succeed or fail inside one installer call.
        try
        {
            await _installerService.DeleteAsync(installation.HomePath, installation.RootPath, cancellationToken, machineReferences);
        }
        catch (OperationCanceledException) when (userReferences.Length > 0)
        {
            // By this point the user references are already gone and are not restored; the message
            // reports that partial state instead of a plain cancellation. Example: 2 references
            // gives "2 user-scoped Java references were removed...".
            throw new InvalidOperationException($"{userReferences.Length} user-scoped Java {(userReferences.Length == 1 ? "reference was" : "references were")} removed, but installation deletion was cancelled.");
        }
        catch (Exception exception) when (userReferences.Length > 0)
        {
            // Any other failure is wrapped the same way, with the original kept as the inner
            // exception. When no user references were removed, both filters fail and the original
            // exception propagates unchanged.
            throw new InvalidOperationException(
                $"{userReferences.Length} user-scoped Java {(userReferences.Length == 1 ? "reference was" : "references were")} removed, but installation deletion failed: {exception.Message}",
                exception);
        }
    }
}
