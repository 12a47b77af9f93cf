/*
 * Builds a zip support bundle and returns its path. It first gets or creates the telemetry
 * identity, then creates a timestamped archive under the app data export directory. Each log file
 * is copied into the archive in case-insensitive name order, followed by a JSON manifest of app,
 * runtime, OS and identity values. Finally it captures a telemetry event with the log file count.
 * The streams are disposed in reverse order of declaration, so every entry is closed before the
 * archive writes its directory on disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// Produces support bundles holding the local log files and a metadata manifest.
/// </summary>
public sealed class DiagnosticsExporter : IDiagnosticsExporter
{
    private readonly ITelemetryIdentityStore _identityStore;
    private readonly IDesktopTelemetry _telemetry;

    public DiagnosticsExporter(ITelemetryIdentityStore identityStore, IDesktopTelemetry telemetry)
    {
        _identityStore = identityStore;
        _telemetry = telemetry;
    }

    public async Task<string> ExportAsync(CancellationToken cancellationToken = default)
    {
        var identity = await _identityStore.GetOrCreateAsync(cancellationToken);
        var directory = Path.Combine(AppDataPaths.RootDirectory, DiagnosticsBundleNames.DiagnosticsExportDirectoryName);
        Directory.CreateDirectory(directory);
        // The name carries the UTC time only to the second, so two exports within the same second
        // share a path and File.Create truncates the earlier bundle.
        var archivePath = Path.Combine(
            directory,
            $"{DiagnosticsBundleNames.DiagnosticsExportFilePrefix}{DateTimeOffset.UtcNow:yyyyMMddHHmmss}{DiagnosticsBundleNames.DiagnosticsExportFileExtension}");

        await using FileStream fileStream = File.Create(archivePath);
        using var archive = new ZipArchive(fileStream, ZipArchiveMode.Create);

        // A missing log directory gives an empty sequence, leaving only the manifest in the
        // bundle; the ordering keeps entry order stable between exports.
        IEnumerable<string> logFiles = Directory.Exists(AppDataPaths.LogDirectory)
            ? Directory.EnumerateFiles(AppDataPaths.LogDirectory)
                .OrderBy(static path => path, StringComparer.OrdinalIgnoreCase)
            : [];

        foreach (var path in logFiles)
        {
            // Cancellation is checked once per file before it is opened; CopyToAsync below is not
            // given the token.
            cancellationToken.ThrowIfCancellationRequested();
            // The log sink keeps the current file open for writing, which CreateEntryFromFile's
            // read-only sharing refuses, so the file is opened to share with that writer.
            await using var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // In Create mode ZipArchive allows one open entry at a time, and this entry stream is
            // disposed at the end of each iteration, before the next CreateEntry.
            await using var entryStream = archive.CreateEntry(
                $"{DiagnosticsBundleNames.DiagnosticsExportLogEntryPrefix}{Path.GetFileName(path)}",
                CompressionLevel.Optimal).Open();
            await source.CopyToAsync(entryStream);
        }

        // The manifest takes the same entry prefix as the logs, so it sits beside them in the
        // archive.
        var manifestEntry = archive.CreateEntry(
            $"{DiagnosticsBundleNames.DiagnosticsExportLogEntryPrefix}{DiagnosticsBundleNames.DiagnosticsExportMetadataEntryName}",
            CompressionLevel.Optimal);
        await using Stream manifestStream = manifestEntry.Open();
        await JsonSerializer.SerializeAsync(
            manifestStream,
            new
            {
                generatedAt = DateTimeOffset.UtcNow,
                appVersion = AppMetadata.Version,
                architecture = RuntimeInformation.ProcessArchitecture.ToString(),
                osVersion = Environment.OSVersion.VersionString,
                runtimeVersion = Environment.Version.ToString(),
                telemetryActive = _telemetry.IsActive,
                identity.InstallationId,
                identity.ProfileFingerprintId,
                identity.DeviceCohortId
            },
            cancellationToken: cancellationToken);

        // The directory is enumerated again here, so the count reflects whatever files exist at
        // this point, not the number of entries written.
        _telemetry.Capture(AnalyticsEvents.DiagnosticsExported, new Dictionary<string, object?>
        {
            [AnalyticsProperties.FileCount] = Directory.Exists(AppDataPaths.LogDirectory)
                ? Directory.EnumerateFiles(AppDataPaths.LogDirectory).Count()
                : 0
        });

        return archivePath;
    }
}
