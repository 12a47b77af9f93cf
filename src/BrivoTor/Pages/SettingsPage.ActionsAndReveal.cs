/*
 * Handles the settings page buttons for Java locations, app reset, logs, diagnostics export and
 * the token page, and positions the page when it is presented. Handlers that change something ask
 * for confirmation in a ContentDialog first and report failures through the advanced error or
 * status bars. The presentation methods wait for the page to load, then queue scrolling and the
 * reveal of the update card on the dispatcher at low priority. They await a TaskCompletionSource
 * so the caller resumes only after that queued work has run.
 */
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Serilog;
using Windows.Graphics;

namespace BrivoTor.Pages
{
    public sealed partial class SettingsPage : Page, INotifyPropertyChanged
    {
        private async void UseJavaLocationButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The button's Tag carries the location path, matched without regard to case; a click
            // on the current location finds no row and does nothing.
            if (sender is FrameworkElement { Tag: string path }
                && _locations.FirstOrDefault(item => item.Path.Equals(path, StringComparison.OrdinalIgnoreCase)) is { IsCurrent: false } row)
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = XamlRoot,
                    Title = L.JavaLocation_Switch_Title,
                    Content = L.JavaLocation_Switch_Body,
                    PrimaryButtonText = L.JavaLocation_Switch_Primary,
                    CloseButtonText = L.Common_Cancel,
                    DefaultButton = ContentDialogButton.Primary
                };

