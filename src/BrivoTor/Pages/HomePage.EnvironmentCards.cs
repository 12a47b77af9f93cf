using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace BrivoTor.Pages;

/// <summary>
/// The JAVA_HOME and PATH cards of HomePage.xaml: they show the current values and switch, repair,
/// undo and explain them through IEnvironmentService.
/// </summary>
public sealed partial class HomePage
{
    private sealed record JavaHomeChange(EnvironmentScope Scope, string? PreviousValue);

    private sealed record PathChange(EnvironmentScope Scope, string? PreviousHome, string NewHome);

    private JavaHomeChange? _lastJavaHomeChange;
    private PathChange? _lastPathChange;
    private JavaHomeChange? _disabledJavaHome;
    private PathChange? _disabledPath;
    private bool _updatingEnvironmentCards;

    /// <summary>
    /// The user value wins over the machine value, as it does for the programs the user starts.
    /// </summary>
    private (EnvironmentScope Scope, string? Value) GetEffectiveJavaHome()
    {
        var user = CurrentJavaHome(EnvironmentScope.User);
        return !string.IsNullOrWhiteSpace(user)
            ? (EnvironmentScope.User, user)
            : (EnvironmentScope.Machine, CurrentJavaHome(EnvironmentScope.Machine));
    }

    /// <summary>
    /// The machine PATH comes first in a process's PATH, so its first Java entry is the one used.
    /// </summary>
    private JavaPathEntryCandidate? GetEffectivePathEntry()
    {
        var homes = _allInstallations.Select(item => item.HomePath).ToArray();
        return _environmentService.FindJavaPathEntries(EnvironmentScope.Machine, null, homes).FirstOrDefault(item => item.Valid)
            ?? _environmentService.FindJavaPathEntries(EnvironmentScope.User, null, homes).FirstOrDefault(item => item.Valid)
            ?? _environmentService.FindJavaPathEntries(EnvironmentScope.Machine, null, homes)
                .Concat(_environmentService.FindJavaPathEntries(EnvironmentScope.User, null, homes))
                .FirstOrDefault();
    }

