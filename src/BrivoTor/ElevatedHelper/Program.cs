/*
 * Runs as a separately launched elevated process that performs one requested machine-level JDK
 * change and reports the outcome. Main reads the --request-file, --request-sha256 and
 * --result-file arguments and checks for the administrator role. ReadRequest then checks the
 * request file's location, size and hash before the Operation field selects a file or environment
 * handler, which deserializes its JSON payload into a record. File operations install a staged JDK
 * by copying it to a staging folder and swapping it in, or delete a JDK folder after clearing its
 * machine references; environment operations edit JAVA_HOME, the known Java variables and the
 * machine Path. Failures become exit code 2 or 3, and the message is written to the result file
 * with the request id.
 */
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BrivoTor.ElevatedHelper;

internal static partial class Program
{
    /// <summary>
    /// Exit code for every InvalidDataException raised during the run, including a failed elevation
    /// check.
    /// </summary>
    private const int InvalidRequestExitCode = 2;
    /// <summary>
    /// Exit code for any other exception, such as I/O failures or the InvalidOperationException
    /// raised when a target folder exists without a matching replacement path; 0 means success.
    /// </summary>
    private const int OperationFailedExitCode = 3;
    /// <summary>
    /// Limits each regex match to one second; exceeding it throws RegexMatchTimeoutException, which
    /// Main maps to exit code 3.
    /// </summary>
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Only these machine variables can be repointed by MigrateReferences or cleared by
    /// RemoveMachineReferences; any other name in a request is ignored.
    /// </summary>
    private static readonly string[] KnownJavaVariables = ["JAVA_HOME", "JDK_HOME", "JRE_HOME", "NEW_JAVA_HOME", "JAVA_PATH"];

    public static int Main(string[] args)
    {
        // Read before the try so that even an elevation or request failure can be reported;
        // WriteResult still confines it to the .elevated folder.
        var resultPath = ReadArgument(args, "--result-file");
        // Stays null until the request is accepted, so early failures are reported with a null
        // request id.
        string? requestId = null;

        try
        {
            // Checked before the request is read; a non-elevated run exits with code 2.
            EnsureAdministrator();
            // A missing argument yields null, which NormalizeAbsolutePath inside ReadRequest
            // rejects.
            var request = ReadRequest(ReadArgument(args, "--request-file"), ReadArgument(args, "--request-sha256"));
            requestId = request.RequestId;

            // Operation names are compared case-sensitively, and payloads use default
            // JsonSerializer options, so property names must match the record's casing.
            switch (request.Operation)
            {
                case "FileOperation":
                    ExecuteFileOperation(Deserialize<FileOperation>(request.Payload));
                    break;

                case "EnvironmentOperation":
                    ExecuteEnvironmentOperation(Deserialize<EnvironmentOperation>(request.Payload));
                    break;

                default:
                    throw new InvalidDataException("Unknown helper operation.");
            }

            WriteResult(resultPath, requestId, null);
            return 0;
        }
        catch (InvalidDataException exception)
        {
            WriteResult(resultPath, requestId, exception.Message);
            return InvalidRequestExitCode;
        }
        catch (Exception exception)
        {
            WriteResult(resultPath, requestId, exception.Message);
            return OperationFailedExitCode;
        }
    }

