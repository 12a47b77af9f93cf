/*
 * Adapts an update coordinator's current state into bindable text, visibility flags and commands
 * for an in-app update panel. Every displayed property is computed from one cached state snapshot,
 * which is replaced whenever the coordinator raises StateChanged. The replacement is marshalled
 * onto the dispatcher thread, and then change notifications are raised for every property and
 * command. The check and download commands each create their own cancellation source and share it
 * through one field, so CancelActiveOperation can stop whichever of them is running.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrivoTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace BrivoTor.Models;

public sealed class AppUpdateViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Holds this view model's StateChanged subscription until Dispose removes it.
    /// </summary>
    private readonly IAppUpdateCoordinator _coordinator;
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcherQueue;
    /// <summary>
    /// Holds the source of the most recent check or download still in progress, or null when none
    /// is running.
    /// </summary>
    private CancellationTokenSource? _activeOperationCancellation;
    /// <summary>
    /// Snapshot that all computed properties read, only replaced in ApplyState.
    /// </summary>
    private AppUpdateState _state;
    private bool _isDisposed;

    public AppUpdateViewModel(IAppUpdateCoordinator coordinator, Microsoft.UI.Dispatching.DispatcherQueue dispatcherQueue)
    {
        _coordinator = coordinator;
        _dispatcherQueue = dispatcherQueue;
        // The initial snapshot is read before subscribing, and no notifications are raised here,
        // so bindings pick it up on their first read.
        _state = coordinator.State;

        CheckCommand = new AsyncRelayCommand(CheckForUpdatesAsync, CanCheckForUpdates);
        DownloadCommand = new AsyncRelayCommand(DownloadUpdateAsync, CanDownloadUpdate);
        RestartCommand = new RelayCommand(RestartAndUpdate, CanRestartAndUpdate);
        OpenReleaseNotesCommand = new AsyncRelayCommand(OpenReleaseNotesAsync, CanOpenReleaseNotes);

        coordinator.StateChanged += AppUpdateCoordinator_StateChanged;
    }

    public IAsyncRelayCommand CheckCommand { get; }

    public IAsyncRelayCommand DownloadCommand { get; }

    public IRelayCommand RestartCommand { get; }

    public IAsyncRelayCommand OpenReleaseNotesCommand { get; }

    public AppUpdateStatus Status => _state.Status;

    public string Title => _state.Status switch
    {
        AppUpdateStatus.NotChecked => "已接入应用内更新",
        AppUpdateStatus.Checking => "正在检查更新",
        AppUpdateStatus.UpToDate => "当前已是最新版本",
        AppUpdateStatus.Stale => "更新服务暂不可用，可稍后重试",
        AppUpdateStatus.UpdateAvailable => "发现可用更新",
        AppUpdateStatus.Downloading => "正在下载更新",
        AppUpdateStatus.ReadyToRestart => "更新已下载",
        AppUpdateStatus.Installing => "正在安装并重启",
        AppUpdateStatus.NotConfigured => "应用内更新尚未启用",
        AppUpdateStatus.Failed => "更新检查失败",
        _ => "已接入应用内更新"
    };

    public string Message => _state.Message;

    public string IconGlyph => _state.Status switch
    {
        AppUpdateStatus.UpToDate => "\uE73E",
        AppUpdateStatus.UpdateAvailable => "\uE895",
        AppUpdateStatus.Downloading => "\uE895",
        AppUpdateStatus.ReadyToRestart => "\uE895",
        AppUpdateStatus.Installing => "\uE895",
        AppUpdateStatus.Failed => "\uE7BA",
        AppUpdateStatus.NotConfigured => "\uE7BA",
        _ => "\uE895"
    };

    /// <summary>
    /// Exactly one of ShowAccentIcon, ShowSuccessIcon, ShowWarningIcon and ShowFailureIcon is true
    /// for any status. The four statuses excluded here each get one of the other three flags.
    /// </summary>
    public bool ShowAccentIcon => _state.Status is not (
        AppUpdateStatus.UpToDate or
        AppUpdateStatus.Stale or
        AppUpdateStatus.Failed or
        AppUpdateStatus.NotConfigured);

    public bool ShowSuccessIcon => _state.Status == AppUpdateStatus.UpToDate;

    public bool ShowWarningIcon => _state.Status == AppUpdateStatus.Stale;

    public bool ShowFailureIcon => _state.Status is AppUpdateStatus.Failed or AppUpdateStatus.NotConfigured;

    public bool ShowProgressRing => _state.Status is AppUpdateStatus.Checking or AppUpdateStatus.Installing;

    public bool ShowBusyMessage => ShowProgressRing;

    public bool ShowPlainMessage => !ShowProgressRing;

    public bool ShowProgressBar => _state.Status == AppUpdateStatus.Downloading;

    /// <summary>
    /// Keeps out-of-range progress inside the bar's range, e.g. 130 becomes 100 and -5 becomes 0;
    /// ProgressText applies the same clamp.
    /// </summary>
    public double ProgressValue => Math.Clamp(_state.ProgressPercent, 0, 100);

    public string ProgressText => $"{Math.Clamp(_state.ProgressPercent, 0, 100)}%";

    /// <summary>
    /// Converts the check time to local time before formatting; yields an empty string when no
    /// check has happened, which hides the line through ShowLastCheckedText.
    /// </summary>
    public string LastCheckedText => _state.CheckedAt.HasValue
        ? "上次检查：" + _state.CheckedAt.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.CurrentCulture)
        : string.Empty;

    public bool ShowLastCheckedText => !string.IsNullOrEmpty(LastCheckedText);

    /// <summary>
    /// Depends on whether a diagnostic reason is present, not on status, so a Stale state with a
    /// reason also shows the info bar, at Warning severity.
    /// </summary>
    public bool ShowInlineInfo => !string.IsNullOrWhiteSpace(_state.DiagnosticReason);

    public InfoBarSeverity InfoSeverity => _state.Status == AppUpdateStatus.Failed
        ? InfoBarSeverity.Error
        : InfoBarSeverity.Warning;

    public string InlineInfoTitle => _state.Status == AppUpdateStatus.Failed
        ? "检查失败原因"
        : "更新服务状态";

    public string InlineInfoMessage => _state.DiagnosticReason ?? string.Empty;

    public bool ShowPrimaryAction => PrimaryCommand is not null;

    /// <summary>
    /// In ReadyToRestart the primary command is RestartCommand, but it is shown through the
    /// separate restart button, so the standard button hides.
    /// </summary>
    public bool ShowStandardPrimaryAction => ShowPrimaryAction &&
                                             _state.Status != AppUpdateStatus.ReadyToRestart;

    public bool ShowRestartAction => _state.Status == AppUpdateStatus.ReadyToRestart;

    public string PrimaryActionText => _state.Status switch
    {
        AppUpdateStatus.NotChecked => "检查更新",
        AppUpdateStatus.Checking => "正在检查更新",
        AppUpdateStatus.UpToDate => "重新检查",
        AppUpdateStatus.Stale => "重新检查",
        AppUpdateStatus.UpdateAvailable => "下载并安装更新",
        AppUpdateStatus.ReadyToRestart => "重启并更新",
        AppUpdateStatus.Failed => "重新检查",
        _ => string.Empty
    };

    /// <summary>
    /// Empty when no primary text exists, e.g. while Downloading, otherwise the visible text with a
    /// button suffix for accessibility.
    /// </summary>
    public string PrimaryAutomationName => string.IsNullOrWhiteSpace(PrimaryActionText)
        ? string.Empty
        : PrimaryActionText + "按钮";

    /// <summary>
    /// Downloading, Installing and NotConfigured yield null, which hides the primary button.
    /// Checking still maps to CheckCommand, but CanCheckForUpdates keeps it disabled while busy.
    /// </summary>
    public ICommand? PrimaryCommand => _state.Status switch
    {
        AppUpdateStatus.NotChecked or AppUpdateStatus.Checking or AppUpdateStatus.UpToDate
            or AppUpdateStatus.Stale or AppUpdateStatus.Failed => CheckCommand,
        AppUpdateStatus.UpdateAvailable => DownloadCommand,
        AppUpdateStatus.ReadyToRestart => RestartCommand,
        _ => null
    };

    public bool ShowSecondaryAction => SecondaryCommand is not null;

    /// <summary>
    /// Only UpdateAvailable has a secondary action, so during Downloading or Installing the whole
    /// row hides.
    /// </summary>
    public bool ShowActionRow => ShowPrimaryAction || ShowSecondaryAction;

    public string SecondaryActionText => _state.Status switch
    {
        AppUpdateStatus.UpdateAvailable => "查看发行说明",
        _ => string.Empty
    };

    public string SecondaryAutomationName => string.IsNullOrWhiteSpace(SecondaryActionText)
        ? string.Empty
        : SecondaryActionText + "按钮";

    public ICommand? SecondaryCommand => _state.Status switch
    {
        AppUpdateStatus.UpdateAvailable => OpenReleaseNotesCommand,
        _ => null
    };

    public string StatusAutomationName => "应用内更新，" + Title + "，" + Message;

    public void Dispose()
    {
        // Makes repeated Dispose calls harmless.
        if (_isDisposed)
            return;

        CancelActiveOperation();
        _coordinator.StateChanged -= AppUpdateCoordinator_StateChanged;
        _isDisposed = true;
    }

    /// <summary>
    /// 取消当前视图模型发起的更新检查或下载。
    /// </summary>
    public void CancelActiveOperation()
    {
        // Does nothing when no operation is active.
        _activeOperationCancellation?.Cancel();
    }

    private async Task CheckForUpdatesAsync()
    {
        // Each run owns its own source, so a later run replacing the shared field does not affect
        // this one's token.
        using var operationCancellation = new CancellationTokenSource();
        _activeOperationCancellation = operationCancellation;
        try
        {
            await _coordinator.CheckForUpdatesAsync(userInitiated: true,
                operationCancellation.Token);
        }
        catch (OperationCanceledException) when (operationCancellation.IsCancellationRequested)
        {
        }
        finally
        {
            // Clears the field only if no newer operation has replaced it, so a finishing run
            // never drops a newer run's source.
            if (ReferenceEquals(_activeOperationCancellation, operationCancellation))
                _activeOperationCancellation = null;
        }
    }

    private async Task DownloadUpdateAsync()
    {
        using var operationCancellation = new CancellationTokenSource();
        _activeOperationCancellation = operationCancellation;
        try
        {
            await _coordinator.DownloadUpdateAsync(operationCancellation.Token);
        }
        catch (OperationCanceledException) when (operationCancellation.IsCancellationRequested)
        {
        }
        finally
        {
            // Same ownership check as in CheckForUpdatesAsync, keeping a concurrent check's source
            // reachable for cancellation.
            if (ReferenceEquals(_activeOperationCancellation, operationCancellation))
                _activeOperationCancellation = null;
        }
    }

    private void RestartAndUpdate()
    {
        _coordinator.ApplyUpdateAndRestart();
    }

    private async Task OpenReleaseNotesAsync()
    {
        // Falls back to the coordinator's default release notes address when the state carries
        // none or only whitespace.
        var url = string.IsNullOrWhiteSpace(_state.ReleaseNotesUrl)
            ? AppUpdateCoordinator.DefaultReleaseNotesUrl
            : _state.ReleaseNotesUrl;

        // An address that does not parse as absolute is silently skipped; the launcher's result is
        // not inspected.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            await Launcher.LaunchUriAsync(uri);
    }

    private bool CanCheckForUpdates()
    {
        // Blocks a check while any operation runs. For NotConfigured, PrimaryCommand is already
        // null, so no button is shown.
        return !IsBusy && _state.Status != AppUpdateStatus.NotConfigured;
    }

    private bool CanDownloadUpdate()
    {
        // Excludes Downloading, so a second download cannot start from this command.
        return _state.Status == AppUpdateStatus.UpdateAvailable;
    }

    private bool CanRestartAndUpdate()
    {
        return _state.Status == AppUpdateStatus.ReadyToRestart;
    }

    private bool CanOpenReleaseNotes()
    {
        // Resolves the address the same way OpenReleaseNotesAsync does, so the button is enabled
        // only when launching can proceed.
        var url = string.IsNullOrWhiteSpace(_state.ReleaseNotesUrl)
            ? AppUpdateCoordinator.DefaultReleaseNotesUrl
            : _state.ReleaseNotesUrl;

        return _state.Status == AppUpdateStatus.UpdateAvailable &&
               Uri.TryCreate(url, UriKind.Absolute, out _);
    }

    private bool IsBusy => _state.Status is AppUpdateStatus.Checking
        or AppUpdateStatus.Downloading
        or AppUpdateStatus.Installing;

    private void AppUpdateCoordinator_StateChanged(object? sender, AppUpdateStateChangedEventArgs e)
    {
        // The coordinator may raise the event on any thread. Bindings and CanExecuteChanged must
        // be raised on the dispatcher's thread, so off-thread calls are queued.
        if (_dispatcherQueue.HasThreadAccess)
        {
            ApplyState(e.State);
            return;
        }

        // If the queue rejects the work, that state update is dropped.
        _ = _dispatcherQueue.TryEnqueue(() => ApplyState(e.State));
    }

    private void ApplyState(AppUpdateState state)
    {
        _state = state;
        // Properties are raised before commands. Both read the new snapshot, which is stored
        // first.
        NotifyAllPropertiesChanged();
        NotifyCommandStatesChanged();
    }

    private void NotifyCommandStatesChanged()
    {
        CheckCommand.NotifyCanExecuteChanged();
        DownloadCommand.NotifyCanExecuteChanged();
        RestartCommand.NotifyCanExecuteChanged();
        OpenReleaseNotesCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Every public computed property reads _state, so each must be raised here; a new property
    /// left out of this list would show stale values after a state change.
    /// </summary>
    private void NotifyAllPropertiesChanged()
    {
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(IconGlyph));
        OnPropertyChanged(nameof(ShowAccentIcon));
        OnPropertyChanged(nameof(ShowSuccessIcon));
        OnPropertyChanged(nameof(ShowWarningIcon));
        OnPropertyChanged(nameof(ShowFailureIcon));
        OnPropertyChanged(nameof(ShowProgressRing));
        OnPropertyChanged(nameof(ShowBusyMessage));
        OnPropertyChanged(nameof(ShowPlainMessage));
        OnPropertyChanged(nameof(ShowProgressBar));
        OnPropertyChanged(nameof(ProgressValue));
        OnPropertyChanged(nameof(ProgressText));
        OnPropertyChanged(nameof(LastCheckedText));
        OnPropertyChanged(nameof(ShowLastCheckedText));
        OnPropertyChanged(nameof(ShowInlineInfo));
        OnPropertyChanged(nameof(InfoSeverity));
        OnPropertyChanged(nameof(InlineInfoTitle));
        OnPropertyChanged(nameof(InlineInfoMessage));
        OnPropertyChanged(nameof(ShowPrimaryAction));
        OnPropertyChanged(nameof(ShowStandardPrimaryAction));
        OnPropertyChanged(nameof(ShowRestartAction));
        OnPropertyChanged(nameof(PrimaryActionText));
        OnPropertyChanged(nameof(PrimaryAutomationName));
        OnPropertyChanged(nameof(PrimaryCommand));
        OnPropertyChanged(nameof(ShowSecondaryAction));
        OnPropertyChanged(nameof(ShowActionRow));
        OnPropertyChanged(nameof(SecondaryActionText));
        OnPropertyChanged(nameof(SecondaryAutomationName));
        OnPropertyChanged(nameof(SecondaryCommand));
        OnPropertyChanged(nameof(StatusAutomationName));
    }
}
