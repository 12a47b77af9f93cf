/*
 * Installed runtimes are reduced to one lookup per distinct distribution, major version and
 * variant. The lookups run concurrently, and their results are gathered into a dictionary of
 * releases keyed by JavaUpdateLookupKeys, plus a list of typed failures. GetProvider picks the
 * route for each group. JetBrains Runtime is read from the GitHub releases API, and its download
 * link is taken from the release notes with a generated regex; every other distribution goes to
 * the release service. Within a group, only the caller's cancellation escapes. Any other exception
 * is turned by Classify into a failure kind with an optional retry delay.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BrivoTor.Services;

/// <summary>
/// The upstream a group is charged to; it is carried in each failure and in the progress reports.
/// </summary>
public enum JavaUpdateProvider
{
    Foojay,
    Sdkman,
    GitHub
}

public enum JavaUpdateFailureKind
{
    /// <summary>
    /// Zero, so it is the default, and it is what Classify returns for exception types it does not
    /// list.
    /// </summary>
    Unknown,
    /// <summary>
    /// Primary and secondary rate limits are kept apart because they recover in different ways.
    /// </summary>
    RateLimitedPrimary,
    RateLimitedSecondary,
    /// <summary>
    /// An HttpRequestException with status 401.
    /// </summary>
    AuthenticationFailed,
    /// <summary>
    /// An HttpRequestException with status 403.
    /// </summary>
    PermissionDenied,
    /// <summary>
    /// The GitHub token could not be read, so no request was made.
    /// </summary>
    SecureStorageUnavailable,
    /// <summary>
    /// Transport failures, HTTP errors with other statuses, and timeouts that were not requested by
    /// the caller.
    /// </summary>
    Network,
    /// <summary>
    /// An answer arrived but could not be parsed or lacked a field that GetProperty asked for.
    /// </summary>
    InvalidResponse
}

public interface IJavaUpdateLookupService
{
    /// <summary>
    /// Looks up updates for several installations in one batch and reports per-item progress.
    /// </summary>
    Task<JavaUpdateLookupBatchResult> LookupAsync(
        IReadOnlyList<JavaInstallation> installations,
        IProgress<JavaUpdateLookupProgress>? progress = null,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Looks up the latest release for each distinct (distribution, major, variant) group of the
/// installations that support updates: JetBrains Runtime through the GitHub releases of
/// JetBrains/JetBrainsRuntime, every other distribution through the release service (Foojay, or
/// SDKMAN for Oracle GraalVM). A failed group is reported without tokens, bodies or paths.
/// </summary>
public sealed partial class JavaUpdateLookupService : IJavaUpdateLookupService
{
    /// <summary>
    /// Only this one page is fetched, so releases beyond the newest hundred are never seen.
    /// </summary>
    private const string JetBrainsRuntimeReleasesUri = "https://api.github.com/repos/JetBrains/JetBrainsRuntime/releases?per_page=100";

    private readonly IJavaReleaseService _releaseService;
    private readonly IProviderRequestScheduler _requestScheduler;
    private readonly IGitHubTokenStore _gitHubTokenStore;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Optional; when it is null, failures are simply not logged.
    /// </summary>
    private readonly ILogger<JavaUpdateLookupService>? _logger;

    public JavaUpdateLookupService(
        IJavaReleaseService releaseService,
        IProviderRequestScheduler requestScheduler,
        IGitHubTokenStore gitHubTokenStore,
        HttpClient httpClient,
        ILogger<JavaUpdateLookupService>? logger = null)
    {
        _releaseService = releaseService;
        _requestScheduler = requestScheduler;
        _gitHubTokenStore = gitHubTokenStore;
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<JavaUpdateLookupBatchResult> LookupAsync(
        IReadOnlyList<JavaInstallation> installations,
        IProgress<JavaUpdateLookupProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Tuple equality in Distinct merges installations; for example, two Temurin 21 installs
        // without a variant make a single lookup. A null variant becomes empty so it groups with
        // an empty string.
        var groups = installations
            // Unknown and custom builds have no release provider to ask.
            .Where(installation => installation.SupportsUpdates
                && installation.Distribution is not (JavaDistribution.Unknown or JavaDistribution.Custom))
            .Select(installation => (installation.Distribution, installation.Version.Major, Variant: installation.Variant ?? string.Empty))
            .Distinct()
            .ToArray();
        // Computed once, before the lookups start, so every progress report carries the same list.
        IReadOnlyList<JavaUpdateProvider> activeProviders = groups.Select(group => GetProvider(group.Distribution)).Distinct().ToArray();
        // Case-insensitive, so a key whose casing differs still finds its release.
        var releases = new Dictionary<string, JavaRelease>(StringComparer.OrdinalIgnoreCase);
        var failures = new List<JavaUpdateLookupFailure>();
        int completed = 0;
        // Guards failures, releases and completed, which all the concurrent lambdas write.
        object sync = new();

        // The groups run together; the scheduler keeps each provider within its own limit.
        await Task.WhenAll(groups.Select(async group =>
        {
            JavaUpdateProvider provider = GetProvider(group.Distribution);
            // Recorded in the failure to show whether GitHub received a token; it stays false on
            // the release-service path.
            bool wasAuthenticated = false;
            JavaRelease? release = null;
            JavaUpdateLookupFailure? failure = null;
            try
            {
                if (provider == JavaUpdateProvider.GitHub)
                {
                    // When HasToken is false the request goes out anonymously without a store
                    // read; a store exception is caught below and becomes
                    // SecureStorageUnavailable.
                    string? token = _gitHubTokenStore.HasToken ? _gitHubTokenStore.GetToken() : null;
                    wasAuthenticated = !string.IsNullOrWhiteSpace(token);
                    release = await GetLatestJetBrainsRuntimeAsync(group.Major, group.Variant, token, cancellationToken);
                }
                else
                {
                    release = await _releaseService.GetLatestAsync(group.Distribution, group.Major, group.Variant, cancellationToken);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only the caller's cancellation ends the batch. A timeout arrives as
                // TaskCanceledException with the token unset, fails this filter, and is classified
                // as Network.
                throw;
            }
            catch (Exception exception)
            {
                var (kind, retryAfter) = Classify(exception);
                failure = new JavaUpdateLookupFailure(group.Distribution, group.Major, group.Variant, provider, kind, wasAuthenticated, retryAfter);
                // Only the exception's type name is logged.
                _logger?.LogWarning(
                    "Update lookup failed. provider={Provider} distribution={Distribution} major={Major} kind={Kind} exception={ExceptionType}",
                    provider,
                    group.Distribution,
                    group.Major,
                    kind,
                    exception.GetType().Name);
            }

            int done;
            lock (sync)
            {
                if (failure is not null)
                {
                    failures.Add(failure);
                }
                else if (release is not null)
                {
                    // A null release without a failure means nothing matched; the group still
                    // counts as a success but adds no entry.
                    releases[JavaUpdateLookupKeys.Create(group.Distribution, group.Major, group.Variant)] = release;
                }

                // Incremented under the lock, so each report gets a distinct count from 1 to
                // groups.Length, though reports are made outside the lock and can arrive out of
                // order.
                done = ++completed;
            }

            progress?.Report(new JavaUpdateLookupProgress(done, groups.Length, activeProviders));
        }));

        // The success count includes groups that found no release; for example, 5 groups with 2
        // failures report 3.
        return new JavaUpdateLookupBatchResult(releases, groups.Length - failures.Count, failures.Count, failures);
    }

    /// <summary>
    /// Oracle GraalVM is labelled Sdkman but is still fetched through the release service like
    /// Foojay; the label affects only failures and progress.
    /// </summary>
    private static JavaUpdateProvider GetProvider(JavaDistribution distribution) => distribution switch
    {
        JavaDistribution.JetBrainsRuntime => JavaUpdateProvider.GitHub,
        JavaDistribution.OracleGraalVm => JavaUpdateProvider.Sdkman,
        _ => JavaUpdateProvider.Foojay,
    };

    /// <summary>
    /// Maps a failure to its category; only the exception type decides, never its message.
    /// </summary>
    private static (JavaUpdateFailureKind Kind, TimeSpan? RetryAfter) Classify(Exception exception) => exception switch
    {
        ProviderRateLimitException { Kind: ProviderRateLimitKind.Primary } rateLimit => (JavaUpdateFailureKind.RateLimitedPrimary, rateLimit.RetryAfter),
        ProviderRateLimitException rateLimit => (JavaUpdateFailureKind.RateLimitedSecondary, rateLimit.RetryAfter),
        HttpRequestException { StatusCode: HttpStatusCode.Unauthorized } => (JavaUpdateFailureKind.AuthenticationFailed, null),
        HttpRequestException { StatusCode: HttpStatusCode.Forbidden } => (JavaUpdateFailureKind.PermissionDenied, null),
        GitHubTokenStoreException => (JavaUpdateFailureKind.SecureStorageUnavailable, null),
        HttpRequestException or SocketException or AuthenticationException or TaskCanceledException => (JavaUpdateFailureKind.Network, null),
        JsonException or KeyNotFoundException or FormatException or InvalidDataException => (JavaUpdateFailureKind.InvalidResponse, null),
        _ => (JavaUpdateFailureKind.Unknown, null),
    };

    /// <summary>
    /// The newest non-draft, non-prerelease JBR release of the major whose tag parses; its
    /// Windows archive for the installed flavour is linked from the release notes table.
    /// </summary>
    private async Task<JavaRelease?> GetLatestJetBrainsRuntimeAsync(int major, string variant, string? token, CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await _requestScheduler.SendAsync(
            ProviderRequestScheduler.GitHubProvider,
            _httpClient,
            () =>
            {
                // Built inside a factory rather than once, because an HttpRequestMessage cannot be
                // sent twice.
                var request = new HttpRequestMessage(HttpMethod.Get, JetBrainsRuntimeReleasesUri);
                request.Headers.UserAgent.ParseAdd("BrivoTor/" + AppMetadata.Version);
                request.Headers.Accept.ParseAdd("application/vnd.github+json");
                // Without a token the call is anonymous and falls under GitHub's lower
                // unauthenticated rate limit.
                if (!string.IsNullOrWhiteSpace(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                return request;
            },
            cancellationToken);
        // A non-success status throws HttpRequestException with its StatusCode, which Classify
        // maps to AuthenticationFailed, PermissionDenied or Network.
        response.EnsureSuccessStatusCode();
        await using Stream content = await response.Content.ReadAsStreamAsync(cancellationToken);
        using JsonDocument document = await JsonDocument.ParseAsync(content, cancellationToken: cancellationToken);

        // Drafts, prereleases and tags that JbrVersionParser cannot read are dropped, and the
        // highest version of the requested major wins. A missing body reads as empty and later
        // yields no link.
        var latest = document.RootElement.EnumerateArray()
            .Where(item => !item.GetProperty("draft").GetBoolean() && !item.GetProperty("prerelease").GetBoolean())
            .Select(item => JbrVersionParser.TryParseTag(item.GetProperty("tag_name").GetString() ?? string.Empty, out JavaVersion version)
                ? new { Version = version, Body = item.TryGetProperty("body", out JsonElement body) ? body.GetString() ?? string.Empty : string.Empty }
                : null)
            .Where(item => item is not null && item.Version.Major == major)
            .OrderByDescending(item => item!.Version)
            .FirstOrDefault();
        // The same architecture name as the Foojay path, so the regex arch group must be x64 or
        // aarch64.
        string architecture = FoojayReleaseProvider.GetArchitecture();
        // Null for any flavour other than the two JDK variants, which ends the lookup with no
        // release.
        string? filePrefix = GetJetBrainsRuntimeFilePrefix(variant);
        if (latest is null || filePrefix is null)
        {
            return null;
        }

        // Only links for this flavour and architecture are kept, with zip sorted before tar.gz;
        // OrderBy is stable, so otherwise the first link in the notes wins. The prefix must match
        // exactly, so a jbrsdk lookup never takes a jbrsdk_jcef link.
        Match? link = JetBrainsRuntimeDownloadRegex().Matches(latest.Body)
            .Where(match => match.Groups["prefix"].Value == filePrefix && match.Groups["arch"].Value == architecture)
            .OrderBy(match => match.Groups["extension"].Value == "zip" ? 0 : 1)
            .FirstOrDefault();
        // The release exists but has no matching archive link; the group finds nothing and is not
        // a failure.
        if (link is null)
        {
            return null;
        }

        // The link text becomes the download URI and its file group the file name. The prefix
        // serves as the variant and as the folder-slug suffix; for example, jbrsdk_jcef ends the
        // slug as -jbrsdk-jcef once '_' becomes '-'.
        return new JavaRelease(
            JavaDistribution.JetBrainsRuntime,
            JavaDistributionDisplay.GetName(JavaDistribution.JetBrainsRuntime),
            major,
            latest.Version,
            architecture,
            new Uri(link.Value),
            link.Groups["file"].Value,
            JavaReleaseFolderSlug.Create(JavaDistribution.JetBrainsRuntime, latest.Version, filePrefix),
            filePrefix,
            License: JavaLicenseCatalog.Get(JavaDistribution.JetBrainsRuntime, latest.Version),
            ArchiveType: link.Groups["extension"].Value == "zip" ? JavaArchiveType.Zip : JavaArchiveType.TarGz);
    }

    /// <summary>
    /// The archive name prefix JetBrains uses for an installed flavour; flavours without a
    /// published Windows archive give null.
    /// </summary>
    private static string? GetJetBrainsRuntimeFilePrefix(string variant) => variant switch
    {
        JavaManagerDefaults.JbrVariantJdk => "jbrsdk",
        JavaManagerDefaults.JbrVariantJdkJcef => "jbrsdk_jcef",
        _ => null,
    };

    /// <summary>
    /// Matches a cache-redirector URL whose file name has a lower-case prefix, a version,
    /// -windows-, an architecture, a -b build part, and .zip or .tar.gz. The lazy parts stop at the
    /// first extension, and the lookahead rejects a match followed by a word character or dot, such
    /// as .zip.sha256.
    /// </summary>
    [GeneratedRegex(
        @"https://cache-redirector\.jetbrains\.com/intellij-jbr/(?<file>(?<prefix>[a-z_]+)-\d[^\s()\[\]<>""']*?-windows-(?<arch>x64|aarch64)-b\d[^\s()\[\]<>""']*?\.(?<extension>zip|tar\.gz))(?![\w.])",
        RegexOptions.CultureInvariant)]
    private static partial Regex JetBrainsRuntimeDownloadRegex();
}
