using System.Collections.Concurrent;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace BrivoTor.Services
{
    /// <summary>
    /// Whether an environment variable still holds the value a change expects.
    /// </summary>
    public sealed record JavaEnvironmentCurrentCheck(bool IsCurrent, string? DisplayName);
}

namespace BrivoTor.Pages
{
    /// <summary>
    /// Busy-keyed runs of the home page's file and environment operations: one run per key at a
    /// time, its outcome (success, failure, cancellation) returned as a report.
    /// </summary>
    internal static class JavaOperationManagerPageExtensions
    {
        private static readonly ConcurrentDictionary<string, byte> BusyKeys = new(StringComparer.Ordinal);

        public static async Task<HomePage.JavaOperationReport> ExecuteAsync(
            this IJavaOperationManager operationManager,
            string busyKey,
            string title,
            string detail,
            Func<CancellationToken, Task<HomePage.JavaOperationReport>> operation)
            => await ExecuteAsync(operationManager, busyKey, title, detail, string.Empty, operation);

        public static async Task<HomePage.JavaOperationReport> ExecuteAsync(
            this IJavaOperationManager operationManager,
            string busyKey,
            string title,
            string detail,
            string scope,
            Func<CancellationToken, Task<HomePage.JavaOperationReport>> operation)
        {
            if (!BusyKeys.TryAdd(busyKey, 0))
            {
                return new HomePage.JavaOperationReport { IsFailure = true, Title = title, Message = AppText.HomeOperationBusy };
            }

            try
            {
                return await operation(CancellationToken.None);
            }
            catch (OperationCanceledException ex)
            {
                return new HomePage.JavaOperationReport { IsCanceled = true, Title = title, Message = ex.Message };
            }
            catch (Exception ex)
            {
                return new HomePage.JavaOperationReport { IsFailure = true, Title = title, Message = ex.Message, Details = string.IsNullOrEmpty(scope) ? detail : $"{detail} ({scope})" };
            }
            finally
            {
                BusyKeys.TryRemove(busyKey, out _);
            }
        }

        /// <summary>
        /// Reads (previews) run under the key too, so they never overlap a write; their failures
        /// are thrown to the caller.
        /// </summary>
        public static async Task<T> ExecuteAsync<T>(
            this IJavaOperationManager operationManager,
            string busyKey,
            string title,
            string detail,
            string scope,
            Func<Task<T>> operation)
        {
            if (!BusyKeys.TryAdd(busyKey, 0))
            {
                throw new InvalidOperationException(AppText.HomeOperationBusy);
            }

            try
            {
                return await operation();
            }
            finally
            {
                BusyKeys.TryRemove(busyKey, out _);
            }
        }

        /// <summary>
        /// A failed run is tried once more, because the environment may have been changed by
        /// another program between the read and the write.
        /// </summary>
        public static async Task<HomePage.JavaOperationReport> ExecuteWithRecoveryAsync(
            this IJavaOperationManager operationManager,
            string busyKey,
            string title,
            string detail,
            string scope,
            Func<CancellationToken, Task<HomePage.JavaOperationReport>> operation)
        {
            var report = await ExecuteAsync(operationManager, busyKey, title, detail, scope, operation);
            return report.IsFailure
                ? await ExecuteAsync(operationManager, busyKey, title, detail, scope, operation)
                : report;
        }
    }

    public sealed partial class HomePage
    {
        private const string ManagedBinFolder = "bin";

        private static class JavaOperationBusyKeys
        {
            public const string DeletingJava = "deleting-java";
            public const string ChangingEnvironment = "changing-environment";
        }

        /// <summary>
        /// Telemetry event names; not texts.
        /// </summary>
        private static class AppAnalyticsEvents
        {
            public const string DeleteJavaHomeFilesBlocked = "delete_java_home_files_blocked";
            public const string DeleteJavaHomeFilesBlockedCommandCopyClicked = "delete_java_home_files_blocked_command_copy_clicked";
            public const string DeleteJavaHomeFilesCompleted = "delete_java_home_files_completed";
            public const string DeleteJavaHomeFilesDialogClosed = "delete_java_home_files_dialog_closed";
            public const string DeleteJavaHomeFilesDialogOpened = "delete_java_home_files_dialog_opened";
            public const string DeleteJavaHomeFilesFailed = "delete_java_home_files_failed";
            public const string DeleteJavaHomeFilesInspectionClicked = "delete_java_home_files_inspection_clicked";
            public const string JavaHomeMigrateCurrentExposureAccepted = "java_home_migrate_current_exposure_accepted";
            public const string EnvironmentChangeReported = "environment_change_reported";
        }

