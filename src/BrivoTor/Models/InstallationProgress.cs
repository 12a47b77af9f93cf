namespace BrivoTor.Models;

/// <summary>
/// Progress snapshot for one stage; a null TotalBytes means the total is unknown, so only
/// BytesReceived can be shown.
/// </summary>
public sealed record InstallationProgress
{
    public InstallationProgress(
        InstallationStage stage,
        long bytesTransferred = 0,
        long? totalBytes = null,
        bool isIndeterminate = false,
        TransferProgressFields updatedFields = TransferProgressFields.All)
    {
        Stage = stage;
        BytesReceived = bytesTransferred;
        TotalBytes = totalBytes;
        IsIndeterminate = isIndeterminate;
        UpdatedFields = updatedFields;
    }

    public InstallationStage Stage { get; init; }
    public long BytesReceived { get; init; }
    public long? TotalBytes { get; init; }
    public bool IsIndeterminate { get; init; }
    public TransferProgressFields UpdatedFields { get; init; }

    /// <summary>
    /// Waiting for the administrator, moving the kit into place and finalizing cannot be
    /// cancelled; every earlier stage can.
    /// </summary>
    public bool CanCancel => Stage is not (InstallationStage.WaitingForAdministrator
        or InstallationStage.Installing or InstallationStage.Finalizing);
}
