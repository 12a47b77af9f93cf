/*
 * Finds Java installations by treating each configured root, and each folder directly under it, as
 * a candidate home that needs both a release file and the java launcher. DiscoverAsync runs the
 * scan on a worker thread: it normalizes each candidate, skips ignored and already-seen homes, and
 * passes the rest to ReadInstallation. ReadInstallation parses the release metadata into vendor,
 * distribution, version, architecture and, for JetBrains Runtime only, a variant. For Zulu and
 * Microsoft kits it can refine the version from the launcher's file version or from text inside
 * the launcher. Each accepted installation then gets its persistent references from the
 * environment service.
 */
using System.Diagnostics;
using System.Text;
using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>Scans configured installation roots and resolves all persistent references.</summary>
public sealed class JavaInstallationService : IJavaInstallationService
{
    /// <summary>
    /// 4 * 1024 * 1024 = 4,194,304 bytes. Launchers larger than this are never read into memory for
    /// the embedded-version search, and the cap keeps the (int) cast of the length in range.
    /// </summary>
    private const long EmbeddedVersionScanLimit = 4L * 1024 * 1024;
    private readonly IEnvironmentService _environmentService;

    /// <summary>Initializes discovery with the central reference service.</summary>
    public JavaInstallationService(IEnvironmentService environmentService)
    {
        _environmentService = environmentService;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<JavaInstallation>> DiscoverAsync(JavaManagerConfig config, CancellationToken cancellationToken = default)
    {
        // Directory enumeration and release-file reads are blocking filesystem operations; keep the
        // UI responsive and return only complete immutable model objects when scanning finishes.
        return Task.Run(() => {
            // All three collections compare paths case-insensitively. Config entries are matched
            // against fully qualified paths with no trailing separator, so an ignored or managed
            // entry only takes effect when it is stored in that form.
            var ignored = new HashSet<string>(config.IgnoredInstallations, StringComparer.OrdinalIgnoreCase);
            var managed = new HashSet<string>(config.ManagedInstallations, StringComparer.OrdinalIgnoreCase);
            // Keyed by normalized home. When configured roots overlap, the first root that reaches
            // a folder keeps it, along with its RootPath; later roots skip it.
            var discovered = new Dictionary<string, JavaInstallation>(StringComparer.OrdinalIgnoreCase);

            foreach (var installationRoot in config.InstallationRoots)
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var candidate in EnumerateCandidates(installationRoot.Path))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // GetFullPath resolves relative segments, and trimming the trailing separator
                    // makes "C:\jdk\" and "C:\jdk" the same key.
                    var normalized = Path.GetFullPath(candidate).TrimEnd(Path.DirectorySeparatorChar);
                    if (ignored.Contains(normalized) || discovered.ContainsKey(normalized))
                    {
                        continue;
                    }

                    // The managed flag is only set membership; it does not depend on anything read
                    // from the folder.
                    if (ReadInstallation(normalized, installationRoot.Path, managed.Contains(normalized)) is { } installation)
                    {
                        // The installation reader deliberately does not touch persistent environment
                        // APIs, because those APIs can be slow and require their own abstraction.
                        discovered[normalized] = installation with
                        {
                            EnvironmentReferences =
                                _environmentService.FindReferences(normalized)
                        };
                    }
                }
            }

            // The cast makes the lambda return IReadOnlyList, so Task.Run produces the Task type
            // this method declares instead of Task<List<...>>.
            return (IReadOnlyList<JavaInstallation>)discovered.Values.ToList();
        }, cancellationToken);
    }

    /// <summary>
    /// This is a lazy iterator, so Directory.Exists runs only when enumeration starts. A missing
    /// root yields nothing, not an error; otherwise the root comes first, then its direct children.
    /// </summary>
    private static IEnumerable<string> EnumerateCandidates(string root)
    {
        if (!Directory.Exists(root))
        {
            yield break;
        }

        yield return root;

        // The root itself and each first-level child are candidates; deeper introspection is not done,
        // which keeps scanning predictable for developer roots containing many unrelated folders.
        foreach (var directory in Directory.EnumerateDirectories(root, "*", new EnumerationOptions
        {
            IgnoreInaccessible = true,
            RecurseSubdirectories = false,
            ReturnSpecialDirectories = false
        }))
        {
            yield return directory;
        }
    }

    private static JavaInstallation? ReadInstallation(string home, string root, bool isManaged)
    {
        var releaseFile = Path.Combine(home, JavaManagerDefaults.ReleaseFileName);
        var javaExecutable = Path.Combine(home, JavaManagerDefaults.BinDirectoryName, JavaManagerDefaults.JavaExecutableName);
        if (!File.Exists(releaseFile) || !File.Exists(javaExecutable))
        {
            // A usable Java installation has both its metadata release file and launcher. Require
            // both so partially populated folders do not appear as selectable installations.
            return null;
        }

        // Lines are split at the first '=' only, so values may contain '='. Lines without '=' are
        // dropped, and surrounding quotes are stripped. A release file that cannot be read, or that
        // repeats a key in any casing (ToDictionary throws), skips the folder.
        Dictionary<string, string> metadata;
        try
        {
            // For example, the line IMPLEMENTOR="Eclipse Adoptium" becomes key IMPLEMENTOR with
            // value Eclipse Adoptium. Keys are not trimmed, so text before the '=' must match the
            // lookup keys exactly apart from casing.
            metadata = File.ReadLines(releaseFile)
                .Select(line => line.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0], parts => parts[1].Trim().Trim('"'), StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
        // A missing implementor key gives an empty vendor. The distribution is classified from
        // this raw value before any fallback replaces it.
        var vendor = metadata.GetValueOrDefault(JavaManagerDefaults.ImplementorMetadataKey, string.Empty);
        var distribution = GetDistribution(vendor, metadata, home);
        // Only placeholder vendors are replaced. A real implementor string is kept even if
        // classification found a different distribution.
        if (IsMissingVendor(vendor))
        {
            vendor = GetKnownVendor(distribution);
        }
        var architecture = metadata.GetValueOrDefault(JavaManagerDefaults.ArchitectureMetadataKey, JavaManagerDefaults.ArchitectureFallback);
        // A folder whose version cannot be parsed is dropped entirely, not listed with a partial
        // version.
        if (!JavaProviderVersionParser.TryParseInstalled(distribution, metadata, home, out var version))
        {
            return null;
        }
        // The launcher's file version replaces the parsed version only when it compares strictly
        // greater, so an equal or older value never overrides the release file.
        if (distribution is JavaDistribution.Zulu
            && TryGetLegacyZuluExecutableVersion(home, out var legacyVersion)
            && legacyVersion.CompareTo(version) > 0)
        {
            version = legacyVersion;
        }

        // `is Microsoft or Zulu` is a single pattern, so this reads as: the build is zero, the
        // distribution is one of the two, and the embedded search succeeds.
        if (version.Build == 0 && distribution is JavaDistribution.Microsoft or JavaDistribution.Zulu
            && TryGetEmbeddedExecutableVersion(home, version, out var embeddedVersion))
        {
            version = embeddedVersion;
        }

        // Non-JetBrains installations always carry a null variant.
        var jbrVariant = distribution is JavaDistribution.JetBrainsRuntime ? GetJbrVariant(home, metadata) : null;
        // The home folder is both the Id and the HomePath; RootPath is the configured root the kit
        // was found under (or is), which deletion validation checks the home against.
        return new JavaInstallation(home, home, vendor, distribution, version, architecture, root, isManaged, jbrVariant);
    }

    /// <summary>
    /// The arms are tested in order and the first match wins. JetBrains is checked before the
    /// others, GraalVM together with the Oracle fragment is checked before plain GraalVM, and the
    /// bare Oracle fragment comes last, so an Oracle GraalVM kit is not classified as
    /// OracleOpenJdk. Because the home path is part of the signal, a folder name alone can decide
    /// the distribution when the vendor is empty.
    /// </summary>
    private static JavaDistribution GetDistribution(string vendor, IReadOnlyDictionary<string, string> metadata, string home)
    {
        var signal = $"{vendor} {metadata.GetValueOrDefault(JavaManagerDefaults.ImplementationMetadataKey, string.Empty)} {home}".ToLowerInvariant();
        return signal switch
        {
            var value when value.Contains(JavaManagerDefaults.JetBrainsVendorSignal, StringComparison.Ordinal) || value.Contains(JavaManagerDefaults.JetBrainsRuntimeVendorFragment, StringComparison.Ordinal) => JavaDistribution.JetBrainsRuntime,
            var value when value.Contains(JavaManagerDefaults.TemurinVendorFragment, StringComparison.Ordinal) || value.Contains(JavaManagerDefaults.TemurinVendorSignal, StringComparison.Ordinal) => JavaDistribution.Temurin,
            var value when value.Contains(JavaManagerDefaults.CorrettoVendorFragment, StringComparison.Ordinal) || value.Contains(JavaManagerDefaults.CorrettoVendorSignal, StringComparison.Ordinal) => JavaDistribution.Corretto,
            var value when value.Contains(JavaManagerDefaults.ZuluVendorFragment, StringComparison.Ordinal) || value.Contains(JavaManagerDefaults.ZuluVendorSignal, StringComparison.Ordinal) => JavaDistribution.Zulu,
            var value when value.Contains(JavaManagerDefaults.MicrosoftVendorSignal, StringComparison.Ordinal) => JavaDistribution.Microsoft,
            var value when value.Contains(JavaManagerDefaults.GraalVmVendorSignal, StringComparison.Ordinal) && value.Contains(JavaManagerDefaults.OracleDistributionFragment, StringComparison.Ordinal) => JavaDistribution.OracleGraalVm,
            var value when value.Contains(JavaManagerDefaults.GraalVmVendorSignal, StringComparison.Ordinal) => JavaDistribution.GraalVmCommunity,
            var value when value.Contains(JavaManagerDefaults.OracleDistributionFragment, StringComparison.Ordinal) => JavaDistribution.OracleOpenJdk,
            _ => JavaDistribution.Unknown
        };
    }

    /// <summary>
    /// Treats as absent a blank vendor, "unknown", the release-file sentinel, and the fallback
    /// value itself.
    /// </summary>
    private static bool IsMissingVendor(string vendor) => string.IsNullOrWhiteSpace(vendor)
        || vendor.Equals("unknown", StringComparison.OrdinalIgnoreCase)
        || vendor.Equals(JavaManagerDefaults.ReleaseFileMissingVendorSentinel, StringComparison.OrdinalIgnoreCase)
        || vendor.Equals(JavaManagerDefaults.MissingVendorFallback, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Turns a classified distribution into a display vendor. Unknown maps back to the fallback, so
    /// IsMissingVendor would still report it as missing.
    /// </summary>
    private static string GetKnownVendor(JavaDistribution distribution) => distribution switch
    {
        JavaDistribution.Zulu => JavaManagerDefaults.ZuluVendorName,
        JavaDistribution.Corretto => JavaManagerDefaults.CorrettoVendorName,
        JavaDistribution.JetBrainsRuntime => JavaManagerDefaults.JetBrainsVendorName,
        JavaDistribution.OracleOpenJdk or JavaDistribution.OracleGraalVm => JavaManagerDefaults.OracleVendorName,
        JavaDistribution.Temurin => JavaManagerDefaults.TemurinVendorName,
        JavaDistribution.GraalVmCommunity => JavaManagerDefaults.GraalVmCommunityVendorName,
        JavaDistribution.Microsoft => JavaManagerDefaults.MicrosoftVendorName,
        _ => JavaManagerDefaults.MissingVendorFallback
    };

    private static bool TryGetLegacyZuluExecutableVersion(string home, out JavaVersion version)
    {
        version = default;
        try
        {
            // FileVersionInfo reads the launcher's version resource. Only a missing file is caught
            // here, even though ReadInstallation has already checked that the launcher exists.
            var versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(home, JavaManagerDefaults.BinDirectoryName, JavaManagerDefaults.JavaExecutableName));
            return TryParseLegacyZuluFileVersion(versionInfo.ProductName, versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart, out version);
        }
        catch (FileNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Decoding as Latin1 maps each byte to exactly one char, so the parser can search the binary
    /// for ASCII version text without decode failures or shifted offsets.
    /// </summary>
    private static bool TryGetEmbeddedExecutableVersion(string home, JavaVersion expectedBaseVersion, out JavaVersion version)
    {
        version = default;
        try
        {
            var javaExecutable = Path.Combine(home, JavaManagerDefaults.BinDirectoryName, JavaManagerDefaults.JavaExecutableName);
            // Sharing ReadWrite and Delete lets the read succeed while another process has the
            // launcher open or running.
            using var stream = new FileStream(javaExecutable, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // An empty launcher, or one over the scan limit, gives no embedded version, and the
            // parsed version is kept.
            if (stream.Length <= 0 || stream.Length > EmbeddedVersionScanLimit)
            {
                return false;
            }

            var bytes = new byte[(int)stream.Length];
            stream.ReadExactly(bytes);
            return JavaProviderVersionParser.TryParseEmbeddedCanonicalBuild(Encoding.Latin1.GetString(bytes), expectedBaseVersion, out version);
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Example: productName containing the Zulu fragment, major 7, minor 0, build 2510, revision 3
    /// gives components 7, 0, 251, 0, 3, 0. The build field carries the update number times ten.
    /// </summary>
    internal static bool TryParseLegacyZuluFileVersion(string productName, int major, int minor, int build, int revision, out JavaVersion version)
    {
        version = default;
        // A null productName makes the `?.Contains` expression null, which is not true, so the
        // check rejects it without throwing. A build of 2515 is rejected because it is not a
        // multiple of ten.
        if (major != 7 || build <= 0 || build % 10 != 0 || productName?.Contains(JavaManagerDefaults.ZuluProductNameFragment, StringComparison.OrdinalIgnoreCase) != true)
        {
            return false;
        }

        version = new JavaVersion(major, minor, build / 10, 0, revision, 0);
        return true;
    }

    /// <summary>
    /// Directory-name prefixes are tested before metadata signals, and the specific JCEF and
    /// minimal-VM prefixes come before the generic JDK prefix, so a name matching both gets the
    /// specific variant. Only when no prefix matches do the tokens found anywhere in the signal
    /// decide.
    /// </summary>
    private static string GetJbrVariant(string home, IReadOnlyDictionary<string, string> metadata)
    {
        var directoryName = Path.GetFileName(home).ToLowerInvariant();
        // The signal joins the lowercased folder name with the image type, runtime version,
        // version and implementation values, so a token in any of them counts.
        var imageSignal = string.Join(' ', new[] { directoryName, metadata.GetValueOrDefault(JavaManagerDefaults.ImageTypeMetadataKey, string.Empty), metadata.GetValueOrDefault(JavaManagerDefaults.RuntimeVersionMetadataKey, string.Empty), metadata.GetValueOrDefault(JavaManagerDefaults.VersionMetadataKey, string.Empty), metadata.GetValueOrDefault(JavaManagerDefaults.ImplementationMetadataKey, string.Empty) }).ToLowerInvariant();
        var hasJcefSignal = imageSignal.Contains(JavaManagerDefaults.JcefToken, StringComparison.Ordinal);
        // A minimal-VM signal comes either from the token anywhere in the signal or from a
        // minimal-style prefix on the folder name.
        var hasMinimalVmSignal = imageSignal.Contains(JavaManagerDefaults.MinimalVmToken, StringComparison.Ordinal) || directoryName.StartsWith(JavaManagerDefaults.MinimalToken, StringComparison.Ordinal) || directoryName.StartsWith(JavaManagerDefaults.JreMinimalPrefix, StringComparison.Ordinal);
        return directoryName switch
        {
            var name when name.StartsWith(JavaManagerDefaults.JdkJcefPrefix, StringComparison.Ordinal) || name.StartsWith(JavaManagerDefaults.JcefPrefix, StringComparison.Ordinal) => JavaManagerDefaults.JbrVariantJdkJcef,
            var name when name.StartsWith(JavaManagerDefaults.JdkMinimalVmPrefix, StringComparison.Ordinal)
                || name.StartsWith(JavaManagerDefaults.JdkMinimalToken, StringComparison.Ordinal)
                || name.StartsWith(JavaManagerDefaults.JdkMinimalVmToken, StringComparison.Ordinal)
                || (name.StartsWith(JavaManagerDefaults.JdkPrefix, StringComparison.Ordinal) && hasMinimalVmSignal) =>
                    JavaManagerDefaults.JbrVariantJdkMinimalVm,
            var name when name.StartsWith(JavaManagerDefaults.MinimalToken, StringComparison.Ordinal) || name.StartsWith(JavaManagerDefaults.JreMinimalPrefix, StringComparison.Ordinal) => JavaManagerDefaults.JbrVariantJreMinimalVm,
            var name when name.StartsWith(JavaManagerDefaults.JdkPrefix, StringComparison.Ordinal) => JavaManagerDefaults.JbrVariantJdk,
            _ when hasJcefSignal => JavaManagerDefaults.JbrVariantJdkJcef,
            _ when hasMinimalVmSignal => imageSignal.Contains(JavaManagerDefaults.JdkImageToken, StringComparison.Ordinal) ? JavaManagerDefaults.JbrVariantJdkMinimalVm : JavaManagerDefaults.JbrVariantJreMinimalVm,
            _ => JavaManagerDefaults.JbrVariantUnknown
        };
    }
}