                var result = await dialog.ShowAsync();
                // Cancel or dismissing the dialog leaves the active location unchanged; the switch
                // itself is done by the main window.
                if (result == ContentDialogResult.Primary)
                    await ((App)Microsoft.UI.Xaml.Application.Current).MainWindow.OpenJavaLocationAsync(row.Path);
            }
        }

        private async void RemoveLocationButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The count check keeps the last remaining location from being removed, and no dialog
            // is shown in that case.
            if (sender is FrameworkElement { Tag: string path } && _locations.Count > 1
                && _locations.FirstOrDefault(item => item.Path.Equals(path, StringComparison.OrdinalIgnoreCase)) is { } row)
            {
                // Close is the default button, so pressing Enter cancels this destructive action.
                var dialog = new ContentDialog
                {
                    XamlRoot = XamlRoot,
                    Title = L.JavaLocation_Remove_Title,
                    Content = L.JavaLocation_Remove_Body,
                    PrimaryButtonText = L.JavaLocation_Remove_Primary,
                    CloseButtonText = L.Common_Cancel,
                    DefaultButton = ContentDialogButton.Close
                };

                var result = await dialog.ShowAsync();
                if (result == ContentDialogResult.Primary)
                {
                    // Removes the row from the page list, then every config root whose path
                    // matches ignoring case, even entries that differ only in letter case.
                    _locations.Remove(row);
                    _config.InstallationRoots.RemoveAll(item => item.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
                    // Runs after the removal and before the save, so the saved config includes its
                    // effect; the rows are rebuilt from the config afterwards.
                    _config.EnsureActiveRoot();
                    await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
                    RebuildLocationRows();
                    ((App)Microsoft.UI.Xaml.Application.Current).MainWindow.NotifyJavaLocationsChanged();
                }
            }
        }

        /// <summary>
        /// The click only starts the reset flow, so the handler returns at once.
        /// </summary>
        private void ResetAppButton_Click(object sender, RoutedEventArgs e) => ResetAppAsync();

        private async void ResetAppAsync()
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L.Settings_Advanced_ResetConfirm_Title,
                Content = L.Settings_Advanced_ResetConfirm_Body,
                PrimaryButtonText = L.Settings_Advanced_ResetConfirm_Primary,
                CloseButtonText = L.Common_Cancel,
                DefaultButton = ContentDialogButton.Close
            };
            // Any result other than the primary button, including dismissal, leaves the app
            // untouched.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

            try
            {
                // A reset that throws is shown as an error on the page instead of escaping the
                // handler.
                await ((App)Microsoft.UI.Xaml.Application.Current).MainWindow.ResetAndRestartAsync(_maintenanceService);
            }
            catch (Exception)
            {
                ShowAdvancedError(L.Settings_Advanced_ResetFailed);
            }
        }

        private async void OpenLogsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result and a thrown exception each show their own message.
                if (!await _maintenanceService.OpenLogsFolderAsync())
                    ShowAdvancedError(L.Settings_Advanced_OpenLogsFailed);
            }
            catch (Exception)
            {
                ShowAdvancedError(L.Settings_Advanced_OpenLogsFailError);
            }
        }

        private async void ExportDiagnosticsButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button blocks a second export while one runs; finally turns it back on
            // after success or failure.
            ExportDiagnosticsButton.IsEnabled = false;
            try
            {
                // The archive is selected in Explorer, so it can be attached to a report at once.
                var archivePath = await _diagnosticsExporter.ExportAsync();
                // A failure to find the folder or file or to open Explorer also lands in the
                // catch, so the error appears even when the archive was written.
                var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(System.IO.Path.GetDirectoryName(archivePath));
                var options = new Windows.System.FolderLauncherOptions();
                options.ItemsToSelect.Add(await Windows.Storage.StorageFile.GetFileFromPathAsync(archivePath));
                await Windows.System.Launcher.LaunchFolderAsync(folder, options);
                ShowAdvancedStatus(L.Settings_Advanced_DiagnosticsExported(archivePath), InfoBarSeverity.Success);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Settings: diagnostics export failed");
                ShowAdvancedError(L.Settings_Advanced_DiagnosticsExportFailed);
            }
            finally
            {
                ExportDiagnosticsButton.IsEnabled = true;
            }
        }

        private async void GenerateGitHubTokenButton_Click(object sender, RoutedEventArgs e)
        {
            // If the browser cannot be launched, a warning is shown instead of an error.
            if (!await Windows.System.Launcher.LaunchUriAsync(new Uri(TokenCreationUrl)))
            {
                SetGitHubTokenStatus(L.Settings_Advanced_GitHubTokenOpenFailed, InfoBarSeverity.Warning);
            }
        }

        private async void OpenLocationButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (sender is FrameworkElement { Tag: string path })
            {
                try
                {
                    var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(path);
                    var opened = await Windows.System.Launcher.LaunchFolderAsync(folder);
                    // A false launch result and an exception, such as a missing folder, both show
                    // the same error.
                    if (!opened)
                    {
                        await ShowFolderOpenErrorAsync();
                    }
                }
                catch (Exception)
                {
                    await ShowFolderOpenErrorAsync();
                }
            }
        }

        private async Task PresentSettingsTopAsync()
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the dispatcher callback.
            var positioned = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                ScrollSettingsToTop();
                positioned.TrySetResult(true);
            }))
            {
                // If the queue rejects the work, the method returns at once, with no scroll, frame
                // wait or delay.
                return;
            }

            await positioned.Task;
            // After scrolling, waits for a frame to be presented and then a fixed delay before the
            // reveal continues.
            await WaitForPresentedFrameAsync();
            await Task.Delay(InitialSettingsPresentationDelay);
        }

        private void ScrollSettingsToTop()
        {
            // Scrolls to offset 0, 0 at zoom factor 1 without animation, so the jump is immediate.
            MainSettingsScrollViewer.ChangeView(0, 0, 1, disableAnimation: true);
        }

        /// <summary>
        /// Brings the app update card into view; when a downloaded update waits for a restart,
        /// focus moves to its restart button.
        /// </summary>
        private void CompleteRevealProactively(bool restartReady)
        {
            AppUpdateCard.StartBringIntoView(new() { AnimationDesired = false });
            if (restartReady)
                RestartUpdateButton.Focus(FocusState.Programmatic);
        }

        private async Task PresentWhenReadyAsync(bool presentSettingsFirst)
        {
            // Nothing is positioned until the page has loaded.
            await _pageLoaded.Task;
            if (presentSettingsFirst)
                await PresentSettingsTopAsync();

            // The update status is read once, before queuing, and the reveal uses that value.
            bool restartReady = AppUpdate.Status == AppUpdateStatus.ReadyToRestart;
            var revealCompleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                try
                {
                    CompleteRevealProactively(restartReady);
                    revealCompleted.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Settings: reveal setup failed");
                    // A failed reveal is logged and still completes the task, so the awaiting
                    // caller sees no exception.
                    revealCompleted.TrySetResult(false);
                }
            }))
            {
                // If the work cannot be queued, the method returns without revealing the update
                // card.
                return;
            }

            await revealCompleted.Task;
        }
    }
}
