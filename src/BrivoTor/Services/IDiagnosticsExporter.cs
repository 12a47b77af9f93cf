/*
 * Contract for exporting diagnostics asynchronously with cancellation; the result of the export is
 * returned as a string.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace BrivoTor.Services;

public interface IDiagnosticsExporter
{
    Task<string> ExportAsync(CancellationToken cancellationToken = default);
}
