/*
 * Contract for release lookups by distribution: its LTS majors, and the latest release for a major
 * and variant, or null when there is none.
 */
using BrivoTor.Models;
using System.Net.Http;
using System.Text.Json;

namespace BrivoTor.Services;

public interface IJavaReleaseService
{
    Task<IReadOnlyList<int>> GetLtsMajorsAsync(
        JavaDistribution distribution,
        CancellationToken cancellationToken = default);

    Task<JavaRelease?> GetLatestAsync(
        JavaDistribution distribution,
        int major,
        string variant,
        CancellationToken cancellationToken = default);
}
