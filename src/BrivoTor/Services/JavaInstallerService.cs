/*
 * Installs a JDK release from a download and deletes JDK folders under an installation root.
 * InstallAsync checks that the root is writable and then runs InstallCoreAsync. That method
 * validates the release, downloads the archive, checks its SHA-256 when one is given, extracts it
 * and finds the JDK home. It then patches the `release` file and moves the kit into place, either
 * itself or through ElevatedProcessRunner when the root is not writable. DeleteAsync follows the
 * same split between direct and elevated work. Both paths depend on ValidateDeletableChild,
 * ValidateRelease and EnsureTargetCanBeReplaced to keep each target a direct child of the root.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// Downloads, verifies, extracts, and installs official Java JDK packages.
/// </summary>
public sealed class JavaInstallerService(HttpClient httpClient) : IJavaInstallerService
{
    /// <inheritdoc />
    public void ValidateDeleteTarget(string javaHome, string rootPath)
    {
        ValidateDeletableChild(javaHome, rootPath);
    }

    /// <inheritdoc />
    public async Task<string> InstallAsync(
        JavaRelease release,
        string rootPath,
        IProgress<InstallationProgress>? progress = null,
        CancellationToken cancellationToken = default,
        string? replacementSourcePath = null)
    {
        // Preparing is reported before the root is checked, so a caller can see this stage even
        // when the call then throws.
        progress?.Report(new InstallationProgress(InstallationStage.Preparing, bytesTransferred: 0, totalBytes: null, isIndeterminate: true));
        if (!Path.IsPathFullyQualified(rootPath))
        {
            throw new ArgumentException("The installation root must be a full local or UNC path.", nameof(rootPath));
        }

        // The write probe picks the install route: a writable root is filled directly, otherwise
        // staging moves to the app data folder and the final move goes to the elevated helper.
        bool requiresElevation = !CanWrite(rootPath);
        return await InstallCoreAsync(release, rootPath, replacementSourcePath, requiresElevation, progress, cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(
        string javaHome,
        string rootPath,
        CancellationToken cancellationToken = default,
        IReadOnlyCollection<EnvironmentReference>? machineEnvironmentReferences = null)
    {
        ValidateDeleteTarget(javaHome, rootPath);
        // Only machine-scope references are kept; user-scope references never affect the choice of
        // elevation here.
        EnvironmentReference[] machineReferences = (machineEnvironmentReferences ?? [])
            .Where(reference => reference.Scope == EnvironmentScope.Machine)
            .ToArray();
        // Machine environment references force elevation even on a writable root. Path entries
        // reach the helper only as one flag, and other references as a list of variable names.
        if (!CanWrite(rootPath) || machineReferences.Length > 0)
        {
            await ElevatedProcessRunner.RunAsync(
                ElevatedProcessRunner.FileOperationCommand,
                new ElevatedFileOperation(
                    ElevatedFileOperation.DeleteOperation,
                    rootPath,
                    javaHome,
                    null,
                    null,
                    null,
                    machineReferences.Where(reference => !reference.IsPathEntry).Select(reference => reference.Variable).ToArray(),
                    machineReferences.Any(reference => reference.IsPathEntry)),
                cancellationToken);
            return;
        }

        // Directory.Delete runs on the thread pool; the token only stops the task if it has not
        // started, not a delete already in progress.
        await Task.Run(() => Directory.Delete(javaHome, true), cancellationToken);
    }

    private async Task<string> InstallCoreAsync(JavaRelease release, string rootPath, string? replacementSourcePath, bool requiresElevation, IProgress<InstallationProgress>? progress, CancellationToken cancellationToken)
    {
        ValidateRelease(release);
        string stagingToken = Guid.NewGuid().ToString("N");
        // The per-run GUID keeps staging folders apart. For example, the elevated route uses
        // AppDataPaths.RootDirectory\.jdk\jdk_extracted\<32 hex digits>, while the direct route
        // stages in rootPath itself.
        string stagingRoot = requiresElevation
            ? Path.Combine(AppDataPaths.RootDirectory, ".jdk", "jdk_extracted", stagingToken)
            : rootPath;
        Directory.CreateDirectory(stagingRoot);

        string target = Path.Combine(rootPath, release.FolderSlug);
        // In the direct path the work folder and archive sit inside the root as dot-prefixed,
        // per-run names, so the final Directory.Move stays on one volume and concurrent installs
        // never collide; in the elevated path they live in a per-run folder of the app's
        // .jdk\jdk_extracted workspace (the only source the elevated helper accepts) that is removed
        // as a whole afterwards.
        string work = Path.Combine(stagingRoot, requiresElevation ? "extract" : string.Concat(".install-", stagingToken));
        string archive = Path.Combine(stagingRoot, requiresElevation ? "archive.download" : string.Concat(".install-", stagingToken, ".download"));
        // For a target of C:\Java\jdk-21 the backup is C:\Java\jdk-21.previous, a sibling on the
        // same volume.
        string backup = $"{target}.previous";

        // This first check fails a folder clash before any download; it runs again just before the
        // move, because the folder can appear during the download.
        EnsureTargetCanBeReplaced(target, replacementSourcePath);

        try
        {
            await DownloadAsync(release.DownloadUri, archive, progress, cancellationToken);
            // With a blank Sha256 the archive is extracted without verification.
            if (!string.IsNullOrWhiteSpace(release.Sha256))
            {
                progress?.Report(new InstallationProgress(InstallationStage.Verifying, bytesTransferred: 0, totalBytes: null, isIndeterminate: true));
                await VerifyHashAsync(archive, release.Sha256, cancellationToken);
            }

            progress?.Report(new InstallationProgress(InstallationStage.Extracting, bytesTransferred: 0, totalBytes: null, isIndeterminate: true));
            await Task.Run(() =>
            {
                Directory.CreateDirectory(work);
                ExtractArchive(release.ArchiveType, archive, work);
            }, cancellationToken);

            // The JDK may sit at the extraction root or in one top-level folder of the archive;
            // FindJavaHome checks both.
            string javaHome = FindJavaHome(work, release.Major) ?? throw new InvalidDataException("The extracted archive does not contain an installed JDK.");
            // The `release` file is patched before the move, so the installed kit and the elevated
            // helper's source both carry the completed metadata.
            EnsureReleaseMetadata(javaHome, release);
            cancellationToken.ThrowIfCancellationRequested();

            if (requiresElevation)
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(new InstallationProgress(InstallationStage.WaitingForAdministrator, bytesTransferred: 0, totalBytes: null, isIndeterminate: false));
                await ElevatedProcessRunner.RunAsync(
                    ElevatedProcessRunner.FileOperationCommand,
                    new ElevatedFileOperation(
                        ElevatedFileOperation.ReplaceOperation,
                        rootPath,
                        null,
                        javaHome,
                        release.FolderSlug,
                        replacementSourcePath,
                        null,
                        false),
                    cancellationToken);
            }
            else
            {
                progress?.Report(new InstallationProgress(InstallationStage.Installing, bytesTransferred: 0, totalBytes: null, isIndeterminate: false));
                await Task.Run(() =>
                {
                    EnsureTargetCanBeReplaced(target, replacementSourcePath);
                    if (Directory.Exists(backup))
                    {
                        Directory.Delete(backup, true);
                    }

                    if (Directory.Exists(target))
                    {
                        // When the target is the installation being replaced, it moves aside to
                        // the backup here, so the new kit can take its name.
                        Directory.Move(target, backup);
                    }

                    // If the move fails, the half-moved target is removed and the previous
                    // installation is moved back, so the root holds either the old or the new kit,
                    // then the original error is rethrown.
                    try
                    {
                        Directory.Move(javaHome, target);
                    }
                    catch
                    {
                        if (Directory.Exists(target))
                        {
                            Directory.Delete(target, true);
                        }

                        if (Directory.Exists(backup))
                        {
                            Directory.Move(backup, target);
                        }

                        throw;
                    }

                    // The new kit is in place: a backup that cannot be deleted fails the install
                    // but is not restored over it, and the next install of this folder deletes it.
                    if (Directory.Exists(backup))
                    {
                        Directory.Delete(backup, true);
                    }
                });
            }

            // Finalizing is reported only after the kit is at `target`, which is the path the
            // caller gets back.
            progress?.Report(new InstallationProgress(InstallationStage.Finalizing, bytesTransferred: 0, totalBytes: null, isIndeterminate: false));
            return target;
        }
        finally
        {
            // Read once up front: after a cancel, cleanup runs without being awaited and its
            // failures are swallowed, so the cancellation is not delayed or hidden by delete
            // errors.
            bool ignoreCleanupFailures = cancellationToken.IsCancellationRequested;
            Task cleanup = Task.Run(() =>
            {
                // The archive and work folder are removed on success and on failure; on the direct
                // route they sit in the root, so nothing else clears them.
                CleanupPath(archive, false, ignoreCleanupFailures);
                CleanupPath(work, true, ignoreCleanupFailures);
                if (requiresElevation)
                {
                    // Only the elevated route owns a private staging folder; on the direct route
                    // stagingRoot is the root itself and must stay.
                    CleanupPath(stagingRoot, true, ignoreCleanupFailures);
                }
            }, CancellationToken.None);
            if (!ignoreCleanupFailures)
            {
                await cleanup;
            }
        }
    }

    /// <summary>
    /// Returns true only when a new file can be created in the root, creating the root first if
    /// needed. Only an access denial counts as "not writable"; any other IO failure reaches the
    /// caller.
    /// </summary>
    private static bool CanWrite(string rootPath)
    {
        string probe = Path.Combine(rootPath, $".BrivoTor.WriteProbe-{Guid.NewGuid():N}.tmp");
        try
        {
            Directory.CreateDirectory(rootPath);
            using FileStream stream = new(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        finally
        {
            try
            {
                if (File.Exists(probe))
                {
                    File.Delete(probe);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Allows deletion only of an existing folder whose parent is exactly the root. For example,
    /// root C:\Java with C:\Java\jdk-21\ passes after trimming, but C:\Java\a\jdk or
    /// C:\Other\jdk-21 throws. The folder must also hold `release` and bin\java.exe and must not be
    /// a reparse point.
    /// </summary>
    private static void ValidateDeletableChild(string javaHome, string rootPath)
    {
        if (!Path.IsPathFullyQualified(javaHome) || !Path.IsPathFullyQualified(rootPath))
        {
            throw new ArgumentException("Paths must be fully qualified.");
        }

        string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootPath));
        string target = Path.TrimEndingDirectorySeparator(Path.GetFullPath(javaHome));
        // Parent and root are compared ignoring case, matching Windows path rules; GetFullPath has
        // already resolved any ".." parts before the comparison.
        if (!string.Equals(Directory.GetParent(target)?.FullName, root, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Refusing to delete a path outside the discovered installation root.");
        }

        if (!Directory.Exists(target)
            || !File.Exists(Path.Combine(target, "release"))
            || !File.Exists(Path.Combine(target, "bin", "java.exe")))
        {
            throw new InvalidDataException("Only discovered JDK installations can be deleted.");
        }

        // A junction or symbolic link is refused, so a recursive delete cannot run into a folder
        // outside the root.
        if ((File.GetAttributes(target) & FileAttributes.ReparsePoint) != 0)
        {
            throw new InvalidDataException("Refusing to follow a symbolic link or junction.");
        }
    }

    private static void ValidateRelease(JavaRelease release)
    {
        // Only HTTPS from these hosts is accepted, and the folder slug may contain only lowercase
        // letters, digits, dots and dashes, starting with a letter or digit, so it can never hold
        // separators or "..", and the target stays inside the root.
        // Zulu, Corretto, JetBrains Runtime and Microsoft packages come from their vendors' own
        // download hosts, as Foojay's direct links and the JBR release notes give them.
        string[] officialHosts = ["download.oracle.com", "download.java.net", "api.adoptium.net", "static.adoptium.net", "github.com", "cdn.azul.com", "corretto.aws", "cache-redirector.jetbrains.com", "aka.ms"];
        // The slug must start with a lowercase letter or digit. For example, "jdk-21.0.2" passes,
        // while "../x", "Jdk21" and "a/b" fail; this keeps Path.Combine(rootPath, slug) one level
        // below the root.
        if (release.DownloadUri.Scheme != Uri.UriSchemeHttps
            || !officialHosts.Contains(release.DownloadUri.Host, StringComparer.OrdinalIgnoreCase)
            || !Regex.IsMatch(release.FolderSlug, @"^[a-z0-9][a-z0-9.\-]*$", RegexOptions.CultureInvariant))
        {
            throw new InvalidDataException("The selected release is not a trusted official HTTPS package.");
        }
    }

    /// <summary>
    /// An existing target folder is allowed only when it is the installation being replaced,
    /// compared as full paths without a trailing separator and ignoring case; a missing target
    /// always passes.
    /// </summary>
    private static void EnsureTargetCanBeReplaced(string target, string? replacementSourcePath)
    {
        if (!Directory.Exists(target))
        {
            return;
        }

        bool targetIsCurrentInstallation = !string.IsNullOrWhiteSpace(replacementSourcePath)
            && string.Equals(
                Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(replacementSourcePath).TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        if (!targetIsCurrentInstallation)
        {
            throw new InvalidOperationException("A Java distribution with the same release directory already exists.");
        }
    }

    private static void ExtractArchive(JavaArchiveType archiveType, string archivePath, string destinationPath)
    {
        switch (archiveType)
        {
            case JavaArchiveType.Zip:
                // ExtractToDirectory without overwrite throws if an entry already exists, which a
                // fresh per-run work folder avoids.
                ZipFile.ExtractToDirectory(archivePath, destinationPath);
                break;
            case JavaArchiveType.TarGz:
                using (FileStream compressed = File.OpenRead(archivePath))
                using (GZipStream decompressed = new(compressed, CompressionMode.Decompress))
                {
                    // With overwriteFiles false, a tar that repeats an entry fails the extraction
                    // instead of replacing the file.
                    System.Formats.Tar.TarFile.ExtractToDirectory(decompressed, destinationPath, overwriteFiles: false);
                }
                break;
            default:
                throw new InvalidDataException("Unsupported Java archive format.");
        }
    }

    /// <summary>
    /// Streams the response body to a new file in 80 KB chunks and passes byte counts to the
    /// throttler. totalBytes is null when the server sends no Content-Length.
    /// </summary>
    private async Task DownloadAsync(Uri uri, string destination, IProgress<InstallationProgress>? progress, CancellationToken cancellationToken)
    {
        progress?.Report(new InstallationProgress(InstallationStage.Downloading, bytesTransferred: 0, totalBytes: null, isIndeterminate: true));
        using HttpRequestMessage request = new(HttpMethod.Get, uri);
        request.Headers.UserAgent.ParseAdd("BrivoTor/1.1.3");
        using HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        long? totalBytes = response.Content.Headers.ContentLength;
        await using Stream remote = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        // CreateNew throws if the file exists; the per-run archive name means a leftover from
        // another run is not reused.
        await using FileStream local = new(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true);
        var buffer = new byte[81920];
        long total = 0;
        var stopwatch = Stopwatch.StartNew();
        var progressThrottler = new DownloadProgressThrottler(progress, totalBytes);
        // An initial zero-byte report comes before any read, and the forced report after the loop
        // sends the final count even if the throttler dropped the last updates.
        progressThrottler.Report(total, stopwatch.Elapsed, force: false);
        int read;
        while ((read = await remote.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await local.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            total += read;
            progressThrottler.Report(total, stopwatch.Elapsed, force: false);
        }

        progressThrottler.Report(total, stopwatch.Elapsed, force: true);
    }

    private static void CleanupPath(string path, bool isDirectory, bool ignoreFailures)
    {
        try
        {
            if (isDirectory)
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch when (ignoreFailures)
        {
        }
    }

    private static async Task VerifyHashAsync(string path, string expected, CancellationToken cancellationToken)
    {
        await using FileStream stream = File.OpenRead(path);
        byte[] hash = await SHA256.HashDataAsync(stream, cancellationToken);
        // Convert.ToHexString returns uppercase hex, so the case-insensitive match also accepts a
        // lowercase expected digest.
        if (!string.Equals(Convert.ToHexString(hash), expected, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("Downloaded file failed SHA-256 verification.");
        }
    }

    private static string? FindJavaHome(string extractionRoot, int major)
    {
        // The extraction root is tried before its immediate subfolders, and deeper folders are not
        // searched. For example, work\jdk-21.0.2 holding bin\java.exe and `release` is found.
        return Directory.EnumerateDirectories(extractionRoot, "*", SearchOption.TopDirectoryOnly)
            .Prepend(extractionRoot)
            .FirstOrDefault(path => IsJavaHome(path, major));
    }

    private static bool IsJavaHome(string path, int major)
    {
        string bin = Path.Combine(path, "bin");
        if (!File.Exists(Path.Combine(bin, "java.exe")))
        {
            return false;
        }

        // Kits of major 7 or lower may lack a `release` file, so for them bin\javac.exe is
        // accepted instead; newer kits need `release`.
        return File.Exists(Path.Combine(path, "release")) || major <= 7 && File.Exists(Path.Combine(bin, "javac.exe"));
    }

    private static void EnsureReleaseMetadata(string javaHome, JavaRelease release)
    {
        string releaseFile = Path.Combine(javaHome, "release");
        // A missing `release` file starts as an empty list and is created by WriteAllLines.
        List<string> lines = File.Exists(releaseFile) ? File.ReadAllLines(releaseFile).ToList() : [];
        // For major 7 and lower, JAVA_VERSION is always overwritten with the catalogue version.
        if (release.Major <= 7)
        {
            SetReleaseValue(lines, "JAVA_VERSION", release.Version.ToString());
        }

        string? intrinsicRuntimeVersion = GetIntrinsicRuntimeVersion(lines, release);
        string runtimeVersion = intrinsicRuntimeVersion ?? release.Version.ToString();
        // JAVA_RUNTIME_VERSION is replaced only when it is missing or parses without a positive
        // build. The new value is the version read from the file when it matches the release
        // exactly and has a build, otherwise the catalogue version.
        SetReleaseValue(lines, "JAVA_RUNTIME_VERSION", runtimeVersion, IsMissingOrIncompleteReleaseVersion(lines, "JAVA_RUNTIME_VERSION"));
        SetReleaseValue(lines, "IMPLEMENTOR", release.Vendor, IsMissingReleaseValue(lines, "IMPLEMENTOR"));
        // OS_ARCH is added only when absent; an existing value is kept.
        SetReleaseValue(lines, "OS_ARCH", release.Architecture, replaceExisting: false);
        File.WriteAllLines(releaseFile, lines);
    }

    private static string? GetIntrinsicRuntimeVersion(List<string> lines, JavaRelease release)
    {
        // Split with a limit of 2 keeps any later '=' in the value, so "A=B=C" gives key A and
        // value "B=C". Keys that repeat, ignoring case, make ToDictionary throw.
        var metadata = lines
            .Select(line => line.Split('=', 2))
            .Where(parts => parts.Length == 2)
            .ToDictionary(parts => parts[0], parts => parts[1].Trim().Trim('"'), StringComparer.OrdinalIgnoreCase);
        // The parsed version counts only when it has a positive build and its major, minor,
        // security and patch all equal the catalogue version's.
        if (!JavaProviderVersionParser.TryParseInstalled(release.Distribution, metadata, string.Empty, out JavaVersion parsedRuntimeVersion)
            || parsedRuntimeVersion.Build <= 0
            || parsedRuntimeVersion.Major != release.Version.Major
            || parsedRuntimeVersion.Minor != release.Version.Minor
            || parsedRuntimeVersion.Security != release.Version.Security
            || parsedRuntimeVersion.Patch != release.Version.Patch)
        {
            return null;
        }

        return parsedRuntimeVersion.ToString();
    }

    private static bool IsMissingOrIncompleteReleaseVersion(List<string> lines, string key)
    {
        string? line = lines.Find(item => item.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase));
        if (line is null)
        {
            return true;
        }

        // The value after "KEY=" is trimmed and its quotes stripped, so JAVA_RUNTIME_VERSION="21"
        // yields 21 for parsing.
        string value = line[(key.Length + 1)..].Trim().Trim('"');
        return !JavaVersion.TryParse(value, out JavaVersion version) || version.Build <= 0;
    }

    private static bool IsMissingReleaseValue(List<string> lines, string key)
    {
        string? line = lines.Find(item => item.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase));
        if (line is null)
        {
            return true;
        }

        string value = line[(key.Length + 1)..].Trim().Trim('"');
        // Blank values and the placeholders "Unknown", "Not Applicable" and "N/A" count as
        // missing, so IMPLEMENTOR is then filled from the release vendor.
        return string.IsNullOrWhiteSpace(value)
            || value.Equals("Unknown", StringComparison.OrdinalIgnoreCase)
            || value.Equals("Not Applicable", StringComparison.OrdinalIgnoreCase)
            || value.Equals("N/A", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Updates or adds a KEY="value" line. The key match ignores case and covers only the first
    /// matching line, and a missing key is added even when replaceExisting is false.
    /// </summary>
    private static void SetReleaseValue(List<string> lines, string key, string value, bool replaceExisting = true)
    {
        int index = lines.FindIndex(line => line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
        {
            if (replaceExisting)
            {
                lines[index] = key + "=\"" + value + "\"";
            }
        }
        else
        {
            lines.Add(key + "=\"" + value + "\"");
        }
    }
}
