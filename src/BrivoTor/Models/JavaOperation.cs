using System.Diagnostics;
using System.Globalization;
using BrivoTor.Localization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BrivoTor.Models;

/// <summary>
/// One queued or running download or update of a JDK. The manager drives its state; the card
/// binds to the display properties, which keep these names when PropertyChanged is raised.
/// </summary>
public sealed class JavaOperation : ObservableObject
{
    private readonly bool _deleteOldFolderAfterMigration;
    private readonly Stopwatch _transferClock = new();
    private JavaOperationState _state;
    private int _queuePosition;
    private bool _canCancel = true;
    private string _statusText = string.Empty;
    private string _transferReceivedText = string.Empty;
    private string _transferTotalText = string.Empty;
    private string _transferRateText = string.Empty;
    private string _errorMessage = string.Empty;
    private double _progressValue;
    private bool _isIndeterminate = true;

    public JavaOperation(
        JavaOperationKind kind,
        JavaRelease release,
        string rootPath,
        JavaInstallation? sourceInstallation = null,
        bool deleteOldFolderAfterMigration = false)
    {
        Kind = kind;
        Release = release;
        RootPath = rootPath;
        SourceInstallation = sourceInstallation;
        TargetPath = Path.Combine(rootPath, release.FolderSlug);
        _deleteOldFolderAfterMigration = deleteOldFolderAfterMigration;
        StatusText = GetStateText(JavaOperationState.Queued);
    }

    public Guid Id { get; } = Guid.NewGuid();
    public JavaOperationKind Kind { get; }
    public JavaRelease Release { get; }
    public string RootPath { get; }

    /// <summary>
    /// The folder the installer must report back; queue de-duplication relies on it.
    /// </summary>
    public string TargetPath { get; }
    public JavaInstallation? SourceInstallation { get; }
    public Guid NotificationBatchId { get; private set; }

    /// <summary>
    /// An update that lands in another folder than the old home moves the environment references.
    /// </summary>
    public bool RequiresMigration => Kind == JavaOperationKind.Update
        && SourceInstallation is not null
        && !PathsEqual(TargetPath, SourceInstallation.HomePath);

    /// <summary>
    /// Only a migrated update deletes the old folder; an in-place update replaced it already, and
    /// deleting it would remove the new kit.
    /// </summary>
    public bool RequiresSourceCleanup => RequiresMigration && _deleteOldFolderAfterMigration;

    public CancellationTokenSource Cancellation { get; private set; } = new();
    public Task? ExecutionTask { get; set; }

    public JavaOperationState State
    {
        get => _state;
        private set
        {
            if (SetProperty(ref _state, value))
            {
                OnPropertyChanged(nameof(IsQueued));
                OnPropertyChanged(nameof(IsFailed));
            }
        }
    }

    public bool IsQueued => State == JavaOperationState.Queued;
    public bool IsFailed => State == JavaOperationState.Failed;
    public bool CanCancel { get => _canCancel; private set => SetProperty(ref _canCancel, value); }
    public int QueuePosition { get => _queuePosition; private set => SetProperty(ref _queuePosition, value); }

    public string DisplayName => SourceInstallation?.DisplayName ?? JavaDistributionDisplay.GetName(Release.Distribution);
    public string VersionText => JavaVersionDisplay.Format(Release.Distribution, Release.Version);
    public string Vendor => Release.Vendor;
    public string StatusText { get => _statusText; private set => SetProperty(ref _statusText, value); }
    public string TransferReceivedText { get => _transferReceivedText; private set => SetProperty(ref _transferReceivedText, value); }
    public string TransferTotalText { get => _transferTotalText; private set => SetProperty(ref _transferTotalText, value); }
    public string TransferRateText { get => _transferRateText; private set => SetProperty(ref _transferRateText, value); }
    public string ErrorMessage { get => _errorMessage; private set => SetProperty(ref _errorMessage, value); }
    public double ProgressValue { get => _progressValue; private set => SetProperty(ref _progressValue, value); }
    public bool IsIndeterminate { get => _isIndeterminate; private set => SetProperty(ref _isIndeterminate, value); }

    public void AssignNotificationBatch(Guid batchId) => NotificationBatchId = batchId;

    public void SetQueuePosition(int position)
    {
        QueuePosition = position;
        if (IsQueued)
        {
            StatusText = AppLocalization.Instance.Format("Operation.State.QueuedPosition", position);
        }
    }

    public void Start()
    {
        QueuePosition = 0;
        CanCancel = true;
        SetState(JavaOperationState.Preparing, GetStateText(JavaOperationState.Preparing));
    }

