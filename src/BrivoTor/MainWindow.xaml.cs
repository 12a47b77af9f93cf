using System.Runtime.InteropServices;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Pages;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.AppLifecycle;
using WinRT.Interop;

namespace BrivoTor;

/// <summary>
/// The app's one window. App shows the legal-gate dialogs on it first; then it shows onboarding
/// until a Java location is set up, and after that the shell: Home and Settings in one Frame.
/// </summary>
public sealed partial class MainWindow : Window
{
    private readonly ISettingsService _settingsService;
    private readonly IAppConfigService _configService;
    private readonly IJavaOperationManager _operationManager;
    private readonly IDesktopTelemetry _telemetry;
    private readonly IWindowPersistenceService _windowPersistence;
    private readonly ILogger<MainWindow> _logger;
    private readonly nint _windowHandle;
    private readonly TaskCompletionSource _contentLoaded = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// A notification click that arrives before the shell shows (during the legal gate or
    /// onboarding) is kept here, the latest one winning, and handled when the shell shows.
    /// </summary>
    private (string Action, string? TargetPath)? _pendingNotificationActivation;
    private HomePage? _homePage;
    private bool _isShellShown;
    private bool _isClosing;
    private bool _canClose;

    public MainWindow()
    {
        InitializeComponent();

        var services = ((App)Application.Current).Services;
        _settingsService = services.GetRequiredService<ISettingsService>();
        _configService = services.GetRequiredService<IAppConfigService>();
        _operationManager = services.GetRequiredService<IJavaOperationManager>();
        _telemetry = services.GetRequiredService<IDesktopTelemetry>();
        _windowPersistence = services.GetRequiredService<IWindowPersistenceService>();
        _logger = services.GetRequiredService<ILogger<MainWindow>>();

        _windowHandle = WindowNative.GetWindowHandle(this);
        ShellRoot.Loaded += (_, _) => _contentLoaded.TrySetResult();
        AppWindow.Closing += AppWindow_Closing;
        _windowPersistence.RestoreAndTrack(this);
    }

    /// <summary>
    /// True while this window is the foreground window; notifications are sent only when it is not.
    /// </summary>
    public bool IsForegroundWindow => GetForegroundWindow() == _windowHandle;

    /// <summary>
    /// Completes once the window content has loaded, so dialogs have a XAML root to attach to.
    /// </summary>
    public Task WaitForXamlRootAsync()
        => ShellRoot.XamlRoot is not null && ShellRoot.IsLoaded ? Task.CompletedTask : _contentLoaded.Task;