        private static class AppTelemetry
        {
            public static string GetEnvironmentScopeCategory(EnvironmentScope scope) => scope == EnvironmentScope.Machine ? "machine" : "user";
        }

        /// <summary>
        /// This app ships no Java inspector, so there is no inspector path and no backup through it.
        /// </summary>
        private static class FeatureAvailability
        {
            public static (string? JavaInspectorPath, bool CanCreateBackup) AI(JavaManagerConfig config) => (null, false);
        }

        internal sealed class JavaOperationReport
        {
            public bool IsFailure { get; init; }
            public bool IsCanceled { get; init; }
            public bool IsSuccess => !IsFailure && !IsCanceled;
            public bool IsMigration { get; init; }
            public string Title { get; init; } = string.Empty;
            public string Message { get; init; } = string.Empty;
            public string? Details { get; init; }
            public string? LogPath { get; init; }
            public string PresentationKind => IsCanceled ? "Canceled" : IsFailure ? "Failure" : "Success";
        }

        private enum JavaFileDeletionBlockedKind
        {
            DirectRootChild,
            InUse
        }

        private sealed class JavaFileDeletionBlockedReason
        {
            public JavaFileDeletionBlockedKind Kind { get; init; }
            public string Message { get; init; } = string.Empty;
            public string? RecommendedCommand { get; init; }
        }

        private sealed class JavaDeletionReferenceSelection(EnvironmentReference reference)
        {
            public EnvironmentReference Reference { get; } = reference;
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// The references a scan found. The scan reads only, so its backup holds no entries.
        /// </summary>
        private sealed record JavaReferenceScan(IReadOnlyList<EnvironmentReference> References, bool ScanFailed, JavaReferenceBackup Backup);

        private sealed record JavaReferenceBackup(IReadOnlyList<EnvironmentReference> Entries);

        private sealed record JavaReferenceRestore(int Restored, string? FailureMessage);

        private enum JavaDeletionStatus
        {
            Completed,
            Canceled,
            Failed
        }

        private enum JavaDeletionRestoreStatus
        {
            None,
            Failed
        }

        private sealed class JavaDeleteResult
        {
            public JavaDeletionStatus Status { get; init; }
            public string? FailureMessage { get; init; }
            public JavaDeletionRestoreStatus RestoreStatus { get; init; }
            public string? LogPath { get; init; }
            public string? ReportDetails { get; init; }
        }

        private sealed record JavaFileDeletion(JavaDeleteResult Result, bool ProtectionSaved, JavaOperationReport? Report);

        private sealed record JavaEnvironmentChangePreview(
            bool ShouldVerifyBeforeWrite,
            bool PathMatchesTarget,
            bool SourcePathAvailable,
            bool ExposeOtherScope,
            int ConflictCount,
            bool MigratedPathAvailable,
            IReadOnlyList<JavaInstallation> AvailableManagedVersions);

        private sealed record JavaPathRollback(EnvironmentScope SourceScope, EnvironmentScope TargetScope, string Entry, string Home);

        private sealed record JavaEnvironmentApplyResult(
            bool Success,
            string Message,
            string VerificationValue,
            EnvironmentScope Scope,
            JavaPathRollback? Rollback = null);

        /// <summary>
        /// Shows the variable, its value and the move the user confirms.
        /// </summary>
        private sealed class JavaEnvironmentMigrateDialogContent : StackPanel
        {
            public JavaEnvironmentMigrateDialogContent(JavaEnvironmentRow row, EnvironmentScope targetScope, JavaEnvironmentChangePreview preview)
            {
                Spacing = 8;
                MaxWidth = 520;
                Children.Add(new TextBlock { Text = $"{row.VariableName} · {FormatScope(row.Scope)} → {FormatScope(targetScope)}", TextWrapping = TextWrapping.Wrap });
                Children.Add(new TextBlock { Text = row.Value, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true });
                if (preview.ConflictCount > 0)
                {
                    Children.Add(new InfoBar { IsOpen = true, IsClosable = false, Severity = InfoBarSeverity.Warning, Message = AppText.HomeMigrateReplacesTarget });
                }
            }
        }

