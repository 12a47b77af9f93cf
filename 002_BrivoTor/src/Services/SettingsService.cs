using System.Text.Json;

namespace BrivoTor.Services;

public interface ISettingsService
{
    /// <summary>
    /// Returns defaultValue when the key is absent.
    /// </summary>
    T Get<T>(string key, T defaultValue);

    void Set<T>(string key, T value);

    void Remove(string key);

    void Clear();
}

/// <summary>
/// Each key equals its own member name, so renaming a constant changes the stored key and orphans
/// the values saved under the old name.
/// </summary>
public static class SettingsKeys
{
    public const string HasCompletedOnboarding = nameof(HasCompletedOnboarding);
    public const string Theme = nameof(Theme);
    public const string CheckForAppUpdatesAutomatically = nameof(CheckForAppUpdatesAutomatically);
    public const string DownloadAppUpdatesAutomatically = nameof(DownloadAppUpdatesAutomatically);
    public const string CheckForJavaUpdatesAutomatically = nameof(CheckForJavaUpdatesAutomatically);
    public const string AllowSecondaryUpdateCheck = nameof(AllowSecondaryUpdateCheck);
    public const string DeleteOldFoldersAfterMigrationUpdates = nameof(DeleteOldFoldersAfterMigrationUpdates);
    public const string NotifyWhenJavaDownloadCompletes = nameof(NotifyWhenJavaDownloadCompletes);
    public const string NotifyWhenJavaUpdateCompletes = nameof(NotifyWhenJavaUpdateCompletes);
    public const string NotifyWhenJavaUpdatesFound = nameof(NotifyWhenJavaUpdatesFound);
    public const string NotifyWhenAppUpdateAvailable = nameof(NotifyWhenAppUpdateAvailable);
    public const string ConcurrentDownloadLimit = nameof(ConcurrentDownloadLimit);
    public const string ConcurrentUpdateLimit = nameof(ConcurrentUpdateLimit);
    /// <summary>
    /// The LastAppUpdate keys keep the last check result so the update state can be shown before a
    /// new check.
    /// </summary>
    public const string LastAppUpdateStatus = nameof(LastAppUpdateStatus);
    public const string LastAppUpdateCheckedAt = nameof(LastAppUpdateCheckedAt);
    public const string LastAppUpdateAvailableVersion = nameof(LastAppUpdateAvailableVersion);
    public const string LastAppUpdateReleaseNotesUrl = nameof(LastAppUpdateReleaseNotesUrl);
    public const string LastAppUpdateDiagnosticReason = nameof(LastAppUpdateDiagnosticReason);
    /// <summary>
    /// The feed identity is stored with the result so a change of feed can be told apart from an
    /// earlier result.
    /// </summary>
    public const string LastAppUpdateFeedIdentity = nameof(LastAppUpdateFeedIdentity);
    public const string NextAutomaticAppUpdateCheckAt = nameof(NextAutomaticAppUpdateCheckAt);
    /// <summary>
    /// The failure count builds up across checks and works with the next-check time to space out
    /// automatic retries.
    /// </summary>
    public const string ConsecutiveAppUpdateCheckFailures = nameof(ConsecutiveAppUpdateCheckFailures);
    public const string AppUpdateReadyToRestartVersion = nameof(AppUpdateReadyToRestartVersion);
    /// <summary>
    /// Keeps a deferred restart across launches so the pending update is not forgotten.
    /// </summary>
    public const string AppUpdateRestartDeferred = nameof(AppUpdateRestartDeferred);
    public const string LastSelectedJdkId = nameof(LastSelectedJdkId);
    /// <summary>
    /// Window bounds are stored separately from the maximized flag so the normal size survives a
    /// maximized exit.
    /// </summary>
    public const string WindowX = nameof(WindowX);
    public const string WindowY = nameof(WindowY);
    public const string WindowWidth = nameof(WindowWidth);
    public const string WindowHeight = nameof(WindowHeight);
    public const string IsWindowMaximized = nameof(IsWindowMaximized);
    /// <summary>
    /// PostHog and Sentry stay off in development unless these keys turn them on.
    /// </summary>
    public const string EnablePostHogInDevelopment = nameof(EnablePostHogInDevelopment);
    public const string EnableSentryInDevelopment = nameof(EnableSentryInDevelopment);
}
