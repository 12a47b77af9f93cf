/*
 * Reads and rewrites the user and machine Java environment settings: the variables in
 * KnownVariables, and Path entries that point at a JDK home or its bin folder. Each public write
 * first checks the scope. A machine-scope write from a non-administrator process is packed into an
 * ElevatedOperation and handed to ElevatedProcessRunner. Other writes go through EnsureCanWrite,
 * then Environment.SetEnvironmentVariable, then a change broadcast. Path text is split on
 * semicolons, compared through NormalizePath and rejoined by static builders that the public
 * writers share. FindJavaPathEntriesCore sorts existing Path entries into Java-related candidates,
 * using known runtime homes and checks on the folders.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed class EnvironmentService : IEnvironmentService
{
    /// <summary>
    /// Variable names that FindReferences inspects, and the only names RemoveReferencesCore will
    /// delete.
    /// </summary>
    private static readonly string[] KnownVariables = ["JAVA_HOME", "JDK_HOME", "JRE_HOME", "NEW_JAVA_HOME", "JAVA_PATH"];
    /// <summary>
    /// Lower-case fragments matched, ignoring case, against the parent folder name of a bin entry;
    /// e.g. a parent named jdk-17 matches "jdk".
    /// </summary>
    private static readonly string[] JavaPathHints =
    [
        "jdk", "openjdk", "microsoft", "amazon corretto",
        "adoptium", "adoptopenjdk", "temurin", "corretto"
    ];

    /// <summary>
    /// Describes one write to run in an elevated process. Action names the operation, and OldHome
    /// carries the old home for migration and the home being removed for RemoveReferences.
    /// </summary>
    private sealed record ElevatedOperation(
        string Action,
        string? JavaHome,
        string? OldHome,
        string[]? RemovePathEntries = null,
        string[]? RemoveVariables = null);

    public IReadOnlyList<EnvironmentReference> FindReferences(string javaHome)
    {
        var references = new List<EnvironmentReference>();
        // Scans every scope, so a variable or Path entry that matches in two scopes yields two
        // references.
        foreach (var scope in Enum.GetValues<EnvironmentScope>())
        {
            foreach (var variable in KnownVariables)
            {
                var value = GetVariable(variable, scope);
                // PathsEqual is false for null or blank values, so value is non-null whenever a
                // reference is added.
                if (PathsEqual(value, javaHome))
                    references.Add(new EnvironmentReference(scope, variable, value!, false));
            }

            var path = GetVariable("Path", scope);
            foreach (var entry in SplitPath(path))
            {
                // For javaHome C:\jdk21, both C:\jdk21 and C:\jdk21\bin match. The raw entry text
                // is kept so it can be matched again when removing.
                if (PathsEqual(entry, javaHome) || PathsEqual(entry, Path.Combine(javaHome, "bin")))
                    references.Add(new EnvironmentReference(scope, "Path", entry, true));
            }
        }

        return references;
    }

    public IReadOnlyList<JavaPathEntryCandidate> FindJavaPathEntries(
        EnvironmentScope scope,
        string? excludedJavaHome = null,
        IEnumerable<string>? knownJavaHomes = null)
        => FindJavaPathEntriesCore(GetVariable("Path", scope), scope, excludedJavaHome, knownJavaHomes);

    public string? GetVariable(string name, EnvironmentScope scope)
        => Environment.GetEnvironmentVariable(name, ToTarget(scope));

    public async Task ClearJavaHomeAsync(EnvironmentScope scope, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A non-administrator asking for machine scope hands the whole operation to the elevated
        // process and writes nothing locally.
        if (scope == EnvironmentScope.Machine && !IsAdministrator())
        {
            await RunElevatedAsync(new("ClearJavaHome", null, null), cancellationToken).ConfigureAwait(false);
            return;
        }
        EnsureCanWrite(scope);
        // A null value deletes JAVA_HOME in that scope rather than setting it to empty.
        Environment.SetEnvironmentVariable("JAVA_HOME", null, ToTarget(scope));
        BroadcastChange();
    }

    public async Task SetJavaHomeAsync(string javaHome, EnvironmentScope scope, CancellationToken cancellationToken = default)
    {
        // Validation runs before elevation, so a folder without bin\java.exe never starts an
        // elevated process.
        ValidateJavaHome(javaHome);
        cancellationToken.ThrowIfCancellationRequested();
        if (scope == EnvironmentScope.Machine && !IsAdministrator())
        {
            await RunElevatedAsync(new("SetJavaHome", javaHome, null), cancellationToken).ConfigureAwait(false);
            return;
        }
        EnsureCanWrite(scope);
        Environment.SetEnvironmentVariable("JAVA_HOME", javaHome, ToTarget(scope));
        BroadcastChange();
    }

    public async Task AddToPathAsync(
        string javaHome,
        EnvironmentScope scope,
        IReadOnlyCollection<string>? removePathEntries = null,
        CancellationToken cancellationToken = default)
    {
        ValidateJavaHome(javaHome);
        cancellationToken.ThrowIfCancellationRequested();
        if (scope == EnvironmentScope.Machine && !IsAdministrator())
        {
            await RunElevatedAsync(new("AddToPath", javaHome, null, RemovePathEntries: removePathEntries?.ToArray()), cancellationToken).ConfigureAwait(false);
            return;
        }

        EnsureCanWrite(scope);
        var current = GetVariable("Path", scope);
        // Puts javaHome\bin first and drops the requested entries; see BuildPathWithJavaHome for
        // an example.
        var updated = BuildPathWithJavaHome(current, javaHome, removePathEntries);
        Environment.SetEnvironmentVariable("Path", updated, ToTarget(scope));
        BroadcastChange();
    }

    public async Task CleanPathAsync(
        EnvironmentScope scope,
        IReadOnlyCollection<string> removePathEntries,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // An empty list means no Path rewrite and no elevation prompt.
        if (removePathEntries.Count == 0)
            return;

        if (scope == EnvironmentScope.Machine && !IsAdministrator())
        {
            await RunElevatedAsync(new("CleanPath", null, null, RemovePathEntries: [.. removePathEntries]), cancellationToken).ConfigureAwait(false);
            return;
        }

        EnsureCanWrite(scope);
        var current = GetVariable("Path", scope);
        var updated = BuildPathWithoutEntries(current, removePathEntries);
        Environment.SetEnvironmentVariable("Path", updated, ToTarget(scope));
        BroadcastChange();
    }

    public async Task RemoveReferencesAsync(
        string javaHome,
        IReadOnlyCollection<EnvironmentReference> references,
        CancellationToken cancellationToken = default)
    {
        // Only full qualification is checked, not bin\java.exe, so references to a home folder
        // that no longer exists can still be removed.
        if (!Path.IsPathFullyQualified(javaHome))
            throw new ArgumentException("JDK path must be fully qualified.", nameof(javaHome));

        var machineReferences = references
            .Where(reference => reference.Scope == EnvironmentScope.Machine)
            .ToArray();
        if (machineReferences.Length > 0 && !IsAdministrator())
        {
            // Machine references are split into Path entry values and variable names for the
            // elevated process; user references are still handled locally below.
            await RunElevatedAsync(new(
                    "RemoveReferences",
                    null,
                    javaHome,
                    RemovePathEntries: machineReferences.Where(reference => reference.IsPathEntry).Select(reference => reference.Value).ToArray(),
                    RemoveVariables: machineReferences.Where(reference => !reference.IsPathEntry).Select(reference => reference.Variable).ToArray()),
                cancellationToken).ConfigureAwait(false);
        }
        else if (machineReferences.Length > 0)
        {
            RemoveReferencesCore(javaHome, EnvironmentScope.Machine, machineReferences, cancellationToken);
        }

        var userReferences = references.Where(reference => reference.Scope == EnvironmentScope.User).ToArray();
        if (userReferences.Length > 0)
            RemoveReferencesCore(javaHome, EnvironmentScope.User, userReferences, cancellationToken);

        // Broadcasts whenever any reference was passed, including when only the elevated process
        // wrote.
        if (references.Count > 0)
            BroadcastChange();
    }

    public async Task MigrateReferencesAsync(
        string oldHome,
        string newHome,
        CancellationToken cancellationToken = default)
    {
        ValidateJavaHome(newHome);

        // References to oldHome are collected in all scopes before any write, and every write
        // below acts on that snapshot.
        var references = FindReferences(oldHome);
        var requiresElevation = !IsAdministrator() &&
                                references.Any(reference => reference.Scope == EnvironmentScope.Machine);
        if (requiresElevation)
        {
            await RunElevatedAsync(new("MigrateReferences", newHome, oldHome), cancellationToken)
                .ConfigureAwait(false);
        }

        foreach (var reference in references)
        {
            // These machine references were already sent to the elevated process. When elevation
            // was not needed, machine references are written here as well.
            if (requiresElevation && reference.Scope == EnvironmentScope.Machine)
                continue;

            cancellationToken.ThrowIfCancellationRequested();
            EnsureCanWrite(reference.Scope);
            if (!reference.IsPathEntry)
            {
                Environment.SetEnvironmentVariable(
                    reference.Variable,
                    newHome,
                    ToTarget(reference.Scope));
                continue;
            }

            // Each Path reference rereads and rewrites the whole Path of its scope. A second
            // reference in the same scope finds the entries already replaced, so the rewrite just
            // repeats.
            var entries = SplitPath(GetVariable("Path", reference.Scope)).ToList();
            for (var i = 0; i < entries.Count; i++)
            {
                // For oldHome C:\jdk17 and newHome C:\jdk21, an entry C:\jdk17\bin becomes
                // C:\jdk21\bin. The second test runs on the value the first test may have
                // replaced.
                if (PathsEqual(entries[i], oldHome))
                    entries[i] = newHome;
                if (PathsEqual(entries[i], Path.Combine(oldHome, "bin")))
                    entries[i] = Path.Combine(newHome, "bin");
            }

            // Replacing can create duplicates when newHome was already on Path. Distinct keeps the
            // first copy, comparing text while ignoring case.
            Environment.SetEnvironmentVariable(
                "Path",
                string.Join(';', entries.Distinct(StringComparer.OrdinalIgnoreCase)),
                ToTarget(reference.Scope));
        }

        BroadcastChange();
    }


    /// <summary>
    /// Copies the private record into the ElevatedEnvironmentOperation that ElevatedProcessRunner
    /// sends with its environment operation command.
    /// </summary>
    private static Task RunElevatedAsync(ElevatedOperation operation, CancellationToken cancellationToken) =>
        ElevatedProcessRunner.RunAsync(
            ElevatedProcessRunner.EnvironmentOperationCommand,
            new ElevatedEnvironmentOperation(
                operation.Action,
                operation.JavaHome,
                operation.OldHome,
                operation.RemovePathEntries,
                operation.RemoveVariables),
            cancellationToken);

    private void RemoveReferencesCore(
        string javaHome,
        EnvironmentScope scope,
        IReadOnlyCollection<EnvironmentReference> references,
        CancellationToken cancellationToken)
    {
        EnsureCanWrite(scope);
        foreach (var reference in references.Where(reference => !reference.IsPathEntry))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A variable is deleted only if its name is known, its recorded value matches
            // javaHome, and its current value still equals the recorded one. A variable changed
            // since FindReferences ran is left alone.
            if (KnownVariables.Contains(reference.Variable, StringComparer.OrdinalIgnoreCase) &&
                PathsEqual(reference.Value, javaHome) &&
                PathsEqual(GetVariable(reference.Variable, scope), reference.Value))
            {
                Environment.SetEnvironmentVariable(reference.Variable, null, ToTarget(scope));
            }
        }

        // Path references are filtered again against javaHome and javaHome\bin, so references to
        // other homes are ignored.
        var pathEntries = references
            .Where(reference => reference.IsPathEntry &&
                                (PathsEqual(reference.Value, javaHome) || PathsEqual(reference.Value, Path.Combine(javaHome, "bin"))))
            .Select(reference => reference.Value)
            .ToArray();
        if (pathEntries.Length == 0)
            return;

        var updatedPath = BuildPathWithoutEntries(GetVariable("Path", scope), pathEntries);
        Environment.SetEnvironmentVariable("Path", updatedPath, ToTarget(scope));
    }

    /// <summary>
    /// Checks whether the current Windows identity is in the built-in Administrators role. Every
    /// machine-scope write uses this to choose between writing locally and elevating.
    /// </summary>
    internal static bool IsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Empty segments, such as the one in "C:\A;;C:\B", and surrounding spaces are dropped; null
    /// yields no entries.
    /// </summary>
    private static IEnumerable<string> SplitPath(string? value)
        => (value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    internal static IReadOnlyList<JavaPathEntryCandidate> FindJavaPathEntriesCore(
        string? pathValue,
        EnvironmentScope scope,
        string? excludedJavaHome = null,
        IEnumerable<string>? knownJavaHomes = null)
    {
        // Known homes are normalized and deduplicated, and homes that fail normalization are
        // dropped.
        var runtimeHomes = (knownJavaHomes ?? [])
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(NormalizePath)
            .Where(path => path is not null)
            .Cast<string>()
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var candidates = new List<JavaPathEntryCandidate>();
        foreach (var rawEntry in SplitPath(pathValue))
        {
            var normalized = NormalizePath(rawEntry);
            // Entries that can't be normalized are skipped. Entries that normalize to one already
            // seen (e.g. C:\jdk\bin and C:\jdk\bin\) are reported once, under the first raw text.
            if (normalized is null || !seen.Add(normalized))
                continue;

            // A known runtime home wins. Otherwise the home is taken from the folder itself, or
            // from the parent of a bin folder.
            var javaHome = ResolveKnownJavaHome(normalized, runtimeHomes) ?? ResolveJavaHomeFromPathEntry(normalized);
            var excludedBinPath = string.IsNullOrWhiteSpace(excludedJavaHome)
                ? null
                : Path.Combine(excludedJavaHome, "bin");
            // Entries belonging to the excluded home, or equal to its bin folder, are skipped. A
            // blank excludedJavaHome excludes nothing, because PathsEqual rejects blank values.
            if (PathsEqual(javaHome, excludedJavaHome) || PathsEqual(normalized, excludedBinPath))
                continue;

            var exists = Directory.Exists(normalized);
            var reason = GetDetectionReason(normalized, javaHome, runtimeHomes);
            // An entry with no detection reason is not treated as Java-related and is not
            // reported.
            if (reason is not null)
                candidates.Add(new(scope, rawEntry, normalized, javaHome, exists, reason));
        }

        return candidates;
    }

    /// <summary>
    /// Example: current "C:\A;C:\jdk17\bin;C:\B", javaHome C:\jdk21 and removal C:\jdk17\bin give
    /// "C:\jdk21\bin;C:\A;C:\B". An existing copy of the new bin entry is removed first, so it
    /// appears only at the front.
    /// </summary>
    internal static string BuildPathWithJavaHome(string? currentPath, string javaHome, IEnumerable<string>? removePathEntries = null)
    {
        var binPath = Path.Combine(javaHome, "bin");
        var removals = (removePathEntries ?? [])
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToArray();
        var retained = SplitPath(currentPath)
            .Where(entry => !PathsEqual(entry, binPath) &&
                            !removals.Any(removal => PathsEqual(entry, removal)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        retained.Insert(0, binPath);
        return string.Join(';', retained);
    }

    /// <summary>
    /// Removes entries that match after normalization, drops empty segments and duplicate text, and
    /// keeps the order of the rest. Even with nothing to remove, Path is rewritten in this cleaned
    /// form.
    /// </summary>
    internal static string BuildPathWithoutEntries(string? currentPath, IEnumerable<string> removePathEntries)
    {
        var removals = removePathEntries.Where(path => !string.IsNullOrWhiteSpace(path)).ToArray();
        var retained = SplitPath(currentPath)
            .Where(entry => !removals.Any(removal => PathsEqual(entry, removal)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        return string.Join(';', retained);
    }

    /// <summary>
    /// Any scope other than Machine maps to the user target.
    /// </summary>
    private static EnvironmentVariableTarget ToTarget(EnvironmentScope scope)
        => scope == EnvironmentScope.Machine ? EnvironmentVariableTarget.Machine : EnvironmentVariableTarget.User;

    /// <summary>
    /// Compares after NormalizePath, so "%JAVA_HOME%\bin" can equal an expanded path, and case or a
    /// trailing separator doesn't matter. Null, blank or unnormalizable input never equals
    /// anything, not even itself.
    /// </summary>
    private static bool PathsEqual(string? left, string? right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
            return false;
        var a = NormalizePath(left);
        var b = NormalizePath(right);
        return a is not null && b is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks in priority order and returns the first matching reason, or null when the entry looks
    /// unrelated to Java.
    /// </summary>
    private static string? GetDetectionReason(
        string normalizedPath,
        string? javaHome,
        IReadOnlyCollection<string> knownJavaHomes)
    {
        if (javaHome is not null && knownJavaHomes.Any(home => PathsEqual(javaHome, home)))
            return "Path entry belongs to a discovered JDK/JRE runtime.";
        if (javaHome is not null && IsRuntimeHome(javaHome))
            return "Path entry belongs to a runtime found in the supported JDK home folders.";
        // Reached when the resolved home is neither known nor a runtime home, but the folder
        // itself holds java.exe.
        if (File.Exists(Path.Combine(normalizedPath, "java.exe")))
            return "Path entry contains java.exe.";
        // Reached only when the folder has no java.exe, whether or not the folder exists.
        if (IsStaleJavaBinPath(normalizedPath))
            return "Path entry uses a bin folder from JDK/JRE location that is no longer available.";

        return null;
    }

    private static string? ResolveKnownJavaHome(string normalizedPath, IEnumerable<string> knownJavaHomes)
    {
        foreach (var javaHome in knownJavaHomes)
        {
            // Returns the first known home whose folder or bin folder equals the entry.
            if (PathsEqual(normalizedPath, javaHome) ||
                PathsEqual(normalizedPath, Path.Combine(javaHome, "bin")))
            {
                return javaHome;
            }
        }

        return null;
    }

    private static string? ResolveJavaHomeFromPathEntry(string normalizedPath)
    {
        // A folder with a release file and bin\java.exe is itself a home. Otherwise C:\jdk21\bin
        // resolves to C:\jdk21 by the parent rule below, which doesn't check the parent.
        if (IsRuntimeHome(normalizedPath))
            return normalizedPath;

        if (!string.Equals(Path.GetFileName(normalizedPath), "bin", StringComparison.OrdinalIgnoreCase))
            return null;

        var parent = Directory.GetParent(normalizedPath)?.FullName;
        return parent is null ? null : NormalizePath(parent);
    }

    /// <summary>
    /// A runtime home needs both a release file at its root and bin\java.exe.
    /// </summary>
    private static bool IsRuntimeHome(string path) =>
        File.Exists(Path.Combine(path, "release")) &&
        File.Exists(Path.Combine(path, "bin", "java.exe"));

    private static bool IsStaleJavaBinPath(string normalizedPath)
    {
        if (!string.Equals(Path.GetFileName(normalizedPath), "bin", StringComparison.OrdinalIgnoreCase))
            return false;

        var parentName = Directory.GetParent(normalizedPath)?.Name;
        // Only the parent folder's name is tested, so a bin entry under "C:\Tools\openjdk-11"
        // matches whether or not that folder still exists.
        return parentName is not null && JavaPathHints.Any(hint => parentName.Contains(hint, StringComparison.OrdinalIgnoreCase));
    }
    private static string? NormalizePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        try
        {
            // Expands %VAR% references, resolves relative paths against the current directory and
            // strips trailing separators. Malformed paths return null instead of throwing.
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (NotSupportedException)
        {
            return null;
        }
        catch (PathTooLongException)
        {
            return null;
        }
    }

    private static void ValidateJavaHome(string javaHome)
    {
        // Requires an absolute path with bin\java.exe present, so a relative path or a folder
        // without the launcher is rejected before any write.
        if (!Path.IsPathFullyQualified(javaHome) || !File.Exists(Path.Combine(javaHome, "bin", "java.exe")))
            throw new ArgumentException("JDK path must be fully qualified and contain bin\\java.exe.", nameof(javaHome));
    }

    private static void EnsureCanWrite(EnvironmentScope scope)
    {
        if (scope == EnvironmentScope.Machine)
        {
            // Opening the machine environment key for writing tests permission: a null key becomes
            // UnauthorizedAccessException. User scope is not checked.
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", true);
            if (key is null)
                throw new UnauthorizedAccessException("Machine environment variables require administrator rights.");
        }
    }

    private static void BroadcastChange()
    {
        // Sends the "Environment" string to other windows with a 5000 ms timeout, so running
        // programs can pick up the new values; the result is ignored.
        NativeMethods.SendMessageTimeout(new IntPtr(0xffff), 0x001a, IntPtr.Zero, "Environment", 0x0002, 5000, out _);
    }

    private static class NativeMethods
    {
        /// <summary>
        /// Unicode marshalling passes lParam as a wide string.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            uint message,
            IntPtr wParam,
            string lParam,
            uint flags,
            uint timeout,
            out IntPtr result);
    }
}
