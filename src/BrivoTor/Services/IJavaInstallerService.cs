/*
 * Contract for installing and removing Java under a root folder. It validates a delete target
 * against the root, installs a release with optional progress and an optional replacement source,
 * and deletes a home, optionally with its machine environment references.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using Velopack;

namespace BrivoTor.Services;

public interface IJavaInstallerService
{
    void ValidateDeleteTarget(string javaHome, string rootPath);

    /// <summary>
    /// replacementSourcePath comes after the cancellation token, so callers usually pass it by
    /// name.
    /// </summary>
    Task<string> InstallAsync(
        JavaRelease release,
        string rootPath,
        IProgress<InstallationProgress>? progress = null,
        CancellationToken cancellationToken = default,
        string? replacementSourcePath = null);

    Task DeleteAsync(
        string javaHome,
        string rootPath,
        CancellationToken cancellationToken = default,
        IReadOnlyCollection<EnvironmentReference>? machineEnvironmentReferences = null);
}