    public async Task ShowLicenseFailureAsync(string failedStep)
    {
        var dialog = CreateDialog(
            AppLocalization.Instance.Get("Shell_LicenseFailure_Title"),
            AppLocalization.Instance.Format("Shell_LicenseFailure_MessageFormat", failedStep));
        dialog.CloseButtonText = AppLocalization.Instance.Get("Shell_Exit");
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Shows the documents the decision asks for; true only when the user ticked the
    /// acknowledgement and chose Accept. Closing the dialog any other way returns false.
    /// </summary>
    public async Task<bool> ShowLegalAgreementAsync(LegalGateDecision decision)
    {
        var content = new LegalAcknowledgementContent(decision);
        var dialog = CreateDialog(
            AppLocalization.Instance.Get(decision.EntryPoint == LegalGateEntryPoint.NewInstallation
                ? "Shell_LegalAgreement_NewInstallationTitle"
                : "Shell_LegalAgreement_DocumentUpdateTitle"),
            content);
        dialog.PrimaryButtonText = AppLocalization.Instance.Get("Shell_LegalAgreement_Accept");
        dialog.CloseButtonText = AppLocalization.Instance.Get("Shell_Exit");
        dialog.DefaultButton = ContentDialogButton.Primary;
        dialog.IsPrimaryButtonEnabled = content.IsComplete;
        content.AcknowledgementChanged += (_, _) => dialog.IsPrimaryButtonEnabled = content.IsComplete;
        dialog.Closing += (_, _) => content.CloseDocumentFlyout();

        var xamlRoot = ShellRoot.XamlRoot;
        void UpdateAvailableHeight(XamlRoot root, XamlRootChangedEventArgs args) => content.UpdateAvailableHeight(root.Size.Height);
        content.UpdateAvailableHeight(xamlRoot.Size.Height);
        xamlRoot.Changed += UpdateAvailableHeight;
        try
        {
            return await dialog.ShowAsync() == ContentDialogResult.Primary && content.IsComplete;
        }
        finally
        {
            xamlRoot.Changed -= UpdateAvailableHeight;
        }
    }

    /// <summary>
    /// True when the user chose to retry saving the acceptance, false to exit.
    /// </summary>
    public async Task<bool> ShowLicenseSaveFailureAsync()
    {
        var dialog = CreateDialog(
            AppLocalization.Instance.Get("Shell_LicenseSaveFailure_Title"),
            AppLocalization.Instance.Get("Shell_LicenseSaveFailure_Message"));
        dialog.PrimaryButtonText = AppLocalization.Instance.Get("Shell_Retry");
        dialog.CloseButtonText = AppLocalization.Instance.Get("Shell_Exit");
        dialog.DefaultButton = ContentDialogButton.Primary;
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Ends the app from the legal gate. Nothing has started yet (no telemetry, no operations),
    /// so the close sequence is skipped.
    /// </summary>
    public void ExitFromLicenseGate()
    {
        _canClose = true;
        Application.Current.Exit();
    }

    /// <summary>
    /// Runs after the legal gate: applies the saved theme, then shows onboarding or Home.
    /// </summary>
    public async Task InitializeAsync()
    {
        ApplyTheme(_settingsService.Get(SettingsKeys.Theme, AppTheme.System));
        if (await NeedsOnboardingAsync())
        {
            ContentFrame.Navigate(typeof(OnboardingPage));
            return;
        }

        ShowShell();
    }

    /// <summary>
    /// Called by onboarding once it has saved the configuration.
    /// </summary>
    public void ShowHome()
    {
        _settingsService.Set(SettingsKeys.HasCompletedOnboarding, true);
        ShowShell();
    }

    public void ApplyTheme(string theme)
    {
        ShellRoot.RequestedTheme = theme switch
        {
            AppTheme.Light => ElementTheme.Light,
            AppTheme.Dark => ElementTheme.Dark,
            _ => ElementTheme.Default
        };
        AppWindow.TitleBar.PreferredTheme = theme switch
        {
            AppTheme.Light => TitleBarTheme.Light,
            AppTheme.Dark => TitleBarTheme.Dark,
            _ => TitleBarTheme.UseDefaultAppMode
        };
    }

    /// <summary>
    /// Routes a notification click by its NotificationActions id; an unknown id opens Home.
    /// </summary>
    public async void HandleNotificationActivation(string action, string? targetPath)
    {
        if (!_isShellShown)
        {
            _pendingNotificationActivation = (action, targetPath);
            return;
        }

        try
        {
            switch (action)
            {
                case NotificationActions.ShowSettings:
                    Navigate(typeof(SettingsPage), forward: true);
                    break;
                case NotificationActions.ShowAppUpdateRestart:
                    if (Navigate(typeof(SettingsPage), forward: true) is SettingsPage settingsPage)
                        await settingsPage.RevealAppUpdateAsync(presentSettingsFirst: true);
                    break;
                default:
                    if (Navigate(typeof(HomePage), forward: false) is HomePage homePage && targetPath is not null)
                        homePage.RevealInstallation(targetPath);
                    break;
            }
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Notification action {Action} could not be shown.", action);
        }
    }

    /// <summary>
    /// Settings added or removed a Java location; the cached Home page reloads its list.
    /// </summary>
    public void NotifyJavaLocationsChanged()
    {
        if (_homePage is not null)
            _ = _homePage.RefreshAsync(showLoadingState: true);
    }

    public async Task<bool> OpenJavaLocationAsync(string path)
        => Navigate(typeof(HomePage), forward: false) is HomePage homePage
            && await homePage.OpenLocationAsync(path);

    public Task NavigateWithShellSelectionAsync(Type pageType, bool forward)
    {
        Navigate(pageType, forward);
        return Task.CompletedTask;
    }

    public async Task ShowGitHubTokenSettingsAsync()
    {
        if (Navigate(typeof(SettingsPage), forward: true) is SettingsPage settingsPage)
            await settingsPage.RevealGitHubTokenSettingAsync();
    }

    /// <summary>
    /// Stops running work, resets the app data and starts the app again. A failed reset throws to
    /// the caller; declining to stop running operations leaves everything as it was.
    /// </summary>
    public async Task ResetAndRestartAsync(IApplicationMaintenanceService maintenance)
    {
        if (_operationManager.HasPendingOperations
            && !await ConfirmStopOperationsAsync(AppLocalization.Instance.Get("Shell_PendingOperations_ResetMessage")))
            return;

        await _operationManager.ShutdownAsync();
        await maintenance.ResetAsync();
        _telemetry.MarkSessionCleanlyClosed();
        await _telemetry.ShutdownAsync();
        // Disposed without saving, so the reset settings get no window bounds written back.
        _windowPersistence.Dispose();
        _canClose = true;
        // Restart returns only when it failed; the data is reset already, so the app ends.
        var failure = AppInstance.Restart(string.Empty);
        _logger.LogError("The app could not restart after the reset: {Reason}", failure);
        Application.Current.Exit();
    }

    private async Task<bool> NeedsOnboardingAsync()
    {
        if (!_settingsService.Get(SettingsKeys.HasCompletedOnboarding, false))
            return true;

        try
        {
            var config = await _configService.LoadAsync(AppConfigFiles.JavaManager, new JavaManagerConfig());
            return config.InstallationRoots.Count == 0;
        }
        catch (Exception exception)
        {
            // An unreadable configuration is set up again through onboarding.
            _logger.LogWarning(exception, "The Java location configuration could not be read.");
            return true;
        }
    }

    private void ShowShell()
    {
        _isShellShown = true;
        ShellNavigation.IsPaneVisible = true;
        Navigate(typeof(HomePage), forward: false);
        if (_pendingNotificationActivation is { } pending)
        {
            _pendingNotificationActivation = null;
            HandleNotificationActivation(pending.Action, pending.TargetPath);
        }
    }

    /// <summary>
    /// Shows the page (the pages are cached, so Home and Settings keep their state) and selects
    /// its navigation item; the selection change then finds the page already shown.
    /// </summary>
    private Page? Navigate(Type pageType, bool forward)
    {
        if (ContentFrame.CurrentSourcePageType != pageType)
        {
            ContentFrame.Navigate(pageType, null, new SlideNavigationTransitionInfo
            {
                Effect = forward ? SlideNavigationTransitionEffect.FromRight : SlideNavigationTransitionEffect.FromLeft
            });
        }

        ShellNavigation.SelectedItem = pageType == typeof(SettingsPage)
            ? ShellNavigation.SettingsItem
            : HomeNavigationItem;
        return ContentFrame.Content as Page;
    }

    private void ShellNavigation_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (!_isShellShown)
            return;

        var pageType = args.IsSettingsSelected ? typeof(SettingsPage) : typeof(HomePage);
        if (ContentFrame.CurrentSourcePageType != pageType)
            ContentFrame.Navigate(pageType, null, args.RecommendedNavigationTransitionInfo);
    }

    private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
    {
        if (e.Content is HomePage homePage)
            _homePage = homePage;
    }

    /// <summary>
    /// The first close request is held while running operations stop and the telemetry session
    /// ends cleanly; the window then closes itself.
    /// </summary>
    private async void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_canClose)
            return;

