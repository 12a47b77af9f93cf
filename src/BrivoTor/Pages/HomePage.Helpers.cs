using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace BrivoTor.Pages;

/// <summary>
/// The page's dialog automation ids, clipboard and automation helpers, the current JAVA_HOME and
/// PATH kits, applying a JAVA_HOME target, the empty state, the info bar's undo action and config
/// copies.
/// </summary>
public sealed partial class HomePage
{
    /// <summary>
    /// Automation ids of the page's dialogs; not texts.
    /// </summary>
    private static class AppAutomationIds
    {
        public const string UndoRemoveButton = "UndoRemoveButton";
        public const string SetJavaHomePicker = "SetJavaHomePicker";
        public const string SetJavaHomeTarget = "SetJavaHomeTarget";
        public const string SetJavaHomeCleanup = "SetJavaHomeCleanup";
        public const string SetJavaHomeFromPathPicker = "SetJavaHomeFromPathPicker";
        public const string SetJavaHomeFromPathTarget = "SetJavaHomeFromPathTarget";
        public const string SetPathFromJavaHomePicker = "SetPathFromJavaHomePicker";
        public const string SetPathFromJavaHomeTarget = "SetPathFromJavaHomeTarget";
        public const string PostApplyAiCheck = "PostApplyAiCheck";
        public const string ScopeGroupSuffix = "ScopeGroup";
        public const string UserScopeSuffix = "UserScope";
        public const string MachineScopeSuffix = "MachineScope";
    }

    /// <summary>
    /// This app ships no AI inspection of a Java home, so the option is never offered.
    /// </summary>
    private static class AiIntegrationFeature
    {
        public static bool IsEnabled(JavaManagerConfig config) => false;
    }

    private static class ClipboardText
    {
        /// <summary>
        /// Returns false when the clipboard is held by another process.
        /// </summary>
        public static bool TrySetText(string? text)
        {
            try
            {
                var package = new DataPackage();
                package.SetText(text ?? string.Empty);
                Clipboard.SetContent(package);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    private static void SetAutomationId(DependencyObject element, string automationId)
        => AutomationProperties.SetAutomationId(element, automationId);

    private string? CurrentJavaHome(EnvironmentScope scope)
        => _environmentService.GetVariable("JAVA_HOME", scope);

    /// <summary>
    /// Installations one of whose homes a PATH entry of either scope points to.
    /// </summary>
    private IReadOnlyList<JavaInstallation> GetPathJavaInstallations()
    {
        var homes = _environmentService.FindJavaPathEntries(EnvironmentScope.Machine, null, _allInstallations.Select(item => item.HomePath))
            .Concat(_environmentService.FindJavaPathEntries(EnvironmentScope.User, null, _allInstallations.Select(item => item.HomePath)))
            .Select(candidate => candidate.HomePath)
            .ToArray();
        return _allInstallations.Where(item => homes.Any(home => PathsEqual(home, item.HomePath))).ToArray();
    }

    private async Task ApplyHomeTargetAsync(JavaInstallation installation, EnvironmentScope scope, bool inspectAfterApply)
    {
        try
        {
            _lastJavaHomeChange = new JavaHomeChange(scope, CurrentJavaHome(scope));
            await AwaitWithDelayedStatusAsync(
                Text.ApplyingChanges,
                _environmentService.SetJavaHomeAsync(installation.HomePath, scope));
            RefreshStatus();
            ShowMessage(Text.SwitchedToSelectedJavaVersion, InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message, InfoBarSeverity.Error);
        }
    }

    private void SetEmptyState(string glyph, string title, string text, bool showFolderSetting, bool isLocationButtonEnabled)
    {
        EmptyStateGlyph.Glyph = glyph;
        EmptyStateTitle.Text = title;
        EmptyStateText.Text = text;
        EmptyStateLocationButton.Visibility = showFolderSetting ? Visibility.Visible : Visibility.Collapsed;
        EmptyStateLocationButton.IsEnabled = isLocationButtonEnabled;
    }

    /// <summary>
    /// Puts the undo action back on the info bar for an undo snapshot, or clears the action.
    /// </summary>
    private void SetPageActionButton(object? tag)
    {
        if (tag is RemovedInstallationUndo undo)
        {
            ShowRemovedFromListMessage(undo);
            return;
        }

        PageInfoBar.ActionButton = null;
    }

    private static JavaManagerConfig CloneConfig(JavaManagerConfig config) => new()
    {
        ActiveRootPath = config.ActiveRootPath,
        InstallationRoots = [.. config.InstallationRoots],
        ManagedInstallations = [.. config.ManagedInstallations],
        IgnoredInstallations = [.. config.IgnoredInstallations],
        AutoSync = config.AutoSync,
        AutoDiscover = config.AutoDiscover
    };
}
