/*
 * Enumerations shared across the app: states of the app updater and of queued Java download and
 * update jobs, installation stages, archive formats, the known Java distributions, legal document
 * kinds and gate entry points, environment scope, list sort order and which transfer progress
 * fields to show.
 */
namespace BrivoTor.Models;

public enum AppUpdateStatus
{
    NotChecked,
    Checking,
    UpToDate,
    Stale,
    UpdateAvailable,
    Downloading,
    ReadyToRestart,
    Installing,
    NotConfigured,
    Failed
}

public enum DevelopmentLegalDocuments
{
    PrivacyOnly,
    LicenseOnly,
    Both
}

public enum EnvironmentScope
{
    User,
    Machine
}

public enum InstallationSort
{
    Newest,
    Oldest,
    Vendor
}

public enum InstallationStage
{
    Preparing,
    WaitingForAdministrator,
    Downloading,
    Verifying,
    Extracting,
    Installing,
    Finalizing
}

public enum JavaArchiveType
{
    Zip,
    TarGz
}

public enum JavaDistribution
{
    /// <summary>
    /// Unknown is the zero value, so a default JavaDistribution reads as Unknown.
    /// </summary>
    Unknown,
    Zulu,
    Corretto,
    JetBrainsRuntime,
    OracleOpenJdk,
    Temurin,
    OracleGraalVm,
    GraalVmCommunity,
    Microsoft,
    Custom
}

public enum JavaOperationKind
{
    Download,
    Update
}

public enum JavaOperationState
{
    Queued,
    Preparing,
    WaitingForAdministrator,
    Downloading,
    Verifying,
    Extracting,
    Installing,
    MigratingEnvironment,
    RemovingPreviousInstallation,
    Finalizing,
    Cancelling,
    Failed
}

public enum LegalDocumentKind
{
    License,
    Privacy
}

public enum LegalGateEntryPoint
{
    NewInstallation,
    DocumentUpdate
}

/// <summary>
/// The flags combine bit by bit: All is ProgressBar | TransferText, which is 1 | 2 = 3, and None is
/// 0.
/// </summary>
[Flags]
public enum TransferProgressFields
{
    None = 0,
    ProgressBar = 1,
    TransferText = 2,
    All = ProgressBar | TransferText
}