    internal static void ExecuteFileOperation(FileOperation operation)
    {
        switch (operation.Action)
        {
            case "Replace":
                // Only RootPath is normalized here; SourcePath and TargetFolderName are validated
                // inside InstallStagedRuntime, and ReplacementSourcePath is only ever compared.
                InstallStagedRuntime(
                    NormalizeAbsolutePath(operation.RootPath),
                    operation.SourcePath!,
                    operation.TargetFolderName!,
                    operation.ReplacementSourcePath);
                break;

            case "Delete":
                // Only a JDK folder directly inside the given root is deleted, never a link to one.
                var javaHome = NormalizeAbsolutePath(operation.JavaHome);
                // Example: JavaHome C:\Root\jdk-21 with RootPath C:\Root passes, while
                // C:\Root\x\jdk-21 or C:\Other\jdk-21 throws.
                EnsureDirectChild(javaHome, NormalizeAbsolutePath(operation.RootPath));
                // The folder must have the JDK layout, so a directory under the root that is not a
                // JDK is not deleted.
                EnsureRuntimeLayout(javaHome);
                // A link anywhere in the tree, including at the root itself, aborts the request
                // before anything changes.
                EnsureTreeContainsNoReparsePoints(javaHome);
                // As in the app, the references go first, then the folder.
                if (operation.RemoveEnvironmentVariables is { Length: > 0 } || operation.RemoveEnvironmentPath)
                {
                    // Only variables whose value still equals javaHome are cleared, and only the
                    // home folder and its bin entry are dropped from Path.
                    RemoveMachineReferences(javaHome, operation.RemoveEnvironmentVariables, operation.RemoveEnvironmentPath);
                    // Sent before the delete, so if Directory.Delete then fails with exit code 3,
                    // the references are already gone.
                    BroadcastEnvironmentChange();
                }

                Directory.Delete(javaHome, recursive: true);
                break;

            default:
                throw new InvalidDataException("Unknown file operation.");
        }
    }

    /// <summary>
    /// Installs a staged JDK as root\targetFolderName through a unique staging sibling and a
    /// .updating backup of any existing target. If the final move fails, a partial target is
    /// removed and the backup is moved back before the exception is rethrown.
    /// </summary>
    private static void InstallStagedRuntime(
        string root,
        string sourcePath,
        string targetFolderName,
        string? replacementSourcePath)
    {
        // The trusted GUI passes only a full Java folder name. This prevents path traversal and
        // reinterpretation of the staged source path as an installation target.
        if (string.IsNullOrWhiteSpace(targetFolderName) ||
            !Regex.IsMatch(targetFolderName, "^jdk-[0-9A-Za-z._+-]{1,128}$", RegexOptions.CultureInvariant, RegexTimeout))
        {
            // Example: "jdk-21.0.2+13" matches; "21" lacks the prefix, and "jdk-../x" contains a
            // slash outside the allowed class, so the name is always a single path segment.
            throw new InvalidDataException("Invalid Java version folder name.");
        }

        // A relative or blank sourcePath fails here with exit code 2.
        var normalizedSource = NormalizeAbsolutePath(sourcePath);

        // The staged source must reside inside the application's .jdk\jdk_extracted workspace.
        EnsureAppWorkingPath(normalizedSource, "jdk_extracted", allowDescendants: true);
        // Checked on the source, so a tree without release or bin\java.exe is never copied.
        EnsureRuntimeLayout(normalizedSource);
        EnsureTreeContainsNoReparsePoints(normalizedSource);

        // CreateDirectory is safe when the directory already exists.
        Directory.CreateDirectory(root);
        // Because the folder name is a single segment, targetPath is always a direct child of
        // root.
        var targetPath = Path.Combine(root, targetFolderName);

        // A replacement is permitted only for the exact source path already registered by the
        // application. Treating any ready directory as replaceable could delete an unrelated JDK.
        EnsureTargetCanBeReplaced(targetPath, replacementSourcePath);

        // The :N format gives 32 hex digits with no hyphens, so each run stages into its own
        // folder.
        var stagingPath = Path.Combine(root, $".installing-{Guid.NewGuid():N}");
        // Example: C:\Root\jdk-21 is backed up as C:\Root\jdk-21.updating; a leftover backup from
        // an earlier run is deleted just below before reuse.
        var backupPath = targetPath + ".updating";
        try
        {
            // Copy into a sibling staging directory so a validation or copy failure leaves no
            // incomplete Java home inside the managed installation root.
            CopyDirectory(normalizedSource, stagingPath);

            // Checked again after the copy, because the target may have been created while the
            // copy ran.
            EnsureTargetCanBeReplaced(targetPath, replacementSourcePath);
            if (Directory.Exists(backupPath))
            {
                Directory.Delete(backupPath, recursive: true);
            }

            if (Directory.Exists(targetPath))
            {
                // Moving instead of deleting keeps the previous runtime restorable until the new
                // one is in place.
                Directory.Move(targetPath, backupPath);
            }

            try
            {
                Directory.Move(stagingPath, targetPath);
            }
            catch
            {
                // A move that failed partway may have left content at targetPath, which must be
                // cleared before the backup can move back.
                if (Directory.Exists(targetPath))
                {
                    Directory.Delete(targetPath, recursive: true);
                }

                if (Directory.Exists(backupPath))
                {
                    Directory.Move(backupPath, targetPath);
                }

                throw;
            }

            // The new runtime is in place: a backup that cannot be deleted fails the request but
            // is not restored over it, and the next install of this folder deletes it first.
            if (Directory.Exists(backupPath))
            {
                Directory.Delete(backupPath, recursive: true);
            }
        }
        finally
        {
            // After a successful move nothing exists at stagingPath, so this only removes
            // leftovers from a failed copy or move.
            if (Directory.Exists(stagingPath))
            {
                Directory.Delete(stagingPath, recursive: true);
            }
        }
    }