    public void SetCancelling()
    {
        CanCancel = false;
        SetState(JavaOperationState.Cancelling, GetStateText(JavaOperationState.Cancelling));
    }

    /// <summary>
    /// Steps past the point of no return: they run to the end and cannot be cancelled.
    /// </summary>
    public void SetCriticalState(JavaOperationState state, string statusText)
    {
        CanCancel = false;
        IsIndeterminate = true;
        SetState(state, statusText);
    }

    public void Fail(Exception exception)
    {
        CanCancel = false;
        IsIndeterminate = false;
        ErrorMessage = exception.Message;
        SetState(JavaOperationState.Failed, GetStateText(JavaOperationState.Failed));
    }

    public void ResetForRetry()
    {
        if (Cancellation.IsCancellationRequested)
        {
            Cancellation.Dispose();
            Cancellation = new CancellationTokenSource();
        }

        ErrorMessage = string.Empty;
        ProgressValue = 0;
        IsIndeterminate = true;
        CanCancel = true;
        TransferReceivedText = TransferTotalText = TransferRateText = string.Empty;
        _transferClock.Reset();
        SetState(JavaOperationState.Queued, GetStateText(JavaOperationState.Queued));
    }

    /// <summary>
    /// Applies an installer report; during a download only the fields the throttler marked as
    /// updated change, so the bar and the transfer texts refresh at their own pace.
    /// </summary>
    public void Report(InstallationProgress progress)
    {
        // Reports are posted, so one may arrive after the manager moved on; it must not bring a
        // cancelled or failed row back, nor step back from the final steps.
        if (State is JavaOperationState.Cancelling or JavaOperationState.Failed
            or JavaOperationState.MigratingEnvironment or JavaOperationState.RemovingPreviousInstallation
            or JavaOperationState.Finalizing)
        {
            return;
        }

        var state = progress.Stage switch
        {
            InstallationStage.WaitingForAdministrator => JavaOperationState.WaitingForAdministrator,
            InstallationStage.Downloading => JavaOperationState.Downloading,
            InstallationStage.Verifying => JavaOperationState.Verifying,
            InstallationStage.Extracting => JavaOperationState.Extracting,
            InstallationStage.Installing => JavaOperationState.Installing,
            InstallationStage.Finalizing => JavaOperationState.Finalizing,
            _ => JavaOperationState.Preparing
        };
        if (state != State)
        {
            SetState(state, GetStateText(state));
        }

        CanCancel = progress.CanCancel;
        if (state != JavaOperationState.Downloading)
        {
            IsIndeterminate = progress.IsIndeterminate;
            TransferReceivedText = TransferTotalText = TransferRateText = string.Empty;
            return;
        }

        if (!_transferClock.IsRunning)
        {
            _transferClock.Restart();
        }

        if (progress.UpdatedFields.HasFlag(TransferProgressFields.ProgressBar))
        {
            IsIndeterminate = progress.IsIndeterminate || progress.TotalBytes is not > 0;
            ProgressValue = progress.TotalBytes is > 0 and var total
                ? Math.Clamp(progress.BytesReceived * 100d / total, 0, 100)
                : 0;
        }

        if (progress.UpdatedFields.HasFlag(TransferProgressFields.TransferText))
        {
            var seconds = _transferClock.Elapsed.TotalSeconds;
            TransferTotalText = progress.TotalBytes is > 0 and var size
                ? AppLocalization.Instance.Format("Operation.Transfer.Total", FormatBytes(size))
                : string.Empty;
            TransferRateText = seconds >= 1
                ? AppLocalization.Instance.Format("Operation.Transfer.Rate", FormatBytes((long)(progress.BytesReceived / seconds)))
                : string.Empty;
            // Raised last: the card refreshes the total and rate together with the received text.
            TransferReceivedText = FormatBytes(progress.BytesReceived);
        }
    }

    /// <summary>
    /// Compares full paths without a trailing separator, ignoring case as Windows does.
    /// </summary>
    public static bool PathsEqual(string? left, string? right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        return string.Equals(
            Path.GetFullPath(left).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
            Path.GetFullPath(right).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
            StringComparison.OrdinalIgnoreCase);
    }

    private void SetState(JavaOperationState state, string statusText)
    {
        State = state;
        StatusText = statusText;
    }

    private static string GetStateText(JavaOperationState state) =>
        AppLocalization.Instance.Get("Operation.State." + state);

    private static string FormatBytes(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double value = bytes;
        var unit = 0;
        while (value >= 1024 && unit < units.Length - 1)
        {
            value /= 1024;
            unit++;
        }

        return string.Create(CultureInfo.CurrentCulture, $"{value:0.#} {units[unit]}");
    }
}
