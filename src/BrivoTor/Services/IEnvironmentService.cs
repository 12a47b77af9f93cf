/*
 * Contract for reading and changing Java-related environment settings in user or machine scope. It
 * covers finding where a Java home is referenced, finding PATH entries for Java homes, reading a
 * variable, setting or clearing JAVA_HOME, adding a home to PATH, cleaning PATH, removing
 * references, and moving references from an old home to a new one.
 */
using BrivoTor.Models;
using Microsoft.Win32;

namespace BrivoTor.Services;

public interface IEnvironmentService
{
    IReadOnlyList<EnvironmentReference> FindReferences(string javaHome);

    IReadOnlyList<JavaPathEntryCandidate> FindJavaPathEntries(
        EnvironmentScope scope,
        string? excludedJavaHome = null,
        IEnumerable<string>? knownJavaHomes = null);

    string? GetVariable(string name, EnvironmentScope scope);

    Task ClearJavaHomeAsync(EnvironmentScope scope, CancellationToken cancellationToken = default);

    Task SetJavaHomeAsync(
        string javaHome,
        EnvironmentScope scope,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// removePathEntries is optional, so a call can add the home to PATH without dropping any other
    /// entry.
    /// </summary>
    Task AddToPathAsync(
        string javaHome,
        EnvironmentScope scope,
        IReadOnlyCollection<string>? removePathEntries = null,
        CancellationToken cancellationToken = default);

    Task CleanPathAsync(
        EnvironmentScope scope,
        IReadOnlyCollection<string> removePathEntries,
        CancellationToken cancellationToken = default);

    Task RemoveReferencesAsync(
        string javaHome,
        IReadOnlyCollection<EnvironmentReference> references,
        CancellationToken cancellationToken = default);

    Task MigrateReferencesAsync(
        string oldHome,
        string newHome,
        CancellationToken cancellationToken = default);
}
