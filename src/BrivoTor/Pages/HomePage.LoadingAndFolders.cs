/*
 * Loads the home page once, checks installations in the active root for Java updates, opens
 * folders, switches the active root, and reacts to changes in the operations list. HomePage_Loaded
 * makes one RefreshAsync call and passes the auto-check setting as checkForUpdates.
 * RunUpdateCheckAsync looks up releases for the eligible entries of _allInstallations, merges them
 * back by key and re-applies filtering and sorting. Progress reports and the final UI reset take
 * effect only while the check's token still matches _updateCheckCancellation, so a check that has
 * been replaced leaves the status display alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;
using Windows.System;

namespace BrivoTor.Pages
{
    public sealed partial class HomePage : Page
    {
        private async void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the page re-enters the visual tree, and this flag keeps
            // the initial refresh to a single run.
            if (_hasLoaded)
            {
                return;
            }

            _hasLoaded = true;
            // The setting decides whether the first load also checks for updates and defaults to
            // true when absent.
            await RefreshAsync(showLoadingState: true, checkForUpdates: _settingsService.Get(SettingsKeys.CheckForJavaUpdatesAutomatically, true));
        }

        private async Task RunUpdateCheckAsync(bool announceCompletion, CancellationToken cancellationToken)
        {
            // The button stays disabled for the whole check and is re-enabled only in the finally
            // block, and only if this is still the current check.
            CheckUpdatesButton.IsEnabled = false;
            CheckUpdatesButton.Visibility = Visibility.Collapsed;
            CheckUpdatesButton.IsHitTestVisible = false;
            CheckUpdatesButton.Opacity = 1.0;

            try
            {
                await BeginUpdateCheckStatusAsync(cancellationToken);

                var activeRootPath = _config.ActiveRootPath;
                // An empty or whitespace active root keeps every installation; otherwise RootPath
                // must match it through PathsEqual. Entries with a default Distribution or with
                // SupportsUpdates false are then dropped.
                var targets = _allInstallations
                    .Where(item => IsInstallationInRoot(item, activeRootPath))
                    .Where(item => item.Distribution != default && item.SupportsUpdates)
                    .ToArray();

                // The early return still runs the finally block, so the status is reset even when
                // there is nothing to check.
                if (targets.Length == 0)
                {
                    if (announceCompletion)
                    {
                        ShowMessage(AppText.HomeNoUpdateTargets, InfoBarSeverity.Informational);
                    }

                    return;
                }

                // Each report goes through OnUpdateLookupProgress, which discards it once this
                // check is cancelled or replaced.
                var progress = new Progress<JavaUpdateLookupProgress>(value => OnUpdateLookupProgress(value, cancellationToken));
                var result = await _updateLookupService.LookupAsync(targets, progress, cancellationToken);
                // A cancellation that arrives after the lookup returns is thrown here, so the
                // results are discarded instead of merged; the filtered catch below swallows it.
                cancellationToken.ThrowIfCancellationRequested();

                // Installations whose key has no successful release are returned unchanged and
                // keep their earlier LatestRelease.
                var refreshedReleases = result.SuccessfulReleases.ToDictionary(item => item.Key, item => item.Value, StringComparer.OrdinalIgnoreCase);
                _allInstallations = _allInstallations.Select(item => ApplyRefreshedRelease(item, refreshedReleases)).ToArray();
                ApplyFilterAndSort();

                if (announceCompletion)
                {
                    // The count covers all installations, not only this check's targets, so
                    // entries outside the active root can add to it.
                    ShowUpdateCheckResult(_allInstallations.Count(item => item.IsUpdateAvailable), result.FailedGroupCount, result.Failures);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                ShowMessage(AppText.HomeUpdateCheckFailed + ex.Message, InfoBarSeverity.Error);
            }
            finally
            {
                // A newer check replaces _updateCheckCancellation, so the token comparison stops
                // an older check that finishes late from resetting the newer check's status or
                // button.
                var updateCheckCancellation = _updateCheckCancellation;
                bool isCurrentCheck = updateCheckCancellation != null && updateCheckCancellation.Token == cancellationToken;
                if (isCurrentCheck)
                {
                    ResetUpdateCheckStatus();
                    CheckUpdatesButton.IsEnabled = true;
                }
            }
        }

        private async void OpenLocation_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag carries the path, and a missing or non-string Tag ignores
            // the click.
            var path = (sender as FrameworkElement)?.Tag as string;
            if (path == null)
            {
                return;
            }

            await OpenLocationAsync(path);
        }

        private async Task OpenHomeFolderAsync(string homePath)
        {
            try
            {
                // A missing or inaccessible path throws and reaches the catch, while a false
                // result from LaunchFolderAsync shows a separate message.
                var folder = await StorageFolder.GetFolderFromPathAsync(homePath);
                bool launched = await Launcher.LaunchFolderAsync(folder);
                if (!launched)
                {
                    ShowMessage(AppText.HomeUnableToOpenFolder, InfoBarSeverity.Error);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(AppText.HomeOpenFolderFailed + ex.Message, InfoBarSeverity.Error);
            }
        }

        private async void ConfigureGitHubToken_Click(object sender, RoutedEventArgs e)
        {
            UpdateCheckTeachingTip.IsOpen = false;
            await ((App)Application.Current).MainWindow.ShowGitHubTokenSettingsAsync();
        }

        private async void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.Tag as string;
            if (tag == null)
            {
                return;
            }

            try
            {
                var folder = await StorageFolder.GetFolderFromPathAsync(tag);
                bool launched = await Launcher.LaunchFolderAsync(folder);
                if (!launched)
                {
                    ShowMessage(AppText.HomeUnableToOpenFolder, InfoBarSeverity.Error);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(AppText.HomeOpenFolderFailed + ex.Message, InfoBarSeverity.Error);
            }
        }

        private async Task<bool> SetActiveRootAsync(string rootPath)
        {
            // The config is reloaded from storage instead of read from _config, so rootPath is
            // checked against the saved roots. When no root matches, false is returned and nothing
            // is saved.
            var config = await _configService.LoadAsync<JavaManagerConfig>(AppConfigFiles.JavaManager, new JavaManagerConfig(), default);
            if (!config.InstallationRoots.Any(root => PathsEqual(root.Path, rootPath)))
            {
                return false;
            }

            config.ActiveRootPath = rootPath;
            await _configService.SaveAsync<JavaManagerConfig>(AppConfigFiles.JavaManager, config, default);
            // The refresh runs after the save so the page reloads with the new active root.
            await RefreshAsync(showLoadingState: true);
            return true;
        }

        private async void Operations_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first Update-kind operation in each list is used; an event carrying several
            // handles just one.
            var added = e.NewItems?.OfType<JavaOperation>().FirstOrDefault(operation => operation.Kind == JavaOperationKind.Update);
            var removed = e.OldItems?.OfType<JavaOperation>().FirstOrDefault(operation => operation.Kind == JavaOperationKind.Update);

            // An added update operation takes precedence over a removed one in the same event.
            // Either case patches only the card for the source installation's Id, and any other
            // change re-runs filtering and sorting.
            if (added != null)
            {
                ReplaceUpdateCardInPlace(added.SourceInstallation?.Id, added);
            }
            else if (removed != null)
            {
                ReplaceUpdateCardInPlace(removed.SourceInstallation?.Id, null);
            }
            else
            {
                ApplyFilterAndSort();
            }

            // Only Remove actions reach the full refresh, and only after the first load; every
            // other action stops after the card update.
            if (e.Action != NotifyCollectionChangedAction.Remove || !_hasLoaded)
            {
                return;
            }

            await RefreshAsync();
        }

        private void OnUpdateLookupProgress(JavaUpdateLookupProgress value, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Progress reports can still arrive after a newer check has started, so the token is
            // compared with the current field before the status is updated.
            var current = _updateCheckCancellation;
            if (current != null && current.Token == cancellationToken)
            {
                UpdateUpdateCheckProgress(value);
            }
        }

        private static bool IsInstallationInRoot(JavaInstallation item, string? activeRootPath)
            => string.IsNullOrWhiteSpace(activeRootPath) || PathsEqual(item.RootPath, activeRootPath);

        /// <summary>
        /// Releases are keyed by distribution, major and variant, the key the update lookup writes.
        /// </summary>
        private static JavaInstallation ApplyRefreshedRelease(JavaInstallation installation, IReadOnlyDictionary<string, JavaRelease> refreshedReleases)
        {
            // The key is built from Distribution, Version.Major and Variant, the same parts the
            // lookup results use. On a hit, the with expression returns a new installation
            // carrying only the new LatestRelease.
            var key = JavaUpdateLookupKeys.Create(installation.Distribution, installation.Version.Major, installation.Variant);
            return refreshedReleases.TryGetValue(key, out var release)
                ? installation with { LatestRelease = release }
                : installation;
        }
    }
}
