/*
 * Checks, off the calling thread via Task.Run, whether a fully qualified, existing directory can
 * serve as an installation root. It first reads one directory entry to test read access, then
 * creates a uniquely named probe file and writes one byte to test write access. Invalid paths and
 * failed reads make the path ineligible. A denied write still leaves it eligible, but flags that
 * writes need elevation. Each failure result carries a localized title and message for display.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using BrivoTor.Properties;
using System.Runtime.Versioning;

namespace BrivoTor.Services;

public sealed record InstallationRootValidationResult(
    bool IsEligible,
    bool RequiresElevationForWrites,
    string Title,
    string Message)
{
    /// <summary>
    /// Shared success result; title and message are empty because nothing needs to be shown.
    /// </summary>
    public static InstallationRootValidationResult Eligible { get; } =
        new(true, false, string.Empty, string.Empty);
}

public sealed class InstallationRootValidator : IInstallationRootValidator
{
    public Task<InstallationRootValidationResult> ValidateAsync(
        string path,
        CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Relative paths and missing directories are rejected before any other disk access.
            if (!Path.IsPathFullyQualified(path) || !Directory.Exists(path))
            {
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_Description);
            }

            // The GUID in N format (32 hex digits, no dashes) makes the name unique, so CreateNew
            // below does not collide with an existing file or a concurrent probe.
            var temporaryFilePath = Path.Combine(
                path,
                $".BrivoTor-install-probe-{Guid.NewGuid():N}.tmp");
            try
            {
                // One entry is enough to surface denied read access; FirstOrDefault stops
                // enumerating early, and an empty directory simply yields null.
                _ = Directory.EnumerateFileSystemEntries(path).FirstOrDefault();
            }
            catch (UnauthorizedAccessException)
            {
                // Denied reading makes the root ineligible, unlike a denied write, which only asks
                // for elevation.
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_PermissionDenied_Description);
            }
            catch (SecurityException)
            {
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_PermissionDenied_Description);
            }
            catch (IOException)
            {
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_Description);
            }
            catch (NotSupportedException)
            {
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_Description);
            }

            try
            {
                // Cancellation is checked again between the read probe and the write probe.
                cancellationToken.ThrowIfCancellationRequested();
                // CreateNew throws IOException if the name already exists; DeleteOnClose removes
                // the file when the stream is disposed at the end of this scope.
                using var probeStream = new FileStream(
                    temporaryFilePath,
                    FileMode.CreateNew,
                    FileAccess.ReadWrite,
                    FileShare.None,
                    bufferSize: 1,
                    FileOptions.DeleteOnClose);
                // Writing a byte confirms that data can be written, not only that a file can be
                // created.
                probeStream.WriteByte(0);
                return InstallationRootValidationResult.Eligible;
            }
            catch (UnauthorizedAccessException)
            {
                // The directory stays usable, but the caller learns that writes will need elevated
                // rights.
                return new InstallationRootValidationResult(
                    true,
                    true,
                    AppStrings.InstallLocation_NeedsElevation_Title,
                    AppStrings.InstallLocation_NeedsElevation_Description);
            }
            catch (SecurityException)
            {
                return new InstallationRootValidationResult(
                    true,
                    true,
                    AppStrings.InstallLocation_NeedsElevation_Title,
                    AppStrings.InstallLocation_NeedsElevation_Description);
            }
            catch (IOException)
            {
                // Other I/O failures, such as a full disk or a name clash, make the root
                // ineligible.
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_Description);
            }
            catch (NotSupportedException)
            {
                return new InstallationRootValidationResult(
                    false,
                    false,
                    AppStrings.Validation_InvalidInstallation_Title,
                    AppStrings.InstallLocation_Invalid_Description);
            }
            finally
            {
                // This is a fallback delete in case the file survived its close; any error here is
                // ignored so that it cannot replace the result already chosen.
                try
                {
                    if (File.Exists(temporaryFilePath))
                    {
                        File.Delete(temporaryFilePath);
                    }
                }
                catch
                {
                    // Delete-on-close already makes this best-effort.
                }
            }
        },
        cancellationToken);
}
