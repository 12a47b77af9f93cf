/*
 * Imports an installation root folder, runs environment PATH changes behind a delayed progress
 * message, resets the update-check status panel, builds the badges for a Java environment row and
 * collapses faded elements after a transition. Importing a root first records it in _config, then
 * saves the config and only then refreshes the page, so a failed save skips the refresh. These
 * members share page state such as _config, _items, _stateTransitionVersion and the
 * update-provider fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// async void because it is started as a fire-and-forget UI action; no caller observes it, so a
    /// failed save or refresh is shown on the page here.
    /// </summary>
    private async void ImportRootAsync()
    {
        var picker = new FolderPicker();
        picker.FileTypeFilter.Add("*");
        // A desktop WinUI picker must be tied to the main window's handle before
        // PickSingleFolderAsync is called.
        InitializeWithWindow.Initialize(
            picker,
            WindowNative.GetWindowHandle(((App)Application.Current).MainWindow));
        var folder = await picker.PickSingleFolderAsync();
        // A null folder means the user cancelled, so the config is left untouched.
        if (folder is null)
            return;

        // PathsEqual prevents a duplicate root, so re-importing a known folder only makes it
        // active again; the display name is the last path segment, e.g. C:\Java\jdks gives "jdks".
        if (!_config.InstallationRoots.Any(root => PathsEqual(root.Path, folder.Path)))
            _config.InstallationRoots.Add(new InstallationRoot(
                folder.Path,
                Path.GetFileName(folder.Path),
                false));
        _config.ActiveRootPath = folder.Path;
        try
        {
            // If saving throws, the in-memory root and active path stay changed and the refresh is
            // skipped.
            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            await RefreshAsync(showLoadingState: true);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async Task AddToPathAsync(
        string home,
        EnvironmentScope scope,
        IReadOnlyCollection<string>? cleanupEntries = null)
    {
        try
        {
            await AwaitWithDelayedStatusAsync(
                Loc.Get("OperationRunning"),
                _environmentService.AddToPathAsync(home, scope, cleanupEntries));
            // Status is refreshed only after the PATH change succeeds; any failure shows its
            // message as an error instead.
            RefreshStatus();
            ShowMessage(Loc.Get("EnvironmentSwitched"), InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async Task AwaitWithDelayedStatusAsync(string message, Task operation)
    {
        // The operation is already running, so the delay only races it: finishing in 100 ms shows
        // nothing, while taking 2 s shows the message at 300 ms.
        var completed = await Task.WhenAny(operation, Task.Delay(300));
        if (completed != operation)
            ShowMessage(message, InfoBarSeverity.Informational);

        // Awaiting the operation again passes on its exception even when it finished before the
        // delay.
        await operation;
    }

    private async Task PrepareUpdateCheckStatusPanelAsync(CancellationToken cancellationToken)
    {
        // NextDouble returns a value in [0, 1), so Foojay is chosen with probability
        // FoojaySecondaryOrderChance and Sdkman otherwise.
        _secondaryUpdateProvider = Random.Shared.NextDouble() < FoojaySecondaryOrderChance
            ? JavaUpdateProvider.Foojay
            : JavaUpdateProvider.Sdkman;
        // Providers from a previous check are cleared and the stack's width reset to zero before
        // the panel is shown again.
        UpdateCheckProviderStack.Children.Clear();
        UpdateCheckProviderStack.Width = 0;
        _activeUpdateProviders = [];
        UpdateCheckStatus.Text = Loc.Get("UpdateCheckStatus");
        AutomationProperties.SetName(UpdateCheckStatusPanel, Loc.Get("UpdateCheckStatus"));
        await ShowUpdateCheckStatusPanelAsync(cancellationToken);
    }

    private IEnumerable<FrameworkElement> BuildEnvironmentBadges(JavaEnvironmentRow row)
    {
        // Yields two or three badges: the scope badge always, the active badge only for the
        // effective row, then one state badge.
        yield return BuildBadge(
            FormatScope(row.Scope),
            null,
            null,
            Loc.Get("ActiveLocationHint") + Environment.NewLine + GetScopeBadgeTooltip(row),
            null);

        if (row.IsEffective)
            yield return BuildBadge(
                Loc.Get("Active"),
                null,
                null,
                Loc.Get("ActiveBadgeHint") + Environment.NewLine + GetEffectiveBadgeTooltip(row),
                null);
        // Any state other than the three named ones falls to the not-configured badge.
        yield return row.State switch
        {
            JavaEnvironmentState.Configured => BuildBadge(
                Loc.Get("ConfiguredByThisApp"),
                null,
                null,
                Loc.Get("ActiveLocationHint") + Environment.NewLine + GetStateBadgeTooltip(row),
                null),
            JavaEnvironmentState.External => BuildBadge(
                Loc.Get("ConfiguredExternally"),
                null,
                null,
                Loc.Get("ConfiguredExternallyHint") + Environment.NewLine + GetStateBadgeTooltip(row),
                null),
            JavaEnvironmentState.Broken => BuildBadge(
                Loc.Get("Broken"),
                null,
                null,
                Loc.Get("BrokenHint") + Environment.NewLine + GetStateBadgeTooltip(row),
                null),
            _ => BuildBadge(
                Loc.Get("NotConfigured"),
                null,
                null,
                Loc.Get("ActiveLocationHint") + Environment.NewLine + GetStateBadgeTooltip(row),
                null)
        };
    }

    private async void StartInitialUpdateCheckAsync()
    {
        // The initial check starts only when at least one listed item has an installation.
        if (_items.Any(item => item.Installation is not null))
            await StartUpdateCheckAsync(true);
    }

    private async Task CollapseAfterTransitionAsync(FrameworkElement element, int transitionVersion)
    {
        await Task.Delay(StateTransitionDurationMilliseconds);
        // A newer transition bumps _stateTransitionVersion, so a stale delay cannot collapse an
        // element that was since faded back in.
        if (transitionVersion == _stateTransitionVersion && element.Opacity == 0)
            element.Visibility = Visibility.Collapsed;
    }
}
