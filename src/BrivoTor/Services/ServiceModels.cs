using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// The JDK configuration file in AppDataPaths.ConfigDirectory; every reader and writer uses this
/// name.
/// </summary>
public static class AppConfigFiles
{
    public const string JavaManager = "java-manager.json";
}

/// <summary>
/// Raised once a download or update is installed and saved in the configuration.
/// </summary>
public sealed class JavaOperationCompletedEventArgs(
    JavaOperationKind kind,
    JavaRelease release,
    string installedPath,
    string? sourceHomePath,
    Guid notificationBatchId) : EventArgs
{
    public JavaOperationKind Kind { get; } = kind;
    public JavaRelease Release { get; } = release;
    public string InstalledPath { get; } = installedPath;
    public string? SourceHomePath { get; } = sourceHomePath;
    public Guid NotificationBatchId { get; } = notificationBatchId;
}

/// <summary>
/// A PATH entry that points at a Java runtime, with the home it belongs to when known.
/// </summary>
public sealed record JavaPathEntryCandidate(
    EnvironmentScope Scope,
    string Entry,
    string NormalizedPath,
    string? JavaHome,
    bool Exists,
    string DetectionReason)
{
    /// <summary>
    /// Usable: the folder exists and a Java home was resolved for it.
    /// </summary>
    public bool Valid => Exists && JavaHome is not null;
    public string? HomePath => JavaHome;
    public string ResolvedPath => NormalizedPath;
    public string ExpandedPath => NormalizedPath;
    public string StatusText => BrivoTor.Localization.AppLocalization.Instance.Get(Valid ? "Home.PathEntryValid" : "Home.PathEntryBroken");
    public string DetailText => DetectionReason;
    public string AutomationName => $"{Entry}, {StatusText}";
}

/// <summary>
/// A provider refused requests for a while; RetryAfter says how long to wait.
/// </summary>
public sealed class ProviderRateLimitException(string provider, TimeSpan retryAfter, ProviderRateLimitKind kind)
    : Exception($"The {provider} provider is rate limited; retry after {retryAfter}.")
{
    public string Provider { get; } = provider;
    public TimeSpan RetryAfter { get; } = retryAfter;
    public ProviderRateLimitKind Kind { get; } = kind;
}

/// <summary>
/// Pseudonymous telemetry identity; raw device signals are never part of it.
/// </summary>
public sealed record TelemetryIdentity(string InstallationId, string ProfileFingerprintId, string DeviceCohortId);

public sealed record GitHubTokenValidationResult(
    GitHubTokenValidationStatus Status,
    bool TokenWasAccepted = false,
    TimeSpan? RetryAfter = null);

/// <summary>
/// The secure token storage could not be read or written.
/// </summary>
public sealed class GitHubTokenStoreException : Exception
{
    public GitHubTokenStoreException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
