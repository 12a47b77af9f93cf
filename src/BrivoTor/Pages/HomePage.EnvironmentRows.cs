/*
 * Builds the rows of the Java environment list and handles the buttons on those rows. A scan reads
 * JAVA_HOME and JDK_HOME references, PATH entries and the temp-cleanup backup state off the UI
 * thread, then hands the rows to the UI thread. There they are ordered by kind and state, one
 * effective PATH row is flagged, section header rows are inserted, and the result replaces
 * EnvironmentRows. Row buttons find their row by matching the button's Tag to a RowKey and then
 * pick a dialog or operation by the row's Kind. Operation results go through
 * ApplyEnvironmentOperationResult, which shows an error or success message and then starts either
 * a full refresh or a rows-only rescan.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.IO.Compression;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// Rows are gathered in a fixed order: machine JAVA_HOME/JDK_HOME, user JAVA_HOME/JDK_HOME,
    /// machine PATH, user PATH, then the single cleanup row. PrioritizeEnvironmentRows relies on
    /// this input order to pick the effective PATH row, so machine entries win over user entries.
    /// </summary>
    private async Task ScanEnvironmentRowsAsync(CancellationToken ct)
    {
        var rows = new List<JavaEnvironmentRow>();
        try
        {
            // The references are collected once in the background and filtered per scope by both
            // BuildJavaHomeRows calls.
            var allReferences = await Task.Run(CollectEnvironmentReferences, ct);
            rows.AddRange(BuildJavaHomeRows(allReferences, EnvironmentScope.Machine));
            rows.AddRange(BuildJavaHomeRows(allReferences, EnvironmentScope.User));
            rows.AddRange(await BuildPathRowsAsync(EnvironmentScope.Machine, ct));
            rows.AddRange(await BuildPathRowsAsync(EnvironmentScope.User, ct));
            var state = await Task.Run(() => _environmentTempCleanup.GetState(), ct);
            rows.Add(BuildTempCleanupRow(state));
        }
        catch (OperationCanceledException)
        {
            // A cancellation goes to the caller instead of being shown as a scan failure.
            throw;
        }
        catch (Exception ex)
        {
            ShowMessage(L("Details", "Environment scan failed"), ex.Message, InfoBarSeverity.Error);
            // On failure nothing is applied, so the previously shown rows stay in place.
            return;
        }

        // ApplyEnvironmentView replaces the bound collection, so it has to run on the UI thread
        // even though the scan resumed elsewhere. A scan cancelled by a newer refresh meanwhile
        // applies nothing.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (ct.IsCancellationRequested)
            {
                return;
            }

            ApplyEnvironmentView(rows);
            // The count is taken before ApplyEnvironmentView adds section headers. It includes
            // Empty placeholders and the cleanup row, so it is never below one.
            EnvironmentStatusText.Text = TrF("Environment refresh", "Environment {0} item(s)", rows.Count);
            SetEnvironmentListVisible(true);
        });
    }

    /// <summary>
    /// For each of the two variable names this yields either one Empty placeholder row or one row
    /// per matching reference. JDK_HOME rows also use the JavaHome kind, so both variables share
    /// one section and one set of buttons.
    /// </summary>
    private IReadOnlyList<JavaEnvironmentRow> BuildJavaHomeRows(
        IReadOnlyList<EnvironmentReference> allReferences,
        EnvironmentScope scope)
    {
        var rows = new List<JavaEnvironmentRow>();
        foreach (var variableName in new[] { JavaHomeVariableName, JdkHomeVariableName })
        {
            // Names match case-insensitively, as Windows environment variable names do. The scope
            // must match exactly.
            var matches = Array.FindAll(allReferences.ToArray(), reference =>
                reference.Variable.Equals(variableName, StringComparison.OrdinalIgnoreCase)
                && reference.Scope == scope);

            if (matches.Length == 0)
            {
                // The "-empty" key suffix keeps the placeholder key distinct from the indexed keys
                // of real references. The placeholder has no path and no installation.
                rows.Add(new JavaEnvironmentRow(
                    $"{variableName}-{scope}-empty",
                    JavaEnvironmentKind.JavaHome,
                    scope,
                    JavaEnvironmentState.Empty,
                    variableName,
                    L("Details", "Empty"),
                    variableName,
                    null,
                    null,
                    null,
                    false));
                continue;
            }

            // The index counts within this variable and scope, so keys such as
            // "{variableName}-Machine-0" and "{variableName}-User-0" stay unique.
            for (var index = 0; index < matches.Length; index++)
            {
                var reference = matches[index];
                var installation = FindInstallation(reference.Value);
                // A reference counts as Configured only when its path matches a detected installation.
                // Otherwise its display value is replaced, but DetailPath and JavaHomePath keep the
                // raw path so that repair actions can still target it.
                var state = installation is null
                    ? JavaEnvironmentState.Broken
                    : JavaEnvironmentState.Configured;
                rows.Add(new JavaEnvironmentRow(
                    $"{variableName}-{scope}-{index}",
                    JavaEnvironmentKind.JavaHome,
                    scope,
                    state,
                    variableName,
                    state == JavaEnvironmentState.Configured
                        ? reference.Value
                        : L("Details", "Target not detected"),
                    reference.Value,
                    reference.Value,
                    null,
                    installation,
                    false));
            }
        }

        return rows;
    }

    /// <summary>
    /// Yields the Java-related PATH entries of one scope. The known installation home paths are
    /// passed to the inspection so it can relate entries to them.
    /// </summary>
    private async Task<IReadOnlyList<JavaEnvironmentRow>> BuildPathRowsAsync(EnvironmentScope scope, CancellationToken ct)
    {
        var inspection = await Task.Run(() => _environmentService.FindJavaPathEntries(scope, null, _allInstallations.Select(item => item.HomePath)), ct);
        // A missing Path variable and an empty one both become "" and give a single Empty row, and
        // the inspection result is discarded. A whitespace-only value is not treated as empty.
        if ((_environmentService.GetVariable("Path", scope) ?? string.Empty).Length == 0)
        {
            return
            [
                new JavaEnvironmentRow(
                    $"path-{scope}-empty",
                    JavaEnvironmentKind.Path,
                    scope,
                    JavaEnvironmentState.Empty,
                    "Path",
                    L("Details", "Empty"),
                    "Path",
                    null,
                    null,
                    null,
                    false),
            ];
        }

        var rows = new List<JavaEnvironmentRow>();
        var index = 0;
        // If Path has content but the inspection finds no Java entries, no row at all is returned
        // for this scope, not even an Empty placeholder.
        foreach (var candidate in inspection)
        {
            var javaHome = candidate.JavaHome;
            // The state is checked in this order. With no java.exe in the entry, the row is
            // Broken. If the file exists but its JAVA_HOME does not resolve to a known
            // installation, the row is Mismatch. Only when both checks pass is it Configured.
            var executableExists = File.Exists(Path.Combine(candidate.NormalizedPath, "java.exe"));
            // A blank JavaHome skips the lookup, so an entry that has java.exe but no derivable
            // home ends up as Mismatch.
            var target = string.IsNullOrWhiteSpace(javaHome) ? null : FindInstallation(javaHome);

            var state = !executableExists
                ? JavaEnvironmentState.Broken
                : target is not null
                    ? JavaEnvironmentState.Configured
                    : JavaEnvironmentState.Mismatch;

            // A resolved target shows "DisplayName  ·  VersionText". Otherwise the inspection's
            // detection reason explains the Broken or Mismatch state.
            rows.Add(new JavaEnvironmentRow(
                $"path-{scope}-{index}",
                JavaEnvironmentKind.Path,
                scope,
                state,
                "Path",
                target is null
                    ? candidate.DetectionReason
                    : $"{target.DisplayName}  ·  {target.VersionText}",
                candidate.Entry,
                javaHome,
                candidate.Entry,
                target,
                false));
            // The index advances once per candidate, giving keys path-Machine-0, path-Machine-1
            // and so on in inspection order.
            index++;
        }

        return rows;
    }

    /// <summary>
    /// There is always exactly one cleanup row, and it is always in the User scope. An unavailable
    /// reason takes precedence over the backup state and is shown as Mismatch, not Empty.
    /// </summary>
    private JavaEnvironmentRow BuildTempCleanupRow(EnvironmentTempCleanupState state)
    {
        // With no unavailable reason, HasBackup alone picks Configured or Empty.
        var unavailable = state.UnavailableReason is not null;
        var rowState = unavailable
            ? JavaEnvironmentState.Mismatch
            : state.HasBackup
                ? JavaEnvironmentState.Configured
                : JavaEnvironmentState.Empty;
        // A backup label has two lines: the change count, then the backup creation time.
        var label = unavailable
            ? state.UnavailableReason
            : state.HasBackup
                ? $"{Wrap(L("Details", "Count"), state.Changes.Count)}\n{Wrap(L("Details", "Last backup"), state.BackupCreatedAt)}"
                : L("Details", "No cleanup backup found");

        return new JavaEnvironmentRow(
            $"tempcleanup-{EnvironmentScope.User}",
            JavaEnvironmentKind.TempCleanup,
            EnvironmentScope.User,
            rowState,
            L("Details", "Backup"),
            label ?? L("Details", "No cleanup backup found"),
            "Temp backup",
            null,
            null,
            null,
            false);
    }

    /// <summary>
    /// Groups rows by Kind in enum order. Within a kind, state groups follow
    /// GetEnvironmentStatePriority. PATH rows are then sorted by Scope and then DetailPath, other
    /// kinds by Title, Scope and Value, with text compared case-insensitively. Every state group is
    /// contiguous within its kind, which ApplyEnvironmentView depends on to emit one header per
    /// state.
    /// </summary>
    private static IReadOnlyList<JavaEnvironmentRow> PrioritizeEnvironmentRows(IEnumerable<JavaEnvironmentRow> rows)
    {
        var kindGroups = rows
            .GroupBy(row => row.Kind)
            .OrderBy(group => group.Key)
            .ToArray();
        var ordered = kindGroups
            .SelectMany(group => group
                .GroupBy(row => row.State)
                .OrderBy(stateGroup => GetEnvironmentStatePriority(stateGroup.Key))
                .SelectMany(stateGroup => group.Key == JavaEnvironmentKind.Path
                    ? stateGroup.OrderBy(row => row.Scope).ThenBy(row => row.DetailPath, StringComparer.OrdinalIgnoreCase)
                    : stateGroup.OrderBy(row => row.Title, StringComparer.OrdinalIgnoreCase)
                        .ThenBy(row => row.Scope)
                        .ThenBy(row => row.Value, StringComparer.OrdinalIgnoreCase))
            )
            .ToArray();
        // The effective row is the first Configured PATH row in PATH precedence, the order the scan
        // builds them in (machine entries before the user's, each in PATH order), not in the
        // display order above. At most one row is flagged, and none if no PATH entry is Configured.
        var effectiveRow = rows.FirstOrDefault(row =>
            row.Kind == JavaEnvironmentKind.Path
            && row.State == JavaEnvironmentState.Configured);
        // Each row is copied with IsEffective recomputed by RowKey, so a flag set on an incoming
        // row is cleared unless it is the effective row. With no effective row, the comparison is
        // against null and every row gets false.
        return ordered
            .Select(row => row with { IsEffective = row.RowKey == effectiveRow?.RowKey })
            .ToArray();
    }

    /// <summary>
    /// Walks the prioritized rows in the fixed kind order JavaHome, Path, TempCleanup. This order,
    /// not the enum order, sets the section order, and rows of any other kind are dropped. A header
    /// row is inserted before each run of equal state. For example, JavaHome rows Configured,
    /// Configured, Broken become header(Ready), row, row, header(Missing), row.
    /// </summary>
    private void ApplyEnvironmentView(IEnumerable<JavaEnvironmentRow> rows)
    {
        var prioritized = PrioritizeEnvironmentRows(rows);
        var sections = new List<JavaEnvironmentRow>();
        var kinds = new[] { JavaEnvironmentKind.JavaHome, JavaEnvironmentKind.Path, JavaEnvironmentKind.TempCleanup };
        foreach (var kind in kinds)
        {
            // Reset per kind so the first row of every kind always opens a new section.
            JavaEnvironmentState? state = null;
            foreach (var row in prioritized.Where(row => row.Kind == kind))
            {
                if (state != row.State)
                {
                    state = row.State;
                    // The header key "section-{kind}-{state}" is unique because each state appears
                    // in one contiguous run per kind. The header takes its state and the scope of
                    // the first row in its run. Any state other than Configured, Mismatch or
                    // Broken is labelled Empty.
                    sections.Add(new JavaEnvironmentRow(
                        $"section-{kind}-{state}",
                        kind,
                        row.Scope,
                        row.State,
                        GetKindLabel(kind),
                        state == JavaEnvironmentState.Configured
                            ? L("Details", "Ready")
                            : state == JavaEnvironmentState.Mismatch
                                ? L("Details", "Target not detected")
                                : state == JavaEnvironmentState.Broken
                                    ? L("Details", "Missing")
                                    : L("Details", "Empty"),
                        string.Empty,
                        null,
                        null,
                        null,
                        false));
                }

                sections.Add(row);
            }
        }

        // The collection is replaced, not edited in place. HasMeaningfulJavaEnvironment then reads
        // the new rows, including headers, which share their run's state and so never change the
        // result.
        EnvironmentRows = new ObservableCollection<JavaEnvironmentRow>(sections);
        EnvironmentEmptyText.Text = HasMeaningfulJavaEnvironment
            ? string.Empty
            : L("Details", "No Java environment found");
    }

    /// <summary>
    /// True when any JavaHome, Path or TempCleanup row is not Empty. A cleanup row that is
    /// unavailable (Mismatch) or has a backup (Configured) therefore hides the "No Java environment
    /// found" text even when no Java is configured.
    /// </summary>
    private bool HasMeaningfulJavaEnvironment => EnvironmentRows.Any(row => row.Kind switch
    {
        JavaEnvironmentKind.JavaHome or JavaEnvironmentKind.TempCleanup => row.State != JavaEnvironmentState.Empty,
        JavaEnvironmentKind.Path => row.State != JavaEnvironmentState.Empty,
        _ => false,
    });

    /// <summary>
    /// The Tag is parsed as a Guid and reformatted with "N" (32 hex digits, no hyphens), so
    /// hyphenated and plain Tags resolve to the same "pathfix-" key. A Tag that is not a Guid is
    /// ignored.
    /// </summary>
    private async void EnvironmentFixButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }
            || !Guid.TryParse(tag, out var id)
            || EnvironmentRows.FirstOrDefault(row => row.RowKey == $"pathfix-{id:N}") is not { } row)
        {
            return;
        }

        var choice = await ExecuteEnvironmentOperationAsync(
            () => ApplyPrimaryJavaBinFix(row),
            results => TrF(
                "Details",
                "PATH fix finished: {0} changes, {1} failures",
                results.Changes.Count,
                results.Errors.Count));
        // A successful operation already refreshed inside ApplyEnvironmentOperationResult and
        // returns None. Only an error dialog answered with its primary button causes this extra
        // refresh.
        if (choice == ContentDialogResult.Primary)
        {
            RequestRefresh();
        }
    }

    /// <summary>
    /// Dispatches on the row's Kind, not on which button was clicked. JavaHome and Path rows pass
    /// their stored JavaHomePath and scope to the dialog, and other kinds do nothing.
    /// </summary>
    private async void EnvironmentRecoveryButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }
            || EnvironmentRows.FirstOrDefault(row => row.RowKey == tag) is not { } row)
        {
            return;
        }

        switch (row.Kind)
        {
            case JavaEnvironmentKind.JavaHome:
                await RunSetJavaHomeDialogAsync(
                    row.JavaHomePath,
                    row.Scope,
                    AppLocalization.Instance.Get("Home.EnvironmentJavaHomeRow"));
                break;
            case JavaEnvironmentKind.Path:
                await RunPathTargetDialogAsync(
                    row.JavaHomePath,
                    row.Scope,
                    AppLocalization.Instance.Get("Home.EnvironmentPathRow"));
                break;
            case JavaEnvironmentKind.TempCleanup:
                await RunTempCleanupRecoveryAsync();
                break;
        }
    }

    /// <summary>
    /// Only PATH rows are accepted, and only their scope reaches the dialog.
    /// </summary>
    private async void EnvironmentSetJavaHomeFromPathButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }
            || EnvironmentRows.FirstOrDefault(row => row.RowKey == tag) is not { Kind: JavaEnvironmentKind.Path } row)
        {
            return;
        }

        await ShowSwitchSinglePathDialogAsync(row.Scope);
    }

    /// <summary>
    /// Moves the row's setting to the other scope. Rows of the TempCleanup kind are ignored.
    /// </summary>
    private async void EnvironmentMigrateButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }
            || EnvironmentRows.FirstOrDefault(row => row.RowKey == tag) is not { } row)
        {
            return;
        }

        switch (row.Kind)
        {
            case JavaEnvironmentKind.JavaHome:
                await ReassignScopeAsync(row, OppositeScope(row.Scope));
                break;
            case JavaEnvironmentKind.Path:
                await ShowAddPathCleanupDialogAsync(row, OppositeScope(row.Scope));
                break;
        }
    }

    /// <summary>
    /// Only JavaHome rows are accepted, and only their scope reaches the dialog.
    /// </summary>
    private async void EnvironmentPathFromJavaHomeButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }
            || EnvironmentRows.FirstOrDefault(row => row.RowKey == tag) is not { Kind: JavaEnvironmentKind.JavaHome } row)
        {
            return;
        }

        await ShowApplyPathOnlyDialogAsync(row.Scope);
    }

    /// <summary>
    /// For PATH rows the JavaHomePath passed on is the one derived from the PATH entry during the
    /// scan, and it may be null.
    /// </summary>
    private async void EnvironmentCleanupButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag }
            || EnvironmentRows.FirstOrDefault(row => row.RowKey == tag) is not { } row)
        {
            return;
        }

        switch (row.Kind)
        {
            case JavaEnvironmentKind.JavaHome:
                await ClearScopeAsync(row);
                break;
            case JavaEnvironmentKind.Path:
                await CleanOldScopeAsync(
                    row.Scope,
                    row.JavaHomePath);
                break;
        }
    }

    /// <summary>
    /// The sender is not used, and the returned dialog result is ignored, so no extra refresh
    /// happens beyond the one ApplyEnvironmentOperationResult starts.
    /// </summary>
    private async void EnvironmentTempCleanupBackupButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteEnvironmentOperationAsync(
            () => _environmentTempCleanup.Backup(),
            results => TrF(
                "Details",
                "Cleanup finished: {0} changes, {1} failures",
                results.Changes.Count,
                results.Errors.Count));
    }

    /// <summary>
    /// This handler and the two below forward to the shared recovery handler, which chooses the
    /// action from the tagged row's Kind.
    /// </summary>
    private void JavaHomeRecoveryButton_Click(object sender, RoutedEventArgs e)
    {
        EnvironmentRecoveryButton_Click(sender, e);
    }

    private void PathRecoveryButton_Click(object sender, RoutedEventArgs e)
    {
        EnvironmentRecoveryButton_Click(sender, e);
    }

    private void TempCleanupRecoveryButton_Click(object sender, RoutedEventArgs e)
    {
        EnvironmentRecoveryButton_Click(sender, e);
    }

    /// <summary>
    /// Only backups that have changes are selected, and selections already made on other items are
    /// kept. The message reports how many items were selected by this pass.
    /// </summary>
    private async void EnvironmentSelectAllBackupsButton_Click(object? sender, RoutedEventArgs e)
    {
        var selectedCount = 0;
        foreach (var item in EnvironmentBackups.Where(item => item.HasChanges))
        {
            item.IsSelected = true;
            selectedCount++;
        }

        ShowMessage(
            L("Backups", "Select all"),
            selectedCount == 0 ? L("Backups", "No backup") : TrF("Backups", "Selected {0} items", selectedCount),
            InfoBarSeverity.Informational);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Restores the selected backups. A Machine-only selection in a process that is not elevated
    /// goes through the admin path. Everything else runs directly.
    /// </summary>
    private async void EnvironmentRestoreSelectedBackupsButton_Click(object sender, RoutedEventArgs e)
    {
        var selected = EnvironmentBackups
            .Where(item => item.IsSelected)
            .ToArray();
        if (selected.Length == 0)
        {
            ShowMessage(L("Backups", "Select all"), L("Backups", "No backup"));
            return;
        }

        // The admin prompt path is taken only when every selected backup is in the Machine scope
        // and the process is not elevated. Mixed or User-only selections run directly in this
        // process.
        var mixed = selected.Select(item => item.Backup.Scope).Distinct().Count() > 1;
        if (!mixed)
        {
            var scope = selected[0].Backup.Scope;
            if (scope == EnvironmentScope.Machine && !EnvironmentPrivilege.IsElevatedForMachineTarget)
            {
                // If admin confirmation is declined, the code falls through and restores directly
                // in this process.
                if (await EnsureAdminForSharedChangesAsync(Title, scope))
                {
                    EnvironmentOperationResults results = null!;
                    // When CreateBackupAction returns null, nothing is restored and the handler
                    // still returns.
                    var action = CreateBackupAction(selected.Select(item => item.Backup), RestoreBackups);
                    if (action is not null)
                        await ExecuteEnvironmentOperationAsync(() => action(out results),
                            r => TrF("Details", "Restore finished: {0} changes, {1} failures", r.Changes.Count, r.Errors.Count));
                    return;
                }
            }
        }

        var restoreResults = RestoreBackups(selected.Select(item => item.Backup));
        ApplyEnvironmentOperationResult(
            L("Backups", "Restore selected"),
            restoreResults,
            TrF("Details", "Restore finished: {0} changes, {1} failures", restoreResults.Changes.Count, restoreResults.Errors.Count));

        // Selections are kept after any error so the same backups can be retried.
        if (restoreResults.Errors.Count == 0)
        {
            foreach (var item in selected)
                item.IsSelected = false;
        }

        await Task.CompletedTask;
    }

    private async void EnvironmentDeleteSelectedBackupsButton_Click(object sender, RoutedEventArgs e)
    {
        var selected = EnvironmentBackups
            .Where(item => item.IsSelected)
            .ToArray();
        if (selected.Length == 0)
        {
            ShowMessage(L("Backups", "Select all"), L("Backups", "No backup"));
            return;
        }

        // Scope and elevation handling matches the restore handler, including the fall-through
        // when admin confirmation is declined.
        var mixed = selected.Select(item => item.Backup.Scope).Distinct().Count() > 1;
        if (!mixed)
        {
            var scope = selected[0].Backup.Scope;
            if (scope == EnvironmentScope.Machine && !EnvironmentPrivilege.IsElevatedForMachineTarget)
            {
                if (await EnsureAdminForSharedChangesAsync(Title, scope))
                {
                    EnvironmentOperationResults results = null!;
                    var action = CreateBackupAction(selected.Select(item => item.Backup), DeleteBackups);
                    if (action is not null)
                        await ExecuteEnvironmentOperationAsync(() => action(out results),
                            r => TrF("Details", "Delete finished: {0} changes, {1} failures", r.Changes.Count, r.Errors.Count));
                    return;
                }
            }
        }

        var deleteResults = DeleteBackups(selected.Select(item => item.Backup));
        ApplyEnvironmentOperationResult(
            L("Backups", "Delete backup"),
            deleteResults,
            TrF("Details", "Delete finished: {0} changes, {1} failures", deleteResults.Changes.Count, deleteResults.Errors.Count));

        // Unlike restore, the selection is cleared even when some deletions failed.
        foreach (var item in selected)
            item.IsSelected = false;

        await Task.CompletedTask;
    }

    private async void EnvironmentRefreshButton_Click(object? sender, RoutedEventArgs? e)
    {
        RequestRefresh();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Runs the action synchronously on the calling thread despite the async signature. Without a
    /// successMessage the "Restore finished" text is used. No refreshStatus is passed, so success
    /// always takes the full refresh path.
    /// </summary>
    private async Task<ContentDialogResult> ExecuteEnvironmentOperationAsync(
        Func<EnvironmentOperationResults> action,
        Func<EnvironmentOperationResults, string>? successMessage = null)
    {
        var results = action();
        return ApplyEnvironmentOperationResult(
            L("Details", "Environment updated"),
            results,
            successMessage?.Invoke(results) ?? TrF(
                "Details",
                "Restore finished: {0} changes, {1} failures",
                results.Changes.Count,
                results.Errors.Count));
    }

    /// <summary>
    /// Results are applied first, then the operation is classified by its first error only. Further
    /// errors appear only in the counts of the success message, which is shown only when there are
    /// no errors.
    /// </summary>
    private ContentDialogResult ApplyEnvironmentOperationResult(
        string title,
        EnvironmentOperationResults results,
        string successMessage,
        string? refreshStatus = null)
    {
        ApplyEnvironmentResults(results);
        var firstError = results.Errors.FirstOrDefault();
        // An error counts as an admin error when it contains "unauthorized", "access is denied" or
        // the localized "Access denied" text, compared case-insensitively.
        var needsAdminError = firstError is not null
            && (firstError.Contains("unauthorized", StringComparison.OrdinalIgnoreCase)
                || firstError.Contains("access is denied", StringComparison.OrdinalIgnoreCase)
                || firstError.Contains(L("Errors", "Access denied"), StringComparison.OrdinalIgnoreCase));
        if (results.Errors.Count > 0 && needsAdminError)
        {
            return ShowEnvironmentAdminErrorAsync(title, firstError!);
        }

        if (results.Errors.Count > 0)
        {
            return ShowEnvironmentErrorAsync(title, firstError);
        }

        ShowMessage(
            title,
            successMessage,
            results.Errors.Count > 0 ? InfoBarSeverity.Warning : InfoBarSeverity.Success);
        // Without a refresh status, the full refresh path is used. With one, only the environment
        // rows are rescanned, under a new token from RenewEnvironmentScanToken.
        if (refreshStatus is null)
        {
            RequestRefresh();
        }
        else
        {
            // The status area is shown before the rescan starts. The rescan is not awaited, and
            // its rows arrive later through the dispatcher.
            EnvironmentStatus.Visibility = Visibility.Visible;
            _ = ScanEnvironmentRowsAsync(RenewEnvironmentScanToken());
        }

        return ContentDialogResult.None;
    }
}