        /// <summary>
        /// Shows the value to clear and the installations that could take its place.
        /// </summary>
        private sealed class JavaEnvironmentReplaceDialogContent : StackPanel
        {
            public JavaEnvironmentReplaceDialogContent(JavaEnvironmentRow row, IReadOnlyList<JavaInstallation> availableVersions)
            {
                Spacing = 8;
                MaxWidth = 520;
                Children.Add(new TextBlock { Text = $"{row.VariableName} · {FormatScope(row.Scope)}", TextWrapping = TextWrapping.Wrap });
                Children.Add(new TextBlock { Text = row.Value, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true });
                foreach (var installation in availableVersions)
                {
                    Children.Add(new TextBlock { Text = $"{installation.DisplayName} · {installation.VersionText}", Foreground = GetBrush("TextFillColorSecondaryBrush") });
                }
            }
        }

        private bool IsProtectedRoot(JavaInstallation installation) => !IsDirectChildOfConfiguredRoot(installation);

        private static Task<IReadOnlyList<string>> LocateSoftwareLicensesAsync(string? javaInspectorPath, CancellationToken cancellationToken)
            => Task.FromResult<IReadOnlyList<string>>([]);

        private Task<JavaReferenceScan> FindJavaReferencesAsync(JavaInstallation installation, CancellationToken cancellationToken)
            => Task.Run(() =>
            {
                try
                {
                    return new JavaReferenceScan(_environmentService.FindReferences(installation.HomePath), false, new JavaReferenceBackup([]));
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    return new JavaReferenceScan([], true, new JavaReferenceBackup([]));
                }
            }, cancellationToken);

        private static Task<JavaReferenceRestore> RestoreFileReferencesAsync(JavaReferenceBackup backup, CancellationToken cancellationToken)
            => Task.FromResult(new JavaReferenceRestore(backup.Entries.Count, null));

