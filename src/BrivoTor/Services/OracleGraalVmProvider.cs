/*
 * Finds Oracle GraalVM builds in the SDKMAN Java candidate list and builds Windows download
 * details for the newest build of a requested major. GetVersionsAsync fetches the list through the
 * request scheduler, and ParseCandidates turns its table text into version and identifier pairs.
 * GetAvailableMajorsAsync reduces those pairs to offered majors, newest first. GetLatestAsync
 * picks the highest version for one major, gives up on 32-bit x86 processes, and derives the
 * archive URL, file name and kit folder slug. Each call fetches the list again; no parsed data is
 * kept between calls.
 */
using System.Net.Http.Json;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed partial class OracleGraalVmProvider : IOracleGraalVmProvider
{
    private const string SdkmanJavaList = "https://api.sdkman.io/2/candidates/java/windowsx64/versions/list?installed=";
    private const string SdkmanGraalVendor = "graal";
    private const string WindowsX64 = "x64";
    private const string WindowsArm64 = "aarch64";
    private const string WindowsX86 = "x86";
    private const string OracleGraalVmDisplayName = "Oracle GraalVM";
    private const string OracleGraalVmFolderSuffix = "oracle-graalvm";
    private const string OracleGraalVmMirrorPrefix = "https://download.oracle.com/graalvm/";
    private const string OracleGraalVmShortTermMirrorPrefix = "https://download.oracle.com/graalvm/";
    private const string ArchiveBuildSeparator = "_";

    private readonly HttpClient _httpClient;
    private readonly IProviderRequestScheduler _requestScheduler;

    /// <summary>
    /// Without a scheduler argument, each provider gets its own new ProviderRequestScheduler.
    /// </summary>
    public OracleGraalVmProvider(HttpClient httpClient)
        : this(httpClient, new ProviderRequestScheduler())
    {
    }

    public OracleGraalVmProvider(HttpClient httpClient, IProviderRequestScheduler requestScheduler)
    {
        _httpClient = httpClient;
        _requestScheduler = requestScheduler;
    }

    public async Task<IReadOnlyList<int>> GetAvailableMajorsAsync(CancellationToken cancellationToken = default)
    {
        var candidates = await GetVersionsAsync(cancellationToken);
        // Duplicate majors from several builds collapse to one; an empty or unmatched list yields
        // an empty array.
        return candidates
            .Select(candidate => candidate.Version.Major)
            .Where(JavaLicenseCatalog.IsOracleGraalVmOffered)
            .Distinct()
            .OrderDescending()
            .ToArray();
    }

    public async Task<JavaRelease?> GetLatestAsync(int major, CancellationToken cancellationToken = default)
    {
        // Checked before fetching, so a major that is not offered costs no request.
        if (!JavaLicenseCatalog.IsOracleGraalVmOffered(major))
        {
            return null;
        }

        var candidates = await GetVersionsAsync(cancellationToken);
        // The newest build wins by JavaVersion ordering, e.g. 21.0.5 over 21.0.4.
        var candidate = candidates
            .Where(item => item.Version.Major == major)
            .OrderByDescending(item => item.Version)
            .FirstOrDefault();
        if (candidate is null)
        {
            return null;
        }

        var architecture = GetArchitecture();
        if (architecture == WindowsX86)
        {
            return null;
        }

        // x86 has already been rejected, so anything that is not Arm64 falls back to the x64
        // archive.
        var oracleArchitecture = architecture == WindowsArm64
            ? WindowsArm64
            : WindowsX64;
        var (downloadUri, downloadFileName) = CreateArchiveDetails(candidate.Version, oracleArchitecture);

        return new JavaRelease(
            JavaDistribution.OracleGraalVm,
            OracleGraalVmDisplayName,
            major,
            candidate.Version,
            architecture,
            downloadUri,
            downloadFileName,
            // The slug names the kit folder: lower case, no '+', "jdk-" first, as both the
            // installer and the elevated helper require, e.g. "jdk-21.0.5-oracle-graalvm".
            $"jdk-{FormatArchiveVersion(candidate.Version)}-{OracleGraalVmFolderSuffix}",
            License: JavaLicenseCatalog.Get(JavaDistribution.OracleGraalVm, candidate.Version));
    }

    private async Task<IReadOnlyList<SdkmanCandidate>> GetVersionsAsync(CancellationToken cancellationToken)
    {
        // The scheduler is given a factory rather than a message so it can build a fresh
        // HttpRequestMessage for each send, since one message cannot be sent twice.
        using var response = await _requestScheduler.SendAsync(
            OracleGraalVmProviderPolicy.ProviderKey,
            _httpClient,
            () =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, SdkmanJavaList);
                request.Headers.UserAgent.ParseAdd("BrivoTor/1.0");
                return request;
            },
            cancellationToken);
        // A non-success status throws here, so callers never get a partial or empty list from a
        // failed fetch.
        response.EnsureSuccessStatusCode();

        var content = await response.Content.ReadAsStringAsync(cancellationToken);
        return ParseCandidates(content);
    }

    internal static IReadOnlyList<SdkmanCandidate> ParseCandidates(string content)
    {
        var candidates = new List<SdkmanCandidate>();
        foreach (var line in content.Split('\n'))
        {
            // Escape codes are stripped first so colored output neither adds cells nor spoils the
            // vendor and identifier comparisons.
            var plainLine = AnsiEscapeSequence().Replace(line, string.Empty);
            var cells = plainLine.Split('|').Select(cell => cell.Trim()).ToArray();
            // Only rows that split into exactly six cells and have "graal" (Oracle GraalVM) in the
            // fourth cell count as candidates; headers, separators and other vendors' rows are
            // skipped.
            if (cells.Length != 6 ||
                !string.Equals(cells[3], SdkmanGraalVendor, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var versionText = cells[2];
            var identifier = cells[5];
            // Rows whose version mentions GraalCE, whose identifier lacks the "-graal" suffix, or
            // whose version does not parse are dropped rather than failing the whole list.
            if (versionText.Contains("GraalCE", StringComparison.OrdinalIgnoreCase) ||
                !identifier.EndsWith("-" + SdkmanGraalVendor, StringComparison.OrdinalIgnoreCase) ||
                !JavaVersion.TryParse(versionText, out var version))
            {
                continue;
            }

            // Duplicates are kept here; callers either dedupe majors or take the single highest
            // version.
            candidates.Add(new SdkmanCandidate(version, identifier));
        }

        return candidates;
    }

    private static (Uri DownloadUri, string DownloadFileName) CreateArchiveDetails(
        JavaVersion version,
        string oracleArchitecture)
    {
        // A zero minor version takes the per-major archive path, with the plain version in the file
        // name.
        var isPerMajorArchive = version.Minor == 0;
        if (isPerMajorArchive)
        {
            // For 21.0.5 on x64 this is "graalvm-jdk-21.0.5_windows-x64_bin.zip", fetched from the
            // "21/archive/" path.
            var downloadFileName =
                $"graalvm-jdk-{FormatArchiveVersion(version)}_windows-{oracleArchitecture}_bin.zip";
            return (new Uri($"{OracleGraalVmMirrorPrefix}{version.Major}/archive/{downloadFileName}"), downloadFileName);
        }

        // For a non-zero minor, e.g. 23.1.2, this gives "23.1" and the archive version 23.0.2, so
        // the file is "graalvm-jdk-23.1_23.0.2_windows-x64_bin.zip" under the "23.1/" folder.
        var featureVersion = $"{version.Major}.{version.Minor}";
        var archiveVersion = new JavaVersion(version.Major, 0, version.Security, version.Patch, 0, 0);
        var downloadOracleFileName =
            $"graalvm-jdk-{featureVersion}{ArchiveBuildSeparator}{FormatArchiveVersion(archiveVersion)}_windows-{oracleArchitecture}_bin.zip";
        return (
            new Uri(OracleGraalVmShortTermMirrorPrefix + featureVersion + "/" + downloadOracleFileName),
            downloadOracleFileName);
    }

    private static string FormatArchiveVersion(JavaVersion version)
    {
        var publicVersion = $"{version.Major}.{version.Minor}.{version.Security}";
        var patchSuffix = version.Patch <= 0 ? string.Empty : $".{version.Patch}";
        return publicVersion + patchSuffix;
    }

    /// <summary>
    /// This reads the process architecture, not the OS, so an x86 process on 64-bit Windows still
    /// reports x86 and gets no release.
    /// </summary>
    private static string GetArchitecture()
    {
        return RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X86 => WindowsX86,
            Architecture.Arm64 => WindowsArm64,
            _ => WindowsX64
        };
    }

    /// <summary>
    /// Matches ANSI CSI sequences: ESC and '[', then parameter bytes, intermediate bytes and one
    /// final byte.
    /// </summary>
    [GeneratedRegex(@"\x1B\[[0-?]*[ -/]*[@-~]", RegexOptions.CultureInvariant)]
    private static partial Regex AnsiEscapeSequence();

    /// <summary>
    /// The identifier always ends in "-graal", because ParseCandidates drops any row whose
    /// identifier does not.
    /// </summary>
    internal sealed record SdkmanCandidate(JavaVersion Version, string Identifier);
}

internal static class OracleGraalVmProviderPolicy
{
    /// <summary>
    /// Requests go under the scheduler's SDKMAN key, so they share scheduling with any other
    /// request using that key.
    /// </summary>
    public const string ProviderKey = ProviderRequestScheduler.SdkmanProvider;
}
