/*
 * Coordinates the app's update lifecycle (checking, downloading, installing and deferring a
 * restart) on top of an update service, and holds the current AppUpdateState that the UI reads and
 * watches through StateChanged. Each outcome is mapped to a state and written to the settings
 * store, so a later launch can rebuild the last result in LoadInitialState without contacting the
 * feed. Check and download share a single-permit gate; a call that finds it taken returns the
 * current state instead of waiting. Automatic checks run on a persisted schedule: 24 hours after
 * success, or an exponential back-off after consecutive failures, each plus a random jitter.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BrivoTor.Services;

public sealed class AppUpdateCoordinator : IAppUpdateCoordinator
{
    public const string DefaultReleaseNotesUrl = AppMetadata.ReleaseNotesUrl;

    /// <summary>
    /// Age after which a persisted check result is shown as Stale when the state is rebuilt at
    /// startup.
    /// </summary>
    private static readonly TimeSpan StaleAfter = TimeSpan.FromHours(24);
    /// <summary>
    /// Base delay before the next automatic check after a successful, update-available or
    /// ready-to-restart result.
    /// </summary>
    private static readonly TimeSpan SuccessfulCheckInterval = TimeSpan.FromHours(24);
    /// <summary>
    /// First back-off step after a failed check; it doubles with each consecutive failure until
    /// MaximumFailureDelay caps it.
    /// </summary>
    private static readonly TimeSpan InitialFailureDelay = TimeSpan.FromMinutes(15);
    private static readonly TimeSpan MaximumFailureDelay = TimeSpan.FromHours(6);
    /// <summary>
    /// Upper bound handed to _getJitter, so the default jitter adds between zero and just under
    /// five minutes to each scheduled check.
    /// </summary>
    private static readonly TimeSpan MaximumJitter = TimeSpan.FromMinutes(5);

    private readonly IAppUpdateService _updateService;
    private readonly ISettingsService _settingsService;
    private readonly ILogger<AppUpdateCoordinator> _logger;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Maps the maximum jitter to the jitter actually added; it is injectable so schedule
    /// calculations can be made deterministic.
    /// </summary>
    private readonly Func<TimeSpan, TimeSpan> _getJitter;
    private readonly IDesktopTelemetry? _telemetry;
    /// <summary>
    /// Single-permit gate shared by CheckForUpdatesAsync and DownloadUpdateAsync, so at most one
    /// check or download runs at a time; it is taken with a zero timeout, so it is never waited on.
    /// </summary>
    private readonly SemaphoreSlim _operationGate = new(1, 1);
    /// <summary>
    /// Guards only reads and writes of _state; StateChanged is raised outside this lock.
    /// </summary>
    private readonly object _syncRoot = new();

    private AppUpdateState _state;

    /// <summary>
    /// Initialises the update coordinator with telemetry support.
    /// </summary>
    /// <param name="updateService">The underlying update service.</param>
    /// <param name="settingsService">The settings service.</param>
    /// <param name="logger">Optional logger.</param>
    /// <param name="telemetry">Optional desktop telemetry client.</param>
    public AppUpdateCoordinator(
        IAppUpdateService updateService,
        ISettingsService settingsService,
        ILogger<AppUpdateCoordinator>? logger = null,
        IDesktopTelemetry? telemetry = null)
        : this(updateService, settingsService, logger, TimeProvider.System, null)
    {
        // Assigned after the chained constructor has run, and that constructor sets it to null and
        // loads the initial state first, so LoadInitialState runs without telemetry.
        _telemetry = telemetry;
    }

    /// <summary>
    /// Takes the clock and jitter source as parameters; a null getJitter falls back to a uniform
    /// random fraction of the maximum.
    /// </summary>
    internal AppUpdateCoordinator(
        IAppUpdateService updateService,
        ISettingsService settingsService,
        ILogger<AppUpdateCoordinator>? logger,
        TimeProvider timeProvider,
        Func<TimeSpan, TimeSpan>? getJitter)
    {
        _updateService = updateService;
        _settingsService = settingsService;
        _logger = logger ?? NullLogger<AppUpdateCoordinator>.Instance;
        _timeProvider = timeProvider;
        _getJitter = getJitter ?? (maximum =>
            TimeSpan.FromMilliseconds(Random.Shared.NextDouble() * maximum.TotalMilliseconds));
        _telemetry = null;
        // Reads the update service and settings during construction, so the persisted state is
        // ready before any caller reads State.
        _state = LoadInitialState();
    }

    /// <summary>
    /// Returns a snapshot taken under the lock; since SetState replaces the whole record, a caller
    /// never sees a half-updated state.
    /// </summary>
    public AppUpdateState State
    {
        get
        {
            lock (_syncRoot)
            {
                return _state;
            }
        }
    }

    public event EventHandler<AppUpdateStateChangedEventArgs>? StateChanged;

    /// <summary>
    /// Checks for updates.
    /// </summary>
    /// <param name="userInitiated">Whether the check was manually initiated by the user.</param>
    /// <param name="cancellationToken">An optional cancellation token.</param>
    /// <returns>The resulting update state.</returns>
    public async Task<AppUpdateState> CheckForUpdatesAsync(bool userInitiated, CancellationToken cancellationToken = default)
    {
        // User-initiated checks ignore the schedule; automatic ones return the current state
        // unchanged until the persisted next-check time has passed.
        if (!userInitiated && !ShouldRunAutomaticCheck())
        {
            _logger.LogInformation("Skipping automatic update check until {NextCheckAt}.", ReadNextAutomaticCheckAt());
            return State;
        }

        // A zero timeout makes this a try-acquire: if a check or download is already running, the
        // caller gets the current state right away and no second request reaches the update
        // service.
        if (!await _operationGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return State;
        }

        // Kept so that a cancelled check can put back whatever was shown before Checking replaced
        // it.
        var previousState = State;

        try
        {
            SetState(new AppUpdateState(AppUpdateStatus.Checking, UpdateStrings.Checking));
            var result = await _updateService.CheckForUpdatesAsync(cancellationToken).ConfigureAwait(false);

            // NotConfigured results below drop this timestamp, so they carry no CheckedAt; any
            // status not listed is passed through with the service's own message and fields.
            var checkedAt = result.CheckedAt ?? DateTimeOffset.UtcNow;
            AppUpdateState state = result.Status switch
            {
                AppUpdateStatus.UpToDate => new AppUpdateState(AppUpdateStatus.UpToDate, UpdateStrings.UpToDate) { CheckedAt = checkedAt },
                AppUpdateStatus.UpdateAvailable => new AppUpdateState(
                    AppUpdateStatus.UpdateAvailable,
                    FormatAvailableMessage(result.AvailableVersion),
                    result.AvailableVersion,
                    result.ReleaseNotesUrl)
                { CheckedAt = checkedAt },
                AppUpdateStatus.ReadyToRestart => new AppUpdateState(
                    AppUpdateStatus.ReadyToRestart,
                    UpdateStrings.RestartWhenReady,
                    result.AvailableVersion,
                    result.ReleaseNotesUrl)
                { CheckedAt = checkedAt },
                AppUpdateStatus.NotConfigured => new AppUpdateState(AppUpdateStatus.NotConfigured, result.Message, DiagnosticReason: result.DiagnosticReason),
                AppUpdateStatus.Failed => new AppUpdateState(AppUpdateStatus.Failed, result.Message, DiagnosticReason: result.DiagnosticReason) { CheckedAt = checkedAt },
                _ => new AppUpdateState(result.Status, result.Message, result.AvailableVersion, result.ReleaseNotesUrl, result.DiagnosticReason)
            };

            // A ready-to-restart result is stored under the restart keys instead of the last-check
            // keys; PersistCheckState has no branch for that status.
            if (state.Status == AppUpdateStatus.ReadyToRestart)
            {
                PersistReadyToRestartState(state, restartDeferred: false);
            }
            else
            {
                PersistCheckState(state);
            }
            // The schedule is updated before the state is published, so a handler reacting to
            // StateChanged already sees the new next-check time in settings.
            UpdateAutomaticCheckSchedule(state.Status);
            SetState(state);
            _logger.LogInformation("Update check completed with status {Status} and version {Version}.", state.Status, state.AvailableVersion ?? "none");
            _telemetry?.Capture(
                TelemetryEventNames.UpdateCheckCompleted,
                UpdateProperties(state, userInitiated));
            return state;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only cancellation requested through this call's token restores the earlier state and
            // rethrows; any other OperationCanceledException falls through to the generic handler
            // and becomes a Failed state.
            SetState(previousState);
            throw;
        }
        catch (Exception ex)
        {
            // A thrown exception is recorded like a Failed result: it is persisted, counts toward
            // the failure back-off and is returned rather than rethrown, with the exception
            // message as the diagnostic reason.
            var state = new AppUpdateState(
                AppUpdateStatus.Failed,
                UpdateStrings.CheckFailed,
                DiagnosticReason: ex.Message)
            { CheckedAt = DateTimeOffset.UtcNow };

            PersistCheckState(state);
            UpdateAutomaticCheckSchedule(state.Status);
            SetState(state);
            _logger.LogWarning(ex, "Checking for updates failed.");
            _telemetry?.Capture(
                TelemetryEventNames.UpdateCheckCompleted,
                UpdateProperties(state, userInitiated, failureClass: ex.GetType().Name));
            _telemetry?.CaptureException(ex, "updates.check");
            return state;
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <summary>
    /// Builds the telemetry properties shared by the check and download completion events.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, object?> UpdateProperties(
        AppUpdateState state,
        bool userInitiated,
        string? failureClass = null)
        => new()
        {
            [TelemetryPropertyNames.PropStatus] = state.Status.ToString().ToLowerInvariant(),
            [TelemetryPropertyNames.PropUpdateAvailable] = state.AvailableVersion,
            [TelemetryPropertyNames.PropUserInitiated] = userInitiated,
            [TelemetryPropertyNames.PropFailureClass] = failureClass
        };

    /// <summary>
    /// Downloads an available update.
    /// </summary>
    /// <param name="cancellationToken">An optional cancellation token.</param>
    /// <returns>The resulting update state.</returns>
    public async Task<AppUpdateState> DownloadUpdateAsync(CancellationToken cancellationToken = default)
    {
        // Uses the same gate as the check, so a download can't start while a check is running and
        // the other way round; a busy gate returns the current state.
        if (!await _operationGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return State;
        }

        var previousState = State;
        try
        {
            // The download starts from whatever the last check left in State, so the version and
            // release notes URL shown during download come from that state.
            var availableState = State;
            var message = string.IsNullOrWhiteSpace(availableState.AvailableVersion)
                ? UpdateStrings.DownloadingUpdate
                : UpdateStrings.DownloadingUpdatePrefix + availableState.AvailableVersion;

            SetState(availableState with
            {
                Status = AppUpdateStatus.Downloading,
                Message = message,
                ProgressPercent = 0,
                DiagnosticReason = null
            });

            // Each report is clamped to 0–100 and layered onto the latest State, so the version
            // and release notes URL stay as set when the download began; the message becomes the
            // percent plus a suffix, e.g. 42 gives "42" followed by UpdateStrings.PercentSuffix.
            var progress = new ActionProgress(value =>
            {
                var percent = Math.Clamp(value, 0, 100);
                var progressState = State with
                {
                    Status = AppUpdateStatus.Downloading,
                    Message = percent + UpdateStrings.PercentSuffix,
                    ProgressPercent = percent
                };
                SetState(progressState);
            });

            // ActionProgress invokes the callback on whatever thread reports it, so StateChanged
            // can fire from the update service's thread during the download.
            var result = await _updateService.DownloadUpdateAsync(progress, cancellationToken).ConfigureAwait(false);

            // Any result status other than the three listed is turned into Failed, keeping the
            // service's message, version, URL and reason.
            var state = result.Status switch
            {
                AppUpdateStatus.ReadyToRestart => new AppUpdateState(
                    AppUpdateStatus.ReadyToRestart,
                    UpdateStrings.RestartWhenReady,
                    result.AvailableVersion,
                    result.ReleaseNotesUrl),
                AppUpdateStatus.UpdateAvailable => new AppUpdateState(
                    AppUpdateStatus.UpdateAvailable,
                    FormatAvailableMessage(result.AvailableVersion),
                    result.AvailableVersion,
                    result.ReleaseNotesUrl),
                AppUpdateStatus.UpToDate => new AppUpdateState(
                    AppUpdateStatus.UpToDate,
                    UpdateStrings.UpToDate)
                { CheckedAt = DateTimeOffset.UtcNow },
                _ => new AppUpdateState(
                    AppUpdateStatus.Failed,
                    result.Message,
                    result.AvailableVersion,
                    result.ReleaseNotesUrl,
                    result.DiagnosticReason)
            };

            if (state.Status == AppUpdateStatus.ReadyToRestart)
            {
                PersistReadyToRestartState(state, restartDeferred: false);
            }
            else
            {
                PersistCheckState(state);
            }
            // A download does not touch the automatic-check schedule; only CheckForUpdatesAsync
            // changes it.
            SetState(state);
            _telemetry?.Capture(
                TelemetryEventNames.UpdateDownloadCompleted,
                UpdateProperties(state, userInitiated: false));
            return state;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            SetState(previousState);
            throw;
        }
        catch (Exception ex)
        {
            // Unlike a failed check, a thrown download failure is neither persisted nor counted
            // toward the back-off, so the next launch still rebuilds the last check result.
            var state = new AppUpdateState(
                AppUpdateStatus.Failed,
                UpdateStrings.DownloadFailed,
                DiagnosticReason: ex.Message);
            SetState(state);
            _logger.LogWarning(ex, "Downloading update failed.");
            _telemetry?.Capture(
                TelemetryEventNames.UpdateDownloadCompleted,
                UpdateProperties(state, userInitiated: false, failureClass: ex.GetType().Name));
            _telemetry?.CaptureException(ex, "updates.download");
            return state;
        }
        finally
        {
            _operationGate.Release();
        }
    }

    /// <summary>
    /// Applies the downloaded update and restarts the application.
    /// </summary>
    public void ApplyUpdateAndRestart()
    {
        // Installing is published before any telemetry or service call; this method does not take
        // the operation gate.
        SetState(State with
        {
            Status = AppUpdateStatus.Installing,
            Message = UpdateStrings.InstallingUpdate,
            DiagnosticReason = null,
            ProgressPercent = 0
        });

        try
        {
            _telemetry?.Capture(
                TelemetryEventNames.UpdateInstallStarted,
                UpdateProperties(State, userInitiated: true));

            // Called before the apply call, so the session is marked closed before control passes
            // to the update service.
            _telemetry?.MarkSessionCleanlyClosed();
            _updateService.ApplyUpdateAndRestart(null);
        }
        catch (Exception ex)
        {
            // Only reached if the apply call throws; the previous version and release notes URL
            // are not carried into the Failed state.
            SetState(new AppUpdateState(
                AppUpdateStatus.Failed,
                UpdateStrings.InstallFailed,
                DiagnosticReason: ex.Message));
            _logger.LogError(ex, "Applying update and restarting failed.");
            _telemetry?.CaptureException(ex, "updates.install");
        }
    }

    /// <summary>
    /// Has no effect unless an update is ready to restart; otherwise it returns without persisting,
    /// publishing or sending telemetry.
    /// </summary>
    public void DeferRestart()
    {
        var state = State;
        if (state.Status != AppUpdateStatus.ReadyToRestart)
        {
            return;
        }

        var deferredState = state with
        {
            Message = UpdateStrings.RestartDeferred,
            IsRestartDeferred = true
        };

        // Stores the deferred flag with the version so that LoadInitialState can show the deferred
        // message on the next launch for that same version.
        PersistReadyToRestartState(deferredState, restartDeferred: true);
        SetState(deferredState);
        _telemetry?.Capture(
            TelemetryEventNames.UpdateStateChanged,
            UpdateProperties(deferredState, userInitiated: true));
    }

    private AppUpdateState LoadInitialState()
    {
        // A pending restart counts only if its version is newer than the running app; e.g. a
        // pending 2.1.0 while 2.1.0 is already running is ignored and its restart keys cleared.
        var pendingRestart = _updateService.GetPendingRestartUpdate();
        if (pendingRestart.IsReady
            && IsNewerVersion(pendingRestart.AvailableVersion, AppMetadata.Version))
        {
            var pendingVersion = _settingsService.Get<string>(SettingsKeys.AppUpdateReadyToRestartVersion, string.Empty)!;
            // The deferred flag applies only when the stored ready-to-restart version matches the
            // pending one, case-insensitively, so a flag left by an older download does not carry
            // over to a new one.
            var restartDeferred = _settingsService.Get<bool>(SettingsKeys.AppUpdateRestartDeferred, false)
                && string.Equals(pendingVersion, pendingRestart.AvailableVersion, StringComparison.OrdinalIgnoreCase);

            return new AppUpdateState(
                AppUpdateStatus.ReadyToRestart,
                restartDeferred ? UpdateStrings.RestartDeferred : UpdateStrings.RestartWhenReady,
                pendingRestart.AvailableVersion,
                pendingRestart.ReleaseNotesUrl ?? _settingsService.Get<string>(SettingsKeys.LastAppUpdateReleaseNotesUrl, string.Empty),
                IsRestartDeferred: restartDeferred);
        }

        ClearReadyToRestartState();
        return LoadPersistedCheckState();
    }

    /// <summary>
    /// Rebuilds the last check result from settings; only UpToDate, UpdateAvailable and Failed are
    /// restored, and any other or unparsable stored status yields NotChecked.
    /// </summary>
    private AppUpdateState LoadPersistedCheckState()
    {
        var statusText = _settingsService.Get<string>(SettingsKeys.LastAppUpdateStatus, string.Empty);
        if (!Enum.TryParse<AppUpdateStatus>(statusText, out var status)
            || status is not (AppUpdateStatus.UpToDate or AppUpdateStatus.UpdateAvailable or AppUpdateStatus.Failed))
        {
            return AppUpdateState.NotChecked;
        }

        var checkedFeedUrl = _settingsService.Get<string>(SettingsKeys.LastAppUpdateFeedIdentity, string.Empty);
        // A result recorded against a different feed is discarded along with its schedule, so
        // switching feeds triggers a fresh automatic check.
        if (!string.Equals(checkedFeedUrl, AppMetadata.UpdateFeedUrl, StringComparison.OrdinalIgnoreCase))
        {
            ClearPersistedCheckState();
            ClearAutomaticCheckSchedule();
            return AppUpdateState.NotChecked;
        }

        var checkedAt = ReadLastCheckedAt();
        // A missing or unparsable timestamp counts as stale; otherwise anything older than 24
        // hours is, e.g. checked 25 hours ago gives Stale.
        var isStale = !checkedAt.HasValue || DateTimeOffset.UtcNow - checkedAt.Value > StaleAfter;
        var version = _settingsService.Get<string>(SettingsKeys.LastAppUpdateAvailableVersion, string.Empty);
        var releaseNotesUrl = _settingsService.Get<string>(SettingsKeys.LastAppUpdateReleaseNotesUrl, string.Empty);
        var storedDiagnosticReason = _settingsService.Get<string>(SettingsKeys.LastAppUpdateDiagnosticReason, string.Empty);

        // Failed is restored whatever its age, and a blank stored reason becomes null.
        if (status == AppUpdateStatus.Failed)
        {
            return new AppUpdateState(
                AppUpdateStatus.Failed, UpdateStrings.CheckFailed,
                DiagnosticReason: string.IsNullOrWhiteSpace(storedDiagnosticReason) ? null : storedDiagnosticReason) { CheckedAt = checkedAt };
        }

        if (status == AppUpdateStatus.UpdateAvailable)
        {
            // Drops a stored update once the running app has caught up with it, e.g. stored 1.4.0
            // with 1.4.0 running clears the saved result and returns NotChecked.
            if (!IsNewerVersion(version, AppMetadata.Version))
            {
                ClearPersistedCheckState();
                ClearAutomaticCheckSchedule();
                return AppUpdateState.NotChecked;
            }

            if (!isStale)
            {
                return new AppUpdateState(
                    AppUpdateStatus.UpdateAvailable,
                    FormatAvailableMessage(version),
                    version,
                    releaseNotesUrl)
                { CheckedAt = checkedAt };
            }

            // An old update-available result stays visible as Stale, keeping the version and
            // release notes URL so the UI can still offer it.
            return new AppUpdateState(
                AppUpdateStatus.Stale,
                UpdateStrings.ShowLastCheckPrefix + version + UpdateStrings.ShowLastCheckSuffix,
                version,
                releaseNotesUrl)
            { CheckedAt = checkedAt };
        }

        if (!isStale)
        {
            return new AppUpdateState(AppUpdateStatus.UpToDate, UpdateStrings.UpToDate) { CheckedAt = checkedAt };
        }

        // A stale up-to-date result is reported as Stale with no version.
        return new AppUpdateState(
            AppUpdateStatus.Stale,
            UpdateStrings.StaleUnchecked)
        { CheckedAt = checkedAt };
    }

    /// <summary>
    /// Writes the last check result to settings so LoadPersistedCheckState can rebuild it; statuses
    /// not listed, and UpdateAvailable with a blank version, write nothing.
    /// </summary>
    private void PersistCheckState(AppUpdateState state)
    {
        switch (state.Status)
        {
            case AppUpdateStatus.UpToDate:
                _settingsService.Set(SettingsKeys.LastAppUpdateStatus, AppUpdateStatus.UpToDate.ToString());
                // Timestamps use the round-trip "O" format so ReadLastCheckedAt can parse them
                // back with the invariant culture.
                _settingsService.Set(SettingsKeys.LastAppUpdateCheckedAt, (state.CheckedAt ?? DateTimeOffset.UtcNow).ToString("O", System.Globalization.CultureInfo.InvariantCulture));
                _settingsService.Set(SettingsKeys.LastAppUpdateFeedIdentity, AppMetadata.UpdateFeedUrl);
                _settingsService.Remove(SettingsKeys.LastAppUpdateAvailableVersion);
                _settingsService.Remove(SettingsKeys.LastAppUpdateReleaseNotesUrl);
                _settingsService.Remove(SettingsKeys.LastAppUpdateDiagnosticReason);
                // Each recorded check result also clears any pending-restart keys, so a deferred
                // flag doesn't survive a newer check.
                ClearReadyToRestartState();
                break;
            // The guard keeps an update-available entry without a version out of settings, since
            // LoadPersistedCheckState would then find nothing newer and clear it anyway.
            case AppUpdateStatus.UpdateAvailable when !string.IsNullOrWhiteSpace(state.AvailableVersion):
                _settingsService.Set(SettingsKeys.LastAppUpdateStatus, AppUpdateStatus.UpdateAvailable.ToString());
                _settingsService.Set(SettingsKeys.LastAppUpdateCheckedAt, (state.CheckedAt ?? DateTimeOffset.UtcNow).ToString("O", System.Globalization.CultureInfo.InvariantCulture));
                _settingsService.Set(SettingsKeys.LastAppUpdateAvailableVersion, state.AvailableVersion);
                _settingsService.Set(SettingsKeys.LastAppUpdateReleaseNotesUrl, state.ReleaseNotesUrl ?? string.Empty);
                _settingsService.Set(SettingsKeys.LastAppUpdateFeedIdentity, AppMetadata.UpdateFeedUrl);
                _settingsService.Remove(SettingsKeys.LastAppUpdateDiagnosticReason);
                ClearReadyToRestartState();
                break;
            case AppUpdateStatus.Failed:
                _settingsService.Set(SettingsKeys.LastAppUpdateStatus, AppUpdateStatus.Failed.ToString());
                _settingsService.Set(SettingsKeys.LastAppUpdateCheckedAt, (state.CheckedAt ?? DateTimeOffset.UtcNow).ToString("O", System.Globalization.CultureInfo.InvariantCulture));
                _settingsService.Set(SettingsKeys.LastAppUpdateFeedIdentity, AppMetadata.UpdateFeedUrl);
                _settingsService.Remove(SettingsKeys.LastAppUpdateAvailableVersion);
                _settingsService.Remove(SettingsKeys.LastAppUpdateReleaseNotesUrl);
                if (string.IsNullOrWhiteSpace(state.DiagnosticReason))
                {
                    _settingsService.Remove(SettingsKeys.LastAppUpdateDiagnosticReason);
                }
                else
                {
                    _settingsService.Set(SettingsKeys.LastAppUpdateDiagnosticReason, state.DiagnosticReason);
                }
                ClearReadyToRestartState();
                break;
            // NotConfigured removes every last-check key, so the next launch starts from
            // NotChecked.
            case AppUpdateStatus.NotConfigured:
                ClearPersistedCheckState();
                break;
        }
    }

    /// <summary>
    /// Skips versionless states, since LoadInitialState compares the stored version against the
    /// pending one to honour the deferred flag.
    /// </summary>
    private void PersistReadyToRestartState(AppUpdateState state, bool restartDeferred)
    {
        if (string.IsNullOrWhiteSpace(state.AvailableVersion))
        {
            return;
        }

        _settingsService.Set(SettingsKeys.AppUpdateReadyToRestartVersion, state.AvailableVersion);
        _settingsService.Set(SettingsKeys.AppUpdateRestartDeferred, restartDeferred);
        // Shares the release-notes key with the check result; LoadInitialState falls back to it
        // when the pending update has no URL.
        _settingsService.Set(SettingsKeys.LastAppUpdateReleaseNotesUrl, state.ReleaseNotesUrl ?? string.Empty);
    }

    private void ClearPersistedCheckState()
    {
        _settingsService.Remove(SettingsKeys.LastAppUpdateStatus);
        _settingsService.Remove(SettingsKeys.LastAppUpdateCheckedAt);
        _settingsService.Remove(SettingsKeys.LastAppUpdateAvailableVersion);
        _settingsService.Remove(SettingsKeys.LastAppUpdateReleaseNotesUrl);
        _settingsService.Remove(SettingsKeys.LastAppUpdateDiagnosticReason);
        _settingsService.Remove(SettingsKeys.LastAppUpdateFeedIdentity);
    }

    private void ClearReadyToRestartState()
    {
        _settingsService.Remove(SettingsKeys.AppUpdateReadyToRestartVersion);
        _settingsService.Remove(SettingsKeys.AppUpdateRestartDeferred);
    }

    /// <summary>
    /// Parses as UTC when no offset is present and converts to UTC otherwise; a missing or
    /// malformed value returns null, which the caller treats as stale.
    /// </summary>
    private DateTimeOffset? ReadLastCheckedAt()
    {
        var text = _settingsService.Get<string>(SettingsKeys.LastAppUpdateCheckedAt, string.Empty);
        return DateTimeOffset.TryParse(
            text,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
            out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// With no schedule stored, or one that can't be parsed, the check runs at once.
    /// </summary>
    private bool ShouldRunAutomaticCheck()
    {
        var nextCheckAt = ReadNextAutomaticCheckAt();
        return !nextCheckAt.HasValue || _timeProvider.GetUtcNow() >= nextCheckAt.Value;
    }

    /// <summary>
    /// Statuses not listed, such as Checking or Stale, leave the schedule unchanged.
    /// </summary>
    private void UpdateAutomaticCheckSchedule(AppUpdateStatus status)
    {
        var now = _timeProvider.GetUtcNow();
        switch (status)
        {
            case AppUpdateStatus.UpToDate:
            case AppUpdateStatus.UpdateAvailable:
            case AppUpdateStatus.ReadyToRestart:
                _settingsService.Set(SettingsKeys.ConsecutiveAppUpdateCheckFailures, 0);
                SetNextAutomaticCheckAt(now + SuccessfulCheckInterval + _getJitter(MaximumJitter));
                break;
            case AppUpdateStatus.NotConfigured:
                ClearAutomaticCheckSchedule();
                break;
            case AppUpdateStatus.Failed:
                // The count is clamped to 1–16, so a corrupt negative stored value still counts as
                // a first failure and the power of two stays bounded.
                var failures = Math.Clamp(
                    _settingsService.Get<int>(SettingsKeys.ConsecutiveAppUpdateCheckFailures, 0) + 1,
                    1,
                    16);
                _settingsService.Set(SettingsKeys.ConsecutiveAppUpdateCheckFailures, failures);

                // Doubles from 15 minutes: failures 1, 2, 3, 4, 5 give 15, 30, 60, 120 and 240
                // minutes; failure 6 would be 480 minutes and is capped at 6 hours.
                var exponentialSeconds = InitialFailureDelay.TotalSeconds * Math.Pow(2, failures - 1);
                var failureDelay = TimeSpan.FromTicks((long)Math.Min(
                    exponentialSeconds * TimeSpan.TicksPerSecond,
                    MaximumFailureDelay.Ticks));
                // Jitter is added after the cap, so the actual delay can exceed
                // MaximumFailureDelay by up to MaximumJitter.
                SetNextAutomaticCheckAt(now + failureDelay + _getJitter(MaximumJitter));
                break;
        }
    }

    private DateTimeOffset? ReadNextAutomaticCheckAt()
    {
        var text = _settingsService.Get<string>(SettingsKeys.NextAutomaticAppUpdateCheckAt, string.Empty);
        return DateTimeOffset.TryParse(
            text,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
            out var parsed)
            ? parsed
            : null;
    }

    private void SetNextAutomaticCheckAt(DateTimeOffset value)
        => _settingsService.Set(
            SettingsKeys.NextAutomaticAppUpdateCheckAt,
            value.ToString("O", System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// Also resets the failure count, so the next failure starts the back-off again at 15 minutes.
    /// </summary>
    private void ClearAutomaticCheckSchedule()
    {
        _settingsService.Remove(SettingsKeys.NextAutomaticAppUpdateCheckAt);
        _settingsService.Set(SettingsKeys.ConsecutiveAppUpdateCheckFailures, 0);
    }

    /// <summary>
    /// Replaces the whole state under the lock, then raises StateChanged outside it on the caller's
    /// thread, so handlers may read State again.
    /// </summary>
    private void SetState(AppUpdateState state)
    {
        lock (_syncRoot)
        {
            _state = state;
        }

        StateChanged?.Invoke(this, new AppUpdateStateChangedEventArgs(state));
    }

    /// <summary>
    /// A blank version gets a generic message instead of leaving a gap between the prefix and
    /// suffix.
    /// </summary>
    private static string FormatAvailableMessage(string? version)
        => string.IsNullOrWhiteSpace(version)
            ? UpdateStrings.AvailableUnknownVersion
            : UpdateStrings.AvailableUpdateVersionPrefix + version + UpdateStrings.AvailableUpdateVersionSuffix;

    /// <summary>
    /// Compares as System.Version when both sides parse, e.g. "2.0.0" against "1.9.5" is newer; if
    /// either fails to parse, any case-insensitive difference counts as newer, and a blank
    /// candidate is never newer.
    /// </summary>
    private static bool IsNewerVersion(string? candidate, string current)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return false;
        }

        return TryParseVersion(candidate, out var candidateVersion)
            && TryParseVersion(current, out var currentVersion)
            ? candidateVersion > currentVersion
            : !string.Equals(candidate, current, StringComparison.OrdinalIgnoreCase);
    }

    private static bool TryParseVersion(string value, out Version version)
    {
        // Cuts off a pre-release or build suffix before parsing, so "1.2.3-beta+7" compares as
        // 1.2.3; Version.TryParse still needs two to four numeric parts, so "2" fails.
        var core = value.Split(['-', '+'], 2, StringSplitOptions.RemoveEmptyEntries)[0];
        return Version.TryParse(core, out version!);
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts to a captured synchronization context, this calls the
    /// delegate directly on the reporting thread.
    /// </summary>
    private sealed class ActionProgress : IProgress<int>
    {
        private readonly Action<int> _report;

        public ActionProgress(Action<int> report)
            => _report = report;

        public void Report(int value) => _report(value);
    }
}
