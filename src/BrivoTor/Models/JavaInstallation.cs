/*
 * Wraps a detected Java runtime as an immutable record and derives its display and update state:
 * the distribution picks the name and version format, LatestRelease drives update detection, and
 * the license catalog supplies the notice and warning flag. Nothing beyond the constructor values
 * is stored, so each derived property is recomputed on every read.
 */
using System.Text.Json.Serialization;

namespace BrivoTor.Models;

public sealed record JavaInstallation(
    string Id,
    string HomePath,
    string Vendor,
    JavaDistribution Distribution,
    JavaVersion Version,
    string Architecture,
    string RootPath,
    bool IsManaged,
    string? Variant = null,
    IReadOnlyList<EnvironmentReference>? EnvironmentReferences = null,
    JavaRelease? LatestRelease = null)
{
    /// <summary>
    /// A JetBrainsRuntime install with a non-blank Variant is named by that variant, a Custom one
    /// by its Vendor, and every other distribution by its catalog display name.
    /// </summary>
    public string DisplayName => Distribution is JavaDistribution.JetBrainsRuntime && !string.IsNullOrWhiteSpace(Variant)
        ? $"JetBrains Runtime {Variant}"
        : Distribution is JavaDistribution.Custom ? Vendor : JavaDistributionDisplay.GetName(Distribution);

    public string VersionText => FormatVersion(Version);

    public string InlineVersionText => $"• {VersionText}";

    /// <summary>
    /// Empty when no release is known, so UpdateAutomationName then reads just "Update to ".
    /// </summary>
    public string LatestVersionText => LatestRelease is null ? string.Empty : FormatVersion(LatestRelease.Version);
    public string UpdateAutomationName => $"Update to {LatestVersionText}";

    /// <summary>
    /// Every distribution except JetBrains Runtime supports updates; JetBrains Runtime only for
    /// major versions 21 and 25.
    /// </summary>
    public bool SupportsUpdates => Distribution != JavaDistribution.JetBrainsRuntime || Version.Major is 21 or 25;
    public bool HasUnsupportedUpdates => Distribution == JavaDistribution.JetBrainsRuntime && !SupportsUpdates;
    public string UpdateSupportDescription => "JetBrains does not publish GitHub release assets for this JBR version. Use the JetBrains960 SDK-Release feed in the SDK Manager.";

    public bool IsUpdateAvailable => SupportsUpdates && LatestRelease is not null && IsKnownNewerVersion(LatestRelease.Version);

    public bool HasLicenseWarning => Distribution == JavaDistribution.OracleGraalVm && JavaLicenseCatalog.Get(Distribution, Version).RequiresAttention;

    public string LicenseNotice => JavaLicenseCatalog.Get(Distribution, Version).Summary;

    /// <summary>
    /// The latest version must sort strictly above the installed one, and when the installed build
    /// is 0 a build difference alone does not count. Example: installed 21.0.4 with build 0 against
    /// latest 21.0.4+7 compares greater, yet all four version fields match, so this returns false.
    /// </summary>
    private bool IsKnownNewerVersion(JavaVersion latest)
    {
        if (latest.CompareTo(Version) <= 0)
        {
            return false;
        }

        return Version.Build > 0
            || latest.Major != Version.Major
            || latest.Minor != Version.Minor
            || latest.Security != Version.Security
            || latest.Patch != Version.Patch;
    }

    private string FormatVersion(JavaVersion version) => JavaVersionDisplay.Format(Distribution, version);
}
