/*
 * Settable-property classes holding metadata for the license and privacy documents: schema
 * version, document version and revision, identifier, effective date and SHA-256 hash text.
 */
using System.Text.Json.Serialization;

namespace BrivoTor.Models;

public sealed class LicenseDescriptor
{
    public int SchemaVersion { get; set; }
    public string LicenseVersion { get; set; } = string.Empty;
    public string DocumentRevision { get; set; } = string.Empty;
    public string AcceptanceId { get; set; } = string.Empty;
    public string EffectiveDate { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
}

/// <summary>
/// Same shape as LicenseDescriptor, except the identifier is AcknowledgementId and the version is
/// PrivacyVersion.
/// </summary>
public sealed class PrivacyDescriptor
{
    public int SchemaVersion { get; set; }
    public string PrivacyVersion { get; set; } = string.Empty;
    public string DocumentRevision { get; set; } = string.Empty;
    public string AcknowledgementId { get; set; } = string.Empty;
    public string EffectiveDate { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
}
