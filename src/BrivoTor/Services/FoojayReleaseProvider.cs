using System.Globalization;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// Lists LTS majors and the latest Windows package of a distribution through the public Foojay
/// Disco API (v3). Every request goes through the provider scheduler under the Foojay key.
/// </summary>
public sealed class FoojayReleaseProvider : IFoojayReleaseProvider
{
    private const string BaseAddress = "https://api.foojay.io/disco/v3.0/";
    private const string LongTermSupport = "lts";
    private const string Sha256ChecksumType = "sha256";
    private const string ZipArchiveType = "zip";
    private const string TarGzArchiveType = "tar.gz";

    private readonly HttpClient _httpClient;
    private readonly IProviderRequestScheduler _requestScheduler;

    public FoojayReleaseProvider(HttpClient httpClient, IProviderRequestScheduler requestScheduler)
    {
        _httpClient = httpClient;
        _requestScheduler = requestScheduler;
    }

    public async Task<IReadOnlyList<int>> GetAvailableMajorsAsync(
        JavaDistribution distribution,
        CancellationToken cancellationToken = default)
    {
        // The term of support is only published per major version, and the versions a
        // distribution ships only per distribution, so the LTS majors are the intersection.
        using JsonDocument majors = await GetJsonAsync("major_versions?ga=true&maintained=true&include_versions=false", cancellationToken);
        HashSet<int> longTermMajors = Results(majors.RootElement)
            .Where(item => string.Equals(item.GetProperty("term_of_support").GetString(), LongTermSupport, StringComparison.OrdinalIgnoreCase))
            .Select(item => item.GetProperty("major_version").GetInt32())
            .ToHashSet();

        using JsonDocument distributionDocument = await GetJsonAsync($"distributions/{GetDistro(distribution)}?include_versions=true", cancellationToken);
        return Results(distributionDocument.RootElement)
            .SelectMany(item => item.GetProperty("versions").EnumerateArray())
            .Select(item => JavaVersion.TryParse(item.GetString(), out JavaVersion version) ? version.Major : 0)
            .Where(longTermMajors.Contains)
            .Distinct()
            .OrderDescending()
            .ToArray();
    }

    public async Task<JavaRelease?> GetLatestAsync(
        JavaDistribution distribution,
        int major,
        string variant,
        CancellationToken cancellationToken = default)
    {
        string architecture = GetArchitecture();
        bool isJetBrainsRuntime = distribution == JavaDistribution.JetBrainsRuntime;
        // JetBrains publishes its flavours (jbr, jbrsdk, ...) as file-name prefixes rather than as
        // package types, so for JBR the variant picks the package and the package type is left open.
        string query = string.Create(
            CultureInfo.InvariantCulture,
            $"packages?version={major}&distro={GetDistro(distribution)}&architecture={architecture}&operating_system=windows&archive_type={ZipArchiveType}&archive_type={TarGzArchiveType}&release_status=ga&latest=available")
            + (isJetBrainsRuntime ? string.Empty : "&package_type=jdk&javafx_bundled=false");
        using JsonDocument packages = await GetJsonAsync(query, cancellationToken);

        var candidate = Results(packages.RootElement)
            .Select(item => new
            {
                Id = item.GetProperty("id").GetString() ?? string.Empty,
                FileName = item.GetProperty("filename").GetString() ?? string.Empty,
                JavaVersion = item.GetProperty("java_version").GetString() ?? string.Empty,
                ArchiveType = item.GetProperty("archive_type").GetString(),
            })
            .Where(item => !isJetBrainsRuntime || item.FileName.StartsWith(variant + "-", StringComparison.OrdinalIgnoreCase))
            .Select(item => JavaProviderVersionParser.TryParsePackage(distribution, item.JavaVersion, item.FileName, out JavaVersion version)
                ? new { item.Id, item.FileName, item.ArchiveType, Version = version }
                : null)
            .Where(item => item is not null && item.Version.Major == major && item.Id.Length > 0)
            // Newest build first; between two archives of the same build the zip is preferred.
            .OrderByDescending(item => item!.Version)
            .ThenBy(item => item!.ArchiveType == ZipArchiveType ? 0 : 1)
            .FirstOrDefault();
        if (candidate is null)
        {
            return null;
        }

        using JsonDocument details = await GetJsonAsync("ids/" + Uri.EscapeDataString(candidate.Id), cancellationToken);
        JsonElement package = Results(details.RootElement).First();
        var downloadUri = new Uri(package.GetProperty("direct_download_uri").GetString() ?? string.Empty, UriKind.Absolute);
        string? sha256 = package.TryGetProperty("checksum_type", out JsonElement checksumType)
            && string.Equals(checksumType.GetString(), Sha256ChecksumType, StringComparison.OrdinalIgnoreCase)
            && package.TryGetProperty("checksum", out JsonElement checksum)
            && !string.IsNullOrWhiteSpace(checksum.GetString())
                ? checksum.GetString()
                : null;
        string? releaseVariant = isJetBrainsRuntime ? variant : null;

        return new JavaRelease(
            distribution,
            JavaDistributionDisplay.GetName(distribution),
            major,
            candidate.Version,
            architecture,
            downloadUri,
            candidate.FileName,
            JavaReleaseFolderSlug.Create(distribution, candidate.Version, releaseVariant),
            releaseVariant,
            sha256,
            JavaLicenseCatalog.Get(distribution, candidate.Version),
            candidate.ArchiveType == TarGzArchiveType ? JavaArchiveType.TarGz : JavaArchiveType.Zip);
    }