        /// <summary>
        /// Null when the folder can be deleted; a running java.exe inside it blocks deletion.
        /// </summary>
        private static Task<JavaFileDeletionBlockedReason?> CheckFileDeletionBlockedAsync(string homePath, CancellationToken cancellationToken)
            => Task.Run(() =>
            {
                var java = Path.Combine(homePath, "bin", "java.exe");
                try
                {
                    if (File.Exists(java))
                    {
                        using var stream = File.Open(java, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }

                    return null;
                }
                catch (IOException)
                {
                    return new JavaFileDeletionBlockedReason
                    {
                        Kind = JavaFileDeletionBlockedKind.InUse,
                        Message = AppText.DeleteJavaHomeFilesInUseMessage,
                        RecommendedCommand = $"taskkill /F /IM java.exe /FI \"MODULES eq {Path.GetFileName(homePath)}\""
                    };
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
            }, cancellationToken);

        /// <summary>
        /// Deletes the home (with its references) or, when the home may not be deleted, only the
        /// references the scan found.
        /// </summary>
        private async Task<JavaFileDeletion> DeleteFilesAsync(
            JavaInstallation installation,
            JavaReferenceScan scan,
            IReadOnlyList<string> licenses,
            bool deleteAppCacheFiles,
            bool deleteHome,
            CancellationToken cancellationToken)
        {
            try
            {
                if (deleteHome)
                {
                    await _deletionService.DeleteAsync(installation, scan.References, cancellationToken);
                }
                else
                {
                    await _environmentService.RemoveReferencesAsync(installation.HomePath, scan.References, cancellationToken);
                }

                return new JavaFileDeletion(
                    new JavaDeleteResult { Status = JavaDeletionStatus.Completed },
                    true,
                    new JavaOperationReport { Title = AppText.ConfirmDeleteTitle, Message = $"{AppText.Delete} {installation.DisplayName}" });
            }
            catch (OperationCanceledException)
            {
                return new JavaFileDeletion(new JavaDeleteResult { Status = JavaDeletionStatus.Canceled }, true, null);
            }
            catch (Exception ex)
            {
                return new JavaFileDeletion(new JavaDeleteResult { Status = JavaDeletionStatus.Failed, FailureMessage = ex.Message }, true, null);
            }
        }

        private void RemoveInstallationFromList(JavaInstallation installation)
        {
            _allInstallations = _allInstallations.Where(item => !PathsEqual(item.HomePath, installation.HomePath)).ToArray();
            _config.ManagedInstallations.RemoveAll(item => PathsEqual(item, installation.HomePath));
            ApplyFilterAndSort();
            _ = _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
        }

        private Style GetDestructivePrimaryButtonStyle()
        {
            var dialogStyle = (Style)Application.Current.Resources["DangerContentDialogStyle"];
            return dialogStyle.Setters.OfType<Setter>().FirstOrDefault(setter => setter.Property == ContentDialog.PrimaryButtonStyleProperty)?.Value as Style
                ?? (Style)Application.Current.Resources["AccentButtonStyle"];
        }

        private static IReadOnlyDictionary<string, object?> CreateDeleteBlockedAnalyticsProperties(JavaInstallation installation, JavaFileDeletionBlockedReason reason, bool? copySucceeded)
            => new Dictionary<string, object?>
            {
                ["distribution"] = installation.Distribution.ToString(),
                ["blocked_kind"] = reason.Kind.ToString(),
                ["copy_succeeded"] = copySucceeded
            };

        private static IReadOnlyDictionary<string, object?> CreateDeleteFilesAnalyticsProperties(JavaInstallation installation, int licenseCount, bool scanFailed, bool deleteHome, bool deleteAppCacheFiles, string? action = null)
            => new Dictionary<string, object?>
            {
                ["distribution"] = installation.Distribution.ToString(),
                ["license_count"] = licenseCount,
                ["scan_failed"] = scanFailed,
                ["delete_home"] = deleteHome,
                ["delete_app_cache_files"] = deleteAppCacheFiles,
                ["action"] = action
            };

        private static IReadOnlyDictionary<string, object?> CreateDeleteFilesClosedAnalyticsProperties(JavaInstallation installation, int licenseCount, JavaReferenceScan scan, bool deleteHome, bool deleteAppCacheFiles, string closeReason)
            => new Dictionary<string, object?>(CreateDeleteFilesAnalyticsProperties(installation, licenseCount, scan.ScanFailed, deleteHome, deleteAppCacheFiles))
            {
                ["reference_count"] = scan.References.Count,
                ["close_reason"] = closeReason
            };

        private static IReadOnlyDictionary<string, object?> CreateEnvironmentAnalyticsProperties(string scopeCategory, string message, int added, int removed, int migrated, int failed, string environmentResult)
            => new Dictionary<string, object?>
            {
                ["scope"] = scopeCategory,
                ["added"] = added,
                ["removed"] = removed,
                ["migrated"] = migrated,
                ["failed"] = failed,
                ["result"] = environmentResult
            };

        private async Task ShowOperationReportAsync(JavaOperationReport report)
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = report.Title,
                Content = new TextBlock
                {
                    Text = string.IsNullOrEmpty(report.Details) ? report.Message : $"{report.Message}\n\n{report.Details}",
                    TextWrapping = TextWrapping.Wrap,
                    IsTextSelectionEnabled = true
                },
                CloseButtonText = SR.Common_OK
            };
            await dialog.ShowAsync();
        }

        private Task ShowMessageAsync(string title, string message, InfoBarSeverity severity)
        {
            ShowMessage(title, message, severity);
            return Task.CompletedTask;
        }

        private Task ShowPageExceptionDialogAsync(string title, Exception exception)
            => ShowOperationReportAsync(new JavaOperationReport { IsFailure = true, Title = title, Message = exception.Message });

        private void ShowDeletionToast(JavaDeleteResult result)
            => ShowMessage(AppText.ConfirmDeleteTitle, result.ReportDetails ?? AppText.HomeDeleted, InfoBarSeverity.Success);

        private Task ShowJavaHomeApplyCompleteAsync(string displayName, EnvironmentScope scope, BrivoTor.Services.JavaEnvironmentCurrentCheck? verification)
            => ShowMessageAsync(AppText.EditComplete, $"{displayName} · {FormatScope(scope)}", InfoBarSeverity.Success);

        private static Task WarnInspectorLookupFailureAsync(string? javaInspectorPath) => Task.CompletedTask;

        private static void ThrowIfAiCurrentRegistryChanged(bool isCurrent, bool success)
        {
            if (success && !isCurrent)
            {
                throw new InvalidOperationException(AppText.EnvironmentChangedReread);
            }
        }

