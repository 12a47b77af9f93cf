/*
 * Builds and runs the home page's modal dialogs that point Java environment settings at a chosen
 * Java home, either by setting the home for a scope or by adding that home to the path. Each
 * dialog first collects candidates, either detected installations or configured environment rows,
 * and shows an informational message and stops if there are none. It then stacks a picker, the
 * user and machine scope options and, in some dialogs, path cleanup controls, and waits for the
 * apply dialog to be confirmed. Only after confirmation does it call the environment service,
 * refresh the page status and report success, or show the exception text.
 */
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    private async Task ShowSwitchDialogAsync(string title, EnvironmentScope? defaultScope, string defaultHome)
    {
        var installations = GetRepairCandidates();
        if (installations.Length == 0)
        {
            ShowMessage(Text.JavaMasterCouldNotDetectMoreInstallationForSynchronizing, InfoBarSeverity.Informational);
            return;
        }

        var picker = CreateInstallationPicker(installations, defaultHome, Text.JavaVersion);
        // A null default scope becomes the enum's zero value, so the same choice is preselected
        // every time no scope is given.
        var scope = CreateScopeControls(defaultScope.GetValueOrDefault(), Text.JavaHomeApplyTo);
        var cleanup = CreatePathCleanupControls(Text.DeleteRelatedPaths);
        var content = new StackPanel { Spacing = 10, MaxWidth = 520 };
        content.Children.Add(picker.Root);
        content.Children.Add(new TextBlock { Text = Text.Scope, Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"] });
        content.Children.Add(scope.User);
        content.Children.Add(scope.Machine);
        content.Children.Add(cleanup.Cleanup);
        content.Children.Add(cleanup.Status);
        content.Children.Add(cleanup.Scroller);

        // Recomputes the cleanup candidates from the current scope and selection; a null selection
        // passes a null home path instead of failing.
        void RefreshCleanup()
        {
            RefreshPathCleanupCandidates(scope.SelectedScope, picker.SelectedItem?.HomePath, cleanup);
        }

        // Only Checked is handled, so the list is rebuilt when a scope option becomes checked,
        // which is also when the other one changes.
        picker.SelectionChanged += (_, _) => RefreshCleanup();
        scope.User.Checked += (_, _) => RefreshCleanup();
        scope.Machine.Checked += (_, _) => RefreshCleanup();
        WireCleanupEnabled(cleanup);
        // The handlers fire only on later changes, so this first call fills the list for the
        // preselected installation and scope before the dialog opens.
        RefreshCleanup();

        // The picker, scope and cleanup state are read only after the dialog closes, so they
        // reflect the user's final choices.
        if (!await ShowApplyDialogAsync(title, content)) return;
        // Confirming with nothing selected applies nothing and shows no message.
        if (picker.SelectedItem is not { } selected) return;

        await ApplyPathTargetAsync(selected.HomePath, scope.SelectedScope, GetSelectedCleanupEntries(cleanup));
    }

    /// <summary>
    /// Same candidates and layout as the switch dialog but with no cleanup list; it only sets the
    /// home for the chosen scope.
    /// </summary>
    private async Task ShowPathRepairDialogAsync(string title, EnvironmentScope? defaultScope, string? defaultHome)
    {
        var installations = GetRepairCandidates();
        if (installations.Length == 0)
        {
            ShowMessage(Text.JavaMasterCouldNotDetectMoreInstallationForSynchronizing, InfoBarSeverity.Informational);
            return;
        }

        var picker = CreateInstallationPicker(installations, defaultHome, Text.ReferenceInstallation);
        var scope = CreateScopeControls(defaultScope.GetValueOrDefault(), Text.SwitchPath);
        var content = new StackPanel { Spacing = 10, MaxWidth = 520 };
        content.Children.Add(picker.Root);
        content.Children.Add(new TextBlock { Text = Text.Scope, Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"] });
        content.Children.Add(scope.User);
        content.Children.Add(scope.Machine);

        if (!await ShowApplyDialogAsync(title, content)) return;
        if (picker.SelectedItem is not { } selected) return;

        try
        {
            // The service call is evaluated as an argument, so the change starts before the helper
            // runs; the helper only awaits it under the status text.
            await AwaitWithDelayedStatusAsync(
                Text.ApplyingChanges,
                _environmentService.SetJavaHomeAsync(selected.HomePath, scope.SelectedScope));
            // Runs only when the change succeeded; on an exception the status is left as it was
            // and the message is shown instead.
            RefreshStatus();
            ShowMessage(Text.SwitchedToSelectedJavaVersion, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private async Task ShowSwitchSinglePathDialogAsync(EnvironmentScope defaultScope)
    {
        // Keeps path rows whose state is Configured or Mismatch and that resolve to a non-blank
        // Java home; a Configured row whose home is only spaces is dropped.
        var rows = BuildEnvironmentRows()
            .Where(row => row.Kind == JavaEnvironmentKind.Path
                && row.State is JavaEnvironmentState.Configured or JavaEnvironmentState.Mismatch
                && !string.IsNullOrWhiteSpace(row.JavaHomePath))
            .ToArray();
        if (rows.Length == 0)
        {
            ShowMessage(Text.JavaMasterCouldNotDetectVariablesThatCanBeSwitched, InfoBarSeverity.Informational);
            return;
        }

        var picker = CreateEnvironmentRowPicker(rows, Text.EnvironmentVariable);
        var scope = CreateScopeControls(defaultScope, Text.SwitchPathApplyTo);
        var content = new StackPanel { Spacing = 10, MaxWidth = 520 };
        content.Children.Add(picker.Root);
        content.Children.Add(new TextBlock { Text = Text.Scope, Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"] });
        content.Children.Add(scope.User);
        content.Children.Add(scope.Machine);

        if (!await ShowApplyDialogAsync(Text.SwitchPathOnly, content)) return;
        // Blank homes were already filtered out above, so a non-null home here is usable as the
        // target.
        if (picker.SelectedItem?.JavaHomePath is not { } homePath) return;

        try
        {
            await AwaitWithDelayedStatusAsync(
                Text.ApplyingChanges,
                _environmentService.SetJavaHomeAsync(homePath, scope.SelectedScope));
            RefreshStatus();
            ShowMessage(Text.SwitchedToSelectedJavaVersion, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    /// <summary>
    /// The mirror of the previous dialog: it picks a configured home row and applies that home to
    /// the path, with optional removal of related path entries.
    /// </summary>
    private async Task ShowApplyPathOnlyDialogAsync(EnvironmentScope defaultScope)
    {
        // Selects home rows rather than path rows, under the same state and non-blank rules as the
        // path switch.
        var rows = BuildEnvironmentRows()
            .Where(row => row.Kind == JavaEnvironmentKind.JavaHome
                && row.State is JavaEnvironmentState.Configured or JavaEnvironmentState.Mismatch
                && !string.IsNullOrWhiteSpace(row.JavaHomePath))
            .ToArray();
        if (rows.Length == 0)
        {
            ShowMessage(Text.JavaMasterCouldNotDetectVariablesThatCanBeApplied, InfoBarSeverity.Informational);
            return;
        }

        var picker = CreateEnvironmentRowPicker(rows, Text.EnvironmentVariable);
        var scope = CreateScopeControls(defaultScope, Text.SwitchPathApplyTo);
        var cleanup = CreatePathCleanupControls(Text.DeleteRelatedPaths);
        var content = new StackPanel { Spacing = 10, MaxWidth = 520 };
        content.Children.Add(picker.Root);
        content.Children.Add(new TextBlock { Text = Text.Scope, Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"] });
        content.Children.Add(scope.User);
        content.Children.Add(scope.Machine);
        content.Children.Add(cleanup.Cleanup);
        content.Children.Add(cleanup.Status);
        content.Children.Add(cleanup.Scroller);

        void RefreshCleanup()
        {
            RefreshPathCleanupCandidates(scope.SelectedScope, picker.SelectedItem?.JavaHomePath, cleanup);
        }

        picker.SelectionChanged += (_, _) => RefreshCleanup();
        scope.User.Checked += (_, _) => RefreshCleanup();
        scope.Machine.Checked += (_, _) => RefreshCleanup();
        WireCleanupEnabled(cleanup);
        RefreshCleanup();

        if (!await ShowApplyDialogAsync(Text.ApplyPathOnly, content)) return;
        if (picker.SelectedItem?.JavaHomePath is not { } homePath) return;

        await ApplyPathTargetAsync(homePath, scope.SelectedScope, GetSelectedCleanupEntries(cleanup));
    }

    /// <summary>
    /// Adds the row's Java home to the path of the target scope and can remove the row's own path
    /// entry from its original scope.
    /// </summary>
    private async Task ShowAddPathCleanupDialogAsync(JavaEnvironmentRow row, EnvironmentScope targetScope)
    {
        var javaHome = row.JavaHomePath;
        // A row without a Java home closes silently, with no dialog and no message.
        if (javaHome is null)
        {
            return;
        }

        var removeSourceCheckBox = new CheckBox
        {
            Content = Text.RemoveFromScopePathPrefix + FormatScope(row.Scope) + Text.RemoveFromScopePathSuffix,
            IsChecked = true
        };
        // A fixed automation id lets UI automation find this checkbox.
        AutomationProperties.SetAutomationId(removeSourceCheckBox, "RemoveSourcePathCheckBox");
        var cleanup = CreatePathCleanupControls(Text.AddPathsUnderJavaHomeToPath);

        var content = new StackPanel { Spacing = 10, MaxWidth = 520 };
        content.Children.Add(new TextBlock { Text = javaHome, TextWrapping = TextWrapping.Wrap, Foreground = GetBrush("TextBrush", "TextFillColorPrimaryBrush") });
        content.Children.Add(removeSourceCheckBox);
        content.Children.Add(cleanup.Cleanup);
        content.Children.Add(cleanup.Status);
        content.Children.Add(cleanup.Scroller);

        // Home and scope are fixed in this dialog, so the candidates are computed once and no
        // change handlers are attached.
        RefreshPathCleanupCandidates(targetScope, javaHome, cleanup);
        WireCleanupEnabled(cleanup);

        if (!await ShowApplyDialogAsync(Text.AddPathUnderJavaHome + FormatScope(targetScope), content)) return;

        try
        {
            await AwaitWithDelayedStatusAsync(
                Text.ApplyingChanges,
                _environmentService.AddToPathAsync(javaHome, targetScope, GetSelectedCleanupEntries(cleanup)));
            // IsChecked is nullable, so only an explicit check counts. Removal runs only after the
            // add succeeded; if the add throws, the catch skips it. The row's scope can differ
            // from the target scope, which lets an entry move from one scope's path to the other.
            if (removeSourceCheckBox.IsChecked == true && !string.IsNullOrWhiteSpace(row.PathEntry))
            {
                await AwaitWithDelayedStatusAsync(
                    Text.TheRelatedJavaPathsAreBeingCleaned,
                    _environmentService.CleanPathAsync(row.Scope, [row.PathEntry]));
            }

            // Refreshes once, after both the add and the optional removal have finished.
            RefreshStatus();
            ShowMessage(Text.AddedPathUnderJavaHomeToPath, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }
}
