using System.Text.Json.Serialization;

namespace BrivoTor.Models;

/// <summary>
/// Records that this local user explicitly accepted an exact published
/// legal-document revision. No telemetry, crash-data or recipient fields exist
/// in this compliance ledger.
/// </summary>
public sealed class LegalAcceptanceLedger
{
    /// <summary>
    /// Schema 2 stores one receipt per document, told apart by Kind.
    /// </summary>
    public int SchemaVersion { get; set; } = 2;
    public List<LegalAcceptanceReceipt> Acceptances { get; set; } = [];
}

public sealed class LegalAcceptanceReceipt
{
    /// <summary>
    /// Kind is stored as the enum name, so renaming an enum member changes the stored text.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<LegalDocumentKind>))]
    public LegalDocumentKind Kind { get; set; }
    public string AcceptanceId { get; set; } = string.Empty;
    public string DocumentRevision { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public DateTimeOffset AcceptedAtUtc { get; set; }
    public string ApplicationVersion { get; set; } = string.Empty;
}