    private void UpdateEnvironmentCards()
    {
        _updatingEnvironmentCards = true;
        try
        {
            var (scope, value) = GetEffectiveJavaHome();
            var hasJavaHome = !string.IsNullOrWhiteSpace(value);
            JavaHomeValueTextBlock.Text = hasJavaHome ? value : KeywordResourcesMissing;
            ToolTipService.SetToolTip(JavaHomeValueTextBlock, value);
            JavaHomeUserScopeButton.Visibility = hasJavaHome && scope == EnvironmentScope.User ? Visibility.Visible : Visibility.Collapsed;
            JavaHomeSystemScopeButton.Visibility = hasJavaHome && scope == EnvironmentScope.Machine ? Visibility.Visible : Visibility.Collapsed;
            var processValue = System.Environment.GetEnvironmentVariable("JAVA_HOME");
            JavaHomeProcessScopeButton.Visibility = !string.IsNullOrWhiteSpace(processValue) && !PathsEqual(processValue, value) ? Visibility.Visible : Visibility.Collapsed;
            JavaHomeRepairButton.Visibility = hasJavaHome && !IsValidJavaHome(value!) ? Visibility.Visible : Visibility.Collapsed;
            JavaHomeToggle.IsOn = hasJavaHome || _disabledJavaHome is null;
            JavaHomeDisabledTextBlock.Visibility = JavaHomeToggle.IsOn ? Visibility.Collapsed : Visibility.Visible;

            var entry = GetEffectivePathEntry();
            PathEntryTextBlock.Text = entry?.Entry ?? KeywordResourcesMissing;
            ToolTipService.SetToolTip(PathEntryTextBlock, entry?.NormalizedPath);
            PathPrefixTextBlock.Text = entry?.HomePath is { } home
                ? FindInstallation(home) is { } installation ? $"{installation.DisplayName} · {installation.VersionText}" : GetExternalJavaDisplayName(home)
                : string.Empty;
            PathUserScopeButton.Visibility = entry?.Scope == EnvironmentScope.User ? Visibility.Visible : Visibility.Collapsed;
            PathSystemScopeButton.Visibility = entry?.Scope == EnvironmentScope.Machine ? Visibility.Visible : Visibility.Collapsed;
            var processPath = System.Environment.GetEnvironmentVariable("Path") ?? string.Empty;
            PathProcessScopeButton.Visibility = entry is not null && !processPath.Contains(entry.Entry, StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
            PathRepairButton.Visibility = entry is { Valid: false } ? Visibility.Visible : Visibility.Collapsed;
            PathToggle.IsOn = entry is not null || _disabledPath is null;
            PathDisabledTextBlock.Visibility = PathToggle.IsOn ? Visibility.Collapsed : Visibility.Visible;
        }
        finally
        {
            _updatingEnvironmentCards = false;
        }
    }

    private static string KeywordResourcesMissing => BrivoTor.Helpers.KeywordResources.Missing;

    private async Task RunEnvironmentChangeAsync(Task change)
    {
        try
        {
            await AwaitWithDelayedStatusAsync(Loc.Get("OperationRunning"), change);
            RefreshStatus();
            ShowMessage(Loc.Get("EnvironmentChanged"), InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
            RefreshStatus();
        }
    }

    /// <summary>
    /// Off clears JAVA_HOME in the scope that sets it and remembers the value; on puts it back.
    /// </summary>
    private async void OnEnableJavaEnvironmentValueToggled(object sender, RoutedEventArgs e)
    {
        if (_updatingEnvironmentCards)
        {
            return;
        }

        if (!JavaHomeToggle.IsOn)
        {
            var (scope, value) = GetEffectiveJavaHome();
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            _disabledJavaHome = new JavaHomeChange(scope, value);
            _lastJavaHomeChange = _disabledJavaHome;
            await RunEnvironmentChangeAsync(_environmentService.ClearJavaHomeAsync(scope));
            return;
        }

        if (_disabledJavaHome is { PreviousValue: { } previous } disabled)
        {
            _disabledJavaHome = null;
            _lastJavaHomeChange = new JavaHomeChange(disabled.Scope, null);
            await RunEnvironmentChangeAsync(_environmentService.SetJavaHomeAsync(previous, disabled.Scope));
        }
    }

    /// <summary>
    /// Off takes the Java entries out of the PATH that holds the effective one and remembers its
    /// home; on adds that home's bin folder back in front.
    /// </summary>
    private async void OnEnableJavaEnvironmentPathToggled(object sender, RoutedEventArgs e)
    {
        if (_updatingEnvironmentCards)
        {
            return;
        }

        if (!PathToggle.IsOn)
        {
            if (GetEffectivePathEntry() is not { } entry)
            {
                return;
            }

            var entries = _environmentService.FindJavaPathEntries(entry.Scope, null, _allInstallations.Select(item => item.HomePath))
                .Select(item => item.Entry)
                .ToArray();
            _disabledPath = new PathChange(entry.Scope, entry.HomePath, entry.HomePath ?? entry.NormalizedPath);
            _lastPathChange = null;
            await RunEnvironmentChangeAsync(_environmentService.CleanPathAsync(entry.Scope, entries));
            return;
        }

        if (_disabledPath is { PreviousHome: { } home } disabled)
        {
            _disabledPath = null;
            _lastPathChange = new PathChange(disabled.Scope, null, home);
            await RunEnvironmentChangeAsync(_environmentService.AddToPathAsync(home, disabled.Scope));
        }
    }

    /// <summary>
    /// Reads the values again; a JAVA_HOME that points nowhere opens the repair dialog.
    /// </summary>
    private async void JavaHomeRepairButton_Click(object sender, RoutedEventArgs e)
    {
        var (scope, value) = GetEffectiveJavaHome();
        RefreshStatus();
        if (!string.IsNullOrWhiteSpace(value) && !IsValidJavaHome(value))
        {
            await ShowPathRepairDialogAsync(AppResources.HomePage.RepairJavaHomePath, scope, null);
        }
    }

    private async void PathRepairButton_Click(object sender, RoutedEventArgs e)
    {
        var entry = GetEffectivePathEntry();
        RefreshStatus();
        if (entry is { Valid: false })
        {
            await ShowSwitchDialogAsync(AppResources.HomePage.FixThisJavaEntry, entry.Scope, string.Empty);
        }
    }

    /// <summary>
    /// Puts back the JAVA_HOME value the page's last change replaced.
    /// </summary>
    private async void UndoJavaHome_Click(object sender, RoutedEventArgs e)
    {
        if (_lastJavaHomeChange is not { } change)
        {
            ShowMessage(Loc.Get("NothingToUndo"), InfoBarSeverity.Informational);
            return;
        }

        _lastJavaHomeChange = null;
        _disabledJavaHome = null;
        await RunEnvironmentChangeAsync(change.PreviousValue is null
            ? _environmentService.ClearJavaHomeAsync(change.Scope)
            : _environmentService.SetJavaHomeAsync(change.PreviousValue, change.Scope));
    }

    /// <summary>
    /// Takes the page's last PATH entry out again and puts the Java that was first before back in
    /// front.
    /// </summary>
    private async void UndoPath_Click(object sender, RoutedEventArgs e)
    {
        if (_lastPathChange is not { } change)
        {
            ShowMessage(Loc.Get("NothingToUndo"), InfoBarSeverity.Informational);
            return;
        }

        _lastPathChange = null;
        _disabledPath = null;
        string[] added = [Path.Combine(change.NewHome, "bin"), change.NewHome];
        await RunEnvironmentChangeAsync(change.PreviousHome is null
            ? _environmentService.CleanPathAsync(change.Scope, added)
            : _environmentService.AddToPathAsync(change.PreviousHome, change.Scope, added));
    }

    /// <summary>
    /// Remembers what the page's next PATH change replaces, for UndoPath_Click.
    /// </summary>
    private void RememberPathChange(string newHome, EnvironmentScope scope)
    {
        var previous = _environmentService.FindJavaPathEntries(scope, newHome, _allInstallations.Select(item => item.HomePath))
            .FirstOrDefault(item => item.Valid);
        _lastPathChange = new PathChange(scope, previous?.HomePath, newHome);
    }

    private async void EnvironmentHelpButton_Click(object sender, RoutedEventArgs e)
        => await ShowEnvironmentHelpAsync(Loc.Get("EnvironmentHelpTitle"), Loc.Get("EnvironmentHelpBody"));

    private async void JavaHomeHowTo_Click(object sender, RoutedEventArgs e)
        => await ShowEnvironmentHelpAsync(Loc.Get("JavaHomeHowToTitle"), Loc.Get("JavaHomeHowToBody"));

    private async void PathHowTo_Click(object sender, RoutedEventArgs e)
        => await ShowEnvironmentHelpAsync(Loc.Get("PathHowToTitle"), Loc.Get("PathHowToBody"));

    private async Task ShowEnvironmentHelpAsync(string title, string body)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true },
            CloseButtonText = SR.Common_OK,
            DefaultButton = ContentDialogButton.Close
        };
        await dialog.ShowAsync();
    }
}
