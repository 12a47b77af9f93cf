using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

/// <summary>
/// Event and property names sent to telemetry; they are identifiers, not texts.
/// </summary>
internal static class TelemetryEventNames
{
    public const string UpdateCheckCompleted = "updates.check_completed";
    public const string UpdateDownloadCompleted = "updates.download_completed";
    public const string UpdateInstallStarted = "updates.install_started";
    public const string UpdateStateChanged = "updates.state_changed";
}

internal static class TelemetryPropertyNames
{
    public const string PropStatus = "status";
    public const string PropUpdateAvailable = "update_available";
    public const string PropUserInitiated = "user_initiated";
    public const string PropFailureClass = "failure_class";
}

internal static class DesktopTelemetryEvents
{
    public const string OperationQueued = "java_operation.queued";
    public const string OperationStarted = "java_operation.started";
    public const string OperationSucceeded = "java_operation.succeeded";
    public const string OperationFailed = "java_operation.failed";
    public const string OperationCancelled = "java_operation.cancelled";
    public const string OperationCompleted = "java_operation.completed";
}

internal static class AnalyticsEvents
{
    public const string DiagnosticsExported = "diagnostics.exported";
}

internal static class AnalyticsProperties
{
    public const string FileCount = "file_count";
}

internal static class AppUpdateDiagnosticOperationNames
{
    public const string UpdateApiRequest = "update.api_request";
}

internal static class BrivoTorDiagnostics
{
    /// <summary>
    /// Log event ids of the Java operation queue.
    /// </summary>
    public static class EventIds
    {
        public static readonly EventId OperationQueued = new(1001, "java_operation.queued");
        public static readonly EventId OperationStarted = new(1002, "java_operation.started");
        public static readonly EventId OperationSucceeded = new(1003, "java_operation.succeeded");
        public static readonly EventId OperationFailed = new(1004, "java_operation.failed");
        public static readonly EventId OperationCancelled = new(1005, "java_operation.cancelled");
    }
}

/// <summary>
/// File and entry names of the diagnostics bundle.
/// </summary>
internal static class DiagnosticsBundleNames
{
    public const string DiagnosticsExportDirectoryName = "Diagnostics";
    public const string DiagnosticsExportFilePrefix = "BrivoTor-diagnostics-";
    public const string DiagnosticsExportFileExtension = ".zip";
    public const string DiagnosticsExportLogEntryPrefix = "logs/";
    public const string DiagnosticsExportMetadataEntryName = "manifest.json";
}
