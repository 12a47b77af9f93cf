/*
 * Parses JetBrains Runtime version strings into JavaVersion values using source-generated regular
 * expressions. Release tags must match the whole string, while installed-version text and package
 * file names only need to contain a version somewhere. Each public method passes its match to
 * TryParse, and a null input is treated as empty, which never matches.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace BrivoTor.Models;

internal static partial class JbrVersionParser
{
    public static bool TryParseTag(string value, out JavaVersion version) =>
        TryParse(TagRegex().Match(value ?? string.Empty), out version);

    public static bool TryParseInstalled(string value, out JavaVersion version) =>
        TryParse(InstalledRegex().Match(value ?? string.Empty), out version);

    /// <summary>
    /// Package file names reuse the installed pattern because it allows text between the numbers
    /// and the b build marker.
    /// </summary>
    public static bool TryParsePackageFileName(string value, out JavaVersion version) =>
        TryParse(InstalledRegex().Match(value ?? string.Empty), out version);

    private static bool TryParse(Match match, out JavaVersion version)
    {
        version = default;
        if (!match.Success)
            return false;

        version = new JavaVersion(
            Parse(match, "major"),
            Parse(match, "minor"),
            Parse(match, "security"),
            Parse(match, "patch"),
            Parse(match, "build"),
            Parse(match, "revision"));
        return true;
    }

    /// <summary>
    /// An optional group that did not match gives an empty string, and an overflowing number fails
    /// to parse, so both become 0.
    /// </summary>
    private static int Parse(Match match, string groupName)
    {
        return int.TryParse(
            match.Groups[groupName].Value,
            NumberStyles.None,
            CultureInfo.InvariantCulture,
            out int value)
            ? value
            : 0;
    }

    /// <summary>
    /// For example, jbr-release-17.0.9b1087.7 gives 17, 0, 9, patch 0, build 1087, revision 7.
    /// </summary>
    [GeneratedRegex(
        @"^(?:(?:jb|jbr-release-))?(?<major>\d+)\.(?<minor>\d+)\.(?<security>\d+)(?:\.(?<patch>\d+))?-?b(?<build>\d+)(?:\.(?<revision>\d+))?$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex TagRegex();

    /// <summary>
    /// (?&lt;!\d) stops the major from starting mid-number, and 17.0.9+8-b1087.7 matches with +8-
    /// skipped.
    /// </summary>
    [GeneratedRegex(
        @"(?<!\d)(?<major>\d+)\.(?<minor>\d+)\.(?<security>\d+)(?:\.(?<patch>\d+))?(?:[^\s]*?[-_])?b(?<build>\d+)(?:\.(?<revision>\d+))?",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex InstalledRegex();
}
