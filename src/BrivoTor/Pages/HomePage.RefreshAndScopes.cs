/*
 * Reloads the Java installation list on the home page and handles the actions that change the
 * saved list or the JAVA_HOME and PATH scopes. RefreshAsync loads the config and discovers
 * installations, then rebuilds the menu, filter and status, and can start an update check. Each
 * call cancels the previous one through a shared token source, so only the newest refresh decides
 * when the loading overlay hides. The other handlers either change _config and call RefreshAsync,
 * or confirm with a dialog, call _environmentService and then RefreshStatus. Their failures are
 * reported through ShowMessage and are not rethrown.
 */
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using BrivoTor.Controls;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    public async Task RefreshAsync(bool showLoadingState = false, bool checkForUpdates = false)
    {
        _hasLoaded = true;
        // Any pending update check and the previous refresh are cancelled before a new source
        // replaces it. The token is kept in a local so later checks can tell whether this call is
        // still the newest.
        _updateCheckCancellation?.Cancel();
        _refreshCancellation?.Cancel();
        _refreshCancellation?.Dispose();
        _refreshCancellation = new CancellationTokenSource();
        var refreshCancellationToken = _refreshCancellation.Token;

        // The overlay also shows whenever the list is empty, so a first load with zero items shows
        // the stages even when showLoadingState is false.
        var loadingStateVisible = showLoadingState || _items.Count == 0;
        if (loadingStateVisible)
        {
            SetLoadingStage(AppText.HomeLoadingPreferences, AppText.HomeLoadingPreferencesDetail);
            SetLoadingState(true);
        }
        else
        {
            UpdateInstallationActionAvailability();
        }

        try
        {
            _config = await _configService.LoadAsync(AppConfigFiles.JavaManager, new JavaManagerConfig(), refreshCancellationToken);
            // The config is written back only when EnsureActiveRoot reports that it changed
            // something.
            if (_config.EnsureActiveRoot())
            {
                await _configService.SaveAsync(AppConfigFiles.JavaManager, _config, refreshCancellationToken);
            }

            SetLoadingStage(AppText.HomeLoadingScanning, AppText.HomeLoadingScanningDetail);
            var installations = await _installationService.DiscoverAsync(_config, refreshCancellationToken);
            // Checked once more after discovery so a superseded refresh does not re-render
            // the list with stale data.
            refreshCancellationToken.ThrowIfCancellationRequested();
            SetLoadingStage(AppText.HomeLoadingUpdates, AppText.HomeLoadingUpdatesDetail);

            _allInstallations = PreserveUpdateMetadata(installations);
            BuildLocationMenu();
            ApplyFilterAndSort();
            RevealCompletedDownloads();
            RefreshStatus();
            if (checkForUpdates && _allInstallations.Count > 0)
            {
                // This runs in the background on the refresh token, so a newer refresh cancels it.
                // It is skipped when discovery found nothing.
                _ = StartUpdateCheckAsync(false, refreshCancellationToken);
            }
        }
        catch (OperationCanceledException) when (refreshCancellationToken.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // Cancellation caused by this call's own token is swallowed silently above. Any other
            // exception, including an OperationCanceledException from a different token, is logged
            // and shown here.
            _telemetry.CaptureException(ex, "home_refresh");
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
        finally
        {
            // Only the newest refresh hides the overlay. For example, if refresh A is superseded
            // by B, A's finally sees a different token and leaves the overlay for B to clear.
            if (loadingStateVisible && _refreshCancellation?.Token == refreshCancellationToken)
            {
                SetLoadingState(false);
            }
        }
    }

    private async void DeleteFromList_OnClick(object sender, RoutedEventArgs e)
    {
        if (!TryGetInstallation(sender, out var installation))
        {
            return;
        }

        // The path is normalized once so every later comparison uses the same form, ignoring case.
        var home = NormalizePath(installation.HomePath);
        var removedInstallationUndo = new RemovedInstallationUndo(home, installation.IsManaged);
        // These copies are used to restore both lists if saving fails.
        var previousIgnored = _config.IgnoredInstallations.ToList();
        var previousManaged = _config.ManagedInstallations.ToList();

        try
        {
            // The Contains check keeps the ignore list free of duplicates when the same home is
            // removed twice.
            if (!_config.IgnoredInstallations.Contains(home, StringComparer.OrdinalIgnoreCase))
            {
                _config.IgnoredInstallations.Add(home);
            }
            // The managed entries are normalized before comparing, so an entry stored in a
            // different spelling or case still matches.
            _config.ManagedInstallations.RemoveAll(value =>
                NormalizePath(value).Equals(home, StringComparison.OrdinalIgnoreCase));

            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            // The undo record is kept only after the save has succeeded.
            _removedInstallationUndo = removedInstallationUndo;
            await RefreshAsync();
            ShowRemovedFromListMessage(removedInstallationUndo);
        }
        catch (Exception ex)
        {
            // Only the in-memory lists are rolled back here; the file on disk is not touched.
            _config.IgnoredInstallations = previousIgnored;
            _config.ManagedInstallations = previousManaged;
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async Task FlashInstallationAsync(string homePath)
    {
        // When the card isn't in the current view, the active root is switched to the home's
        // parent folder and the view is rebuilt. For example, C:\Java\jdk-21 becomes root C:\Java.
        // For a drive root, GetParent returns null and so does ActiveRootPath.
        if (!_items.Any(candidate => PathsEqual(homePath, candidate.HomePath)))
        {
            _config.ActiveRootPath = Directory.GetParent(homePath)?.FullName;
            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            BuildLocationMenu();
            ApplyFilterAndSort();
        }

        // The card is looked up again after the rebuild; if it is still absent, nothing scrolls or
        // flashes.
        var card = _items.FirstOrDefault(candidate => PathsEqual(homePath, candidate.HomePath));
        if (card is not null)
        {
            InstallationList.ScrollIntoView(card, ScrollIntoViewAlignment.Leading);
            await FlashInstallationAsync(card);
        }
    }

    private async Task ClearScopeAsync(JavaEnvironmentRow row)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = $"{AppText.ClearScopeTitlePrefix}{FormatScope(row.Scope)}{AppText.ClearScopeTitleSuffix}",
            Content = row.DetailPath,
            PrimaryButtonText = AppText.ClearScopeAction,
            CloseButtonText = AppText.CancelAction,
            DefaultButton = ContentDialogButton.Close
        };
        // Close is the default button, so pressing Enter or dismissing the dialog cancels without
        // clearing anything.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        try
        {
            await AwaitWithDelayedStatusAsync(AppText.HomeClearingStatus, _environmentService.ClearJavaHomeAsync(row.Scope));
            RefreshStatus();
            ShowMessage(AppText.JavaHomeCleared, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async Task ReassignScopeAsync(JavaEnvironmentRow row, EnvironmentScope targetScope)
    {
        var value = row.JavaHomePath;
        // A row with no JAVA_HOME value has nothing to move, so it is ignored.
        if (value is null)
        {
            return;
        }

        var content = new StackPanel
        {
            Spacing = 10,
            MaxWidth = 520
        };
        content.Children.Add(new TextBlock
        {
            Text = value,
            TextWrapping = TextWrapping.Wrap,
            Foreground = GetBrush("TextFillColorSecondaryBrush")
        });
        // The checkbox is ticked by default. Clearing the source scope is read from it only after
        // the dialog confirms.
        var verificationBox = new CheckBox
        {
            Content = $"{AppText.ClearScopeTitlePrefix}{FormatScope(row.Scope)}{AppText.HomeReassignRemoveSuffix}{FormatScope(targetScope)}",
            IsChecked = true
        };
        AutomationProperties.SetAutomationId(verificationBox, "ReassignScopeVerificationCheckBox");
        content.Children.Add(verificationBox);

        if (!await ShowApplyDialogAsync($"{AppText.HomeReassignTitlePrefix}{FormatScope(targetScope)}", content))
        {
            return;
        }

        try
        {
            await AwaitWithDelayedStatusAsync(AppText.HomeReassigningStatus, _environmentService.SetJavaHomeAsync(value, targetScope));
            // The old scope is cleared only after the new one is set. If setting throws, the clear
            // is skipped and the value stays in its original scope.
            if (verificationBox.IsChecked == true)
            {
                await AwaitWithDelayedStatusAsync(AppText.HomeClearingStatus, _environmentService.ClearJavaHomeAsync(row.Scope));
            }
            RefreshStatus();
            ShowMessage(AppText.HomeReassigned, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async Task CleanOldScopeAsync(EnvironmentScope scope, string? excludedHome)
    {
        // The controls are built, then filled with candidates for this scope (excluding
        // excludedHome), then wired. The empty check below depends on the fill having run first.
        var controls = CreatePathCleanupControls(AppText.HomeOtherPathEntries);
        RefreshPathCleanupCandidates(scope, excludedHome, controls);
        WireCleanupEnabled(controls);

        // When there are no candidates, an informational message is shown and no dialog opens.
        if (controls.List.Children.Count == 0)
        {
            ShowMessage(AppText.NoCleanableLegacyEntries, InfoBarSeverity.Informational);
            return;
        }

        var content = new StackPanel
        {
            Spacing = 10,
            MaxWidth = 520
        };
        content.Children.Add(controls.Cleanup);
        content.Children.Add(controls.Status);
        content.Children.Add(controls.Scroller);

        if (!await ShowApplyDialogAsync($"{AppText.HomeCleanPathPrefix}{FormatScope(scope)}{AppText.HomeCleanPathSuffix}", content))
        {
            return;
        }

        try
        {
            // The entries are read from the controls after the dialog closes, so only the entries
            // still selected at confirmation are cleaned.
            await AwaitWithDelayedStatusAsync(AppText.HomeCleaningStatus, _environmentService.CleanPathAsync(scope, GetSelectedCleanupEntries(controls)));
            RefreshStatus();
            ShowMessage(AppText.HomeCleanedLegacyEntries, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

}
