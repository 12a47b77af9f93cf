using BrivoTor.Localization;

namespace BrivoTor.Models;

/// <summary>
/// One package of THIRD-PARTY-LICENSES.json, in the layout the nuget-license tool writes.
/// </summary>
public sealed class ThirdPartyLicenseEntry
{
    private const int ShortLicenseLength = 32;

    public string PackageId { get; set; } = string.Empty;
    public string PackageVersion { get; set; } = string.Empty;
    public string? PackageProjectUrl { get; set; }
    public string? License { get; set; }
    public string? LicenseUrl { get; set; }
    public string? Authors { get; set; }
    public string? Description { get; set; }
    public string? Summary { get; set; }
    public IReadOnlyList<ThirdPartyLicenseValidationError> ValidationErrors { get; set; } = [];

    public bool HasValidationErrors => ValidationErrors.Count > 0;

    /// <summary>
    /// The licence expression or name; long licence texts are cut for badges.
    /// </summary>
    public string ShortLicense => DisplayLicense.Length <= ShortLicenseLength
        ? DisplayLicense
        : DisplayLicense[..(ShortLicenseLength - 1)] + "…";

    public string DisplayLicense => !string.IsNullOrWhiteSpace(License)
        ? License.Trim()
        : !string.IsNullOrWhiteSpace(LicenseUrl) ? LicenseUrl : AppLocalization.Instance.Get("ThirdPartyLicense.Unknown");
}

public sealed class ThirdPartyLicenseValidationError
{
    public string Error { get; set; } = string.Empty;
    public string? Context { get; set; }
}
