/*
 * Contract for Foojay lookups: the major versions available for a distribution, and the latest
 * release for a major and variant, or null when none matches.
 */
using BrivoTor.Models;
using System.Net.Http;
using System.Text.Json;

namespace BrivoTor.Services;

public interface IFoojayReleaseProvider
{
    Task<IReadOnlyList<int>> GetAvailableMajorsAsync(
        JavaDistribution distribution,
        CancellationToken cancellationToken = default);

    Task<JavaRelease?> GetLatestAsync(
        JavaDistribution distribution,
        int major,
        string variant,
        CancellationToken cancellationToken = default);
}