    /// <summary>
    /// Every action, including ClearJavaHome, ends with one environment-change broadcast; an
    /// exception skips the broadcast.
    /// </summary>
    internal static void ExecuteEnvironmentOperation(EnvironmentOperation operation)
    {
        switch (operation.Action)
        {
            case "SetJavaHome":
                // The new JAVA_HOME must be an existing JDK layout, while ClearJavaHome needs no
                // path.
                var javaHome = NormalizeJavaHome(operation.JavaHome);
                Environment.SetEnvironmentVariable("JAVA_HOME", javaHome, EnvironmentVariableTarget.Machine);
                break;

            case "ClearJavaHome":
                Environment.SetEnvironmentVariable("JAVA_HOME", null, EnvironmentVariableTarget.Machine);
                break;

            case "AddToPath":
                var pathHome = NormalizeJavaHome(operation.JavaHome);
                // A null oldHome selects the insert-at-front mode of UpdateMachinePath.
                UpdateMachinePath(null, pathHome, operation.RemovePathEntries);
                break;

            case "CleanPath":
                CleanMachinePath(operation.RemovePathEntries);
                break;

            case "MigrateReferences":
                var referencedHome = NormalizeJavaHome(operation.JavaHome);
                // OldHome only has to be fully qualified; unlike the new home, it need not still
                // exist.
                var oldHome = NormalizeAbsolutePath(operation.OldHome);
                foreach (var variable in KnownJavaVariables)
                {
                    // Only variables whose expanded, full-path value equals the old home are
                    // repointed; the rest keep their values.
                    if (PathsEqual(Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Machine), oldHome))
                    {
                        Environment.SetEnvironmentVariable(variable, referencedHome, EnvironmentVariableTarget.Machine);
                    }
                }

                UpdateMachinePath(oldHome, referencedHome, null);
                break;

            case "RemoveReferences":
                var removedHome = NormalizeAbsolutePath(operation.OldHome);
                // The entries themselves are ignored here: any non-empty array only switches on
                // removal of the old home and its bin folder from Path.
                RemoveMachineReferences(removedHome, operation.RemoveVariables, operation.RemovePathEntries is { Length: > 0 });
                break;

            default:
                throw new InvalidDataException("Unknown environment operation.");
        }

