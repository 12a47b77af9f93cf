/*
 * Backs the settings page's GitHub token section, notification toggles, concurrency sliders,
 * logs-folder button and full app reset, turning control events into calls on the token store,
 * settings service, operation manager and main window. Token handlers share
 * ApplyGitHubTokenPresence, SetGitHubTokenValidationVisual and SetGitHubTokenStatus, so buttons,
 * icons, help text and the info bar change together. Toggle and slider handlers do nothing while
 * _isInitializing is set, so loading stored values into the controls is not written straight back.
 * The reset handler checks IsLoaded after each await, because the page may have been unloaded
 * while it waited.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Serilog;
using Windows.System;

namespace BrivoTor.Pages;

public sealed partial class SettingsPage : Page, INotifyPropertyChanged
{
    private static readonly TimeSpan InitialSettingsPresentationDelay = TimeSpan.FromMilliseconds(150d);
    private const string TokenCreationUrl = "https://github.com/settings/tokens/new?description=BrivoTor";

    /// <summary>
    /// The password box never shows the stored token, so the placeholder is what tells the user one
    /// is saved; Test and Remove are only usable, and Remove only shown, when a token exists.
    /// </summary>
    private void ApplyGitHubTokenPresence(bool hasToken)
    {
        GitHubTokenPasswordBox.PlaceholderText = hasToken
            ? LocalizedStrings.GitHubTokenSavedPlaceholder
            : LocalizedStrings.GitHubTokenPlaceholder;
        GitHubTokenTestButton.IsEnabled = hasToken;
        GitHubTokenRemoveButton.IsEnabled = hasToken;
        GitHubTokenRemoveButton.Visibility = hasToken ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// At most one of the three icons is visible; None hides all of them. The same state goes into
    /// the password box's automation help text so screen readers can announce it; None and any
    /// other value fall to the no-status text.
    /// </summary>
    private void SetGitHubTokenValidationVisual(GitHubTokenValidationVisual visual)
    {
        GitHubTokenValidIcon.Visibility = visual == GitHubTokenValidationVisual.Valid
            ? Visibility.Visible
            : Visibility.Collapsed;
        GitHubTokenInvalidIcon.Visibility = visual == GitHubTokenValidationVisual.Invalid
            ? Visibility.Visible
            : Visibility.Collapsed;
        GitHubTokenUnknownIcon.Visibility = visual == GitHubTokenValidationVisual.Unknown
            ? Visibility.Visible
            : Visibility.Collapsed;
        var accessibility = visual switch
        {
            GitHubTokenValidationVisual.Valid => LocalizedStrings.GitHubTokenValid,
            GitHubTokenValidationVisual.Invalid => LocalizedStrings.GitHubTokenInvalid,
            GitHubTokenValidationVisual.Unknown => LocalizedStrings.GitHubTokenUnknown,
            _ => LocalizedStrings.GitHubTokenNoStatus,
        };
        AutomationProperties.SetHelpText(GitHubTokenPasswordBox, accessibility);
    }

    private void SetGitHubTokenStatus(string message, InfoBarSeverity severity)
    {
        GitHubTokenStatusInfoBar.Message = message;
        GitHubTokenStatusInfoBar.Severity = severity;
        GitHubTokenStatusInfoBar.IsOpen = true;
    }

    /// <summary>
    /// If RemoveToken throws a GitHubTokenStoreException, the password box, buttons and icons are
    /// left unchanged and only the error status is shown.
    /// </summary>
    private void RemoveGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The store is updated first, so the UI is cleared only once removal has succeeded.
            _githubTokenStore.RemoveToken();
            GitHubTokenPasswordBox.Password = string.Empty;
            ApplyGitHubTokenPresence(false);
            SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.None);
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenRemoved, InfoBarSeverity.Informational);
        }
        catch (GitHubTokenStoreException)
        {
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenRemoveFailed, InfoBarSeverity.Error);
        }
    }

    /// <summary>
    /// Opens the token creation page in the default browser; the user creates the token there and
    /// pastes it back into the password box.
    /// </summary>
    private async void CreateGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // A launch that returns false gets the same warning as one that throws.
            if (!await Launcher.LaunchUriAsync(new Uri(TokenCreationUrl)))
            {
                SetGitHubTokenStatus(LocalizedStrings.GitHubTokenCreationLaunchFailed,
                    InfoBarSeverity.Warning);
            }
        }
        catch (Exception exception)
        {
            // Any exception, not just store errors, is caught here, because an async void handler
            // has no caller to receive it.
            Log.Warning(exception, "GitHub token creation URL launch failed");
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenCreationLaunchFailed,
                InfoBarSeverity.Warning);
        }
    }

    /// <summary>
    /// On a store failure only Test and Remove are disabled; the placeholder and Remove's
    /// visibility keep their previous state.
    /// </summary>
    private void RefreshGitHubTokenButtons()
    {
        try
        {
            var hasToken = _githubTokenStore.HasToken;
            ApplyGitHubTokenPresence(hasToken);
        }
        catch (GitHubTokenStoreException)
        {
            GitHubTokenTestButton.IsEnabled = false;
            GitHubTokenRemoveButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Writes all four keys whichever toggle fired, so every stored value matches its toggle's
    /// current IsOn.
    /// </summary>
    private void NotificationToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isInitializing)
        {
            return;
        }

        _settingsService.Set(SettingsKeys.NotifyWhenJavaDownloadCompletes,
            JavaDownloadNotificationsToggle.IsOn);
        _settingsService.Set(SettingsKeys.NotifyWhenJavaUpdateCompletes,
            JavaUpdateNotificationsToggle.IsOn);
        _settingsService.Set(SettingsKeys.NotifyWhenJavaUpdatesFound,
            JavaUpdatesFoundNotificationsToggle.IsOn);
        _settingsService.Set(SettingsKeys.NotifyWhenAppUpdateAvailable,
            AppUpdateNotificationsToggle.IsOn);
    }

    private void ConcurrencySlider_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        // Only persist and apply the value once initialization has finished.
        if (_isInitializing)
        {
            return;
        }

        // Both sliders are read and saved together, so moving either one also rewrites the other's
        // stored value and the operation manager gets both limits at once.
        var downloadSlots = ReadDownloadSlots();
        var updateSlots = ReadUpdateSlots();
        UpdateConcurrencyValueText();
        _settingsService.Set(SettingsKeys.ConcurrentDownloadLimit, downloadSlots);
        _settingsService.Set(SettingsKeys.ConcurrentUpdateLimit, updateSlots);
        _operationManager.UpdateLimits(downloadSlots, updateSlots);
    }

    /// <summary>
    /// Math.Round uses banker's rounding by default, so a value of 2.5 becomes 2 and 3.5 becomes 4
    /// before clamping.
    /// </summary>
    private int ReadDownloadSlots()
    {
        return ClampDownloadSlots((int)Math.Round(ConcurrentDownloadsSlider.Value));
    }

    private int ReadUpdateSlots()
    {
        return ClampUpdateSlots((int)Math.Round(ConcurrentUpdatesSlider.Value));
    }

    private void UpdateConcurrencyValueText()
    {
        ConcurrentDownloadsValueText.Text = ReadDownloadSlots().ToString();
        ConcurrentUpdatesValueText.Text = ReadUpdateSlots().ToString();
    }

    /// <summary>
    /// Keeps the slot count within MinDownloadSlots..MaxDownloadSlots even if the slider value
    /// falls outside that range; a value below the minimum becomes the minimum.
    /// </summary>
    private static int ClampDownloadSlots(int value)
    {
        return Math.Clamp(value, MinDownloadSlots, MaxDownloadSlots);
    }

    private static int ClampUpdateSlots(int value)
    {
        return Math.Clamp(value, MinUpdateSlots, MaxUpdateSlots);
    }

    private async void OpenLogsFolder_Click(object sender, RoutedEventArgs e)
    {
        // The folder the app's log sink writes to.
        var logsFolder = AppDataPaths.LogDirectory;

        // CreateDirectory also creates any missing parent folders, so the launch below always
        // points at an existing folder.
        if (!Directory.Exists(logsFolder))
        {
            Directory.CreateDirectory(logsFolder);
        }

        // Open logs folder in Explorer
        await Launcher.LaunchUriAsync(new Uri($"file:///{logsFolder}"));
    }

    private async void ResetSettings_Click(object sender, RoutedEventArgs e)
    {
        // Ignores clicks that arrive after the page has unloaded.
        if (!IsLoaded)
        {
            return;
        }

        // The reset button stays disabled and the info bar cannot be closed until the finally
        // block restores both.
        SetAdvancedResetBusy(true);
        AdvancedStatusInfoBar.IsClosable = false;

        // WaitAsync with this token gives up waiting after 35 seconds and throws
        // OperationCanceledException; the token bounds only this wait and is not passed to the
        // reset itself.
        var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(35));
        try
        {
            // MainWindow stops pending operations, resets the stored data and restarts the app.
            await ((App)Application.Current).MainWindow.ResetAndRestartAsync(_maintenanceService)
                .WaitAsync(cancellationSource.Token);

            // The page may have been unloaded during the reset, so its controls are touched only
            // if it is still loaded.
            if (!IsLoaded)
            {
                return;
            }

            // Reloads the token section so it reflects the stored data after the reset.
            RefreshGitHubTokenStatus();
            Log.Information("Application data reset");
            AdvancedStatusInfoBar.Message = LocalizedStrings.ActionResetSuccess;
            AdvancedStatusInfoBar.Severity = InfoBarSeverity.Success;
            AdvancedStatusInfoBar.IsOpen = true;
        }
        catch (OperationCanceledException)
        {
            // The timeout lands here and is shown as a cancellation, not logged as an error.
            if (!IsLoaded)
            {
                return;
            }

            ShowAdvancedError(LocalizedStrings.CancelledGeneric);
        }
        catch (Exception exception)
        {
            if (!IsLoaded)
            {
                return;
            }

            // Only errors other than the timeout are logged here, as unexpected.
            Log.Error(exception, "Application data reset encountered an unexpected error");
            ShowAdvancedError(LocalizedStrings.ActionResetError);
        }
        finally
        {
            // Disposes the timer source on every path, including the early returns above.
            cancellationSource.Dispose();
            // Controls are re-enabled only on a loaded page; an unloaded page is left as is.
            if (IsLoaded)
            {
                AdvancedStatusInfoBar.IsClosable = true;
                SetAdvancedResetBusy(false);
            }
        }
    }

    private void ShowAdvancedError(string message)
    {
        AdvancedStatusInfoBar.Message = message;
        AdvancedStatusInfoBar.Severity = InfoBarSeverity.Error;
        AdvancedStatusInfoBar.IsOpen = true;
    }

    private void ShowAdvancedStatus(string message, InfoBarSeverity severity)
    {
        AdvancedStatusInfoBar.Message = message;
        AdvancedStatusInfoBar.Severity = severity;
        AdvancedStatusInfoBar.IsOpen = true;
    }

    private void SetAdvancedResetBusy(bool busy)
    {
        ResetAppButton.IsEnabled = !busy;
    }

    /// <summary>
    /// Public and static so the page's bindings can use them as converter functions.
    /// </summary>
    public static Visibility BoolToVisibility(bool value)
    {
        return value ? Visibility.Visible : Visibility.Collapsed;
    }

    public static Visibility InvertBoolToVisibility(bool value)
    {
        return value ? Visibility.Collapsed : Visibility.Visible;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters can call this with no
    /// argument.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