    /// <summary>
    /// The Foojay "distro" parameter; distributions without a Foojay name fall back to the
    /// lower-case enum name.
    /// </summary>
    internal static string GetDistro(JavaDistribution distribution) => distribution switch
    {
        JavaDistribution.OracleOpenJdk => "oracle_open_jdk",
        JavaDistribution.GraalVmCommunity => "graalvm_community",
        JavaDistribution.JetBrainsRuntime => "jetbrains",
        _ => distribution.ToString().ToLowerInvariant(),
    };

    /// <summary>
    /// Foojay names the 64-bit Arm build aarch64; every other process architecture takes x64.
    /// </summary>
    internal static string GetArchitecture()
        => RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "aarch64" : "x64";

    private async Task<JsonDocument> GetJsonAsync(string relativeUri, CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await _requestScheduler.SendAsync(
            ProviderRequestScheduler.FoojayProvider,
            _httpClient,
            () =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, BaseAddress + relativeUri);
                request.Headers.UserAgent.ParseAdd("BrivoTor/" + AppMetadata.Version);
                return request;
            },
            cancellationToken);
        response.EnsureSuccessStatusCode();
        await using Stream content = await response.Content.ReadAsStreamAsync(cancellationToken);
        return await JsonDocument.ParseAsync(content, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Every v3 answer wraps its items in "result"; a single object is read as a list of one.
    /// </summary>
    private static IEnumerable<JsonElement> Results(JsonElement root)
    {
        JsonElement result = root.GetProperty("result");
        return result.ValueKind == JsonValueKind.Array ? result.EnumerateArray() : [result];
    }
}

/// <summary>
/// The install folder name of a downloaded release: "jdk-&lt;version&gt;-&lt;distribution&gt;[-&lt;variant&gt;]"
/// with the Foojay distribution name, lower case, '-' for '+' and '_', so both the installer and
/// the elevated helper accept it.
/// </summary>
public static class JavaReleaseFolderSlug
{
    public static string Create(JavaDistribution distribution, JavaVersion version, string? variant = null)
    {
        string slug = $"jdk-{version}-{FoojayReleaseProvider.GetDistro(distribution)}".Replace('+', '-');
        if (!string.IsNullOrWhiteSpace(variant))
        {
            slug += "-" + variant.Trim();
        }

        return slug.Replace('_', '-').ToLowerInvariant();
    }
}
