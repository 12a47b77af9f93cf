using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BrivoTor.Services;
using BrivoTor.Utilities;
using BrivoTor.ViewModels;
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

    private void ApplyGitHubTokenPresence(bool hasToken)
    {
        GitHubTokenPasswordBox.PlaceholderText = hasToken
            ? LocalizedStrings.GitHubTokenSavedPlaceholder
            : LocalizedStrings.GitHubTokenPlaceholder;
        GitHubTokenTestButton.IsEnabled = hasToken;
        GitHubTokenRemoveButton.IsEnabled = hasToken;
        // Remove is collapsed as well as disabled when there is no token; test stays visible but
        // disabled.
        GitHubTokenRemoveButton.Visibility = hasToken ? Visibility.Visible : Visibility.Collapsed;
    }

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
        // The help text gives screen readers the status the icons show only visually.
        AutomationProperties.SetHelpText(GitHubTokenPasswordBox, accessibility);
    }

    private void SetGitHubTokenStatus(string message, InfoBarSeverity severity)
    {
        GitHubTokenStatusInfoBar.Message = message;
        GitHubTokenStatusInfoBar.Severity = severity;
        GitHubTokenStatusInfoBar.IsOpen = true;
    }

    private async void SaveGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            _githubTokenStore.SaveToken(GitHubTokenPasswordBox.Password);
            // The box is cleared so the saved secret stays out of the control; the placeholder
            // then signals that a token is stored.
            GitHubTokenPasswordBox.Password = string.Empty;
            ApplyGitHubTokenPresence(true);
            // A newly saved token has not been tested yet, so any earlier result is cleared.
            SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.None);
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenSaved, InfoBarSeverity.Success);
        }
        catch (GitHubTokenException exception) when (exception.Kind == GitHubTokenErrorKind.InvalidInput)
        {
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenFormatInvalid, InfoBarSeverity.Warning);
        }
        catch (GitHubTokenStoreException)
        {
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenSaveFailed, InfoBarSeverity.Error);
        }
    }

    private async void TestGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        // Test is disabled and the status bar made non-closable for the whole run so a second test
        // cannot overlap; the finally block restores both.
        GitHubTokenTestButton.IsEnabled = false;
        GitHubTokenStatusInfoBar.IsClosable = false;
        // The test is capped at 20 seconds; when that expires it surfaces as TaskCanceledException
        // and is shown as a network interruption.
        var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        try
        {
            var validator = App.ServiceProvider.GetRequiredService<GitHubTokenConnectionValidator>();
            SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.None);
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenTesting, InfoBarSeverity.Informational);
            var result = await validator.ValidateAsync(cancellationSource.Token);
            // The validation await can outlast the page, so no control is touched once
            // IsConnectedPage is false.
            if (!IsConnectedPage)
            {
                return;
            }

            // Only an Invalid result shows the invalid icon; missing repository access, network
            // failure and unknown results all show the unknown icon.
            var (message, severity, visual) = result.Status switch
            {
                GitHubTokenValidationStatus.Success =>
                    (LocalizedStrings.GitHubTokenValid, InfoBarSeverity.Success,
                        GitHubTokenValidationVisual.Valid),
                GitHubTokenValidationStatus.Invalid =>
                    (LocalizedStrings.GitHubTokenInvalid, InfoBarSeverity.Warning,
                        GitHubTokenValidationVisual.Invalid),
                GitHubTokenValidationStatus.MissingRepositoryAccess =>
                    (LocalizedStrings.GitHubTokenMissingRepositoryAccess, InfoBarSeverity.Warning,
                        GitHubTokenValidationVisual.Unknown),
                GitHubTokenValidationStatus.Network =>
                    (LocalizedStrings.GitHubTokenNetworkInterrupted, InfoBarSeverity.Warning,
                        GitHubTokenValidationVisual.Unknown),
                _ => (LocalizedStrings.GitHubTokenUnknown, InfoBarSeverity.Warning,
                    GitHubTokenValidationVisual.Unknown),
            };
            SetGitHubTokenValidationVisual(visual);
            SetGitHubTokenStatus(message, severity);
            Log.Information("GitHub token test completed: {Status}", result.Status);
        }
        catch (TaskCanceledException)
        {
            if (!IsConnectedPage)
            {
                return;
            }

            SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenNetworkInterrupted, InfoBarSeverity.Warning);
        }
        finally
        {
            // Disposed on every path, whether the test succeeded, timed out or failed.
            cancellationSource.Dispose();
            if (IsConnectedPage)
            {
                GitHubTokenStatusInfoBar.IsClosable = true;
                // The test button is re-enabled from the store's current state rather than set to
                // true, because the token may have been removed while the test ran.
                GitHubTokenTestButton.IsEnabled = _githubTokenStore.HasToken;
            }
        }
    }

    private void RemoveGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        try
        {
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

    private async void CreateGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await Launcher.LaunchUriAsync(new Uri(TokenCreationUrl));
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "GitHub token creation URL launch failed");
            SetGitHubTokenStatus(LocalizedStrings.GitHubTokenCreationLaunchFailed,
                InfoBarSeverity.Warning);
        }
    }

    private void RefreshGitHubTokenButtons()
    {
        try
        {
            var hasToken = _githubTokenStore.HasToken;
            ApplyGitHubTokenPresence(hasToken);
        }
        catch (GitHubTokenStoreException)
        {
            // If the store cannot be read, test and remove are disabled, while the placeholder and
            // visibility keep their previous state.
            GitHubTokenTestButton.IsEnabled = false;
            GitHubTokenRemoveButton.IsEnabled = false;
        }
    }

    private void NotificationToggle_Toggled(object sender, RoutedEventArgs e)
    {
        // Setting the toggles while settings load raises Toggled; without this guard, loading
        // would write the values straight back.
        if (_isInitializing)
        {
            return;
        }

        // Every toggle shares this handler, so all four preferences are written on any change.
        _settingsService.Set(SettingsService.NotifyJavaDownloadComplete,
            JavaDownloadNotificationsToggle.IsOn);
        _settingsService.Set(SettingsService.NotifyJavaUpdateComplete,
            JavaUpdateNotificationsToggle.IsOn);
        _settingsService.Set(SettingsService.NotifyJavaUpdatesFound,
            JavaUpdatesFoundNotificationsToggle.IsOn);
        _settingsService.Set(SettingsService.NotifyAppUpdateReady,
            AppUpdateNotificationsToggle.IsOn);
    }

    private void ConcurrencySlider_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        // Only persist and apply the value once initialization has finished.
        if (_isInitializing)
        {
            return;
        }

        // Slider values are rounded and then clamped, e.g. 3.6 becomes 4, 0 becomes 1 and 7
        // becomes 6 for downloads. Math.Round rounds halves to even, so 2.5 becomes 2.
        var downloadSlots = ReadDownloadSlots();
        var updateSlots = ReadUpdateSlots();
        UpdateConcurrencyValueText();
        // The same clamped values are stored and handed to the operation manager, so the saved
        // limits and the live limits stay equal.
        _settingsService.Set(SettingsService.MaxConcurrentDownloadSlots, downloadSlots);
        _settingsService.Set(SettingsService.MaxConcurrentUpdateSlots, updateSlots);
        _operationManager.UpdateLimits(downloadSlots, updateSlots);
    }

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

    private static int ClampDownloadSlots(int value)
    {
        // Downloads are limited to 1 to 6 at once.
        return Math.Clamp(value, 1, 6);
    }

    private static int ClampUpdateSlots(int value)
    {
        // Updates are limited to 1 to 4 at once.
        return Math.Clamp(value, 1, 4);
    }

    private async void OpenLogsFolder_Click(object sender, RoutedEventArgs e)
    {
        // Logs remain in /data because they are diagnostics rather than Java data.
        var logsFolder = Path.Combine(AppContext.BaseDirectory, "data", "logs");

        // The folder is created so the launch has a target even before any log has been written.
        if (!Directory.Exists(logsFolder))
        {
            Directory.CreateDirectory(logsFolder);
        }

        // Open logs folder in Explorer
        await Launcher.LaunchUriAsync(new Uri($"file:///{logsFolder}"));
    }

    private async void ResetSettings_Click(object sender, RoutedEventArgs e)
    {
        if (!IsConnectedPage)
        {
            return;
        }

        // The reset controls stay busy and the bar non-closable until the finally block, which
        // undoes this only if the page is still connected.
        SetAdvancedResetBusy(true);
        AdvancedStatusInfoBar.IsClosable = false;

        // The reset as a whole is given 35 seconds before its token is cancelled.
        var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(35));
        try
        {
            var owner = App.ServiceProvider.GetRequiredService<ApplicationDataWindowOwner>();
            var coordinator = App.ServiceProvider.GetRequiredService<ApplicationDataResetCoordinator>();
            var result = await coordinator.ResetAllAsync(
                new ApplicationDataResetRequest(owner.Resolve()),
                cancellationSource.Token);

            if (!IsConnectedPage)
            {
                return;
            }

            // Settings are reloaded so the controls show the values left after the reset.
            await LoadSettingsAsync();
            _ = RefreshGitHubTokenState();
            Log.Information("Application data reset to new destination {Destination}", result.DestinationPath);
            AdvancedStatusInfoBar.Message = LocalizedStrings.ActionResetSuccess;
            AdvancedStatusInfoBar.IsOpen = true;
        }
        catch (ApplicationDataResetException exception)
        {
            if (!IsConnectedPage)
            {
                return;
            }

            // A failed rollback gets its own message, separate from the generic reset error.
            var message = exception.Kind switch
            {
                ApplicationDataResetErrorKind.InvalidInput => LocalizedStrings.SettingsResetValidationGeneric,
                ApplicationDataResetErrorKind.Blocked => LocalizedStrings.SettingsResetBlocked,
                ApplicationDataResetErrorKind.Cancelled => LocalizedStrings.CancelledGeneric,
                ApplicationDataResetErrorKind.RollbackFailed => LocalizedStrings.ActionResetRollback,
                _ => LocalizedStrings.ActionResetError,
            };
            ShowAdvancedError(message);
        }
        catch (Exception exception)
        {
            if (!IsConnectedPage)
            {
                return;
            }

            // Only errors outside ApplicationDataResetException are logged here, as unexpected.
            Log.Error(exception, "Application data reset encountered an unexpected error");
            ShowAdvancedError(LocalizedStrings.ActionResetError);
        }
        finally
        {
            cancellationSource.Dispose();
            if (IsConnectedPage)
            {
                AdvancedStatusInfoBar.IsClosable = true;
                SetAdvancedResetBusy(false);
            }
        }
    }

    private void ShowAdvancedError(string message)
    {
        AdvancedStatusInfoBar.Message = message;
        AdvancedStatusInfoBar.IsOpen = true;
    }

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
    /// CallerMemberName fills in the calling property's name when none is passed.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