        private static JavaOperationReport CreateApplyReport(JavaEnvironmentApplyResult result, BrivoTor.Services.JavaEnvironmentCurrentCheck? verification, string displayName, string? javaInspectorPath = null)
            => new()
            {
                IsFailure = !result.Success,
                Title = displayName,
                Message = result.Message,
                Details = verification?.DisplayName
            };

        private Task<JavaEnvironmentChangePreview> PreviewJavaHomeChangeAsync(string variable, string value, EnvironmentScope from, EnvironmentScope to, CancellationToken cancellationToken)
            => Task.Run(() =>
            {
                var target = _environmentService.GetVariable(variable, to);
                var matches = PathsEqual(target, value);
                return new JavaEnvironmentChangePreview(
                    ShouldVerifyBeforeWrite: !string.IsNullOrWhiteSpace(target),
                    PathMatchesTarget: matches,
                    SourcePathAvailable: Directory.Exists(value),
                    ExposeOtherScope: from != to && !string.IsNullOrWhiteSpace(target) && !matches,
                    ConflictCount: !string.IsNullOrWhiteSpace(target) && !matches ? 1 : 0,
                    MigratedPathAvailable: !string.IsNullOrWhiteSpace(target) && Directory.Exists(target),
                    AvailableManagedVersions: _allInstallations);
            }, cancellationToken);

        private Task<JavaEnvironmentChangePreview> PreviewPathChangeAsync(string binFolder, string entry, EnvironmentScope from, EnvironmentScope to, CancellationToken cancellationToken)
            => Task.Run(() =>
            {
                var targetEntries = _environmentService.FindJavaPathEntries(to, null, _allInstallations.Select(item => item.HomePath));
                var matches = targetEntries.Any(item => PathsEqual(item.Entry, entry));
                return new JavaEnvironmentChangePreview(
                    ShouldVerifyBeforeWrite: targetEntries.Count > 0,
                    PathMatchesTarget: matches,
                    SourcePathAvailable: Directory.Exists(Environment.ExpandEnvironmentVariables(entry)),
                    ExposeOtherScope: from != to && targetEntries.Count > 0 && !matches,
                    ConflictCount: matches ? 0 : targetEntries.Count,
                    MigratedPathAvailable: matches,
                    AvailableManagedVersions: _allInstallations);
            }, cancellationToken);

        private Task<BrivoTor.Services.JavaEnvironmentCurrentCheck> CheckJavaHomeCurrentAsync(JavaEnvironmentRow row, CancellationToken cancellationToken)
            => Task.Run(() => new BrivoTor.Services.JavaEnvironmentCurrentCheck(
                PathsEqual(_environmentService.GetVariable(row.VariableName, row.Scope), row.Value),
                row.DisplayName), cancellationToken);

        private static Task<BrivoTor.Services.JavaEnvironmentCurrentCheck?> CheckOpenCodeJavaHomeCurrentAsync(JavaEnvironmentRow row, string? javaInspectorPath, CancellationToken cancellationToken)
            => Task.FromResult<BrivoTor.Services.JavaEnvironmentCurrentCheck?>(null);

        private Task<BrivoTor.Services.JavaEnvironmentCurrentCheck> CheckPathCurrentAsync(JavaEnvironmentRow row, CancellationToken cancellationToken)
            => Task.Run(() => new BrivoTor.Services.JavaEnvironmentCurrentCheck(
                _environmentService.FindJavaPathEntries(row.Scope, null, _allInstallations.Select(item => item.HomePath)).Any(item => PathsEqual(item.Entry, row.Value)),
                row.DisplayName), cancellationToken);

        private Task<BrivoTor.Services.JavaEnvironmentCurrentCheck> CheckPathTargetCurrentAsync(string home, EnvironmentScope scope)
            => Task.Run(() => new BrivoTor.Services.JavaEnvironmentCurrentCheck(
                _environmentService.FindJavaPathEntries(scope, null, [home]).Any(item => PathsEqual(item.HomePath, home)),
                home));

        /// <summary>
        /// Puts the home's bin first in the scope's PATH and removes the ";"-joined entries.
        /// </summary>
        private async Task<JavaEnvironmentApplyResult> ApplyPathReplacementWithMigrationAsync(string home, EnvironmentScope scope, string requestedPathValue, BrivoTor.Services.JavaEnvironmentCurrentCheck current, CancellationToken cancellationToken)
        {
            await _environmentService.AddToPathAsync(home, scope, requestedPathValue.Split(';', StringSplitOptions.RemoveEmptyEntries), cancellationToken);
            return new JavaEnvironmentApplyResult(true, AppText.PathTargetComplete(scope, requestedPathValue.Length > 0), Path.Combine(home, ManagedBinFolder), scope);
        }

