using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// Describes the progress of an update lookup session.
/// </summary>
/// <param name="CompletedGroups">The number of distribution/major/variant groups that produced a definitive result.</param>
/// <param name="TotalGroups">The total number of distinct groups considered by this lookup session.</param>
/// <param name="ActiveProviders">The providers that were eligible for this lookup.</param>
public sealed record JavaUpdateLookupProgress(
    int CompletedGroups,
    int TotalGroups,
    IReadOnlyList<JavaUpdateProvider> ActiveProviders);

/// <summary>
/// A safe, display-ready provider failure retained locally by the update lookup service.
/// The model deliberately excludes tokens, response bodies, and installation directories.
/// </summary>
/// <param name="Distribution">The distribution whose lookup failed.</param>
/// <param name="Major">The requested Java major version.</param>
/// <param name="Variant">The configured release variant.</param>
/// <param name="Provider">The provider that returned the sanitized failure.</param>
/// <param name="Kind">The sanitized provider failure category.</param>
/// <param name="WasAuthenticated">Whether the failed provider request was sent with authentication for that distribution.</param>
/// <param name="RetryAfter">A permitted server pause from an HTTP Retry-After header, if provided.</param>
public sealed record JavaUpdateLookupFailure(
    JavaDistribution Distribution,
    int Major,
    string Variant,
    JavaUpdateProvider Provider,
    JavaUpdateFailureKind Kind,
    bool WasAuthenticated,
    TimeSpan? RetryAfter);

/// <summary>
/// Holds only successful, newly discovered release metadata from a lookup session.
/// Groups that failed are excluded from this result and only counted and reported as failures.
/// </summary>
/// <param name="SuccessfulReleases">The newly discovered releases, keyed by distribution, major, and variant.</param>
/// <param name="CheckedGroupCount">The number of distinct groups that produced definitive results.</param>
/// <param name="FailedGroupCount">The number of distinct groups that failed.</param>
/// <param name="Failures">The sanitized failures for diagnosis and summary output.</param>
public sealed record JavaUpdateLookupBatchResult(
    IReadOnlyDictionary<string, JavaRelease> SuccessfulReleases,
    int CheckedGroupCount,
    int FailedGroupCount,
    IReadOnlyList<JavaUpdateLookupFailure> Failures);

/// <summary>
/// The one key format of <see cref="JavaUpdateLookupBatchResult.SuccessfulReleases"/>: the lookup
/// writes it per group and the home page builds the same key for each installation.
/// </summary>
public static class JavaUpdateLookupKeys
{
    public static string Create(JavaDistribution distribution, int major, string? variant)
        => $"{distribution}|{major}|{variant ?? string.Empty}";
}
