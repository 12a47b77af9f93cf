/*
 * Works out a JavaVersion for a downloadable package (from a version string plus a file name) or
 * for an installed runtime (from metadata values plus its home path). Each distribution has its
 * own chain of source-generated regex parsers, with JavaVersion.TryParse as the fallback. For
 * installed runtimes, all metadata values and the home path are joined into one identity string
 * and fed through the package parsers. The canonical Oracle OpenJDK and Temurin paths collect one
 * candidate per source and keep the greatest by JavaVersion's own ordering.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace BrivoTor.Models;

/// <summary>
/// Normalizes package and disk version estimates without changing the selected build.
/// </summary>
internal static partial class JavaProviderVersionParser
{
    public static bool TryParsePackage(
        JavaDistribution distribution,
        string javaVersion,
        string fileName,
        out JavaVersion version)
    {
        version = default;

        // Distributions without an arm parse only javaVersion and ignore the file name.
        return distribution switch
        {
            JavaDistribution.JetBrainsRuntime => TryParseJbr(javaVersion, fileName, out version),
            JavaDistribution.Zulu => TryParseZulu(javaVersion, fileName, out version),
            JavaDistribution.Corretto => TryParseCorretto(javaVersion, fileName, out version),
            JavaDistribution.OracleOpenJdk or JavaDistribution.Temurin
                => TryParseCanonicalPackage(javaVersion, fileName, out version),
            JavaDistribution.GraalVmCommunity
                => TryParseGraalVmCommunity(javaVersion, fileName, out version),
            JavaDistribution.OracleGraalVm
                => TryParseOracleGraalVm(javaVersion, fileName, out version),
            _ => JavaVersion.TryParse(javaVersion, out version),
        };
    }

    public static bool TryParseInstalled(
        JavaDistribution distribution,
        IReadOnlyDictionary<string, string> metadata,
        string home,
        out JavaVersion version)
    {
        version = default;
        // RuntimeVersion is preferred, and FallbackVersion is used only when RuntimeVersion is
        // missing, not when it is present but empty.
        string runtimeVersion = metadata.GetValueOrDefault(
            JavaMetadataKeys.RuntimeVersion,
            metadata.GetValueOrDefault(JavaMetadataKeys.FallbackVersion, string.Empty));
        // Joining values with the home path lets file-name patterns be found anywhere in the
        // metadata or the path. Values come in dictionary enumeration order, and the regex parsers
        // take the first match, so that order can decide the result.
        string identity = string.Join(' ', metadata.Values) + ' ' + home;

        if (distribution == JavaDistribution.JetBrainsRuntime)
        {
            // For JetBrains Runtime the dedicated metadata parsing runs first; the plain runtime
            // version only serves when no JBR form was found.
            return TryParseJbrInstalled(metadata, home, out version)
                || JavaVersion.TryParse(runtimeVersion, out version);
        }

        // There is no plain runtimeVersion fallback after this branch. Only the four canonical
        // metadata keys are consulted, and a false result is returned when none of them parse.
        if (distribution is JavaDistribution.OracleOpenJdk or JavaDistribution.Temurin)
        {
            return TryParseCanonicalInstalled(metadata, out version);
        }

        // The runtime version stands in for the package version string, and the combined identity
        // stands in for the file name.
        if (TryParsePackage(distribution, runtimeVersion, identity, out version))
        {
            return true;
        }

        // This catches distributions whose package chain does not end in a plain parse of the
        // version string, such as Oracle GraalVM.
        return JavaVersion.TryParse(runtimeVersion, out version);
    }

    /// <summary>
    /// The file name is tried first, then a JBR tag in the version string, then a plain parse of
    /// the version string.
    /// </summary>
    private static bool TryParseJbr(string javaVersion, string fileName, out JavaVersion version)
        => JbrVersionParser.TryParsePackageFileName(fileName, out version)
            || JbrVersionParser.TryParseTag(javaVersion, out version)
            || JavaVersion.TryParse(javaVersion, out version);

    /// <summary>
    /// Each key is tried in the listed order, first as an installed form and then as a tag. After
    /// that, the joined values and then the home path are tried with the installed form only.
    /// </summary>
    private static bool TryParseJbrInstalled(
        IReadOnlyDictionary<string, string> metadata,
        string home,
        out JavaVersion version)
    {
        string[] metadataKeys =
        [
            JavaMetadataKeys.RuntimeVersion,
            JavaMetadataKeys.ImplementationVersion,
            JavaMetadataKeys.FallbackVersion,
        ];

        foreach (string key in metadataKeys)
        {
            // Missing keys are skipped, but values that are present and empty still reach the
            // parsers.
            if (!metadata.TryGetValue(key, out string? metadataValue))
            {
                continue;
            }

            if (JbrVersionParser.TryParseInstalled(metadataValue, out version)
                || JbrVersionParser.TryParseTag(metadataValue, out version))
            {
                return true;
            }
        }

        string metadataIdentity = string.Join(' ', metadata.Values);
        return JbrVersionParser.TryParseInstalled(metadataIdentity, out version)
            || JbrVersionParser.TryParseInstalled(home, out version);
    }

    /// <summary>
    /// A plain parse is accepted right away only when it carries a build number above zero.
    /// Otherwise the Zulu file name is tried.
    /// </summary>
    private static bool TryParseZulu(string javaVersion, string fileName, out JavaVersion version)
    {
        if (JavaVersion.TryParse(javaVersion, out version)
            && version.Build > 0)
        {
            return true;
        }

        if (TryParseZuluFileName(fileName, out version))
        {
            return true;
        }

        // This is reached when the version string has no build and the file name did not match. It
        // yields the build-less version, or false.
        return JavaVersion.TryParse(javaVersion, out version);
    }

    /// <summary>
    /// The file name is searched for Corretto forms before the version string, so a more detailed
    /// archive or package name wins.
    /// </summary>
    private static bool TryParseCorretto(string javaVersion, string fileName, out JavaVersion version)
        => TryParseCorrettoText(fileName, out version)
            || TryParseCorrettoText(javaVersion, out version)
            || JavaVersion.TryParse(javaVersion, out version);

    /// <summary>
    /// The file name and the version string each add at most one candidate. The greatest is
    /// returned, whichever source it came from.
    /// </summary>
    private static bool TryParseCanonicalPackage(
        string javaVersion,
        string fileName,
        out JavaVersion version)
    {
        List<JavaVersion> candidates = [];
        AddCanonicalCandidate(candidates, fileName);
        AddCanonicalCandidate(candidates, javaVersion);

        if (candidates.Count == 0)
        {
            version = default;
            return false;
        }

        version = candidates.OrderDescending().First();
        return true;
    }

    /// <summary>
    /// Unlike the JBR path, the JavaVersion key is also consulted here. Every present key
    /// contributes at most one candidate.
    /// </summary>
    private static bool TryParseCanonicalInstalled(
        IReadOnlyDictionary<string, string> metadata,
        out JavaVersion version)
    {
        List<JavaVersion> candidates = [];
        string[] metadataKeys =
        [
            JavaMetadataKeys.JavaVersion,
            JavaMetadataKeys.RuntimeVersion,
            JavaMetadataKeys.ImplementationVersion,
            JavaMetadataKeys.FallbackVersion,
        ];

        foreach (string key in metadataKeys)
        {
            if (metadata.TryGetValue(key, out string? value))
            {
                AddCanonicalCandidate(candidates, value);
            }
        }

        if (candidates.Count == 0)
        {
            version = default;
            return false;
        }

        version = candidates.OrderDescending().First();
        return true;
    }

    /// <summary>
    /// The parsers run in priority order: plus or underscore build form, then legacy Java 8 form,
    /// then plain parse. Unparseable values add nothing.
    /// </summary>
    private static void AddCanonicalCandidate(List<JavaVersion> candidates, string value)
    {
        if (TryParseCanonicalBuild(value, out JavaVersion version)
            || TryParseLegacyJava8Build(value, out version)
            || JavaVersion.TryParse(value, out version))
        {
            candidates.Add(version);
        }
    }

    /// <summary>
    /// For example, "graalvm-community-jdk-21.0.2_windows-x64_bin.zip" yields the jdk group
    /// "21.0.2"; failing that, the version string is parsed plainly.
    /// </summary>
    private static bool TryParseGraalVmCommunity(string javaVersion, string fileName, out JavaVersion version)
        => TryParseGraalVmCommunityFileName(fileName, out version)
            || JavaVersion.TryParse(javaVersion, out version);

    /// <summary>
    /// Both inputs go through the same loose numeric regex, version string first. There is no
    /// plain-parse fallback here.
    /// </summary>
    private static bool TryParseOracleGraalVm(string javaVersion, string fileName, out JavaVersion version)
        => TryParseOracleGraalVmVersion(javaVersion, out version)
            || TryParseOracleGraalVmVersion(fileName, out version);

    /// <summary>
    /// For example, "jdk-21.0.2+13" yields 21.0.2 with build 13. If the plus form matches but its
    /// jdk part fails to parse, the result is false and the underscore form is not tried.
    /// </summary>
    private static bool TryParseCanonicalBuild(string value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match plus = CanonicalPlusBuildRegex().Match(value);
        if (plus.Success)
        {
            return TryCreateWithBuild(plus, out version);
        }

        Match underscore = CanonicalUnderscoreBuildRegex().Match(value);
        if (!underscore.Success || !TryCreateWithBuild(underscore, out version))
        {
            return false;
        }

        // A bare "26_35" is treated here as JDK 26, not as the legacy Java 8 "8u26b35" syntax.
        // Legacy Oracle identities appear explicitly as "8u26b35" or "1.8.0_26-b35".
        if (version.Major <= 10)
        {
            version = default;
            return false;
        }

        return true;
    }

    /// <summary>
    /// For example, "8u392b08" and "1.8.0_392-b08" both give Major 8, Security 392, Build 8.
    /// </summary>
    private static bool TryParseLegacyJava8Build(string value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match match = LegacyJava8BuildRegex().Match(value);
        if (!match.Success)
        {
            return false;
        }

        version = new JavaVersion(
            Major: 8,
            Minor: 0,
            Security: Parse(match, "update"),
            Patch: 0,
            Build: Parse(match, "build"));
        // A zero update or zero build is rejected, so "8u0b5" yields false.
        return version.Security > 0 && version.Build > 0;
    }

    /// <summary>
    /// Every plus-form and legacy match in the text is scanned, and only those whose base equals
    /// expectedBaseVersion are kept. The underscore form is not scanned here.
    /// </summary>
    internal static bool TryParseEmbeddedCanonicalBuild(
        string value,
        JavaVersion expectedBaseVersion,
        out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        List<JavaVersion> candidates = [];
        foreach (Match match in CanonicalPlusBuildRegex().Matches(value))
        {
            if (TryCreateWithBuild(match, out JavaVersion parsed)
                && HasSameBase(parsed, expectedBaseVersion))
            {
                candidates.Add(parsed);
            }
        }

        foreach (Match match in LegacyJava8BuildRegex().Matches(value))
        {
            // Re-parsing the matched text applies the nonzero update and build checks to each
            // match.
            if (TryParseLegacyJava8Build(match.Value, out JavaVersion parsed)
                && HasSameBase(parsed, expectedBaseVersion))
            {
                candidates.Add(parsed);
            }
        }

        if (candidates.Count == 0)
        {
            return false;
        }

        // Among candidates sharing the expected base version, choose the greatest
        // precise build identity.
        version = candidates.OrderDescending().First();
        return true;
    }

    /// <summary>
    /// Build and BuildRevision are deliberately not compared, so versions differing only in build
    /// share a base.
    /// </summary>
    private static bool HasSameBase(JavaVersion left, JavaVersion right)
        => left.Major == right.Major
            && left.Minor == right.Minor
            && left.Security == right.Security
            && left.Patch == right.Patch;

    /// <summary>
    /// For example, "zulu21.32.17-ca-jdk21.0.2-win_x64.zip" gives the jdk group "21.0.2". The
    /// Zulu-specific numbers are captured but unused.
    /// </summary>
    private static bool TryParseZuluFileName(string value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match match = ZuluFileNameRegex().Match(value);
        return match.Success && JavaVersion.TryParse(match.Groups["jdk"].Value, out version);
    }

    private static bool TryParseCorrettoText(string value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match archiveWithPatch = CorrettoArchiveWithPatchRegex().Match(value);
        if (archiveWithPatch.Success)
        {
            return TryCreateCorretto(archiveWithPatch, out version);
        }

        Match archive = CorrettoArchiveRegex().Match(value);
        if (archive.Success)
        {
            return TryCreateCorretto(archive, out version);
        }

        Match packageWithPatch = CorrettoPackageWithPatchRegex().Match(value);
        if (packageWithPatch.Success)
        {
            return TryCreateCorretto(packageWithPatch, out version);
        }

        Match package = CorrettoPackageRegex().Match(value);
        return package.Success && TryCreateCorretto(package, out version);
    }

    private static bool TryParseGraalVmCommunityFileName(string value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match match = GraalVmCommunityRegex().Match(value);
        return match.Success && JavaVersion.TryParse(match.Groups["jdk"].Value, out version);
    }

    /// <summary>
    /// The first run of one to four dot-separated numbers that is not preceded by a digit is taken.
    /// For example, "graalvm-jdk-21.0.2_windows-x64_bin.zip" yields "21.0.2".
    /// </summary>
    private static bool TryParseOracleGraalVmVersion(string value, out JavaVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match match = OracleGraalVmRegex().Match(value);
        return match.Success && JavaVersion.TryParse(match.Groups["jdk"].Value, out version);
    }

    /// <summary>
    /// Build and revision overwrite whatever the jdk part parsed to. An absent revision group
    /// becomes 0.
    /// </summary>
    private static bool TryCreateWithBuild(Match match, out JavaVersion version)
    {
        version = default;

        if (!JavaVersion.TryParse(match.Groups["jdk"].Value, out JavaVersion jdkVersion))
        {
            return false;
        }

        version = jdkVersion with { Build = Parse(match, "build"), BuildRevision = Parse(match, "revision") };
        return true;
    }

    /// <summary>
    /// Groups a pattern lacks, such as patch in the five-number forms, come out as 0. Success
    /// requires only a positive major.
    /// </summary>
    private static bool TryCreateCorretto(Match match, out JavaVersion version)
    {
        version = new JavaVersion(
            Major: Parse(match, "major"),
            Minor: Parse(match, "minor"),
            Security: Parse(match, "security"),
            Patch: Parse(match, "patch"),
            Build: Parse(match, "build"),
            BuildRevision: Parse(match, "revision"));

        return version.Major > 0;
    }

    /// <summary>
    /// An absent or empty group, a sign, whitespace, or a value overflowing int all give 0, so
    /// callers treat 0 as "not present".
    /// </summary>
    private static int Parse(Match match, string groupName)
        => int.TryParse(match.Groups[groupName].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int value)
            ? value
            : 0;

    /// <summary>
    /// The lookbehind stops a match from starting inside a longer number. The optional revision
    /// follows the build after a dot or dash, as in "jdk-17.0.9+9-1".
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?:jdk-)?(?<jdk>\d+(?:\.\d+){0,3})\+(?<build>\d+)(?:[.-](?<revision>\d+))?",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex CanonicalPlusBuildRegex();

    /// <summary>
    /// The trailing lookahead keeps the build number whole, so "21_3" cannot match inside "21_35".
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?:jdk-)?(?<jdk>\d+(?:\.\d+){0,3})_(?<build>\d+)(?!\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex CanonicalUnderscoreBuildRegex();

    /// <summary>
    /// The version must start a token, with no letter or digit before it. The "b" before the build
    /// may be preceded by an optional dash.
    /// </summary>
    [GeneratedRegex(
        @"(?<![A-Za-z0-9])(?:1\.8\.0_(?<update>\d+)-?b(?<build>\d+)|8u(?<update>\d+)-?b(?<build>\d+))(?!\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex LegacyJava8BuildRegex();

    /// <summary>
    /// The feature, Zulu version and package-type groups pin the shape of the name, but only the
    /// jdk group is read. The trailing dash ends the JDK version.
    /// </summary>
    [GeneratedRegex(
        @"(?<!\w)zulu(?<feature>\d+)\.(?<zuluMajor>\d+)\.(?<zuluBuild>\d+)(?:\.\d+)*-(?:ca-|sa-)?(?<pkg>jdk|jre)(?<jdk>\d+(?:\.\d+){0,3})-",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex ZuluFileNameRegex();

    /// <summary>
    /// The four Corretto patterns are tried from most to least specific because the five-number
    /// archive pattern also matches the leading part of a six-number name; testing it first would
    /// read the patch as the build. For the same reason the archive pattern does not end before a
    /// dash and a number, the revision of the five-number package form tried after it.
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?:amazon-corretto-|corretto-)?(?<major>\d+)\.(?<minor>\d+)\.(?<security>\d+)\.(?<patch>\d+)\.(?<build>\d+)\.(?<revision>\d+)(?!\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex CorrettoArchiveWithPatchRegex();

    [GeneratedRegex(
        @"(?<!\d)(?:amazon-corretto-|corretto-)?(?<major>\d+)\.(?<minor>\d+)\.(?<security>\d+)\.(?<build>\d+)\.(?<revision>\d+)(?!\d|-\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex CorrettoArchiveRegex();

    /// <summary>
    /// The package forms take no name prefix and put a dash before the revision, where the archive
    /// forms use a dot.
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?<major>\d+)\.(?<minor>\d+)\.(?<security>\d+)\.(?<patch>\d+)\.(?<build>\d+)-(?<revision>\d+)(?!\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex CorrettoPackageWithPatchRegex();

    [GeneratedRegex(
        @"(?<!\d)(?<major>\d+)\.(?<minor>\d+)\.(?<security>\d+)\.(?<build>\d+)-(?<revision>\d+)(?!\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex CorrettoPackageRegex();

    /// <summary>
    /// The "jdk-" prefix is required. The lookahead rejects a following digit or dot, so a version
    /// longer than four parts does not match in truncated form.
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?:graalvm-community-)?jdk-(?<jdk>\d+(?:\.\d+){0,3})(?![\d.])",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex GraalVmCommunityRegex();

    /// <summary>
    /// The optional "-graal" suffix is consumed so that it does not block the lookahead check on
    /// the character after the version.
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?<jdk>\d+(?:\.\d+){0,3})(?:-graal)?(?![\d.])",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex OracleGraalVmRegex();
}