        /// <summary>
        /// After a move the value is current when either scope now holds it.
        /// </summary>
        private Task<BrivoTor.Services.JavaEnvironmentCurrentCheck> CheckApplyVerificationAsync(JavaEnvironmentRow row, string? javaInspectorPath, CancellationToken cancellationToken)
            => Task.Run(() =>
            {
                var isCurrent = row.Kind == JavaEnvironmentKind.Path
                    ? new[] { EnvironmentScope.User, EnvironmentScope.Machine }.Any(scope => _environmentService.FindJavaPathEntries(scope, null, [row.JavaHomePath ?? row.Value]).Any(item => PathsEqual(item.HomePath, row.JavaHomePath)))
                    : new[] { EnvironmentScope.User, EnvironmentScope.Machine }.Any(scope => PathsEqual(_environmentService.GetVariable(row.VariableName, scope), row.Value));
                return new BrivoTor.Services.JavaEnvironmentCurrentCheck(isCurrent, row.DisplayName);
            }, cancellationToken);

        private async Task<JavaEnvironmentApplyResult> MigrateJavaHomeAsync(string variable, string value, EnvironmentScope from, EnvironmentScope to, BrivoTor.Services.JavaEnvironmentCurrentCheck baseline, bool exposureChangeConfirmed, CancellationToken cancellationToken)
        {
            await _environmentService.SetJavaHomeAsync(value, to, cancellationToken);
            await _environmentService.ClearJavaHomeAsync(from, cancellationToken);
            var success = PathsEqual(_environmentService.GetVariable(variable, to), value);
            return new JavaEnvironmentApplyResult(success, success ? AppText.HomeReassigned : AppText.MigrateJavaHomeVerifyFailed, value, to);
        }

        private JavaEnvironmentApplyResult EnsureJavaHomeCurrent(string variable, string value, EnvironmentScope scope, bool exposureChangeConfirmed)
        {
            var success = PathsEqual(_environmentService.GetVariable(variable, scope), value);
            return new JavaEnvironmentApplyResult(success, success ? AppText.HomeReassigned : AppText.MigrateJavaHomeVerifyFailed, value, scope);
        }

        private async Task<JavaEnvironmentApplyResult> MigratePathAsync(string binFolder, string entry, EnvironmentScope from, EnvironmentScope to, BrivoTor.Services.JavaEnvironmentCurrentCheck baseline, CancellationToken cancellationToken)
        {
            var candidate = _environmentService.FindJavaPathEntries(from, null, _allInstallations.Select(item => item.HomePath))
                .FirstOrDefault(item => PathsEqual(item.Entry, entry));
            var home = candidate?.HomePath
                ?? throw new InvalidOperationException(AppText.EnvironmentChangedReread);
            await _environmentService.AddToPathAsync(home, to, null, cancellationToken);
            await _environmentService.CleanPathAsync(from, [entry], cancellationToken);
            return new JavaEnvironmentApplyResult(true, AppText.AddedPathMoved, Path.Combine(home, binFolder), to, new JavaPathRollback(from, to, entry, home));
        }

        /// <summary>
        /// Puts the entry back in its source scope and takes it out of the target; returns what
        /// went wrong, or an empty text.
        /// </summary>
        private async Task<string> RollbackPathChangeAsync(JavaPathRollback rollback)
        {
            try
            {
                await _environmentService.AddToPathAsync(rollback.Home, rollback.SourceScope);
                await _environmentService.CleanPathAsync(rollback.TargetScope, [Path.Combine(rollback.Home, ManagedBinFolder)]);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private async Task<JavaEnvironmentApplyResult> ClearJavaHomeAsync(string variable, string value, EnvironmentScope scope, BrivoTor.Services.JavaEnvironmentCurrentCheck current, CancellationToken cancellationToken)
        {
            if (!current.IsCurrent)
            {
                return new JavaEnvironmentApplyResult(false, AppText.EnvironmentChangedReread, value, scope);
            }

            await _environmentService.ClearJavaHomeAsync(scope, cancellationToken);
            return new JavaEnvironmentApplyResult(true, AppText.JavaHomeCleared, string.Empty, scope);
        }
    }
}