        BroadcastEnvironmentChange();
    }

    /// <summary>
    /// Used for every path that is about to become a new reference, so that each such path points
    /// at a real JDK.
    /// </summary>
    private static string NormalizeJavaHome(string? path)
    {
        var javaHome = NormalizeAbsolutePath(path);
        EnsureRuntimeLayout(javaHome);
        return javaHome;
    }

    /// <summary>
    /// With oldHome null, newHome\bin moves to the front and removePathEntries are dropped;
    /// otherwise matching entries are rewritten in place. Either way, blank segments are dropped
    /// and duplicates are removed ignoring case, keeping the first occurrence.
    /// </summary>
    private static void UpdateMachinePath(
        string? oldHome,
        string newHome,
        IEnumerable<string>? removePathEntries)
    {
        var currentPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine) ?? string.Empty;
        var parts = currentPath
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

        if (oldHome is null)
        {
            var newBin = Path.Combine(newHome, "bin");
            var removals = (removePathEntries ?? []).Where(path => !string.IsNullOrWhiteSpace(path)).ToArray();
            // Example: "C:\old\bin;C:\Windows;C:\jdk\bin" with new home C:\jdk and removal
            // C:\old\bin becomes "C:\jdk\bin;C:\Windows".
            parts.RemoveAll(entry => PathsEqual(entry, newBin) || removals.Any(removal => PathsEqual(entry, removal)));
            parts.Insert(0, newBin);
        }
        else
        {
            for (var index = 0; index < parts.Count; index++)
            {
                // Both checks run on each entry: one equal to oldHome becomes newHome, and one
                // equal to oldHome\bin becomes newHome\bin.
                if (PathsEqual(parts[index], oldHome))
                {
                    parts[index] = newHome;
                }

                if (PathsEqual(parts[index], Path.Combine(oldHome, "bin")))
                {
                    parts[index] = Path.Combine(newHome, "bin");
                }
            }
        }

        // Distinct compares raw strings ignoring case rather than using PathsEqual, so
        // "C:\jdk\bin" and "C:\jdk\bin\" are both kept.
        Environment.SetEnvironmentVariable(
            "Path",
            string.Join(';', parts.Distinct(StringComparer.OrdinalIgnoreCase)),
            EnvironmentVariableTarget.Machine);
    }

    private static void CleanMachinePath(IEnumerable<string>? removePathEntries)
    {
        var removals = (removePathEntries ?? []).Where(path => !string.IsNullOrWhiteSpace(path)).ToArray();
        // With no non-blank entries, Path is left untouched, so its duplicates are collapsed only
        // when something is removed.
        if (removals.Length == 0)
        {
            return;
        }

        var parts = (Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine) ?? string.Empty)
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(entry => !removals.Any(removal => PathsEqual(entry, removal)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        Environment.SetEnvironmentVariable("Path", string.Join(';', parts), EnvironmentVariableTarget.Machine);
    }

    private static void RemoveMachineReferences(
        string javaHome,
        IEnumerable<string>? removeVariables,
        bool removePathReferences)
    {
        // Names are filtered to the known list and deduplicated ignoring case, so only those
        // machine variables can be cleared.
        foreach (var variable in (removeVariables ?? [])
                 .Where(variable => KnownJavaVariables.Contains(variable, StringComparer.OrdinalIgnoreCase))
                 .Distinct(StringComparer.OrdinalIgnoreCase)
                 .ToArray())
        {
            if (PathsEqual(Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Machine), javaHome))
            {
                Environment.SetEnvironmentVariable(variable, null, EnvironmentVariableTarget.Machine);
            }
        }

        if (removePathReferences)
        {
            // Removes both the home folder and its bin subfolder with a single Path write.
            CleanMachinePath([javaHome, Path.Combine(javaHome, "bin")]);
        }
    }

    /// <summary>
    /// Recreates the tree file by file; File.Copy with overwrite false throws if a file already
    /// exists at the destination.
    /// </summary>
    private static void CopyDirectory(string source, string destination)
    {
        // Each folder and file is checked again as it is copied, so a link made in the staged tree
        // after EnsureTreeContainsNoReparsePoints ran is refused, not followed.
        EnsureNotReparsePoint(source);
        Directory.CreateDirectory(destination);
        foreach (var filePath in Directory.EnumerateFiles(source))
        {
            EnsureNotReparsePoint(filePath);
            File.Copy(filePath, Path.Combine(destination, Path.GetFileName(filePath)), overwrite: false);
        }

        foreach (var directoryPath in Directory.EnumerateDirectories(source))
        {
            CopyDirectory(directoryPath, Path.Combine(destination, Path.GetFileName(directoryPath)));
        }
    }

    private static void EnsureTreeContainsNoReparsePoints(string root)
    {
        // The recursive enumeration does not return the root itself, so Prepend adds it for the
        // same check.
        var entries = Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories)
            .Prepend(root);
        foreach (var entry in entries)
        {
            if ((File.GetAttributes(entry) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException("Symbolic links or reparse points are not allowed in a staged JDK.");
            }
        }
    }

    private static void EnsureNotReparsePoint(string path)
    {
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
        {
            throw new InvalidDataException("Symbolic links or reparse points are not allowed in a staged JDK.");
        }
    }

    /// <summary>
    /// Serves both as validation and as the test for whether a folder is a JDK: it needs a release
    /// file and bin\java.exe.
    /// </summary>
    private static void EnsureRuntimeLayout(string path)
    {
        if (!Directory.Exists(path) ||
            !File.Exists(Path.Combine(path, "release")) ||
            !File.Exists(Path.Combine(path, "bin", "java.exe")))
        {
            throw new InvalidDataException("The selected JDK is missing release metadata or bin\\java.exe.");
        }
    }

    /// <summary>
    /// With no existing target, there is nothing to replace; otherwise replacementSourcePath must
    /// name the same folder under PathsEqual.
    /// </summary>
    private static void EnsureTargetCanBeReplaced(string target, string? replacementSourcePath)
    {
        if (!Directory.Exists(target))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(replacementSourcePath) || !PathsEqual(target, replacementSourcePath))
        {
            // This is not an InvalidDataException, so Main reports it with exit code 3.
            throw new InvalidOperationException("The target JDK folder already exists. Close other consumers and retry an update.");
        }
    }

    /// <summary>
    /// The comparison is by plain string, so both arguments must already be normalized;
    /// Directory.GetParent of C:\Root\jdk-21 gives C:\Root.
    /// </summary>
    private static void EnsureDirectChild(string path, string root)
    {
        var parent = Directory.GetParent(path)?.FullName;
        if (!string.Equals(parent, root, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("The selected operation targets an unexpected path.");
        }
    }

    /// <summary>
    /// Looks for a folder named folderName whose parent is .jdk and whose grandparent is the
    /// application's workspace folder. With allowDescendants false, only the file's own folder is
    /// tested, so a file one level deeper fails. With it true, path itself or any ancestor may
    /// match.
    /// </summary>
    private static void EnsureAppWorkingPath(string path, string folderName, bool allowDescendants)
    {
        DirectoryInfo? current = allowDescendants ? new DirectoryInfo(path) : new FileInfo(path).Directory;
        while (current is not null)
        {
            if (string.Equals(current.Name, folderName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(current.Parent?.Name, ".jdk", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(current.Parent?.Parent?.Name, "BrivoTor", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            current = allowDescendants ? current.Parent : null;
        }

        throw new InvalidDataException("The operation path does not reside inside the BrivoTor workspace.");
    }

    /// <summary>
    /// Rejects null, blank and relative paths (on Windows, "\jdk" is not fully qualified), resolves
    /// "." and ".." segments, and trims a trailing separator except on a root such as "C:\".
    /// </summary>
    private static string NormalizeAbsolutePath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
        {
            throw new InvalidDataException("A fully qualified path is required.");
        }

        return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    }

    private static bool PathsEqual(string? left, string? right)
    {
        // A blank value on either side never counts as equal, even when both are blank.
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        // Environment references are expanded first, so a Path entry "%JAVA_HOME%\bin" matches its
        // expanded folder; relative values resolve against the current directory.
        return string.Equals(
            Path.GetFullPath(Environment.ExpandEnvironmentVariables(left)).TrimEnd(Path.DirectorySeparatorChar),
            Path.GetFullPath(Environment.ExpandEnvironmentVariables(right)).TrimEnd(Path.DirectorySeparatorChar),
            StringComparison.OrdinalIgnoreCase);
    }

    private static void EnsureAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        // Tests the current process token for the built-in Administrators role; the identity is
        // disposed when the method returns.
        if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
        {
            throw new InvalidDataException("The helper was not elevated.");
        }
    }

    private static T Deserialize<T>(JsonElement payload)
        where T : class
    {
        // A JSON null payload deserializes to null and is reported as invalid input.
        return payload.Deserialize<T>()
               ?? throw new InvalidDataException("Invalid operation payload.");
    }

    /// <summary>
    /// The request is signed by its SHA-256 on the helper's command line, which only the app that
    /// asked for elevation sets: a request file changed after the app wrote it is refused.
    /// </summary>
    internal static ElevatedRequest ReadRequest(string? path, string? sha256)
    {
        // The request must be an absolute path to a file directly inside the workspace's .elevated
        // folder.
        var normalized = NormalizeAbsolutePath(path);
        EnsureAppWorkingPath(normalized, ".elevated", allowDescendants: false);

        // The request is intentionally tiny enough for a control file. Rejecting symbolic links and
        // oversized input avoids turning UAC into an arbitrary file-reader or file-writer.
        if (!File.Exists(normalized))
        {
            throw new InvalidDataException("The signed operation request is invalid.");
        }

        var info = new FileInfo(normalized);
        // Allows at most 64 KiB, and an empty file is refused as well.
        if (info.Length <= 0 || info.Length > 64 * 1024 ||
            (File.GetAttributes(normalized) & FileAttributes.ReparsePoint) != 0)
        {
            throw new InvalidDataException("The signed operation request is invalid.");
        }

        try
        {
            var bytes = File.ReadAllBytes(normalized);
            // Convert.ToHexString produces uppercase hex, hence the case-insensitive compare; a
            // null sha256 never matches.
            if (!string.Equals(Convert.ToHexString(SHA256.HashData(bytes)), sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The signed operation request is invalid.");
            }

            // Parses the same bytes that were hashed, so the file contents cannot change between
            // the check and the parse.
            var request = JsonSerializer.Deserialize<ElevatedRequest>(bytes);
            // The id must be exactly 32 hex digits, the same shape as a Guid formatted with :N.
            if (request is null || !Regex.IsMatch(request.RequestId, "^[0-9a-fA-F]{32}$", RegexOptions.CultureInvariant, RegexTimeout))
            {
                throw new InvalidDataException("The signed operation request is invalid.");
            }

            return request;
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException("The signed operation request is invalid.", exception);
        }
    }

    private static string? ReadArgument(string[] args, string name)
    {
        // Example: for ["--request-file", "C:\r.json"] it returns "C:\r.json". An absent flag, or
        // one in last position, returns null, and only the first occurrence counts.
        var index = Array.IndexOf(args, name);
        return index < 0 || index + 1 >= args.Length ? null : args[index + 1];
    }

    private static void WriteResult(string? resultPath, string? requestId, string? error)
    {
        if (string.IsNullOrWhiteSpace(resultPath))
        {
            return;
        }

        try
        {
            // A result path outside .elevated throws here and is swallowed, so no file is written
            // and only the exit code reports the outcome.
            var normalized = NormalizeAbsolutePath(resultPath);
            EnsureAppWorkingPath(normalized, ".elevated", allowDescendants: false);
            Directory.CreateDirectory(Path.GetDirectoryName(normalized)!);
            // Default serializer options write the properties as RequestId and Error.
            File.WriteAllText(normalized, JsonSerializer.Serialize(new OperationResult(requestId, error)));
        }
        catch
        {
            // Never write outside the workspace.
        }
    }

    private static void BroadcastEnvironmentChange()
    {
        // Sends a message carrying the string "Environment" so that running programs can reload
        // their environment, waits up to 5000 ms, and ignores the result.
        NativeMethods.SendMessageTimeout(
            new IntPtr(0xffff),
            0x001A,
            UIntPtr.Zero,
            "Environment",
            0x0002,
            5000,
            out _);
    }

    /// <summary>
    /// Payload stays raw JSON until Operation selects the record type to deserialize it into.
    /// </summary>
    internal sealed record ElevatedRequest(string RequestId, string Operation, JsonElement Payload);

    internal sealed record OperationResult(string? RequestId, string? Error);

    /// <summary>
    /// Replace reads RootPath, SourcePath, TargetFolderName and ReplacementSourcePath; Delete reads
    /// RootPath, JavaHome and the two removal fields.
    /// </summary>
    internal sealed record FileOperation(
        string Action,
        string? RootPath,
        string? JavaHome,
        string? SourcePath,
        string? TargetFolderName,
        string? ReplacementSourcePath,
        string[]? RemoveEnvironmentVariables,
        bool RemoveEnvironmentPath);

    /// <summary>
    /// OldHome is read by MigrateReferences and RemoveReferences; RemoveVariables is read only by
    /// RemoveReferences.
    /// </summary>
    internal sealed record EnvironmentOperation(
        string Action,
        string? JavaHome,
        string? OldHome,
        string[]? RemovePathEntries,
        string[]? RemoveVariables);

    private static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern nint SendMessageTimeout(
            nint windowHandle,
            uint message,
            nuint wParam,
            string lParam,
            uint flags,
            uint timeout,
            out nuint result);
    }
}
