/*
 * Drives the home page's Java environment actions, its update-check status and its installation
 * undo and update commands. The set-home and set-PATH clicks choose a starting folder and pass it
 * to the dialog runners. Update checks share _updateCheckCancellation, so starting a new check
 * cancels the one still running, and a version counter stops a stale fade-in from showing the
 * status panel. Undo and update both work on _config: undo saves it before refreshing the page,
 * while update checks for an install target conflict and may ask for confirmation before it queues
 * the work.
 */
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoTor.Pages;

public sealed partial class HomePage
{
    private enum JavaEnvironmentKind
    {
        JavaHome = 0,
        Path = 1,
        TempCleanup = 2
    }

    private enum JavaEnvironmentState
    {
        Configured = 0,
        External = 1,
        Broken = 2,
        Mismatch = 3,
        Empty = 4
    }

    private async void SetJavaHome_Click(object sender, RoutedEventArgs e)
    {
        // The buttons carry no Tag, so the current JAVA_HOME is preselected instead.
        var defaultHome = (sender as FrameworkElement)?.Tag as string ?? CurrentJavaHome(EnvironmentScope.User) ?? string.Empty;

        await RunSetJavaHomeDialogAsync(defaultHome, null, EnvironmentVariables.Java11OrLaterHomeHint);
    }

    private async void SetPath_Click(object sender, RoutedEventArgs e)
    {
        // As with JAVA_HOME, the starting folder falls back from the Tag to the user-scope
        // JAVA_HOME and then to an empty string.
        var defaultHome = (sender as FrameworkElement)?.Tag as string ?? CurrentJavaHome(EnvironmentScope.User) ?? string.Empty;

        await RunPathTargetDialogAsync(defaultHome, null, EnvironmentVariables.PathTargetHint);
    }