        args.Cancel = true;
        if (_isClosing)
            return;

        _isClosing = true;
        try
        {
            if (_operationManager.HasPendingOperations
                && !await ConfirmStopOperationsAsync(AppLocalization.Instance.Get("Shell_PendingOperations_CloseMessage")))
                return;

            await _operationManager.ShutdownAsync();
            _telemetry.MarkSessionCleanlyClosed();
            await _telemetry.ShutdownAsync();
            _windowPersistence.Save();
            _windowPersistence.Dispose();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "The app did not shut down cleanly.");
        }
        finally
        {
            _isClosing = false;
        }

        _canClose = true;
        Close();
    }

    private async Task<bool> ConfirmStopOperationsAsync(string message)
    {
        var dialog = CreateDialog(AppLocalization.Instance.Get("Shell_PendingOperations_Title"), message);
        dialog.PrimaryButtonText = AppLocalization.Instance.Get("Shell_PendingOperations_Confirm");
        dialog.CloseButtonText = AppLocalization.Instance.Get("Shell_Cancel");
        dialog.DefaultButton = ContentDialogButton.Close;
        try
        {
            return await dialog.ShowAsync() == ContentDialogResult.Primary;
        }
        catch (Exception exception)
        {
            // Another dialog is open; the running operations are left alone.
            _logger.LogWarning(exception, "Could not ask whether to stop running operations.");
            return false;
        }
    }

    private ContentDialog CreateDialog(string title, object content) => new()
    {
        XamlRoot = ShellRoot.XamlRoot,
        RequestedTheme = ShellRoot.ActualTheme,
        Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
        Title = title,
        Content = content
    };

    [LibraryImport("user32.dll")]
    private static partial nint GetForegroundWindow();
}
