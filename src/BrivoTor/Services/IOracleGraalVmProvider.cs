/*
 * Contract for Oracle GraalVM lookups: the available majors, and the latest release of one major,
 * or null.
 */
using BrivoTor.Models;
using System.Net.Http;
using System.Text.Json;

namespace BrivoTor.Services;

public interface IOracleGraalVmProvider
{
    Task<IReadOnlyList<int>> GetAvailableMajorsAsync(
        CancellationToken cancellationToken = default);

    Task<JavaRelease?> GetLatestAsync(
        int major,
        CancellationToken cancellationToken = default);
}
