/*
 * Handles the home page's actions on one Java installation and its dialogs for the Java home and
 * PATH, as part of the HomePage class. Removing an entry snapshots page and config state into a
 * RemovedInstallationUndo, saves the config, and restores from that snapshot when the save throws
 * or the user undoes. Deleting files starts a license lookup and a reference scan together, may
 * first explain why the folder itself cannot go, then shows a dialog whose close paths restore
 * backed-up references. The environment dialogs collect an installation and a user or machine
 * scope, then run the change through the operation manager and show the resulting report.
 */
using System.Collections.ObjectModel;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    private const double FoojaySecondaryOrderChance = 0.4357;
    private const double SdkmanAfterFoojayPadding = 6d;
    private const int StateTransitionDurationMilliseconds = 180;
    private const double UpdateCheckProviderStackHeight = 30d;
    private readonly IAppConfigService _configService;
    private readonly IEnvironmentService _environmentService;
    private readonly IJavaDeletionService _deletionService;
    private readonly IJavaInstallationService _installationService;
    private readonly IJavaInstallerService _installerService;
    private readonly IJavaOperationManager _operationManager;
    private readonly IJavaReleaseService _releaseService;
    private readonly IJavaUpdateLookupService _updateLookupService;
    private readonly ISettingsService _settingsService;
    private readonly IUserNotificationService _userNotificationService;
    private readonly IDesktopTelemetry _telemetry;
    private CancellationTokenSource? _refreshCancellation;
    private CancellationTokenSource? _updateCheckCancellation;
    private BrivoTor.Services.JavaUpdateProvider _secondaryUpdateProvider = BrivoTor.Services.JavaUpdateProvider.Sdkman;
    /// <summary>
    /// Snapshot for the latest removal from the list. RemoveFromList_Click sets it; a failed save
    /// or a successful undo clears it. Since there is one slot, only the latest removal can be
    /// undone.
    /// </summary>
    private RemovedInstallationUndo? _removedInstallationUndo;
    /// <summary>
    /// Current sort order. It starts at Newest, removing an entry switches it to Vendor, and undo
    /// puts back the value held in the snapshot.
    /// </summary>
    private BrivoTor.Models.InstallationSort _installationSort = BrivoTor.Models.InstallationSort.Newest;
    private bool _hasLoaded;
    private bool _hasEnteredNormalHomeState;
    private Flyout? _javaStatusFlyout;
    private StackPanel? _environmentRowsPanel;
    private int _updateCheckStatusTransitionVersion;
    private int _stateTransitionVersion;
    private const string UpdateCheckTelemetryEvent = "java_update_check_completed";
    private const string UpdateCheckClickTelemetryEvent = "java_update_check_clicked";
    private const string DiscoverWindowsGlyph = "\uE721";
    private bool _updateCheckIncludesSecondaryUpdateCheck;
    private IReadOnlyList<JavaUpdateLookupFailure> _updateCheckCompletedFailures = [];
    private int _updateCheckStartedCount;
    private int _updateCheckSuccessfulCount;
    private int _updateCheckSkippedCount;
    private int _updateCheckFailedCount;
    private System.Diagnostics.Stopwatch? _updateCheckStopwatch;
    /// <summary>
    /// Hides an installation from the page and persists that choice. The undo snapshot is built
    /// before anything changes, so it holds the full list, the diagnostics text and visibility, the
    /// empty-state title, both automatic flags, a copy of the roots and the sort. The page is
    /// updated before the config is saved, and if the save throws, the catch rolls every change
    /// back from that same snapshot.
    /// </summary>
    private async void RemoveFromList_Click(object sender, RoutedEventArgs e)
    {
        // Only a sender whose Tag names a home path still in the list gets past this check;
        // anything else is ignored.
        if (!TryGetInstallation(sender, out var installation))
        {
            return;
        }

        // Every entry with the same home path, compared without regard to case, is dropped. For
        // example, removing C:\Java\jdk-21 also drops an entry stored as C:\JAVA\JDK-21.
        var remainingInstallations = _allInstallations
            .Where(item => !string.Equals(item.HomePath, installation.HomePath, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        // The undo object takes the current list as it stands. _allInstallations is replaced
        // below, not edited in place.
        var undo = new RemovedInstallationUndo(
            installation,
            _allInstallations,
            ApiDiagnosticsText.Text,
            ApiDiagnosticsCard.Visibility,
            EmptyStateTitle.Text,
            _config.AutoSync,
            _config.AutoDiscover,
            _config.InstallationRoots.Select(item => item with { }).ToList(),
            _installationSort);

        _allInstallations = remainingInstallations;
        _removedInstallationUndo = undo;
        // Removing from the list is more than a view change. The home is recorded in the config as
        // manually removed, both automatic flags are turned off and the sort switches to Vendor.
        // Undo and the save-failure path must reverse every one of these.
        _config.IgnoredInstallations.Add(installation.HomePath);
        _config.AutoSync = false;
        _config.AutoDiscover = false;
        _installationSort = BrivoTor.Models.InstallationSort.Vendor;
        try
        {
            // The diagnostics card and the empty state switch to the manually adjusted texts; the
            // snapshot keeps the previous values for undo and rollback.
            ApiDiagnosticsText.Text = AppText.AdjustedWindowsEntriesDescription;
            ApiDiagnosticsCard.Visibility = Visibility.Visible;
            SetEmptyState(DiscoverWindowsGlyph, AppText.HomeInstallationsEmpty, AppText.NoLocalJavaFound, showFolderSetting: false, isLocationButtonEnabled: true);
            UpdateInstallationCountText();
            ApplyFilterAndSort();
            // The undo message appears before the save completes. A failing save then reaches the
            // catch, which reports the error.
            ShowRemovedFromListMessage(undo);
            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
        }
        catch (Exception exception)
        {
            // Rollback reverses the changes above: list, undo slot, ignored homes, flags, roots,
            // sort and page texts. The list is rebuilt from copies of the snapshot's entries.
            _allInstallations = undo.AllInstallations!.Select(item => item with { }).ToArray();
            _removedInstallationUndo = null;
            // Every ignored entry that matches the home without regard to case is removed, using
            // the same comparison as the filter above.
            _ = _config.IgnoredInstallations.RemoveAll(item => string.Equals(item, installation.HomePath, StringComparison.OrdinalIgnoreCase));
            _config.AutoSync = undo.PreviousAutoSync;
            _config.AutoDiscover = undo.PreviousAutoDiscover;
            _config.InstallationRoots = undo.PreviousInstallationRoots!.Select(item => item with { }).ToList();
            _installationSort = undo.PreviousInstallationSort;
            ApiDiagnosticsText.Text = undo.PreviousDiagnosticsText;
            ApiDiagnosticsCard.Visibility = undo.PreviousDiagnosticsVisibility;
            EmptyStateTitle.Text = undo.PreviousEmptyStateTitle;
            ApplyFilterAndSort();
            _telemetry.CaptureException(exception, "移出列表保存配置失败");
            ShowMessage(AppText.RemoveFromList, exception.Message, InfoBarSeverity.Error);
        }
    }

    /// <summary>
    /// Undoes the latest removal. The config changes are built on a clone and saved first. Only
    /// after a successful save do the list, sort and page texts come back. A failed save therefore
    /// leaves the page in its removed state, and the undo slot and action button remain, so undo
    /// can be tried again.
    /// </summary>
    private async void UndoRemoveFromList_Click(object sender, RoutedEventArgs e)
    {
        // There is nothing to undo once the slot is empty, for example after a successful undo or
        // a failed removal save.
        if (_removedInstallationUndo is not { } undo)
        {
            return;
        }

        // The current action's Tag is kept so the button can be handed back if the save fails.
        // Either button type is read; any other content gives null.
        var previousActionTag = PageInfoBar.ActionButton switch
        {
            HyperlinkButton hyperlink => hyperlink.Tag,
            Button button => button.Tag,
            _ => null
        };
        // The action is taken off the info bar while the save runs, so the undo cannot be clicked
        // a second time meanwhile.
        SetPageActionButton(null);
        try
        {
            var savedConfig = _config;
            // Edits go to a clone, so the live config object is untouched until the swap below.
            var candidateConfig = CloneConfig(_config);
            // Removes every ignored entry matching the home without regard to case, mirroring how
            // the removal compared paths.
            candidateConfig.IgnoredInstallations = candidateConfig.IgnoredInstallations.Where(item => !string.Equals(item, undo.Installation!.HomePath, StringComparison.OrdinalIgnoreCase)).ToList();
            candidateConfig.AutoSync = undo.PreviousAutoSync;
            candidateConfig.AutoDiscover = undo.PreviousAutoDiscover;
            candidateConfig.InstallationRoots = undo.PreviousInstallationRoots!.Select(item => item with { }).ToList();

            // SaveAsync is given _config, so the candidate is swapped in before saving, and the
            // previous object is put back if the save fails.
            _config = candidateConfig;
            try
            {
                await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            }
            catch
            {
                _config = savedConfig;
                SetPageActionButton(previousActionTag);
                // Rethrown so the outer catch shows the error message.
                throw;
            }

            // The list is restored from copies of the snapshot's entries, so the snapshot is not
            // shared with the live list.
            _allInstallations = undo.AllInstallations!.Select(item => item with { }).ToArray();
            _installationSort = undo.PreviousInstallationSort;
            _removedInstallationUndo = null;
            ApiDiagnosticsText.Text = undo.PreviousDiagnosticsText;
            ApiDiagnosticsCard.Visibility = undo.PreviousDiagnosticsVisibility;
            EmptyStateTitle.Text = undo.PreviousEmptyStateTitle;
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            ShowMessage(AppText.UndoRemove, ex.Message, InfoBarSeverity.Error);
        }
    }

    /// <summary>
    /// Deletes an installation's files after a confirmation dialog. A protected root only gets an
    /// explanation. When the folder itself may not be deleted, deleteHome turns false and the flow
    /// continues with its references only. The dialog's close paths restore backed-up references. A
    /// confirmed dialog hands the scan, licenses and deleteHome to DeleteFilesAsync inside a busy
    /// operation, and the entry leaves the list unless that operation fails.
    /// </summary>
    private async void DeleteFiles_Click(object sender, RoutedEventArgs e)
    {
        if (!TryGetInstallation(sender, out var installation))
        {
            return;
        }

        // Protected roots never reach the scan or any deletion.
        if (IsProtectedRoot(installation))
        {
            await ShowProtectedRootDialogAsync(installation.HomePath);
            return;
        }

        // Every dialog below needs this root; a page that is no longer attached stops here before
        // any scan starts.
        var owner = XamlRoot;
        if (owner is null)
        {
            return;
        }

        // Started here and awaited only after the blocked-reason dialog, so it runs alongside the
        // scan and any dialog shown first.
        var licensesTask = LocateSoftwareLicensesAsync(FeatureAvailability.AI(_config).JavaInspectorPath, CancellationToken.None);
        // The scan has its own token source, which only restoreAndCloseDialog cancels.
        var scanCancellation = new CancellationTokenSource();
        var scanTask = FindJavaReferencesAsync(installation, scanCancellation.Token);
        var isDirectChild = IsDirectChildOfConfiguredRoot(installation);
        var deleteHome = true;
        // Only a folder directly under a configured installation root may be deleted; any other
        // folder is blocked without asking further. A direct child is checked for open files.
        var blockedReason = !isDirectChild
            ? new JavaFileDeletionBlockedReason
            {
                Kind = JavaFileDeletionBlockedKind.DirectRootChild,
                Message = AppText.DeleteJavaHomeFilesBlockedMessage
            }
            : await CheckFileDeletionBlockedAsync(installation.HomePath, CancellationToken.None);
        // A blocked home still leads on to the main dialog; with deleteHome false, only the
        // references can be handled.
        if (blockedReason is not null)
        {
            deleteHome = false;
            var blockedDialog = new ContentDialog
            {
                Title = AppText.DeleteJavaHomeFilesBlockedTitle,
                Content = new TextBlock
                {
                    Text = blockedReason.Message,
                    TextWrapping = TextWrapping.Wrap
                },
                CloseButtonText = AppText.DeleteJavaHomeFilesBlockedCloseButton,
                PrimaryButtonText = AppText.DeleteJavaHomeFilesBlockedCopyCommandButton,
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = owner
            };
            SetAutomationId(blockedDialog, "JavaHomeDeleteFilesBlockedDialog");
            // Copies the recommended command and records whether the copy worked. Setting Cancel
            // keeps the dialog open in both outcomes.
            blockedDialog.PrimaryButtonClick += (dialogSender, args) =>
            {
                var copied = ClipboardText.TrySetText(blockedReason.RecommendedCommand);
                _telemetry.Capture(
                    AppAnalyticsEvents.DeleteJavaHomeFilesBlockedCommandCopyClicked,
                    CreateDeleteBlockedAnalyticsProperties(installation, blockedReason, copied));
                if (copied)
                {
                    // After a successful copy the open dialog switches to its copied texts, and
                    // the copy button is removed by clearing its text.
                    blockedDialog.Title = AppText.DeleteJavaHomeFilesBlockedCopiedTitle;
                    blockedDialog.CloseButtonText = AppText.DeleteJavaHomeFilesBlockedCopiedCloseButton;
                    blockedDialog.PrimaryButtonText = null;
                }
                else
                {
                    ShowMessage(AppText.CopyCommand, AppText.SaveImageCopyFailed, InfoBarSeverity.Warning);
                }

                args.Cancel = true;
            };
            // Recorded as the dialog opens, with copySucceeded null because nothing has been
            // copied yet.
            _telemetry.Capture(
                AppAnalyticsEvents.DeleteJavaHomeFilesBlocked,
                CreateDeleteBlockedAnalyticsProperties(installation, blockedReason, copySucceeded: null));
            await blockedDialog.ShowAsync();
        }

        // Both tasks are awaited only now; the scan's token has not been cancelled at this point.
        var licenses = await licensesTask;
        var scan = await scanTask;
        var selections = new ObservableCollection<JavaDeletionReferenceSelection>(
            scan.References.Select(reference => new JavaDeletionReferenceSelection(reference) { IsSelected = !deleteHome }));
        // The initial button text depends first on scan failure, then on the reference count.
        // updateButton replaces it from the selected references before the dialog shows.
        var dialog = new ContentDialog
        {
            Title = $"{AppText.Delete} {installation.DisplayName}",
            Content = new JavaDeletionDialogContent(installation.HomePath),
            PrimaryButtonText = scan.ScanFailed ? AppText.DeleteJavaHomeFilesRescanButton : scan.References.Count > 0 ? AppText.DeleteJavaHomeRemoveReferencesButton : AppText.DeleteJavaHomeFilesButton,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = owner
        };
        // Overrides the theme's ContentDialogMaxWidth resource for this dialog only.
        dialog.Resources["ContentDialogMaxWidth"] = 800.0;
        dialog.PrimaryButtonStyle = GetDestructivePrimaryButtonStyle();
        SetAutomationId(dialog, "JavaHomeDeleteDialog");
        var reportedInspectionActionEvent = false;

        void handleInspectionAction(object? sender, string action)
        {
            if (!reportedInspectionActionEvent)
            {
                reportedInspectionActionEvent = true;
                _telemetry.Capture(
                    AppAnalyticsEvents.DeleteJavaHomeFilesInspectionClicked,
                    CreateDeleteFilesAnalyticsProperties(installation, licenses.Count, scan.ScanFailed, deleteHome, deleteAppCacheFiles: false, action));
            }
        }

        // The content is the JavaDeletionDialogContent created in the initializer; the cast gives
        // access to its reference list.
        var content = (JavaDeletionDialogContent)dialog.Content!;
        content.ShowReferences(selections.Select(selection => selection.Reference).ToArray());

        void updateButton()
        {
            UpdateDeleteDialogButton(dialog, content, scan.ScanFailed);
        }

        // This restores any reference files already changed by the scan's backup before closing.
        // All buttons are disabled first so nothing else can start meanwhile. The scan is
        // cancelled and the method yields once before restoring. A partial restore, where the
        // restored count is below the backup's entry count, is reported on the page and gives the
        // buttons back, so closing can be tried again; cancellation is swallowed.
        async void restoreAndCloseDialog()
        {
            // All buttons are disabled first.
            dialog.IsPrimaryButtonEnabled = false;
            dialog.IsSecondaryButtonEnabled = false;
            // Clearing the close text also hides the close button while the restore runs.
            dialog.CloseButtonText = null;
            try
            {
                scanCancellation.Cancel();
                await Task.Yield();
                // The restore gets the default token, so it is not cancelled along with the scan.
                var restore = await RestoreFileReferencesAsync(scan.Backup, default);
                // For example, a backup with 3 entries of which 2 were restored throws; the
                // FailureMessage is shown and the dialog becomes usable again.
                if (restore.Restored != scan.Backup.Entries.Count)
                {
                    throw new InvalidOperationException(restore.FailureMessage);
                }

                // This telemetry waits for the license lookup to finish and runs on the UI
                // context, reporting the close reason escape; hiding the dialog does not wait for
                // it.
                _ = licensesTask.ContinueWith(
                    task => _telemetry.Capture(
                        AppAnalyticsEvents.DeleteJavaHomeFilesDialogClosed,
                        CreateDeleteFilesClosedAnalyticsProperties(installation, task.Result.Count, scan, deleteHome, deleteAppCacheFiles: false, "escape")),
                    TaskScheduler.FromCurrentSynchronizationContext());
                // Hiding completes the pending ShowAsync below with the result None.
                dialog.Hide();
            }
            catch (OperationCanceledException)
            {
            }
            catch (InvalidOperationException exception)
            {
                ShowMessage(exception.Message, InfoBarSeverity.Error);
                dialog.IsPrimaryButtonEnabled = true;
                dialog.IsSecondaryButtonEnabled = true;
                dialog.CloseButtonText = AppText.Cancel;
            }
        }

        void onNavigatedAway(object sender, RoutedEventArgs args)
        {
            // A page that still has a XamlRoot is treated as still shown and is left alone.
            if (this.XamlRoot is not null)
            {
                return;
            }

            // Unsubscribed first, so a later Unloaded event cannot start a second restore.
            Unloaded -= onNavigatedAway;
            restoreAndCloseDialog();
        }

        async Task confirmCloseAsync()
        {
            // Both buttons stay disabled while the confirmation is open, so neither can be pressed
            // again meanwhile.
            dialog.IsPrimaryButtonEnabled = false;
            dialog.IsSecondaryButtonEnabled = false;
            var confirmDialog = new ContentDialog
            {
                Title = AppText.DeleteJavaHomeReferencesCloseConfirmTitle,
                Content = new TextBlock
                {
                    Text = AppText.DeleteJavaHomeReferencesCloseConfirmMessage,
                    TextWrapping = TextWrapping.Wrap
                },
                PrimaryButtonText = AppText.CloseWindowConfirmButton,
                CloseButtonText = AppText.Cancel,
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = owner
            };
            SetAutomationId(confirmDialog, "JavaHomeDeleteReferencesCloseConfirmDialog");
            ContentDialogResult buttonResult;
            try
            {
                buttonResult = await confirmDialog.ShowAsync();
            }
            catch (InvalidOperationException)
            {
                // If the confirmation cannot be shown, the main dialog becomes usable again and
                // stays open.
                dialog.IsPrimaryButtonEnabled = true;
                dialog.IsSecondaryButtonEnabled = true;
                return;
            }
            // Confirming goes through the restore, which hides the dialog only when every
            // backed-up entry was restored.
            if (buttonResult is ContentDialogResult.Primary)
            {
                restoreAndCloseDialog();
                return;
            }
            dialog.IsPrimaryButtonEnabled = true;
            dialog.IsSecondaryButtonEnabled = true;
        }

        void onCloseRequested(object? sender, ContentDialogButtonClickEventArgs args)
        {
            // The click itself never closes the dialog; closing happens only through the Hide
            // inside restoreAndCloseDialog.
            args.Cancel = true;
            _ = confirmCloseAsync();
        }

        // Both the secondary and the close button are routed through the confirmation.
        dialog.SecondaryButtonClick += onCloseRequested;
        dialog.CloseButtonClick += onCloseRequested;
        updateButton();
        // Subscribed just before the dialog shows and removed in the finally below, so it covers
        // only the time the dialog is open.
        Unloaded += onNavigatedAway;
        _telemetry.Capture(
            AppAnalyticsEvents.DeleteJavaHomeFilesDialogOpened,
            CreateDeleteFilesAnalyticsProperties(installation, licenses.Count, scan.ScanFailed, deleteHome, deleteAppCacheFiles: false));
        // Since onCloseRequested cancels the other buttons, a result other than Primary comes from
        // Hide or another dismissal.
        var result = await dialog.ShowAsync();
        try
        {
            // A detached page stops here; the finally still unsubscribes and reports the close.
            if (this.XamlRoot is null)
            {
                return;
            }

            // On a None result, the scan is awaited to its end before the method leaves.
            if (result is ContentDialogResult.None)
            {
                _ = await scanTask;
            }
        }
        finally
        {
            Unloaded -= onNavigatedAway;
            // Any outcome other than Primary is reported with the reason cancel.
            if (result is not ContentDialogResult.Primary)
            {
                _telemetry.Capture(
                    AppAnalyticsEvents.DeleteJavaHomeFilesDialogClosed,
                    CreateDeleteFilesClosedAnalyticsProperties(installation, licenses.Count, scan, deleteHome, deleteAppCacheFiles: false, "cancel"));
            }
        }

        if (result is not ContentDialogResult.Primary)
        {
            return;
        }

        // If the home folder is already gone, the entry only leaves the list and nothing runs
        // under the busy key.
        if (!Directory.Exists(installation.HomePath))
        {
            RemoveInstallationFromList(installation);
            return;
        }

        try
        {
            // Runs under the DeletingJava busy key. The lambda turns the deletion outcome into a
            // report and records telemetry.
            var report = await _operationManager.ExecuteAsync(
                JavaOperationBusyKeys.DeletingJava,
                AppText.ConfirmDeleteTitle,
                $"{AppText.Delete} {installation.DisplayName}（{AppText.Files}）",
                async cancellationToken =>
                {
                    var fileDeletion = await DeleteFilesAsync(
                        installation,
                        scan,
                        licenses,
                        deleteAppCacheFiles: false,
                        deleteHome,
                        cancellationToken).ConfigureAwait(true);
                    // Any of three conditions makes the outcome unusable: a Failed status, a
                    // protection record that was not saved, or no report.
                    if (fileDeletion.Result.Status is JavaDeletionStatus.Failed || !fileDeletion.ProtectionSaved || fileDeletion.Report is null)
                    {
                        // A Canceled status becomes a canceled, non-failure report. Every other
                        // status here becomes a failure whose Details prefer the restore failure
                        // over the protection-save failure. Example: status Failed, RestoreStatus
                        // Failed and ProtectionSaved false give JavaHomeFilesRestoreFailed.
                        var report = fileDeletion.Result.Status switch
                        {
                            JavaDeletionStatus.Canceled => new JavaOperationReport
                            {
                                IsFailure = false,
                                IsCanceled = true,
                                Title = AppText.ConfirmDeleteTitle,
                                Message = AppText.JavaHomeDeleteCanceled
                            },
                            _ => new JavaOperationReport
                            {
                                IsFailure = true,
                                Title = AppText.ConfirmDeleteTitle,
                                Message = fileDeletion.Result.FailureMessage ?? AppText.JavaHomeFilesReplaced,
                                Details = fileDeletion.Result.RestoreStatus == JavaDeletionRestoreStatus.Failed
                                    ? AppText.JavaHomeFilesRestoreFailed
                                    : !fileDeletion.ProtectionSaved
                                        ? AppText.JavaHomeDeleteProtectionSaveFailed
                                        : null,
                                LogPath = fileDeletion.Result.LogPath
                            }
                        };
                        _telemetry.Capture(AppAnalyticsEvents.DeleteJavaHomeFilesFailed, CreateDeleteFilesAnalyticsProperties(installation, licenses.Count, scan.ScanFailed, deleteHome, deleteAppCacheFiles: false));
                        return report;
                    }

                    // Migration and plain reports are both returned unchanged with the completed
                    // event.
                    if (fileDeletion.Report.IsMigration)
                    {
                        _telemetry.Capture(
                            AppAnalyticsEvents.DeleteJavaHomeFilesCompleted,
                            CreateDeleteFilesAnalyticsProperties(installation, licenses.Count, scan.ScanFailed, deleteHome, deleteAppCacheFiles: false));
                        return fileDeletion.Report;
                    }

                    _telemetry.Capture(AppAnalyticsEvents.DeleteJavaHomeFilesCompleted, CreateDeleteFilesAnalyticsProperties(installation, licenses.Count, scan.ScanFailed, deleteHome, deleteAppCacheFiles: false));
                    return fileDeletion.Report;
                });

            // A failed deletion keeps the entry and shows its report; otherwise the entry leaves
            // the list, canceled or not.
            if (report.IsFailure)
            {
                _ = ShowOperationReportAsync(report);
                return;
            }

            RemoveInstallationFromList(installation);
            if (report.IsCanceled)
            {
                _ = ShowOperationReportAsync(report);
            }
            else
            {
                // A successful report is shown as a completed-deletion toast, carrying its details.
                ShowDeletionToast(new JavaDeleteResult
                {
                    Status = JavaDeletionStatus.Completed,
                    ReportDetails = report.Details
                });
            }
        }
        catch (Exception exception)
        {
            // Anything the busy operation throws ends in a page exception dialog titled like the
            // operation.
            await ShowPageExceptionDialogAsync($"{AppText.Delete} {installation.DisplayName}", exception);
        }
    }

    /// <summary>
    /// The undo action carries its snapshot in `Tag`. Its `Click` goes to
    /// `UndoRemovedInstallation_Click`, which checks the tag against `_removedInstallationUndo`.
    /// </summary>
    private void ShowRemovedFromListMessage(RemovedInstallationUndo undo)
    {
        var action = new HyperlinkButton
        {
            Content = AppText.UndoRemove,
            Tag = undo,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        AutomationProperties.SetAutomationId(action, AppAutomationIds.UndoRemoveButton);
        action.Click += UndoRemovedInstallation_Click;
        // Title, message, severity and action of the shared info bar are all replaced, so any
        // earlier message on it is overwritten.
        PageInfoBar.Title = AppText.RemovedFromList;
        PageInfoBar.Message = string.Empty;
        PageInfoBar.Severity = InfoBarSeverity.Informational;
        PageInfoBar.ActionButton = action;
        PageInfoBar.Visibility = Visibility.Visible;
        PageInfoBar.IsOpen = true;
    }

    /// <summary>
    /// The label takes rescan when the scan failed, otherwise remove-selected when any reference is
    /// selected, otherwise delete files. The primary button is enabled on every call.
    /// </summary>
    private static void UpdateDeleteDialogButton(ContentDialog dialog, JavaDeletionDialogContent content, bool scanFailed)
    {
        var selectedCount = content.SelectedReferences.Count;
        dialog.PrimaryButtonText = scanFailed
            ? AppText.DeleteJavaHomeFilesRescanButton
            : selectedCount > 0
                ? AppText.DeleteJavaHomeSelectedReferencesButton
                : AppText.DeleteJavaHomeFilesButton;
        dialog.IsPrimaryButtonEnabled = true;
    }

    /// <summary>
    /// Explains that a protected root cannot be deleted. The primary button copies the home path
    /// and keeps the dialog open; the copy result is ignored. Without a XamlRoot nothing is shown.
    /// </summary>
    private async Task ShowProtectedRootDialogAsync(string homePath)
    {
        if (XamlRoot is null)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            Title = AppText.Delete,
            Content = new TextBlock
            {
                Text = string.Format(AppText.DeleteProtectedJavaHomeRootFormat, homePath),
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = AppText.DeleteBlockedCopyCommandButton,
            CloseButtonText = AppText.DeleteBlockedCloseButton,
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        dialog.PrimaryButtonClick += (dialogSender, args) =>
        {
            _ = ClipboardText.TrySetText(homePath);
            args.Cancel = true;
        };
        SetAutomationId(dialog, "ProtectedJavaRootDialog");
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Returns true when the home's parent equals a configured root after normalization, compared
    /// without regard to case. Example: the home C:\Java\jdk-21\ normalizes to C:\Java\jdk-21,
    /// whose parent C:\Java matches a root stored as c:\java\.
    /// </summary>
    private bool IsDirectChildOfConfiguredRoot(JavaInstallation installation)
    {
        var home = NormalizePath(installation.HomePath);
        var parent = Directory.GetParent(home)?.FullName;
        return parent is not null && _config.InstallationRoots.Any(root => string.Equals(NormalizePath(root.Path), NormalizePath(parent), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Maps a clicked element to the installation it stands for. The element's Tag must be a string
    /// home path, and the first list entry matching it without regard to case is returned. On
    /// false, the out value is null despite its type, so callers return at once.
    /// </summary>
    private bool TryGetInstallation(object sender, out JavaInstallation installation)
    {
        installation = null!;
        if (sender is not FrameworkElement { Tag: string home })
        {
            return false;
        }

        var selectedInstallation = _allInstallations.FirstOrDefault(item => string.Equals(item.HomePath, home, StringComparison.OrdinalIgnoreCase));
        if (selectedInstallation is null)
        {
            return false;
        }

        installation = selectedInstallation;
        return true;
    }

    /// <summary>
    /// GetFullPath resolves relative segments, and trailing separators are trimmed so equal folders
    /// compare equal. Example: C:\Java\..\Java\jdk-21\ becomes C:\Java\jdk-21.
    /// </summary>
    private static string NormalizePath(string path)
    {
        return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// Lets the user pick an installation and a scope, then applies it as the Java home through
    /// ApplyHomeTargetAsync. An empty list shows nothing, and the scope defaults to User when none
    /// is given.
    /// </summary>
    private async Task RunSetJavaHomeDialogAsync(string defaultHome, EnvironmentScope? defaultScope, string title)
    {
        if (_allInstallations.Count == 0)
        {
            return;
        }

        // The default home is preselected when it is in the list; otherwise the first installation
        // is.
        var installationPicker = CreateInstallationPicker(_allInstallations, defaultHome, AppAutomationIds.SetJavaHomePicker);
        var scopeControls = CreateScopeControls(defaultScope ?? EnvironmentScope.User, AppAutomationIds.SetJavaHomeTarget);
        // Both the checkbox's default and its presence depend on the same feature check. When the
        // feature is off, the box is neither shown nor checked, and inspection stays off.
        var inspectAfterApply = new CheckBox
        {
            Content = AppText.InspectAfterApply,
            IsChecked = AiIntegrationFeature.IsEnabled(_config)
        };
        SetAutomationId(inspectAfterApply, AppAutomationIds.PostApplyAiCheck);
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(installationPicker.Root);
        panel.Children.Add(new TextBlock { Text = AppText.JavaHomeTargetPrompt });
        panel.Children.Add(scopeControls.User);
        panel.Children.Add(scopeControls.Machine);
        panel.Children.Add(new TextBlock
        {
            Text = AppText.UserScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = AppText.MachineScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        if (AiIntegrationFeature.IsEnabled(_config))
        {
            panel.Children.Add(new TextBlock
            {
                Text = AppText.JavaHomeChangeEnvironmentOnlyPromptFormat,
                TextWrapping = TextWrapping.Wrap
            });
            panel.Children.Add(inspectAfterApply);
        }
        var dialog = new ContentDialog
        {
            Title = title,
            Content = panel,
            PrimaryButtonText = AppText.Confirm,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "JavaHomeTargetDialog");
        var result = await dialog.ShowAsync();
        // Cancel, or no selected installation, leaves the environment unchanged.
        if (result is not ContentDialogResult.Primary || installationPicker.SelectedItem is not JavaInstallation selected)
        {
            return;
        }

        await ApplyHomeTargetAsync(selected, scopeControls.UserScopeSelected ? EnvironmentScope.User : EnvironmentScope.Machine, inspectAfterApply.IsChecked == true);
    }

    /// <summary>
    /// Offers installations found through PATH as the new Java home; none found gives an
    /// informational message.
    /// </summary>
    private async Task RunSetJavaHomeFromPathDialogAsync(EnvironmentScope defaultScope)
    {
        var found = GetPathJavaInstallations();
        if (found.Count == 0)
        {
            ShowMessage(AppText.PathCleanupNoCandidates, InfoBarSeverity.Informational);
            return;
        }

        var inspectAfterApply = new CheckBox
        {
            Content = AppText.InspectAfterApply,
            IsChecked = AiIntegrationFeature.IsEnabled(_config)
        };
        SetAutomationId(inspectAfterApply, AppAutomationIds.PostApplyAiCheck);
        // With the feature off there is no dialog: the first PATH installation is applied to the
        // default scope without inspection.
        if (!AiIntegrationFeature.IsEnabled(_config))
        {
            await ApplyHomeTargetAsync(found[0], defaultScope, false).ConfigureAwait(true);
            return;
        }

        // The first PATH installation is preselected.
        var picker = CreateInstallationPicker(found, found[0].HomePath, AppAutomationIds.SetJavaHomeFromPathPicker);
        var scopeControls = CreateScopeControls(defaultScope, AppAutomationIds.SetJavaHomeFromPathTarget);
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(picker.Root);
        panel.Children.Add(new TextBlock { Text = AppText.JavaHomeTargetPrompt });
        panel.Children.Add(scopeControls.User);
        panel.Children.Add(scopeControls.Machine);
        panel.Children.Add(new TextBlock
        {
            Text = AppText.UserScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = AppText.MachineScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(inspectAfterApply);
        var dialog = new ContentDialog
        {
            Title = AppText.NewJavaHomeTitle,
            Content = panel,
            PrimaryButtonText = AppText.Confirm,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "JavaHomeFromPathDialog");
        var result = await dialog.ShowAsync();
        if (result is not ContentDialogResult.Primary || picker.SelectedItem is not JavaInstallation selected)
        {
            return;
        }

        var target = scopeControls.UserScopeSelected ? EnvironmentScope.User : EnvironmentScope.Machine;
        await ApplyHomeTargetAsync(selected, target, inspectAfterApply.IsChecked == true).ConfigureAwait(true);
    }

    /// <summary>
    /// Adds a chosen installation to PATH for a scope and passes no cleanup entries. An empty list
    /// shows nothing.
    /// </summary>
    private async Task RunPathFromJavaHomeDialogAsync(EnvironmentScope defaultScope)
    {
        if (_allInstallations.Count == 0)
        {
            return;
        }

        // The installation currently set as Java home for the default scope is preselected; if
        // none matches, the first entry is.
        var preferredHome = CurrentJavaHome(defaultScope);
        var picker = CreateInstallationPicker(_allInstallations, preferredHome, AppAutomationIds.SetPathFromJavaHomePicker);
        var scopeControls = CreateScopeControls(defaultScope, AppAutomationIds.SetPathFromJavaHomeTarget);
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(picker.Root);
        panel.Children.Add(new TextBlock
        {
            Text = AppText.PathTargetPrompt,
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(scopeControls.User);
        panel.Children.Add(scopeControls.Machine);
        panel.Children.Add(new TextBlock
        {
            Text = AppText.UserScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = AppText.MachineScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        var dialog = new ContentDialog
        {
            Title = AppText.NewPathEntryTitle,
            Content = panel,
            PrimaryButtonText = AppText.AddPath,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "PathFromJavaHomeDialog");
        var result = await dialog.ShowAsync();
        if (result is not ContentDialogResult.Primary || picker.SelectedItem is not JavaInstallation selectedInstallation)
        {
            return;
        }

        var selectedScope = scopeControls.UserScopeSelected ? EnvironmentScope.User : EnvironmentScope.Machine;
        var selectedHome = selectedInstallation.HomePath;

        await ApplyPathTargetAsync(selectedHome, selectedScope, []);
    }

    /// <summary>
    /// Lets the user pick an installation and scope; confirming replaces the PATH target and can
    /// remove other Java entries chosen in the cleanup list. An empty installation list shows a
    /// message instead of the dialog.
    /// </summary>
    private async Task RunPathTargetDialogAsync(string defaultHome, EnvironmentScope? defaultScope, string title)
    {
        if (_allInstallations.Count == 0)
        {
            ShowMessage(AppText.NoEnvironmentJavaTitle, InfoBarSeverity.Informational);
            return;
        }

        var picker = CreateInstallationPicker(_allInstallations, defaultHome, AppAutomationIds.SetJavaHomePicker);
        var scopeControls = CreateScopeControls(defaultScope ?? EnvironmentScope.User, AppAutomationIds.SetJavaHomeTarget);
        var cleanupControls = CreatePathCleanupControls(AppAutomationIds.SetJavaHomeCleanup);
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(picker.Root);
        panel.Children.Add(new TextBlock { Text = AppText.JavaHomeTargetPrompt });
        panel.Children.Add(scopeControls.User);
        panel.Children.Add(scopeControls.Machine);
        panel.Children.Add(new TextBlock
        {
            Text = AppText.UserScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = AppText.MachineScopeDescription,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
            TextWrapping = TextWrapping.Wrap
        });

        // Rebuilds the cleanup candidates for the selected installation and scope; with nothing
        // selected, the list is left as it is.
        void refreshCleanup()
        {
            var scope = scopeControls.UserScopeSelected ? EnvironmentScope.User : EnvironmentScope.Machine;
            if (picker.SelectedItem is not JavaInstallation selected)
            {
                return;
            }

            RefreshPathCleanupCandidates(scope, selected.HomePath, cleanupControls);
        }

        // For the radio buttons, Checked alone is enough: in one group, checking one button
        // unchecks the other.
        picker.SelectionChanged += (_, _) => refreshCleanup();
        scopeControls.User.Checked += (_, _) => refreshCleanup();
        scopeControls.Machine.Checked += (_, _) => refreshCleanup();

        var cleanupCheckbox = cleanupControls.Cleanup;
        // The master box enables and checks every listed entry; unchecking it disables and clears
        // them all.
        cleanupCheckbox.Checked += (_, _) =>
        {
            foreach (var item in cleanupControls.List.Children.OfType<CheckBox>())
            {
                item.IsEnabled = true;
                item.IsChecked = true;
            }
        };
        cleanupCheckbox.Unchecked += (_, _) =>
        {
            foreach (var item in cleanupControls.List.Children.OfType<CheckBox>())
            {
                item.IsEnabled = false;
                item.IsChecked = false;
            }
        };
        panel.Children.Add(cleanupControls.Status);
        panel.Children.Add(cleanupCheckbox);
        panel.Children.Add(cleanupControls.Scroller);
        // Fills the list once for the preselected installation before the dialog opens.
        refreshCleanup();

        var dialog = new ContentDialog
        {
            Title = title,
            Content = panel,
            PrimaryButtonText = AppText.ReplaceButton,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "JavaHomeReplaceDialog");
        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary || picker.SelectedItem is not JavaInstallation selectedInstallation)
        {
            return;
        }

        var scope = scopeControls.UserScopeSelected ? EnvironmentScope.User : EnvironmentScope.Machine;
        // Entries are collected only while the master box is checked, and only from checked boxes
        // tagged with a candidate. Example: three candidates with one unchecked give two entries,
        // and an unchecked master box gives none.
        string[] cleanupEntries = cleanupCheckbox.IsChecked == true
            ? cleanupControls.List.Children.OfType<CheckBox>().Where(item => item.IsChecked == true && item.Tag is JavaPathEntryCandidate).Select(item => ((JavaPathEntryCandidate)item.Tag).Entry).ToArray()
            : [];

        await ApplyPathTargetAsync(selectedInstallation.HomePath, scope, cleanupEntries);
    }

    /// <summary>
    /// Moves a Java home variable from the row's scope to targetScope. A preview, computed under
    /// the busy key, fills the confirmation dialog. After confirmation, the change runs in
    /// ExecuteWithRecoveryAsync against a baseline of whether the environment still reads as
    /// current. The verification read at the end is kept in a captured variable for the completion
    /// dialog.
    /// </summary>
    private async Task RunJavaHomeMigrateAsync(JavaEnvironmentRow row, EnvironmentScope targetScope)
    {
        var preview = await _operationManager.ExecuteAsync(
            JavaOperationBusyKeys.ChangingEnvironment,
            AppText.MigrateJavaHomeAction,
            row.DisplayName,
            row.Scope.ToString(),
            () => PreviewJavaHomeChangeAsync(row.VariableName, row.Value, row.Scope, targetScope, default));
        var dialog = new ContentDialog
        {
            Title = AppText.MigrateJavaHomeAction,
            Content = new JavaEnvironmentMigrateDialogContent(row, targetScope, preview),
            PrimaryButtonText = AppText.ConfirmMigrateButton,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "JavaHomeMigrateDialog");
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // canCreateBackup decides whether the extra open-code reads below run at all.
        var (javaInspectorPath, canCreateBackup) = FeatureAvailability.AI(_config);
        await WarnInspectorLookupFailureAsync(javaInspectorPath);
        var exposureChangeConfirmed = false;
        BrivoTor.Services.JavaEnvironmentCurrentCheck? verification = null;
        var report = await _operationManager.ExecuteWithRecoveryAsync(
            JavaOperationBusyKeys.ChangingEnvironment,
            AppText.MigrateJavaHomeAction,
            row.DisplayName,
            row.Scope.ToString(),
            async cancellationToken =>
            {
                BrivoTor.Services.JavaEnvironmentCurrentCheck baseline;
                // When the preview asks for a check before writing, the direct read counts as
                // current only if it is current and either no open-code reads ran or both of them
                // read as not current. Example: direct read current and both open-code reads not
                // current give true; if either open-code read is current, the result is false.
                if (preview.ShouldVerifyBeforeWrite)
                {
                    var openCodeCurrent = canCreateBackup ? await CheckOpenCodeJavaHomeCurrentAsync(row, javaInspectorPath, cancellationToken).ConfigureAwait(true) : null;
                    var hasOpenCodeReading = openCodeCurrent is not null;
                    var openCodeCurrentBeforeRead = hasOpenCodeReading ? await CheckOpenCodeJavaHomeCurrentAsync(row, javaInspectorPath, cancellationToken).ConfigureAwait(true) : null;
                    var preApplyRead = await CheckJavaHomeCurrentAsync(row, cancellationToken).ConfigureAwait(true);
                    // The display name falls back from the direct read to the first open-code
                    // read, then to the second.
                    var preApplyCurrent = new BrivoTor.Services.JavaEnvironmentCurrentCheck(preApplyRead.IsCurrent && (!hasOpenCodeReading || (openCodeCurrentBeforeRead?.IsCurrent == false && openCodeCurrent?.IsCurrent == false)), preApplyRead.DisplayName ?? openCodeCurrent?.DisplayName ?? openCodeCurrentBeforeRead?.DisplayName);
                    // When the path matches the target but the source path is unavailable, it
                    // counts only if preApplyCurrent is true.
                    var matchesTarget = preview.PathMatchesTarget && (preview.SourcePathAvailable || preApplyCurrent.IsCurrent);
                    // An exposure change is treated as confirmed only when the preview exposes the
                    // other scope and the value does not read as current.
                    exposureChangeConfirmed = preview.ExposeOtherScope && !preApplyCurrent.IsCurrent;
                    baseline = new BrivoTor.Services.JavaEnvironmentCurrentCheck(matchesTarget || preApplyCurrent.IsCurrent, preApplyCurrent.DisplayName);
                }
                else
                {
                    // Otherwise one reading is used, the open-code check if it ran and else the
                    // direct check; a non-current value counts as a confirmed exposure change.
                    var openCodeCurrent = canCreateBackup ? await CheckOpenCodeJavaHomeCurrentAsync(row, javaInspectorPath, cancellationToken).ConfigureAwait(true) : null;
                    var currentCheck = openCodeCurrent ?? await CheckJavaHomeCurrentAsync(row, cancellationToken).ConfigureAwait(true);
                    exposureChangeConfirmed = !currentCheck.IsCurrent;
                    baseline = currentCheck;
                }

                var result = await MigrateJavaHomeAsync(row.VariableName, row.Value, row.Scope, targetScope, baseline, exposureChangeConfirmed, cancellationToken);
                // A failed migration from a current baseline is retried through
                // EnsureJavaHomeCurrent. The failure counts as an exposure change only when its
                // message is exactly the verify-failed text, and the retry's result replaces the
                // failure only when it succeeded in that case.
                if (!result.Success && baseline.IsCurrent)
                {
                    var exposureChanged = result.Message == AppText.MigrateJavaHomeVerifyFailed;
                    var trackedExposureChange = exposureChanged && !exposureChangeConfirmed;
                    exposureChangeConfirmed = exposureChanged;
                    var currentResult = EnsureJavaHomeCurrent(row.VariableName, result.VerificationValue, result.Scope, exposureChangeConfirmed);
                    if (currentResult.Success && exposureChanged)
                    {
                        result = currentResult;
                        // Telemetry is captured only for an exposure change that was not already
                        // confirmed before the migration.
                        if (trackedExposureChange)
                        {
                            _telemetry.Capture(AppAnalyticsEvents.JavaHomeMigrateCurrentExposureAccepted, new Dictionary<string, object?>
                            {
                                ["source_scope"] = row.Scope.ToString(),
                                ["target_scope"] = targetScope.ToString(),
                                ["conflict_count"] = preview.ConflictCount
                            });
                        }
                    }
                }

                // Verification runs after every attempt, successful or not, and is passed with the
                // result's success to ThrowIfAiCurrentRegistryChanged before the report is built.
                verification = await CheckApplyVerificationAsync(row, javaInspectorPath, cancellationToken).ConfigureAwait(true);
                ThrowIfAiCurrentRegistryChanged(verification.IsCurrent, result.Success);
                return CreateApplyReport(result, verification, row.DisplayName, javaInspectorPath);
            });
        _telemetry.Capture(AppAnalyticsEvents.EnvironmentChangeReported, CreateEnvironmentAnalyticsProperties(AppTelemetry.GetEnvironmentScopeCategory(row.Scope), report.Message, 0, 0, 0, 0, environmentResult: report.PresentationKind.ToString()));
        // Canceled and failed reports are shown; success opens the completion dialog with the
        // captured verification.
        if (report.IsCanceled)
        {
            _ = ShowOperationReportAsync(report);
            return;
        }
        if (!report.IsFailure)
        {
            await ShowJavaHomeApplyCompleteAsync(row.DisplayName, targetScope, verification);
        }
        else
        {
            _ = ShowOperationReportAsync(report);
        }
    }

    /// <summary>
    /// Moves the managed bin folder entry of PATH from the row's scope to targetScope, with the
    /// same preview and confirmation as the Java home migration. Here a failed verification rolls
    /// the change back, and success shows nothing further.
    /// </summary>
    private async Task RunPathMigrateAsync(JavaEnvironmentRow row, EnvironmentScope targetScope)
    {
        var preview = await _operationManager.ExecuteAsync(
            JavaOperationBusyKeys.ChangingEnvironment,
            AppText.MigratePathAction,
            row.DisplayName,
            row.Scope.ToString(),
            () => PreviewPathChangeAsync(ManagedBinFolder, row.Value, row.Scope, targetScope, default));
        var dialog = new ContentDialog
        {
            Title = AppText.MigratePathAction,
            Content = new JavaEnvironmentMigrateDialogContent(row, targetScope, preview),
            PrimaryButtonText = AppText.ConfirmMigrateButton,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "JavaPathMigrateDialog");
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var (javaInspectorPath, _) = FeatureAvailability.AI(_config);
        await WarnInspectorLookupFailureAsync(javaInspectorPath);
        var report = await _operationManager.ExecuteAsync(
            JavaOperationBusyKeys.ChangingEnvironment,
            AppText.MigratePathAction,
            row.DisplayName,
            row.Scope.ToString(),
            async cancellationToken =>
            {
                BrivoTor.Services.JavaEnvironmentCurrentCheck baseline;
                // With a pre-write check, a migrated path that is already present but neither
                // matches the target nor reads as current means the environment changed since the
                // preview, so the operation stops before writing.
                if (preview.ShouldVerifyBeforeWrite)
                {
                    var preApplyRead = await CheckPathCurrentAsync(row, cancellationToken).ConfigureAwait(true);
                    var matchesTarget = preview.PathMatchesTarget && (preview.SourcePathAvailable || preApplyRead.IsCurrent);
                    if (preview.MigratedPathAvailable && !matchesTarget && !preApplyRead.IsCurrent)
                    {
                        throw new InvalidOperationException(AppText.EnvironmentChangedReread);
                    }

                    baseline = new BrivoTor.Services.JavaEnvironmentCurrentCheck(matchesTarget || preApplyRead.IsCurrent, preApplyRead.DisplayName);
                }
                else
                {
                    baseline = await CheckPathCurrentAsync(row, cancellationToken).ConfigureAwait(true);
                }

                var result = await MigratePathAsync(ManagedBinFolder, row.Value, row.Scope, targetScope, baseline, cancellationToken).ConfigureAwait(true);
                BrivoTor.Services.JavaEnvironmentCurrentCheck verification;
                // Any failure during verification rolls the PATH change back. A cancellation
                // becomes a new cancellation whose message adds the timeout text and the rollback
                // diagnostic. Other errors are wrapped with the diagnostic when there is one and
                // are rethrown unchanged otherwise. Every path that reaches the return has
                // assigned verification.
                try
                {
                    verification = await CheckApplyVerificationAsync(row, javaInspectorPath, cancellationToken).ConfigureAwait(true);
                    ThrowIfAiCurrentRegistryChanged(verification.IsCurrent, result.Success);
                }
                catch (OperationCanceledException)
                {
                    // The new exception carries CancellationToken.None rather than the operation's
                    // token.
                    var rollbackDiagnostic = await RollbackPathChangeAsync(result.Rollback!).ConfigureAwait(true);
                    throw new OperationCanceledException(AppText.EnvironmentVerificationTimedOut + AppText.Space + rollbackDiagnostic, CancellationToken.None);
                }
                catch (Exception exception)
                {
                    var rollbackDiagnostic = await RollbackPathChangeAsync(result.Rollback!).ConfigureAwait(true);
                    if (!string.IsNullOrEmpty(rollbackDiagnostic))
                    {
                        throw new InvalidOperationException(exception.Message + AppText.Space + rollbackDiagnostic, exception);
                    }

                    throw;
                }
                return CreateApplyReport(result, verification, row.DisplayName, javaInspectorPath);
            });
        _telemetry.Capture(AppAnalyticsEvents.EnvironmentChangeReported, CreateEnvironmentAnalyticsProperties(AppTelemetry.GetEnvironmentScopeCategory(row.Scope), report.Message, 0, 0, 0, 0, environmentResult: report.PresentationKind.ToString()));
        if (report.IsCanceled)
        {
            _ = ShowOperationReportAsync(report);
            return;
        }
        // A successful PATH migration ends without any message.
        if (!report.IsFailure)
        {
            return;
        }
        _ = ShowOperationReportAsync(report);
    }

    /// <summary>
    /// Clears a Java home variable in its own scope. The preview uses the row's scope as both
    /// source and target and offers its available managed versions in the dialog. The current value
    /// is read again inside the busy operation and passed to ClearJavaHomeAsync, and no
    /// verification goes into the report.
    /// </summary>
    private async Task RunClearJavaHomeAsync(JavaEnvironmentRow row)
    {
        var preview = await _operationManager.ExecuteAsync(
            JavaOperationBusyKeys.ChangingEnvironment,
            AppText.ClearJavaHome,
            row.DisplayName,
            row.Scope.ToString(),
            () => PreviewJavaHomeChangeAsync(row.VariableName, row.Value, row.Scope, row.Scope, default));
        var dialog = new ContentDialog
        {
            Title = AppText.ClearJavaHome,
            Content = new JavaEnvironmentReplaceDialogContent(row, preview.AvailableManagedVersions),
            PrimaryButtonText = AppText.ConfirmClearButton,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "JavaHomeClearDialog");
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var report = await _operationManager.ExecuteAsync(JavaOperationBusyKeys.ChangingEnvironment, AppText.ClearJavaHome, row.DisplayName, row.Scope.ToString(), async cancellationToken =>
        {
            var current = await CheckJavaHomeCurrentAsync(row, cancellationToken).ConfigureAwait(true);
            var result = await ClearJavaHomeAsync(row.VariableName, row.Value, row.Scope, current, cancellationToken);
            return CreateApplyReport(result, null, row.DisplayName);
        });
        _telemetry.Capture(AppAnalyticsEvents.EnvironmentChangeReported, CreateEnvironmentAnalyticsProperties(AppTelemetry.GetEnvironmentScopeCategory(row.Scope), report.Message, 0, 0, 0, 0, environmentResult: report.PresentationKind.ToString()));
        // Canceled and failed reports show the report; success shows a scope-specific completion
        // message.
        if (report.IsCanceled) await ShowOperationReportAsync(report);
        else if (report.IsSuccess) await ShowMessageAsync(AppText.EditComplete, AppText.ClearJavaHomeComplete(row.Scope), InfoBarSeverity.Success);
        else await ShowOperationReportAsync(report);
    }

    private async Task ApplyPathTargetAsync(string home, EnvironmentScope scope, IReadOnlyCollection<string> cleanupEntries)
    {
        // Cleanup entries are joined with semicolons. For example, C:\a\bin and C:\b\bin give
        // C:\a\bin;C:\b\bin.
        var requestedPathValue = string.Join(";", cleanupEntries);
        // The snapshot is taken before the busy operation and passed in as the state to compare
        // against. What the change replaces is remembered for UndoPath_Click.
        var currentSnapshot = await CheckPathTargetCurrentAsync(home, scope).ConfigureAwait(true);
        RememberPathChange(home, scope);
        var report = await _operationManager.ExecuteAsync(
            JavaOperationBusyKeys.ChangingEnvironment,
            AppText.ChangeJavaHome,
            home,
            scope.ToString(),
            async cancellationToken =>
            {
                var result = await ApplyPathReplacementWithMigrationAsync(home, scope, requestedPathValue, currentSnapshot, cancellationToken);
                return CreateApplyReport(result, null, home);
            });
        _telemetry.Capture(AppAnalyticsEvents.EnvironmentChangeReported, CreateEnvironmentAnalyticsProperties(AppTelemetry.GetEnvironmentScopeCategory(scope), report.Message, 0, 0, 0, 0, environmentResult: report.PresentationKind.ToString()));
        // Status is refreshed after every outcome, before any report or message appears.
        RefreshStatus();
        if (report.IsCanceled)
        {
            _ = ShowOperationReportAsync(report);
            return;
        }
        if (!report.IsSuccess)
        {
            _ = ShowOperationReportAsync(report);
            return;
        }
        // The success text depends on whether any cleanup entries were requested.
        await ShowMessageAsync(AppText.EditComplete, AppText.PathTargetComplete(scope, cleanupEntries.Count > 0), InfoBarSeverity.Success);
    }

    /// <summary>
    /// Offers removal of other Java entries from PATH for a scope, with excludedHome left out of
    /// the candidates. No candidates means no dialog and no message. Confirming runs
    /// ApplyPathTargetAsync with excludedHome as the target.
    /// </summary>
    private async Task RunPathCleanupDialogAsync(EnvironmentScope scope, string excludedHome)
    {
        // Known installation homes are passed along with the excluded home when searching PATH.
        var found = _environmentService.FindJavaPathEntries(scope, excludedHome, _allInstallations.Select(item => item.HomePath));
        if (found.Count == 0)
        {
            return;
        }

        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(new TextBlock
        {
            Text = scope == EnvironmentScope.Machine ? AppText.PathCleanupMachineMessage : AppText.PathCleanupUserMessage,
            TextWrapping = TextWrapping.Wrap
        });
        var controls = CreatePathCleanupControls(AppAutomationIds.SetJavaHomeCleanup);
        foreach (var item in found)
        {
            var content = new StackPanel { Spacing = 2 };
            content.Children.Add(new TextBlock { Text = item.Entry, TextWrapping = TextWrapping.Wrap });
            content.Children.Add(new TextBlock
            {
                Text = item.StatusText + AppText.Space + item.DetailText,
                TextWrapping = TextWrapping.Wrap,
                Foreground = GetBrush("TextFillColorSecondaryBrush", "SystemControlForegroundBaseMediumBrush"),
                Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
            });
            // Every candidate starts checked, and its Tag keeps the candidate so the entry can be
            // read back.
            var checkbox = new CheckBox { Content = content, IsChecked = true, Tag = item };
            AutomationProperties.SetName(checkbox, item.AutomationName);
            controls.List.Children.Add(checkbox);
        }

        // The master box from CreatePathCleanupControls starts unchecked, and no handlers here
        // link it to the item boxes.
        panel.Children.Add(controls.Cleanup);
        panel.Children.Add(controls.Scroller);
        var dialog = new ContentDialog
        {
            Title = AppText.PathCleanupTitle,
            Content = panel,
            PrimaryButtonText = AppText.PathCleanupReplaceButton,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        SetAutomationId(dialog, "PathCleanupDialog");
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // As in the other PATH dialogs, the entries count only while the cleanup box is checked.
        var selectedEntries = GetSelectedCleanupEntries(controls);
        await ApplyPathTargetAsync(excludedHome, scope, selectedEntries);
    }

    /// <summary>
    /// Builds a picker over the candidates, each labeled with name and version. A blank or
    /// unmatched default gives index -1, and Math.Max turns that into 0. Example: a default of
    /// D:\jdk that is not in the list selects candidates[0].
    /// </summary>
    private BrivoTor.Controls.MenuFlyoutSelection<JavaInstallation> CreateInstallationPicker(IReadOnlyList<JavaInstallation> candidates, string? defaultHome, string automationId)
    {
        var defaultIndex = string.IsNullOrWhiteSpace(defaultHome) ? -1 : candidates.ToList().FindIndex(item => string.Equals(item.HomePath, defaultHome, StringComparison.OrdinalIgnoreCase));
        var selection = new BrivoTor.Controls.MenuFlyoutSelection<JavaInstallation>(
            AppText.ChoosePersistentJavaHome,
            automationId,
            360,
            installation => installation.DisplayName + AppText.ItemSeparator + installation.VersionText);
        selection.SetItems(candidates, Math.Max(0, defaultIndex));
        return selection;
    }

    /// <summary>
    /// Preselects the first effective row, or row 0 when none is effective. Labels combine scope,
    /// title and value.
    /// </summary>
    private BrivoTor.Controls.MenuFlyoutSelection<JavaEnvironmentRow> CreateEnvironmentRowPicker(IReadOnlyList<JavaEnvironmentRow> rows, string automationId)
    {
        var selection = new BrivoTor.Controls.MenuFlyoutSelection<JavaEnvironmentRow>(
            AppText.ChooseEnvironmentRow,
            automationId,
            360,
            row => FormatScope(row.Scope) + AppText.ItemSeparator + row.Title + AppText.MetricSeparator + row.Value);
        var effectiveIndex = rows.ToList().FindIndex(row => row.IsEffective);
        selection.SetItems(rows, effectiveIndex >= 0 ? effectiveIndex : 0);
        return selection;
    }

    /// <summary>
    /// The group name combines the prefix with a shared suffix, so the two buttons exclude each
    /// other while groups from different dialogs stay apart. The button matching selectedScope
    /// starts checked.
    /// </summary>
    private ScopeControls CreateScopeControls(EnvironmentScope selectedScope, string automationPrefix)
    {
        var user = new RadioButton { Content = AppText.UserScope, GroupName = automationPrefix + AppAutomationIds.ScopeGroupSuffix, IsChecked = selectedScope == EnvironmentScope.User };
        var machine = new RadioButton { Content = AppText.MachineScope, GroupName = automationPrefix + AppAutomationIds.ScopeGroupSuffix, IsChecked = selectedScope == EnvironmentScope.Machine };
        AutomationProperties.SetAutomationId(user, automationPrefix + AppAutomationIds.UserScopeSuffix);
        AutomationProperties.SetAutomationId(machine, automationPrefix + AppAutomationIds.MachineScopeSuffix);
        return new ScopeControls(user, machine);
    }

    /// <summary>
    /// Returns the parts unplaced, so callers add the status text, master box and scroller to their
    /// own panel. The scroller caps the list at 220 pixels and scrolls beyond that, and the master
    /// box starts unchecked.
    /// </summary>
    private PathCleanupControls CreatePathCleanupControls(string automationId)
    {
        var list = new StackPanel { Spacing = 4 };
        var checkbox = new CheckBox { Content = AppText.PathCleanupOptionalVisibility };
        AutomationProperties.SetAutomationId(checkbox, automationId);
        var status = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = GetBrush("TextFillColorSecondaryBrush", "TextFillColorSecondaryBrush")
        };
        var scroller = new ScrollViewer { Content = list, MaxHeight = 220, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        return new PathCleanupControls(checkbox, status, list, scroller);
    }

    /// <summary>
    /// Rebuilds the cleanup list for a scope and home. The master box is enabled and checked only
    /// when there are candidates; with none, the status says so and the scroller collapses.
    /// IsChecked is set before the items are added, so any Checked handler sees an empty list, and
    /// each new box takes its IsEnabled from the master box directly.
    /// </summary>
    private void RefreshPathCleanupCandidates(EnvironmentScope scope, string excludedHome, PathCleanupControls controls)
    {
        var candidates = _environmentService.FindJavaPathEntries(scope, excludedHome, _allInstallations.Select(item => item.HomePath));
        controls.List.Children.Clear();
        controls.Cleanup.IsEnabled = candidates.Count > 0;
        controls.Cleanup.IsChecked = candidates.Count > 0;
        controls.Status.Text = candidates.Count == 0 ? AppText.PathCleanupNoCandidates : AppText.SelectPathCleanupMessage;
        controls.Scroller.Visibility = candidates.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        foreach (var candidate in candidates)
        {
            var content = new StackPanel { Spacing = 2 };
            content.Children.Add(new TextBlock { Text = candidate.Entry, TextWrapping = TextWrapping.Wrap });
            content.Children.Add(new TextBlock
            {
                Text = candidate.StatusText + AppText.Space + candidate.DetailText,
                TextWrapping = TextWrapping.Wrap,
                Foreground = GetBrush("TextFillColorSecondaryBrush", "TextFillColorSecondaryBrush"),
                Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
            });
            var checkbox = new CheckBox { Content = content, IsChecked = true, IsEnabled = controls.Cleanup.IsChecked == true, Tag = candidate };
            AutomationProperties.SetName(checkbox, candidate.AutomationName);
            controls.List.Children.Add(checkbox);
        }
    }
}