    /// <summary>
    /// Returns true only when the primary button is chosen; Cancel or any other close returns
    /// false. The ScrollViewer caps the content at 560 pixels so that long forms scroll.
    /// </summary>
    private async Task<bool> ShowTaskDialogAsync(string title, FrameworkElement content)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = new ScrollViewer
            {
                Content = content,
                MaxHeight = 560,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            },
            PrimaryButtonText = SR.Common_Confirm,
            CloseButtonText = SR.Common_Cancel,
            DefaultButton = ContentDialogButton.Primary
        };

        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Returns true when a conflict was shown and the operation must stop.
    /// </summary>
    private async Task<bool> ShowInstallTargetConflictAsync(
        JavaRelease release,
        string rootPath,
        JavaInstallation? sourceInstallation)
    {
        var detail = GetConflictingInstallTarget(release, rootPath, sourceInstallation);
        // A null detail means the target is free, so the caller goes on with the operation.
        if (detail is null)
        {
            return false;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = SR.HomePage_InstallConflict_Title,
            Content = BuildInstallTargetConflictContent(detail),
            CloseButtonText = SR.Common_OK,
            DefaultButton = ContentDialogButton.Close
        };

        // The dialog offers only an OK button, so its result is ignored and the caller is always
        // told to stop.
        await dialog.ShowAsync();
        return true;
    }

    private async Task ShowShellReloadDialogAsync(string homePath)
    {
        // The path is joined straight onto the localized label with no separator.
        var content = string.Concat(
            SR.HomePage_ShellReload_Path,
            homePath);
        var dialog = new ContentDialog
        {
            Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
            XamlRoot = XamlRoot,
            Title = SR.HomePage_ShellReload_Title,
            Content = content,
            CloseButtonText = SR.Common_OK,
            DefaultButton = ContentDialogButton.Close
        };
        await dialog.ShowAsync();
    }

    private async Task BeginUpdateCheckStatusTransitionAsync(CancellationToken cancellationToken)
    {
        // Each call gets a new version number. Only the latest call's queued callback will raise
        // the opacity; for example, if calls 3 and 4 overlap, callback 3 sees version 4 and does
        // nothing.
        var transitionVersion = ++_updateCheckStatusTransitionVersion;
        UpdateCheckStatusPanel.Visibility = Visibility.Visible;
        UpdateCheckStatusPanel.IsHitTestVisible = true;
        UpdateCheckStatusPanel.Opacity = 0;
        // The panel first shows at opacity 0, and its opacity is set to 1 in a later dispatcher
        // pass.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (transitionVersion != _updateCheckStatusTransitionVersion)
            {
                return;
            }

            UpdateCheckStatusPanel.Opacity = 1;
        });

        // If the token is cancelled, this delay throws, ending the transition early.
        await Task.Delay(StateTransitionDurationMilliseconds, cancellationToken);
    }

    private async Task CheckUpdateStatusesAsync(
        CancellationToken parentCancellationToken,
        bool announceCompletion)
    {
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(parentCancellationToken);
        // The new source is published before the old run is cancelled, so any check that starts
        // later will find and cancel this one.
        var previousCancellation = Interlocked.Exchange(ref _updateCheckCancellation, cancellation);
        previousCancellation?.Cancel();
        try
        {
            await RunUpdateCheckAsync(announceCompletion, cancellation.Token);
        }
        finally
        {
            // The field is cleared only while it still holds this source, so a newer check's
            // source is never wiped. The using disposes the source after this runs.
            Interlocked.CompareExchange(ref _updateCheckCancellation, null, cancellation);
        }
    }

    private async void UndoRemovedInstallation_Click(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored unless their Tag is the undo that is still pending, so a button left
        // from an earlier removal does nothing.
        if (sender is not FrameworkElement { Tag: RemovedInstallationUndo undo } || _removedInstallationUndo != undo)
        {
            return;
        }

        try
        {
            _config.IgnoredInstallations.RemoveAll(path => JavaOperation.PathsEqual(path, undo.HomePath));

            // The path is added back to the managed list only if it was managed and is not already
            // there (ignoring case), which avoids duplicates.
            if (undo.WasManaged && !_config.ManagedInstallations.Contains(undo.HomePath, StringComparer.OrdinalIgnoreCase))
            {
                _config.ManagedInstallations.Add(undo.HomePath);
            }

            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            // The undo is cleared only after the save succeeds; if the save throws, it stays
            // pending and the error is shown instead.
            _removedInstallationUndo = null;
            PageInfoBar.IsOpen = false;
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async void UpdateInstallation_Click(object sender, RoutedEventArgs e)
    {
        var card = (sender as FrameworkElement)?.Tag as JavaInstallationCard;
        var installation = card?.Installation;
        if (installation?.LatestRelease is null || string.IsNullOrWhiteSpace(_config.ActiveRootPath))
        {
            return;
        }

        var release = installation.LatestRelease;
        // The new home is the active root plus the release folder slug, for example root C:\Java
        // with slug jdk-21 gives C:\Java\jdk-21.
        var targetPath = Path.Combine(_config.ActiveRootPath, release.FolderSlug);
        if (await ShowInstallTargetConflictAsync(release, _config.ActiveRootPath, installation))
        {
            return;
        }

        // The operation manager always moves JAVA_HOME and PATH references to a new home folder.
        const bool migrateEnvironmentReferences = true;
        // Confirmation is asked only when the new home differs from the current one, because only
        // then do references move.
        var hasReassignedReferences = !JavaOperation.PathsEqual(targetPath, installation.HomePath);
        if (hasReassignedReferences)
        {
            // Each reference is listed on its own line as Scope\Variable.
            var references = installation.EnvironmentReferences is { Count: > 0 }
                ? string.Join(
                    Environment.NewLine,
                    installation.EnvironmentReferences.Select(item => $"{item.Scope}\\{item.Variable}"))
                : SR.HomePage_EnvironmentReference_None;
            var migrationText = migrateEnvironmentReferences
                ? SR.HomePage_UpdateEnvironmentReference_Migrate
                : SR.HomePage_UpdateEnvironmentReference_Leave;
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = SR.HomePage_UpdateEnvironmentReferenceDialog_Title,
                Content = $"{SR.HomePage_UpdateEnvironmentReferenceDialog_Content}{Environment.NewLine}{targetPath}{Environment.NewLine}{Environment.NewLine}{references}{Environment.NewLine}{Environment.NewLine}{migrationText}{Environment.NewLine}{installation.HomePath}",
                PrimaryButtonText = SR.HomePage_UpdateEnvironmentReferenceDialog_Primary,
                CloseButtonText = SR.Common_Cancel,
                DefaultButton = ContentDialogButton.Primary
            };

            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }
        }

        try
        {
            // The delete-old-folders setting defaults to true when it is unset. Any exception
            // thrown while queuing is reported in the InfoBar.
            _operationManager.EnqueueUpdate(
                installation,
                release,
                _config.ActiveRootPath,
                _settingsService.Get(SettingsKeys.DeleteOldFoldersAfterMigrationUpdates, true));
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }
}
