namespace BrivoTor.Models;

/// <summary>
/// Progress snapshot for one stage; a null TotalBytes means the total is unknown, so only
/// BytesReceived can be shown.
/// </summary>
public sealed record InstallationProgress(
    InstallationStage Stage,
    long BytesReceived = 0,
    long? TotalBytes = null,
    bool CanCancel = true,
    TransferProgressFields UpdatedFields = TransferProgressFields.All);
