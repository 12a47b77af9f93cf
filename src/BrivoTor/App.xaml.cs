/*
 * Sets up the WinUI application: a rolling JSON log file, handlers for three kinds of unhandled
 * exception, and a dependency-injection container of mostly singleton services. On launch it
 * creates and activates the main window and waits for its XAML root. It then runs a
 * legal-agreement gate that can close the app before anything else starts. Telemetry, notification
 * registration and main-window initialization only run once the gate passes. Startup ends by
 * handling a launch from a notification and, if the setting allows, starting a background update
 * check.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.AppNotifications;
using Serilog;
using Serilog.Events;
using Sentry;
using Sentry.Protocol;
using Velopack;

namespace BrivoTor;

public partial class App : Application
{
    private Window? _window;
    private readonly IServiceProvider _Services;

    /// <summary>
    /// Set once at construction: true when any command-line argument matches the developer-mode
    /// argument, compared without regard to case.
    /// </summary>
    private readonly bool _isDevelopmentMode = Array.Exists(
        Environment.GetCommandLineArgs(),
        argument => string.Equals(argument, AppMetadata.StartDeveloperModeArgument, StringComparison.OrdinalIgnoreCase));

    public App()
    {
        // Velopack handles its install and update hooks here (and ends the process for them)
        // before any window or log file exists; its update manager needs this to have run.
        VelopackApp.Build().Run();

        // If the file logger cannot be configured, the failure goes to the crash log instead.
        // Log.Logger is then replaced by a logger with no sinks, so the Serilog provider
        // registered below still has a logger to wrap.
        try
        {
            ConfigureLocalLogging();
        }
        catch (Exception exception)
        {
            LogStartupFailure(exception);
            Log.Logger = new LoggerConfiguration().CreateLogger();
        }

        InitializeComponent();
        // These handlers are attached before _Services is assigned, so they reach the container
        // through Services?. in case an exception is raised while it is still being built.
        UnhandledException += App_UnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

        // Logging is routed into the static Serilog logger configured above, which must exist
        // before this point because it is captured here; dispose: false leaves its lifetime to
        // Serilog. TelemetryConfiguration.Load() runs eagerly. MainWindow and window persistence
        // are transient, so each resolution builds a new instance, and the one created at launch
        // is kept in _window.
        _Services = new ServiceCollection()
                    .AddLogging(builder => builder
                        .ClearProviders()
                        .SetMinimumLevel(LogLevel.Information)
                        .AddSerilog(Log.Logger, dispose: false))
                    .AddSingleton(new HttpClient())
                    .AddSingleton(TelemetryConfiguration.Load())
                    .AddSingleton<IProviderRequestScheduler>(services => new ProviderRequestScheduler(
                        services.GetRequiredService<IGitHubTokenStore>(),
                        services.GetRequiredService<ILogger<ProviderRequestScheduler>>(),
                        services.GetRequiredService<IDesktopTelemetry>()))
                    .AddSingleton<IFoojayReleaseProvider, FoojayReleaseProvider>()
                    .AddSingleton<IOracleGraalVmProvider, OracleGraalVmProvider>()
                    .AddSingleton<IJavaReleaseService, JavaReleaseService>()
                    .AddSingleton<IJavaUpdateLookupService, JavaUpdateLookupService>()
                    .AddSingleton<IJavaInstallerService, JavaInstallerService>()
                    .AddSingleton<IJavaOperationManager, JavaOperationManager>()
                    .AddSingleton<IInstallationRootValidator, InstallationRootValidator>()
                    .AddSingleton<IJavaInstallationService, JavaInstallationService>()
                    .AddSingleton<IJavaDeletionService, JavaDeletionService>()
                    .AddSingleton<IEnvironmentService, EnvironmentService>()
                    .AddSingleton<IAppConfigService, AppConfigService>()
                    .AddSingleton<IApplicationMaintenanceService, ApplicationMaintenanceService>()
                    .AddSingleton<IUserNotificationService, UserNotificationService>()
                    .AddSingleton<IAppNotificationSender, WindowsAppNotificationSender>()
                    .AddSingleton<IAppUpdateCoordinator, AppUpdateCoordinator>()
                    .AddSingleton<IAppUpdateService, VelopackAppUpdateService>()
                    .AddSingleton<IGitHubTokenValidationService, GitHubTokenValidationService>()
                    .AddSingleton<IGitHubTokenStore, WindowsGitHubTokenStore>()
                    .AddSingleton<IDiagnosticsExporter, DiagnosticsExporter>()
                    .AddSingleton<IDesktopTelemetry, DesktopTelemetry>()
                    .AddSingleton<ITelemetryIdentityStore, TelemetryIdentityStore>()
                    .AddSingleton<IDeviceIdentitySource, WindowsDeviceIdentitySource>()
                    .AddSingleton<ILegalGateService, LegalGateService>()
                    .AddSingleton<ILegalAcceptanceStore, LegalAcceptanceStore>()
                    .AddSingleton<IPrivacyBundleService, PrivacyBundleService>()
                    .AddSingleton<ILicenseBundleService, LicenseBundleService>()
                    .AddSingleton<ISettingsService, SettingsService>()
                    .AddTransient<IWindowPersistenceService, WindowPersistenceService>()
                    .AddSingleton<IAppUpdateDiagnostics, AppUpdateDiagnostics>()
                    .AddTransient<MainWindow>()
                    .BuildServiceProvider();
    }

    public static new App Current
        => (App)Application.Current;

    public IServiceProvider Services
        => _Services;

    public bool IsDevelopmentMode
        => _isDevelopmentMode;

    /// <summary>
    /// Only valid after LaunchAsync assigns _window. Before that the cast yields null, and any
    /// member access throws.
    /// </summary>
    public MainWindow MainWindow
        => (MainWindow)_window!;


    /// <summary>
    /// The failure is written to the crash log before the rethrow, so it is recorded even if the
    /// rethrown exception ends the process.
    /// </summary>
    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        try
        {
            await LaunchAsync();
        }
        catch (Exception exception)
        {
            LogStartupFailure(exception);
            throw;
        }
    }


    private async Task LaunchAsync()
    {
        _window = _Services.GetRequiredService<MainWindow>();
        _window.Activate();
        // The gate dialogs below are shown only after this wait completes.
        await MainWindow.WaitForXamlRootAsync();
        var logger = _Services.GetRequiredService<ILogger<App>>();
        logger.LogInformation(
            "Launch version {Version}; developerMode={DeveloperMode}",
            AppMetadata.Version,
            IsDevelopmentMode);

        var legalGateService = _Services.GetRequiredService<ILegalGateService>();
        LegalGateDecision decision;
        // If evaluation fails, the user sees a failure message naming the evaluation step, the app
        // exits through the license gate, and the return stops the rest of startup.
        try
        {
            decision = await legalGateService.EvaluateAsync();
        }
        catch (Exception exception)
        {
            LogStartupFailure(exception);
            await MainWindow.ShowLicenseFailureAsync(AppLocalization.Instance.Get("Shell_LegalGate_EvaluationStep"));
            MainWindow.ExitFromLicenseGate();
            return;
        }

        // In developer mode a scenario on the command line can make the gate show more, never less.
        decision = DevelopmentLegalGateScenario.ApplyInDevelopmentMode(
            decision, IsDevelopmentMode, Environment.GetCommandLineArgs());

        // If nothing needs acknowledging, AcceptAsync is never called. Otherwise a declined
        // agreement exits. An accepted one is saved in a loop: each save failure is logged and the
        // user chooses to retry (loop again) or exit.
        if (decision.RequiresAnyAcknowledgement)
        {
            bool accepted = await MainWindow.ShowLegalAgreementAsync(decision);
            if (!accepted)
            {
                MainWindow.ExitFromLicenseGate();
                return;
            }

            while (true)
            {
                try
                {
                    await legalGateService.AcceptAsync(decision);
                    break;
                }
                catch (Exception exception)
                {
                    LogStartupFailure(exception);
                    var retry = await MainWindow.ShowLicenseSaveFailureAsync();
                    if (retry)
                        continue;

                    MainWindow.ExitFromLicenseGate();
                    return;
                }
            }
        }

        var telemetry = _Services.GetRequiredService<IDesktopTelemetry>();
        // Activation uses the accepted bundle's revision key and comes before the StartOperation
        // and Capture calls below.
        await telemetry.ActivateAsync(decision.Bundle.RevisionKey);
        TryRegisterNotifications();
        // Disposing the operation ends it when InitializeAsync completes or throws, so the startup
        // span covers window initialization only.
        using (telemetry.StartOperation("app_start", "Desktop startup", isStartup: true))
        {
            await MainWindow.InitializeAsync();
        }

        telemetry.Capture("app.started");
        // Runs after InitializeAsync, so a launch from a notification is handed to an initialized
        // window.
        TryHandleInitialActivation();

        var settings = _Services.GetRequiredService<ISettingsService>();
        // Defaults to checking when the setting is absent. The task is discarded on purpose; the
        // method catches its own exceptions.
        if (settings.Get(SettingsKeys.CheckForAppUpdatesAutomatically, defaultValue: true))
            _ = CheckForAppUpdatesOnStartupAsync();
    }

    /// <summary>
    /// Exception objects that are not Exception are ignored. Flushing blocks for up to two seconds
    /// so the Sentry event can be sent before the process ends.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs args)
    {
        if (args.ExceptionObject is Exception exception)
        {
            LogStartupFailure(exception);
            Services?.GetService<IDesktopTelemetry>()?.CaptureException(exception, "app_domain");
            SentrySdk.FlushAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// SetObserved marks the exception as handled, so the process keeps running and no flush is
    /// needed.
    /// </summary>
    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs args)
    {
        var exception = args.Exception;
        LogStartupFailure(exception);
        Services?.GetService<IDesktopTelemetry>()?.CaptureException(exception, "task_scheduler");
        args.SetObserved();
    }

    /// <summary>
    /// The Data entries make Sentry report the event as unhandled, with
    /// Application.UnhandledException as its mechanism. args.Handled is left unchanged.
    /// </summary>
    private void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs args)
    {
        LogStartupFailure(args.Exception);
        args.Exception.Data[Mechanism.HandledKey] = false;
        args.Exception.Data[Mechanism.MechanismKey] = "Application.UnhandledException";
        Services?.GetService<IDesktopTelemetry>()?.CaptureException(args.Exception, "xaml_application");
        SentrySdk.FlushAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Only acts when this process was started by a notification; other activation kinds are
    /// ignored. A failure here is only logged as a warning and never stops startup.
    /// </summary>
    private void TryHandleInitialActivation()
    {
        try
        {
            var activationArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
            if (activationArgs.Kind == ExtendedActivationKind.AppNotification
                && activationArgs.Data is AppNotificationActivatedEventArgs notificationArgs)
            {
                HandleNotificationActivation(notificationArgs);
            }
        }
        catch (Exception exception)
        {
            _Services.GetRequiredService<ILogger<App>>()
                .LogWarning(exception, "Could not process initial Windows activation arguments.");
        }
    }

    /// <summary>
    /// The handler is subscribed before Register, which the Windows App SDK requires for
    /// invocations to be delivered to it.
    /// </summary>
    private void TryRegisterNotifications()
    {
        try
        {
            AppNotificationManager.Default.NotificationInvoked += AppNotification_NotificationInvoked;
            AppNotificationManager.Default.Register();
        }
        catch (Exception exception)
        {
            _Services.GetRequiredService<ILogger<App>>()
                .LogWarning(exception, "Could not register notification activation handler.");
        }
    }

    /// <summary>
    /// Checks without user initiation and stops unless an update is available. If auto-download is
    /// off, it only notifies, and only when the window is not in the foreground. Otherwise it
    /// downloads and notifies about a restart under the same foreground rule, passing an empty
    /// string when no version is known. Any failure is logged as a warning.
    /// </summary>
    private async Task CheckForAppUpdatesOnStartupAsync()
    {
        try
        {
            var settings = _Services.GetRequiredService<ISettingsService>();
            var updateCoordinator = _Services.GetRequiredService<IAppUpdateCoordinator>();
            var result = await updateCoordinator.CheckForUpdatesAsync(userInitiated: false);
            if (result.Status != Models.AppUpdateStatus.UpdateAvailable)
                return;

            var notificationService = _Services.GetRequiredService<IUserNotificationService>();
            if (!settings.Get(SettingsKeys.DownloadAppUpdatesAutomatically, true))
            {
                if (!MainWindow.IsForegroundWindow)
                    notificationService.TryShow(
                        UserNotificationTrigger.AppUpdateAvailable,
                        UserNotificationFactory.CreateAppUpdateAvailable(result.Message));
                return;
            }

            result = await updateCoordinator.DownloadUpdateAsync();
            if (result.Status == Models.AppUpdateStatus.ReadyToRestart && !MainWindow.IsForegroundWindow)
                notificationService.TryShow(
                    UserNotificationTrigger.AppUpdateReadyToRestart,
                    UserNotificationFactory.CreateAppUpdateReadyToRestart(result.AvailableVersion ?? string.Empty));
        }
        catch (Exception exception)
        {
            _Services.GetRequiredService<ILogger<App>>()
                .LogWarning(exception, "Automatic Pulse check failed.");
        }
    }

    private void AppNotification_NotificationInvoked(
        AppNotificationManager sender,
        AppNotificationActivatedEventArgs args)
        => HandleNotificationActivation(args);

    /// <summary>
    /// A missing action argument falls back to Open; a missing or blank target path becomes null.
    /// The UI work is queued onto the window's dispatcher because notification events can arrive
    /// off the UI thread. The result of TryEnqueue is not checked.
    /// </summary>
    private void HandleNotificationActivation(AppNotificationActivatedEventArgs args)
    {
        var action = args.Arguments.TryGetValue(NotificationActions.Argument, out var value)
            ? value
            : NotificationActions.Open;
        var targetPath = args.Arguments.TryGetValue(NotificationActions.TargetPathArgument, out var target)
            && !string.IsNullOrWhiteSpace(target)
                ? target
                : null;
        MainWindow.DispatcherQueue.TryEnqueue(() =>
        {
            _window?.Activate();
            MainWindow.HandleNotificationActivation(action, targetPath);
        });
    }

    /// <summary>
    /// The logger minimum of Information is the effective floor; the sink's Verbose restriction
    /// does not lower it. Files are named pulse- plus a date and end in .jsonl. A new file starts
    /// each day or at 10 MiB (10 × 1024 × 1024 = 10,485,760 bytes). Up to 31 files are kept, shared
    /// mode lets other processes write to them, and writes are flushed every second.
    /// </summary>
    private static void ConfigureLocalLogging()
    {
        Directory.CreateDirectory(AppDataPaths.LogDirectory);
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .Enrich.WithProperty("Application", "Pulse")
            .Enrich.WithProperty("AppVersion", AppMetadata.Version)
            .Enrich.WithProperty("ProcessArchitecture", RuntimeInformation.ProcessArchitecture.ToString())
            .WriteTo.File(
                new Serilog.Formatting.Compact.RenderedCompactJsonFormatter(),
                Path.Combine(AppDataPaths.LogDirectory, "pulse-.jsonl"),
                restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                rollingInterval: Serilog.RollingInterval.Day,
                rollOnFileSizeLimit: true,
                shared: true,
                flushToDiskInterval: TimeSpan.FromSeconds(1),
                retainedFileCountLimit: 31,
                fileSizeLimitBytes: 10_485_760)
            .CreateLogger();
    }

    /// <summary>
    /// Writes straight to a file without Serilog, so it still works when logger setup failed. Each
    /// entry is an ISO 8601 timestamp, the exception text and a blank line. Every error is
    /// swallowed because callers are exception handlers, where a throw here would hide the original
    /// failure.
    /// </summary>
    private static void LogStartupFailure(Exception exception)
    {
        try
        {
            Directory.CreateDirectory(AppDataPaths.LogDirectory);
            var path = Path.Combine(AppDataPaths.LogDirectory, "startup-crash.log");
            File.AppendAllText(path, $"{DateTimeOffset.Now:O}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}");
        }
        catch
        {
        }
    }
}
