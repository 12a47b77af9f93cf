/*
 * Backs the settings page: the constructor resolves its services from the app's container, loads
 * each stored setting into its control, writes normalized values back and passes the clamped
 * concurrency limits to the operation manager. The installation-location list is driven by folder
 * pickers and the root validator, and changes are saved to the Java manager config before the rows
 * are rebuilt. Callers outside the page use the two reveal methods, which wait on the page-loaded
 * task and a rendered frame, then scroll and queue their completion at low priority. A shared
 * initializing flag keeps control handlers from writing settings while the constructor fills the
 * controls in.
 */
using BrivoTor.Controls;
using BrivoTor.Models;
using BrivoTor.Localization;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.UI.ViewManagement;

namespace BrivoTor.Pages;
public sealed partial class SettingsPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Bounds applied by the clamp helpers to the stored concurrency limits; the sliders show the
    /// clamped values.
    /// </summary>
    private const int MinDownloadSlots = 1, MaxDownloadSlots = 6;
    private const int MinUpdateSlots = 1, MaxUpdateSlots = 4;
    private const string SystemThemeSetting = "System";
    /// <summary>
    /// The white mark is picked only when the page's actual theme is Dark; Light and any other
    /// theme get the regular mark.
    /// </summary>
    private const string GitHubIconAsset = "ms-appx:///Assets/github-mark.svg";
    private const string GitHubIconAssetDark = "ms-appx:///Assets/github-mark-white.svg";
    private const string SystemThemeDisplayName = "Use system setting";

    /// <summary>
    /// Backs LocationList; RebuildLocationRows clears and refills it from _config, so HasLocations
    /// and LocationCountText are read from it.
    /// </summary>
    private readonly ObservableCollection<InstallationRootRow> _locations = [];
    /// <summary>
    /// The reveal methods await this task, and the Loaded and OnNavigatedTo handlers check whether
    /// it has completed to tell a first load from a later visit. RunContinuationsAsynchronously
    /// keeps awaiting code from running inline in whatever call sets the result.
    /// </summary>
    private readonly TaskCompletionSource _pageLoaded = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly ISettingsService _settingsService;
    private readonly IAppConfigService _configService;
    private readonly IInstallationRootValidator _rootValidator;
    private readonly IAppUpdateCoordinator _appUpdateCoordinator;
    private readonly IApplicationMaintenanceService _maintenanceService;
    private readonly IJavaOperationManager _operationManager;
    private readonly IGitHubTokenStore _githubTokenStore;
    private readonly IGitHubTokenValidationService _githubTokenValidationService;
    private readonly IDiagnosticsExporter _diagnosticsExporter;
    private readonly AppUpdateViewModel _appUpdate;
    /// <summary>
    /// Holds the installation roots and active root path that the location handlers read and
    /// change; RemoveLocation_Click saves it to the Java manager config file.
    /// </summary>
    private JavaManagerConfig _config = new();
    /// <summary>
    /// True while the constructor sets control values, so the toggle and theme handlers return
    /// early instead of writing those values straight back to settings.
    /// </summary>
    private bool _isInitializing = true;

    public SettingsPage()
    {
        // Services are resolved before InitializeComponent, so the update view model exists before
        // any markup that binds to AppUpdate is created.
        var services = ((App)Microsoft.UI.Xaml.Application.Current).Services;
        _settingsService = services.GetRequiredService<ISettingsService>();
        _configService = services.GetRequiredService<IAppConfigService>();
        _rootValidator = services.GetRequiredService<IInstallationRootValidator>();
        _appUpdateCoordinator = services.GetRequiredService<IAppUpdateCoordinator>();
        _maintenanceService = services.GetRequiredService<IApplicationMaintenanceService>();
        _operationManager = services.GetRequiredService<IJavaOperationManager>();
        _githubTokenStore = services.GetRequiredService<IGitHubTokenStore>();
        _githubTokenValidationService = services.GetRequiredService<IGitHubTokenValidationService>();
        _diagnosticsExporter = services.GetRequiredService<IDiagnosticsExporter>();
        _appUpdate = new AppUpdateViewModel(_appUpdateCoordinator, DispatcherQueue);
        // Every named control used below, starting with GitHubTokenIcon, exists only after this
        // call, so the loading steps must stay after it.
        InitializeComponent();
        UpdateGitHubTokenIcon();
        ActualThemeChanged += SettingsPage_ActualThemeChanged;
        LocationList.ItemsSource = _locations;

        // Load theme
        var theme = _settingsService.Get(SettingsKeys.Theme, AppTheme.System);
        // The theme is stored as a string; SetThemeMenuSelection checks the matching menu item and
        // sets the button text.
        SetThemeMenuSelection(theme);

        // Load automatic app update setting
        AutomaticAppUpdatesToggle.IsOn = _settingsService.Get(SettingsKeys.CheckForAppUpdatesAutomatically, true);
        // Silent application downloads solely depend on automatic checks remaining enabled.
        AutomaticAppUpdateDownloadsToggle.IsOn = AutomaticAppUpdatesToggle.IsOn && _settingsService.Get(SettingsKeys.DownloadAppUpdatesAutomatically, true);
        // Silent downloads can only be turned on while automatic checks are on.
        AutomaticAppUpdateDownloadsToggle.IsEnabled = AutomaticAppUpdatesToggle.IsOn;
        // Persist normalized silent setting.
        _settingsService.Set(SettingsKeys.DownloadAppUpdatesAutomatically, AutomaticAppUpdateDownloadsToggle.IsOn);

        // Load automatic Java update setting
        AutomaticJavaUpdatesToggle.IsOn = _settingsService.Get(SettingsKeys.CheckForJavaUpdatesAutomatically, true);
        // Defaults when nothing is stored: Java download and update notifications on, notices for
        // found Java updates and app updates off.
        DeleteOldFoldersAfterMigrationToggle.IsOn = _settingsService.Get(SettingsKeys.DeleteOldFoldersAfterMigrationUpdates, true);
        JavaDownloadNotificationsToggle.IsOn = _settingsService.Get(SettingsKeys.NotifyWhenJavaDownloadCompletes, true);
        JavaUpdateNotificationsToggle.IsOn = _settingsService.Get(SettingsKeys.NotifyWhenJavaUpdateCompletes, true);
        JavaUpdatesFoundNotificationsToggle.IsOn = _settingsService.Get(SettingsKeys.NotifyWhenJavaUpdatesFound, false);
        AppUpdateNotificationsToggle.IsOn = _settingsService.Get(SettingsKeys.NotifyWhenAppUpdateAvailable, false);

        // Stored limits are clamped before use, then written back so later readers see the
        // same range: downloads 1 to 6, updates 1 to 4. A stored 10 becomes 6 downloads or 4
        // updates.
        var downloadSlots = ClampDownloadSlots(_settingsService.Get(SettingsKeys.ConcurrentDownloadLimit, 3));
        var updateSlots = ClampUpdateSlots(_settingsService.Get(SettingsKeys.ConcurrentUpdateLimit, 3));
        ConcurrentDownloadsSlider.Value = downloadSlots;
        ConcurrentUpdatesSlider.Value = updateSlots;
        _settingsService.Set(SettingsKeys.ConcurrentDownloadLimit, downloadSlots);
        _settingsService.Set(SettingsKeys.ConcurrentUpdateLimit, updateSlots);
        // The operation manager gets the same clamped limits that were just saved, so running work
        // and the sliders agree.
        _operationManager.UpdateLimits(downloadSlots, updateSlots);
        UpdateConcurrencyValueText();
        RefreshGitHubTokenStatus();

        // Loaded is attached only after initialization, so the first location load happens once
        // the page is in the visual tree.
        _isInitializing = false;
        Loaded += SettingsPage_Loaded;
    }

    public AppUpdateViewModel AppUpdate => _appUpdate;

    /// <summary>
    /// Leaving the page cancels any app update operation the view model is running.
    /// </summary>
    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        AppUpdate.CancelActiveOperation();
        base.OnNavigatedFrom(e);
    }

    // Convenience properties for locations
    public bool HasLocations => _locations.Count > 0;
    /// <summary>
    /// Exactly one location gives the singular text; any other count, zero included, puts the
    /// number directly in front of the plural text, so 3 gives "3" followed by that text.
    /// </summary>
    public string LocationCountText => _locations.Count == 1 ? Localized.SettingsLocations.InstallationLocation : $"{_locations.Count}{Localized.SettingsLocations.InstallationLocations}";
    #region Loading

    /// <summary>
    /// Loaded can fire each time the page enters the tree; once the first load has completed,
    /// reloads are left to OnNavigatedTo so they do not run twice.
    /// </summary>
    private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
    {
        UIReady.AssertUIThread();
        if (_pageLoaded.Task.IsCompleted) return;

        LoadLocationsAsync();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The page is kept between visits: on a later visit the locations are read again, since
        // Home may have changed the active root meanwhile.
        if (_pageLoaded.Task.IsCompleted) LoadLocationsAsync();
    }

    /// <summary>
    /// Scrolls the token expander near the top, focuses it, and then opens it and moves focus into
    /// the token box.
    /// </summary>
    public async Task RevealGitHubTokenSettingAsync()
    {
        // The reveal waits until the page has loaded its locations and token state.
        await _pageLoaded.Task.ConfigureAwait(true);

        UIReady.AssertUIThread();
        try
        {
            // Waiting for a rendered frame makes sure layout has positioned the expander before
            // its offset is measured.
            await WaitForPresentedFrameAsync().ConfigureAwait(true);
            // The expander's top inside the content stack, less a 16-pixel margin and never below
            // zero: a top of 400 scrolls to 384, a top of 10 scrolls to 0.
            var scrollOffset = Math.Max(0, GitHubTokenExpander.TransformToVisual(SettingsContentStack).TransformPoint(new(0, 0)).Y - 16);
            MainSettingsScrollViewer.ChangeView(0, scrollOffset, 1, disableAnimation: true);
            GitHubTokenExpander.Focus(FocusState.Programmatic);
        }
        finally
        {
            // Completion is queued at low priority so it runs after the scroll and focus work
            // already queued, and the finally block signals it even when the reveal throws.
            // Completion opens the expander and moves focus into the token box.
            _ = DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => _ = FocusGitHubTokenAsync());
        }
    }

    /// <summary>
    /// Brings the app update card into view; when presentSettingsFirst is set,
    /// PresentSettingsTopAsync runs first and the card is positioned after it.
    /// </summary>
    public async Task RevealAppUpdateAsync(bool presentSettingsFirst)
    {
        await _pageLoaded.Task.ConfigureAwait(true);

        UIReady.AssertUIThread();
        try
        {
            if (presentSettingsFirst)
            {
                await PresentSettingsTopAsync().ConfigureAwait(true);
            }

            await WaitForPresentedFrameAsync().ConfigureAwait(true);

            // Bringing the card into view without animation lets the queued completion act on its
            // final position.
            AppUpdateCard.StartBringIntoView(new() { AnimationDesired = false });
        }
        finally
        {
            // As in the token reveal, completion is always queued, at low priority, after the
            // bring-into-view call.
            // Completion focuses the restart button when an update waits for it.
            _ = DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => CompleteRevealProactively(AppUpdate.Status == AppUpdateStatus.ReadyToRestart));
        }
    }

    /// <summary>
    /// Returns a task that completes on the next CompositionTarget.Rendering callback, and only
    /// when a frame is rendered.
    /// </summary>
    private Task WaitForPresentedFrameAsync()
    {
        // Continuations run asynchronously, so awaiting code does not resume inside the rendering
        // callback.
        var presented = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // The handler removes itself, so it is declared as null first so the lambda can refer to
        // it; after one frame it no longer runs.
        EventHandler<object>? rendering = null;
        rendering = (_, _) =>
        {
            Microsoft.UI.Xaml.Media.CompositionTarget.Rendering -= rendering;
            presented.TrySetResult(true);
        };
        Microsoft.UI.Xaml.Media.CompositionTarget.Rendering += rendering;

        return presented.Task;
    }
    #endregion
    #region Theme

    private void SettingsPage_ActualThemeChanged(FrameworkElement sender, object args) => UpdateGitHubTokenIcon();

    private void UpdateGitHubTokenIcon()
    {
        var uri = new Uri(ActualTheme == ElementTheme.Dark ? GitHubIconAssetDark : GitHubIconAsset);
        GitHubTokenIcon.Source = new SvgImageSource { UriSource = uri };
    }

    #endregion

    #region Java Cache Directory Methods

    /// <summary>
    /// A cancelled picker returns null and nothing happens; an ineligible folder gets a dialog with
    /// the validator's message, and an eligible one is added.
    /// </summary>
    private async void AddLocation_Click(object sender, RoutedEventArgs e)
    {
        var folder = await FolderPickerHelper.PickAsync(this);
        if (folder == null) return;
        var result = await ValidateFolderAsync(folder.Path); if (!result.IsEligible) { await ShowFolderErrorAsync(result); return; }
        await AddValidatedLocationAsync(folder.Path, result);
    }

    #endregion

    private async void RemoveLocation_Click(object sender, RoutedEventArgs e)
    {
        // The row travels in the button's Tag.
        if (sender is Button { Tag: InstallationRootRow row })
        {
            // When the row is the active root, it is taken off the visible list only, and _config
            // and the saved file stay as they were.
            if (_config.ActiveRootPath.Equals(row.Path, StringComparison.OrdinalIgnoreCase))
            {
                _locations.Remove(row);

                OnPropertyChanged(nameof(HasLocations));
                OnPropertyChanged(nameof(LocationCountText));
                return;
            }

            _locations.Remove(row);

            // The remaining rows set the new root order, which RebuildLocationRows put with the
            // active root first.
            _config.InstallationRoots = _locations.Select(r => r.Root).ToList();

            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            RebuildLocationRows();
        }
    }

    /// <summary>
    /// The validator runs on the thread pool, and the method resumes on the UI thread because of
    /// ConfigureAwait(true). The elevation notice is queued on the dispatcher, while the result
    /// goes back so the caller can decide on the error dialog.
    /// </summary>
    private async Task<InstallationRootValidationResult> ValidateFolderAsync(string path)
    {
        var validation = await Task.Run(() => _rootValidator.ValidateAsync(path)).ConfigureAwait(true);
        DispatcherQueue.TryEnqueue(() =>
            ApplyValidationResult(validation));
        return validation;
    }

    private void ApplyValidationResult(InstallationRootValidationResult validation)
    {
        // An eligible folder can still carry the validator's note that writes there need
        // administrator rights; it goes to the status bar. An ineligible folder's message is
        // shown by the caller's error dialog.
        if (validation.IsEligible && validation.RequiresElevationForWrites) ShowAdvancedStatus(validation.Message, InfoBarSeverity.Informational);
    }

    #region Helper Methods (locations)

    /// <summary>
    /// OrderByDescending on the active-path match puts the active root first, and because the sort
    /// is stable the rest keep their config order: roots A, B, C with B active give B, A, C. A lone
    /// root is never removable.
    /// </summary>
    private void RebuildLocationRows()
    {
        var isMulti = _config.InstallationRoots.Count > 1;
        _locations.Clear();
        foreach (var root in _config.InstallationRoots.OrderByDescending(root => root.Path.Equals(_config.ActiveRootPath, StringComparison.OrdinalIgnoreCase)))
        {
            _locations.Add(new InstallationRootRow(root)
            {
                IsCurrent = root.Path.Equals(_config.ActiveRootPath, StringComparison.OrdinalIgnoreCase),
                IsRemovable = isMulti
            });
        }

        // HasLocations and LocationCountText are computed from the collection, so bindings are
        // told to read them again after a rebuild.
        OnPropertyChanged(nameof(HasLocations));
        OnPropertyChanged(nameof(LocationCountText));
    }

    private async void LoadLocation_Click(object sender, RoutedEventArgs e)
    {
        var folder = await FolderPickerHelper.PickAsync(this);
        if (folder is null) return;
        const int locationLimit = InstallationRootLimits.MaximumLocations;
        // The limit is checked against the rows already listed, before validation, so at the limit
        // even a folder that is already listed is refused.
        if (_locations.Count >= locationLimit) { ShowAdvancedStatus(Localized.SettingsLocations.LocationLimitReachedFormat(locationLimit), InfoBarSeverity.Warning); return; }
        var path = folder.Path;
        // Unlike the add button, this path reports an ineligible folder in the status bar rather
        // than in a dialog.
        var validation = await _rootValidator.ValidateAsync(path); if (!validation.IsEligible) { ShowAdvancedStatus(validation.Message, InfoBarSeverity.Error); return; }
        // A folder not listed yet is added first (saved, rows rebuilt, Home told). Home then makes
        // it the active location, the same way a listed location is switched to.
        if (!_locations.Any(row => row.Path.Equals(path, StringComparison.OrdinalIgnoreCase))) await AddValidatedLocationAsync(path, validation);
        await ((App)Microsoft.UI.Xaml.Application.Current).MainWindow.OpenJavaLocationAsync(path);
        // Only the last path segment is shown, so a path ending in jdks is reported as jdks.
        ShowAdvancedStatus(string.Format(Localized.SettingsLocations.LocationLoadedFormat, Path.GetFileName(path)), InfoBarSeverity.Success);
    }

    private void LocationList_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs e)
    {
        if (e.Item is InstallationRootRow row)
        {
            // Containers are recycled as the list scrolls, so the automation name is set again
            // each time a container gets a new row.
            AutomationProperties.SetName(e.ItemContainer, row.RowAutomationName);
        }
    }

    private void CopyLocationPath_Click(object sender, RoutedEventArgs e)
    {
        // The path string arrives in the sender's Tag; any other sender or tag is ignored.
        if (sender is not FrameworkElement { Tag: string path })
            return;

        var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
        dataPackage.SetText(path);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
    }

    private async void OpenLocationInExplorer_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: InstallationRootRow row })
        {
            // LaunchFolderPathAsync returns false when the folder could not be opened, and the
            // user then gets a dialog.
            if (!await Windows.System.Launcher.LaunchFolderPathAsync(row.Path)) await ShowFolderOpenErrorAsync();
        }
    }
    private async Task ShowFolderOpenErrorAsync()
    {
        // In a desktop WinUI app a ContentDialog needs its XamlRoot set before it can be shown.
        var dialog = new ContentDialog
        {
            Title = Localized.SettingsLocations.FolderOpenFailedTitle,
            Content = Localized.SettingsLocations.FolderOpenFailedBody,
            CloseButtonText = Localized.Common.OK,
            XamlRoot = XamlRoot
        };
        await dialog.ShowAsync();
    }
    private async Task ShowFolderErrorAsync(InstallationRootValidationResult validation)
    {
        var dialog = new ContentDialog
        {
            Title = Localized.SettingsLocations.FolderErrorTitle,
            Content = validation.Message,
            CloseButtonText = Localized.Common.OK,
            XamlRoot = XamlRoot
        };

        await dialog.ShowAsync();
    }
    private void ThemeMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The Tag carries the theme string, which is stored and applied to the main window along
        // with the menu state.
        if (!_isInitializing && sender is RadioMenuFlyoutItem { Tag: string theme })
        {
            SetThemeMenuSelection(theme);

            _settingsService.Set(SettingsKeys.Theme, theme);
            ((App)Microsoft.UI.Xaml.Application.Current).MainWindow.ApplyTheme(theme);
        }
    }

    private void ThemeMenuButton_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is DropDownButton { Flyout: MenuFlyout flyout } button)
        {
            // Keeps the flyout as wide as the button whenever the button is resized.
            MenuFlyoutLayout.MatchTargetWidth(flyout, button);
        }
    }

    /// <summary>
    /// A value other than Light or Dark shows the system display name, yet no item is checked
    /// unless the value equals AppTheme.System exactly, so an unknown stored string leaves all
    /// three unchecked.
    /// </summary>
    private void SetThemeMenuSelection(string theme)
    {
        SystemThemeMenuItem.IsChecked = theme == AppTheme.System;
        LightThemeMenuItem.IsChecked = theme == AppTheme.Light;
        DarkThemeMenuItem.IsChecked = theme == AppTheme.Dark;
        ThemeMenuButton.Content = theme switch
        {
            var value when value == AppTheme.Light => AppTheme.Light,
            var value when value == AppTheme.Dark => AppTheme.Dark,
            _ => SystemThemeDisplayName
        };
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Turning checks off also disables and switches off the download toggle, and turning them back
    /// on re-enables it but leaves it off. Only the check setting is written here; the download
    /// setting is written by the download toggle's own handler.
    /// </summary>
    private void AutomaticAppUpdatesToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isInitializing) return;
        _settingsService.Set(SettingsKeys.CheckForAppUpdatesAutomatically, AutomaticAppUpdatesToggle.IsOn);
        AutomaticAppUpdateDownloadsToggle.IsEnabled = AutomaticAppUpdatesToggle.IsOn;
        if (!AutomaticAppUpdatesToggle.IsOn) AutomaticAppUpdateDownloadsToggle.IsOn = false;
    }

    private void AutomaticAppUpdateDownloadsToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isInitializing) return;
        // Storing the AND means the download flag can never be saved as on while automatic checks
        // are off.
        _settingsService.Set(SettingsKeys.DownloadAppUpdatesAutomatically, AutomaticAppUpdateDownloadsToggle.IsOn && AutomaticAppUpdatesToggle.IsOn);
    }

    private void AutomaticJavaUpdatesToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isInitializing) return;
        _settingsService.Set(SettingsKeys.CheckForJavaUpdatesAutomatically, AutomaticJavaUpdatesToggle.IsOn);
    }

    private void DeleteOldFoldersAfterMigrationToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isInitializing) return;
        _settingsService.Set(SettingsKeys.DeleteOldFoldersAfterMigrationUpdates, DeleteOldFoldersAfterMigrationToggle.IsOn);
    }
    /// <summary>
    /// Reading HasToken can throw GitHubTokenStoreException. In that case the test and remove
    /// buttons are disabled, remove is hidden and an error is shown. A saved token is only reported
    /// as unverified here, since no validation runs.
    /// </summary>
    private void RefreshGitHubTokenStatus()
    {
        try
        {
            var hasToken = _githubTokenStore.HasToken;
            ApplyGitHubTokenPresence(hasToken);
            if (hasToken)
            {
                SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
                SetGitHubTokenStatus(Localized.SettingsGitHubToken.TokenSavedAndUnverified, InfoBarSeverity.Informational);
            }
            else
            {
                SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.None);
                GitHubTokenStatusInfoBar.IsOpen = false;
            }
        }
        catch (Exception exception) when (exception is GitHubTokenStoreException) { GitHubTokenTestButton.IsEnabled = GitHubTokenRemoveButton.IsEnabled = false; GitHubTokenRemoveButton.Visibility = Visibility.Collapsed; SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown); SetGitHubTokenStatus(Localized.SettingsGitHubToken.TokenStoreUnavailable, InfoBarSeverity.Error); }
    }
    #endregion
}
