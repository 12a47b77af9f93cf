/*
 * Schema-version-1 acceptance ledger, where each receipt holds the license revision and hash
 * alongside the privacy revision and hash.
 */
namespace BrivoTor.Models;

internal sealed class LegacyLicenseAcceptanceLedger
{
    public int SchemaVersion { get; set; } = 1;
    /// <summary>
    /// The list and the string properties start out empty rather than null.
    /// </summary>
    public List<LegacyLicenseAcceptanceReceipt> Acceptances { get; set; } = [];
}

internal sealed class LegacyLicenseAcceptanceReceipt
{
    public string AcceptanceId { get; set; } = string.Empty;
    public string DocumentRevision { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public string PrivacyDocumentRevision { get; set; } = string.Empty;
    public string PrivacySha256 { get; set; } = string.Empty;
    public DateTimeOffset AcceptedAtUtc { get; set; }
    public string ApplicationVersion { get; set; } = string.Empty;
}
