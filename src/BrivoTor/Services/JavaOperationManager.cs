/*
 * Queues Java download and update operations, runs them within per-kind concurrency limits, and
 * records finished installations in a persisted config. Enqueue adds a row, assigns it a
 * notification batch and calls TryStartOperations, which starts queued rows of each kind in list
 * order while the running count is below that kind's limit. RunAsync validates, installs and
 * checks the installed path, then finalizes under a semaphore that serializes config load and
 * save, raises OperationCompleted and removes the row. All changes to the list, counters, limits
 * and batches happen under _gate. Failed rows stay until retried or dismissed, and ShutdownAsync
 * blocks new work, cancels, then awaits the running tasks.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using BrivoTor.Models;
using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

public sealed class JavaOperationManager : IJavaOperationManager
{
    private const string ConfigFileName = AppConfigFiles.JavaManager;
    /// <summary>
    /// A batch lasts 8 seconds from its first row, not from the latest one: rows of one kind
    /// assigned at t=0 and t=5 share an id, while a row at t=9 opens a new batch.
    /// </summary>
    private static readonly TimeSpan NotificationBatchWindow = TimeSpan.FromSeconds(8);

    private readonly ObservableCollection<JavaOperation> _operations = [];
    /// <summary>
    /// Serializes finalization so two completing runs cannot load, change and save the config over
    /// each other's changes; it is a semaphore rather than _gate because the work inside awaits.
    /// </summary>
    private readonly SemaphoreSlim _finalizationLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Guards _operations, the limits, the running counters, _isShuttingDown and
    /// _notificationBatches.
    /// </summary>
    private readonly object _gate = new();
    private readonly IJavaInstallerService _installerService;
    private readonly IEnvironmentService _environmentService;
    private readonly IAppConfigService _configService;
    private readonly ISettingsService _settingsService;
    private readonly Func<DateTimeOffset> _utcNow;
    private readonly ILogger<JavaOperationManager>? _logger;
    /// <summary>
    /// Holds only the latest batch for each kind.
    /// </summary>
    private readonly Dictionary<JavaOperationKind, NotificationBatch> _notificationBatches = new();
    private readonly IDesktopTelemetry? _telemetry;
    private int _downloadLimit;
    private int _updateLimit;
    /// <summary>
    /// Running counts are incremented in StartAvailable and decremented in RunAsync's finally
    /// block.
    /// </summary>
    private int _runningDownloads;
    private int _runningUpdates;
    /// <summary>
    /// Never reset once set: Enqueue then throws, and Retry and TryStartOperations do nothing.
    /// </summary>
    private bool _isShuttingDown;

    public JavaOperationManager(
        IJavaInstallerService installerService,
        IEnvironmentService environmentService,
        IAppConfigService configService,
        ISettingsService settingsService,
        Func<DateTimeOffset>? utcNow = null,
        ILogger<JavaOperationManager>? logger = null,
        IDesktopTelemetry? telemetry = null)
    {
        _installerService = installerService;
        _environmentService = environmentService;
        _configService = configService;
        _settingsService = settingsService;
        // The clock is injectable so notification batching can be driven by a fixed time.
        _utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
        _logger = logger;
        _telemetry = telemetry;
        // A missing setting gives 3; stored values are clamped, so 0 becomes 1 and 20 becomes 8.
        _downloadLimit = ClampLimit(settingsService.Get(SettingsKeys.ConcurrentDownloadLimit, 3));
        _updateLimit = ClampLimit(settingsService.Get(SettingsKeys.ConcurrentUpdateLimit, 3));
        // The read-only wrapper reflects every later change to _operations.
        Operations = new ReadOnlyObservableCollection<JavaOperation>(_operations);
    }

    public ReadOnlyObservableCollection<JavaOperation> Operations { get; }

    public event EventHandler<JavaOperationCompletedEventArgs>? OperationCompleted;

    public bool HasPendingOperations
    {
        get
        {
            // Queued, running and cancelling rows all count; cancelled and succeeded rows are
            // removed, so only failed ones are excluded.
            lock (_gate)
                return _operations.Any(operation => !operation.IsFailed);
        }
    }

    public JavaOperation EnqueueDownload(JavaRelease release, string rootPath)
    {
        return Enqueue(new JavaOperation(JavaOperationKind.Download, release, rootPath));
    }

    public JavaOperation EnqueueUpdate(
        JavaInstallation installation,
        JavaRelease release,
        string rootPath,
        bool? deleteOldFolderAfterMigration = null)
    {
        return Enqueue(new JavaOperation(
            JavaOperationKind.Update,
            release,
            rootPath,
            installation,
            deleteOldFolderAfterMigration ?? _settingsService.Get(SettingsKeys.DeleteOldFoldersAfterMigrationUpdates, true)));
    }

    public void Cancel(JavaOperation operation)
    {
        lock (_gate)
        {
            // A row already removed, for instance after finishing, is ignored.
            if (!_operations.Contains(operation))
                return;

            // A queued row has no task yet, so it is dropped directly; TryStartOperations then
            // renumbers the remaining queue.
            if (operation.IsQueued)
            {
                Remove(operation);
                TryStartOperations();
                return;
            }

            // Rows that can no longer be cancelled keep running; for the rest, the token makes
            // InstallAsync throw OperationCanceledException, which RunAsync treats as a
            // cancellation and removes the row.
            if (!operation.CanCancel || operation.IsFailed)
                return;

            operation.SetCancelling();
            operation.Cancellation.Cancel();
        }
    }

    public void Retry(JavaOperation operation)
    {
        lock (_gate)
        {
            if (!_operations.Contains(operation) || !operation.IsFailed || _isShuttingDown)
                return;

            // Another row on the same target path, compared ignoring case, blocks the retry,
            // matching the duplicate rule Enqueue applies.
            if (_operations.Any(existing => existing != operation && string.Equals(
                existing.TargetPath,
                operation.TargetPath,
                StringComparison.OrdinalIgnoreCase)))
                return;

            operation.ResetForRetry();
            // A fresh batch id groups the retry's notification with operations started around now
            // rather than with its first attempt.
            operation.AssignNotificationBatch(GetNotificationBatchId(operation.Kind));
            UpdateQueuePositions();
            TryStartOperations();
        }
    }

    public void Dismiss(JavaOperation operation)
    {
        lock (_gate)
        {
            // Only failed rows can be dismissed; the others are removed by cancellation or by
            // their own run.
            if (!operation.IsFailed)
                return;

            Remove(operation);
        }
    }

    public void UpdateLimits(int downloadLimit, int updateLimit)
    {
        lock (_gate)
        {
            // Raising a limit starts queued rows at once; lowering it does not stop running work,
            // it only holds new starts until the count falls below the limit.
            _downloadLimit = ClampLimit(downloadLimit);
            _updateLimit = ClampLimit(updateLimit);
            TryStartOperations();
        }
    }

    public void CancelAll()
    {
        lock (_gate)
            CancelOperations();
    }

    public async Task ShutdownAsync()
    {
        Task[] runningTasks;
        lock (_gate)
        {
            _isShuttingDown = true;
            CancelOperations();

            // Tasks are collected under the lock but awaited after it is released, because each
            // run's finally block needs _gate.
            runningTasks = _operations
                .Select(operation => operation.ExecutionTask)
                .Where(task => task is not null)
                .Cast<Task>()
                .ToArray();
        }

        if (runningTasks.Length == 0)
            return;

        try
        {
            // The runs catch their own exceptions, so this catch only covers anything that still
            // escapes.
            await Task.WhenAll(runningTasks);
        }
        catch
        {
            // Each operation has already recorded its own details.
        }
    }

    /// <summary>
    /// Queued rows are removed and running ones signalled; rows past the point of no return and
    /// failed rows stay. Called under _gate.
    /// </summary>
    private void CancelOperations()
    {
        // The list is copied first because Remove changes the collection during the loop.
        foreach (var operation in _operations.ToArray())
        {
            if (operation.IsQueued)
            {
                Remove(operation);
                continue;
            }

            if (!operation.CanCancel || operation.IsFailed)
                continue;

            operation.SetCancelling();
            operation.Cancellation.Cancel();
        }
    }

    private JavaOperation Enqueue(JavaOperation operation)
    {
        lock (_gate)
        {
            if (_isShuttingDown)
                throw new InvalidOperationException(AppText.Operation.ShuttingDown());

            // A row is a duplicate if any existing row, failed ones included, has the same target
            // path ignoring case, or, for updates, the same source installation id.
            if (_operations.Any(existing => string.Equals(
                existing.TargetPath,
                operation.TargetPath,
                StringComparison.OrdinalIgnoreCase) ||
                (operation.SourceInstallation is not null &&
                    existing.SourceInstallation?.Id == operation.SourceInstallation.Id)))
                throw new InvalidOperationException(AppText.Operation.AlreadyQueued());

            operation.AssignNotificationBatch(GetNotificationBatchId(operation.Kind));
            _operations.Add(operation);
            _logger?.LogInformation(
                BrivoTorDiagnostics.EventIds.OperationQueued,
                AppText.Operation.LogQueued(),
                operation.Id,
                operation.Kind,
                operation.Release.Distribution,
                operation.Release.Version);
            _telemetry?.Capture(DesktopTelemetryEvents.OperationQueued, OperationProperties(operation));
            // Positions are set here and again inside TryStartOperations once some queued rows
            // have started.
            UpdateQueuePositions();
            TryStartOperations();
            return operation;
        }
    }

    private void TryStartOperations()
    {
        if (_isShuttingDown)
            return;

        // Each kind has its own limit and counter, so a full download queue never holds back
        // updates.
        StartAvailable(JavaOperationKind.Download, _downloadLimit, ref _runningDownloads);
        StartAvailable(JavaOperationKind.Update, _updateLimit, ref _runningUpdates);
        UpdateQueuePositions();
    }

    private void StartAvailable(JavaOperationKind kind, int limit, ref int runningCount)
    {
        // With limit 3, one running and four queued, two rows start in list order and the other
        // two get queue positions 1 and 2.
        while (runningCount < limit)
        {
            var next = _operations.FirstOrDefault(operation =>
                operation.Kind == kind && operation.IsQueued);
            if (next is null)
                return;

            runningCount++;
            next.Start();
            // RunAsync returns at its Task.Yield, so this assignment happens while the caller
            // still holds _gate.
            next.ExecutionTask = RunAsync(next);
        }
    }

    private async Task RunAsync(JavaOperation operation)
    {
        // Yielding makes the rest of the run continue after StartAvailable returns instead of
        // executing synchronously inside the caller's lock.
        await Task.Yield();
        // This run's task, taken under the lock StartAvailable holds while it stores the task, so
        // the finally block below clears the task of this run and not of a retry started since.
        Task? executionTask;
        lock (_gate)
        {
            executionTask = operation.ExecutionTask;
        }

        var stopwatch = Stopwatch.StartNew();
        using var operationActivity = _telemetry?.StartOperation(
            "java." + operation.Kind.ToString().ToLowerInvariant(),
            DesktopTelemetryEvents.OperationCompleted);
        try
        {
            _logger?.LogInformation(
                BrivoTorDiagnostics.EventIds.OperationStarted,
                AppText.Operation.LogStarted(),
                operation.Id);
            _telemetry?.Capture(DesktopTelemetryEvents.OperationStarted, OperationProperties(operation));

            // The old folder is checked as deletable before any download; the listed exception
            // types become a safety failure, while others reach the general catch unchanged.
            if (operation.RequiresSourceCleanup)
            {
                var previous = operation.SourceInstallation!;
                try
                {
                    _installerService.ValidateDeleteTarget(previous.HomePath, previous.RootPath);
                }
                catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or IOException or
                                               InvalidDataException or UnauthorizedAccessException)
                {
                    throw new InvalidOperationException(AppText.Operation.UpdateSafetyFailed(), ex);
                }
            }

            var progress = new Progress<InstallationProgress>(operation.Report);
            var installed = await _installerService.InstallAsync(
                operation.Release,
                operation.RootPath,
                progress,
                operation.Cancellation.Token,
                operation.SourceInstallation?.HomePath);

            // The path returned by the installer must match the planned target, or the run fails
            // before the config is touched.
            if (!JavaOperation.PathsEqual(installed, operation.TargetPath))
                throw new InvalidOperationException(AppText.Operation.VerificationFailed());

            operation.SetCriticalState(JavaOperationState.Finalizing, AppText.Operation.Finalizing());
            await FinalizeInstallationAsync(operation, installed);

            // Handlers run while the row is still in the list, and their exceptions are swallowed,
            // so Remove always follows.
            RaiseOperationCompleted(operation, installed);
            _logger?.LogInformation(
                BrivoTorDiagnostics.EventIds.OperationSucceeded,
                AppText.Operation.LogSucceeded(),
                operation.Id,
                stopwatch.ElapsedMilliseconds);
            _telemetry?.Capture(
                DesktopTelemetryEvents.OperationSucceeded,
                OperationProperties(operation, stopwatch.ElapsedMilliseconds));
            Remove(operation);
        }
        catch (OperationCanceledException) when (operation.Cancellation.IsCancellationRequested)
        {
            _logger?.LogInformation(
                BrivoTorDiagnostics.EventIds.OperationCancelled,
                AppText.Operation.LogCancelled(),
                operation.Id);
            _telemetry?.Capture(
                DesktopTelemetryEvents.OperationCancelled,
                OperationProperties(operation, stopwatch.ElapsedMilliseconds));
            Remove(operation);
        }
        catch (Exception ex)
        {
            // The row is not removed, so Retry or Dismiss can act on it later.
            operation.Fail(ex);
            _logger?.LogError(
                BrivoTorDiagnostics.EventIds.OperationFailed,
                ex,
                AppText.Operation.LogFailed(),
                operation.Id,
                operation.Kind,
                operation.Release.Distribution,
                stopwatch.ElapsedMilliseconds);
            _telemetry?.Capture(
                DesktopTelemetryEvents.OperationFailed,
                OperationProperties(operation, stopwatch.ElapsedMilliseconds, failureClass: ex.GetType().Name));
            _telemetry?.CaptureException(ex, "java-operation", OperationProperties(operation));
            // Keep the failed row visible until the user closes it.
        }
        finally
        {
            lock (_gate)
            {
                // The slot is freed on every outcome, so a failing run never leaves the count
                // permanently raised.
                if (operation.Kind == JavaOperationKind.Download)
                    _runningDownloads--;
                else
                    _runningUpdates--;

                if (operation.ExecutionTask == executionTask)
                    operation.ExecutionTask = null;
                // Refills the freed slot from the queue.
                if (!_isShuttingDown)
                    TryStartOperations();
            }
        }
    }

    private async Task FinalizeInstallationAsync(JavaOperation operation, string installed)
    {
        await _finalizationLock.WaitAsync();
        try
        {
            var config = await _configService.LoadAsync(ConfigFileName, new JavaManagerConfig());
            var previous = operation.SourceInstallation;

            // References are moved to the new path before the old folder is deleted, so they are
            // never left pointing at a deleted folder.
            if (operation.RequiresMigration)
            {
                operation.SetCriticalState(JavaOperationState.MigratingEnvironment, AppText.Operation.Migrating());
                await _environmentService.MigrateReferencesAsync(previous!.HomePath, installed);

                if (operation.RequiresSourceCleanup)
                {
                    // If the old folder is already gone, deletion is skipped but the old path is
                    // still dropped from the managed list.
                    if (Directory.Exists(previous.HomePath))
                    {
                        operation.SetCriticalState(JavaOperationState.RemovingPreviousInstallation, AppText.Operation.DeletingPrevious());
                        await _installerService.DeleteAsync(previous.HomePath, previous.RootPath);
                    }

                    config.ManagedInstallations.RemoveAll(path =>
                        JavaOperation.PathsEqual(path, previous.HomePath));
                }
            }

            // The case-insensitive check keeps a reinstall to the same path from adding a
            // duplicate entry.
            if (!config.ManagedInstallations.Contains(installed, StringComparer.OrdinalIgnoreCase))
                config.ManagedInstallations.Add(installed);

            operation.SetCriticalState(JavaOperationState.Finalizing, AppText.Operation.Configuring());
            // Saving is the last step, so a failure earlier leaves the stored config unchanged.
            await _configService.SaveAsync(ConfigFileName, config);
        }
        finally
        {
            _finalizationLock.Release();
        }
    }

    private void UpdateQueuePositions()
    {
        UpdateQueuePositions(JavaOperationKind.Download);
        UpdateQueuePositions(JavaOperationKind.Update);
    }

    private void UpdateQueuePositions(JavaOperationKind kind)
    {
        var queueIndex = 0;
        foreach (var operation in _operations.Where(operation =>
            operation.Kind == kind && operation.IsQueued))
            operation.SetQueuePosition(++queueIndex);
    }

    private void Remove(JavaOperation operation)
    {
        // Taking _gate here lets RunAsync call this without holding it; callers that already hold
        // it re-enter the same monitor.
        lock (_gate)
        {
            if (!_operations.Remove(operation))
                return;

            // The token source is disposed only after the row leaves the list, and Cancel checks
            // membership first, so it never signals a disposed source.
            operation.Cancellation.Dispose();
            UpdateQueuePositions();
        }
    }

    /// <summary>
    /// Limits stay between 1 and 8: 0 becomes 1 and 12 becomes 8.
    /// </summary>
    private static int ClampLimit(int value) => Math.Clamp(value, 1, 8);

    private static Dictionary<string, object?> OperationProperties(
        JavaOperation operation,
        long? durationMs = null,
        string? failureClass = null)
    {
        // Duration and failure class stay null unless the caller supplies them.
        return new Dictionary<string, object?>
        {
            ["operationId"] = operation.Id.ToString("N"),
            ["operationKind"] = operation.Kind.ToString().ToLowerInvariant(),
            ["distribution"] = operation.Release.Distribution.ToString().ToLowerInvariant(),
            ["javaVersion"] = operation.Release.Version,
            ["durationMs"] = durationMs,
            ["failureClass"] = failureClass,
            ["waitingForAdministratorApproval"] = operation.State == JavaOperationState.WaitingForAdministrator
        };
    }

    private Guid GetNotificationBatchId(JavaOperationKind kind)
    {
        // Called only under _gate, from Enqueue and Retry.
        var now = _utcNow();
        if (_notificationBatches.TryGetValue(kind, out var current) &&
            now - current.StartedAt <= NotificationBatchWindow)
            return current.Id;

        var batch = new NotificationBatch(Guid.NewGuid(), now);
        _notificationBatches[kind] = batch;
        return batch.Id;
    }

    private void RaiseOperationCompleted(JavaOperation operation, string installedPath)
    {
        var args = new JavaOperationCompletedEventArgs(
            operation.Kind,
            operation.Release,
            installedPath,
            operation.SourceInstallation?.Id,
            operation.NotificationBatchId);

        // Each handler is invoked separately from a snapshot of the invocation list, so one that
        // throws does not stop the rest.
        foreach (var handler in OperationCompleted?.GetInvocationList().Cast<EventHandler<JavaOperationCompletedEventArgs>>()
                     ?? Array.Empty<EventHandler<JavaOperationCompletedEventArgs>>())
        {
            try
            {
                handler(this, args);
            }
            catch
            {
                // A notification failure must not block local state persistence.
            }
        }
    }

    /// <summary>
    /// Id is shared by rows of one kind, and StartedAt is when the batch opened.
    /// </summary>
    private sealed record NotificationBatch(Guid Id, DateTimeOffset StartedAt);
}
