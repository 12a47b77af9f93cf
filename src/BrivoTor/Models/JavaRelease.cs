namespace BrivoTor.Models;

/// <summary>
/// A downloadable JDK release from a supported distribution.
/// </summary>
public sealed record JavaRelease(
    JavaDistribution Distribution,
    string Vendor,
    int Major,
    JavaVersion Version,
    string Architecture,
    Uri DownloadUri,
    string FileName,
    string FolderSlug,
    string? Variant = null,
    string? Sha256 = null,
    JavaLicense? License = null,
    JavaArchiveType ArchiveType = JavaArchiveType.Zip);
