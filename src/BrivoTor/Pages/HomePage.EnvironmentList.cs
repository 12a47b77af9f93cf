using System.Collections.ObjectModel;
using System.Text.Json;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace BrivoTor.Pages;

/// <summary>
/// The members the environment list reads: the rows, the backups of the Java
/// environment values, and the small page helpers around them, built on IEnvironmentService.
/// </summary>
public sealed partial class HomePage
{
    private const string JavaHomeVariableName = "JAVA_HOME";
    private const string JdkHomeVariableName = "JDK_HOME";
    private const string EnvironmentBackupFileName = "environment-backup.json";

    private readonly ObservableCollection<EnvironmentBackupItem> EnvironmentBackups = [];
    private CancellationTokenSource? _environmentScanCancellation;
    private EnvironmentTempCleanup? _environmentTempCleanupStore;

    private ObservableCollection<JavaEnvironmentRow> EnvironmentRows { get; set; } = [];

    private string Title => Loc.Get("EnvironmentTitle");

    private EnvironmentTempCleanup _environmentTempCleanup => _environmentTempCleanupStore ??= new EnvironmentTempCleanup(_environmentService);

    /// <summary>
    /// What an environment change did: the values it changed and the errors it met.
    /// </summary>
    private sealed record EnvironmentOperationResults(IReadOnlyList<string> Changes, IReadOnlyList<string> Errors);

    /// <summary>
    /// One saved value of a Java environment variable.
    /// </summary>
    private sealed record EnvironmentBackup(EnvironmentScope Scope, string Variable, string Value, DateTimeOffset CreatedAt);

    /// <summary>
    /// Observable so the list's check boxes follow "select all" and the clearing after a restore
    /// or delete.
    /// </summary>
    private sealed class EnvironmentBackupItem(EnvironmentBackup backup) : ObservableObject
    {
        private bool _isSelected;

        public EnvironmentBackup Backup { get; } = backup;
        public bool HasChanges => !string.IsNullOrEmpty(Backup.Value);
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
    }

    private sealed record EnvironmentTempCleanupState(
        string? UnavailableReason,
        bool HasBackup,
        IReadOnlyList<EnvironmentBackup> Changes,
        DateTimeOffset? BackupCreatedAt);

    private delegate EnvironmentOperationResults EnvironmentBackupAction(out EnvironmentOperationResults results);

    /// <summary>
    /// Saves the JAVA_HOME and PATH values of both scopes to a file before a cleanup, so they can
    /// be put back.
    /// </summary>
    private sealed class EnvironmentTempCleanup(IEnvironmentService environmentService)
    {
        private static readonly string[] Variables = [JavaHomeVariableName, "Path"];

        private static string FilePath => Path.Combine(AppDataPaths.ConfigDirectory, EnvironmentBackupFileName);

        public IReadOnlyList<EnvironmentBackup> Load()
        {
            try
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<List<EnvironmentBackup>>(File.ReadAllText(FilePath)) ?? []
                    : [];
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                return [];
            }
        }

        public void Save(IReadOnlyList<EnvironmentBackup> backups)
        {
            Directory.CreateDirectory(AppDataPaths.ConfigDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(backups));
        }

        public EnvironmentTempCleanupState GetState()
        {
            var backups = Load();
            return new EnvironmentTempCleanupState(
                null,
                backups.Count > 0,
                backups,
                backups.Count > 0 ? backups.Max(item => item.CreatedAt) : null);
        }

        public EnvironmentOperationResults Backup()
        {
            var now = DateTimeOffset.Now;
            var backups = new List<EnvironmentBackup>();
            var errors = new List<string>();
            foreach (var scope in new[] { EnvironmentScope.User, EnvironmentScope.Machine })
            {
                foreach (var variable in Variables)
                {
                    try
                    {
                        var value = environmentService.GetVariable(variable, scope);
                        if (value is not null)
                        {
                            backups.Add(new EnvironmentBackup(scope, variable, value, now));
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                }
            }

            try
            {
                Save(backups);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                errors.Add(ex.Message);
                return new EnvironmentOperationResults([], errors);
            }

            return new EnvironmentOperationResults(backups.Select(item => $"{item.Scope}\\{item.Variable}").ToArray(), errors);
        }
    }

    private static class EnvironmentPrivilege
    {
        public static bool IsElevatedForMachineTarget => EnvironmentService.IsAdministrator();
    }

    private static string L(string section, string text) => AppLocalization.Instance.Get($"Home.{section}.{text}");

    private static string TrF(string section, string format, params object?[] args) =>
        AppLocalization.Instance.Format($"Home.{section}.{format}", args);

    private static string Wrap(string label, object? value) => $"{label}: {value}";

    private static string GetKindLabel(JavaEnvironmentKind kind) => kind switch
    {
        JavaEnvironmentKind.JavaHome => "JAVA_HOME",
        JavaEnvironmentKind.Path => "Path",
        _ => L("Details", "Backup")
    };

    /// <summary>
    /// Rows that need attention come first, empty ones last.
    /// </summary>
    private static int GetEnvironmentStatePriority(JavaEnvironmentState state) => state switch
    {
        JavaEnvironmentState.Broken => 0,
        JavaEnvironmentState.Mismatch => 1,
        JavaEnvironmentState.External => 2,
        JavaEnvironmentState.Configured => 3,
        _ => 4
    };

    /// <summary>
    /// JAVA_HOME and JDK_HOME of both scopes, as references to whatever they hold.
    /// </summary>
    private IReadOnlyList<EnvironmentReference> CollectEnvironmentReferences()
    {
        var references = new List<EnvironmentReference>();
        foreach (var scope in new[] { EnvironmentScope.Machine, EnvironmentScope.User })
        {
            foreach (var variable in new[] { JavaHomeVariableName, JdkHomeVariableName })
            {
                var value = _environmentService.GetVariable(variable, scope);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    references.Add(new EnvironmentReference(scope, variable, value, false));
                }
            }
        }

        return references;
    }

    private void SetEnvironmentListVisible(bool visible)
    {
        EnvironmentStatus.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        EnvironmentRowsList.ItemsSource = EnvironmentRows;
        EnvironmentBackupsList.ItemsSource = EnvironmentBackups;
    }

    private CancellationToken RenewEnvironmentScanToken()
    {
        _environmentScanCancellation?.Cancel();
        _environmentScanCancellation = new CancellationTokenSource();
        return _environmentScanCancellation.Token;
    }

    private void RequestRefresh()
    {
        RefreshStatus();
        ApplyEnvironmentResults(new EnvironmentOperationResults([], []));
        _ = ScanEnvironmentRowsAsync(RenewEnvironmentScanToken());
    }

    /// <summary>
    /// Reloads the saved backups after an operation changed them.
    /// </summary>
    private void ApplyEnvironmentResults(EnvironmentOperationResults results)
    {
        EnvironmentBackups.Clear();
        foreach (var backup in _environmentTempCleanup.Load())
        {
            EnvironmentBackups.Add(new EnvironmentBackupItem(backup));
        }
    }

    /// <summary>
    /// Puts this PATH row's Java bin folder first in its scope.
    /// </summary>
    private EnvironmentOperationResults ApplyPrimaryJavaBinFix(JavaEnvironmentRow row)
    {
        if (string.IsNullOrWhiteSpace(row.JavaHomePath))
        {
            return new EnvironmentOperationResults([], [L("Details", "Target not detected")]);
        }

        return RunEnvironmentChange(
            $"{row.Scope}\\Path",
            () => _environmentService.AddToPathAsync(row.JavaHomePath, row.Scope));
    }

    private EnvironmentOperationResults RestoreBackups(IEnumerable<EnvironmentBackup> backups)
    {
        var changes = new List<string>();
        var errors = new List<string>();
        foreach (var backup in backups)
        {
            // Only JAVA_HOME can be written back as a whole; for PATH the saved Java home is put
            // first again.
            var result = backup.Variable switch
            {
                JavaHomeVariableName => RunEnvironmentChange($"{backup.Scope}\\{backup.Variable}", () => _environmentService.SetJavaHomeAsync(backup.Value, backup.Scope)),
                _ => RestorePathBackup(backup)
            };
            changes.AddRange(result.Changes);
            errors.AddRange(result.Errors);
        }

        return new EnvironmentOperationResults(changes, errors);
    }

    private EnvironmentOperationResults RestorePathBackup(EnvironmentBackup backup)
    {
        var homes = backup.Value
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(entry => _allInstallations.FirstOrDefault(item => PathsEqual(Path.Combine(item.HomePath, "bin"), entry) || PathsEqual(item.HomePath, entry)))
            .OfType<JavaInstallation>()
            .ToArray();
        return homes.Length == 0
            ? new EnvironmentOperationResults([], [])
            : RunEnvironmentChange($"{backup.Scope}\\{backup.Variable}", () => _environmentService.AddToPathAsync(homes[0].HomePath, backup.Scope));
    }

    private EnvironmentOperationResults DeleteBackups(IEnumerable<EnvironmentBackup> backups)
    {
        var removed = backups.ToArray();
        try
        {
            var kept = _environmentTempCleanup.Load().Where(item => !removed.Contains(item)).ToArray();
            _environmentTempCleanup.Save(kept);
            return new EnvironmentOperationResults(removed.Select(item => $"{item.Scope}\\{item.Variable}").ToArray(), []);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new EnvironmentOperationResults([], [ex.Message]);
        }
    }

    /// <summary>
    /// Returns an action over the given backups, or null when there are none.
    /// </summary>
    private static EnvironmentBackupAction? CreateBackupAction(
        IEnumerable<EnvironmentBackup> backups,
        Func<IEnumerable<EnvironmentBackup>, EnvironmentOperationResults> operation)
    {
        var items = backups.ToArray();
        if (items.Length == 0)
        {
            return null;
        }

        return (out EnvironmentOperationResults results) =>
        {
            results = operation(items);
            return results;
        };
    }

    private async Task RunTempCleanupRecoveryAsync()
    {
        await ExecuteEnvironmentOperationAsync(
            () => RestoreBackups(_environmentTempCleanup.Load()),
            results => TrF("Details", "Restore finished: {0} changes, {1} failures", results.Changes.Count, results.Errors.Count));
    }

    /// <summary>
    /// Asks before a change to machine-wide values; the service elevates for the write itself.
    /// </summary>
    private async Task<bool> EnsureAdminForSharedChangesAsync(string title, EnvironmentScope scope)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = L("Errors", "Administrator needed"),
            PrimaryButtonText = AppText.Confirm,
            CloseButtonText = AppText.Cancel,
            DefaultButton = ContentDialogButton.Primary
        };
        return scope == EnvironmentScope.User || await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private ContentDialogResult ShowEnvironmentErrorAsync(string title, string message)
    {
        _ = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = message,
            CloseButtonText = AppText.Cancel
        }.ShowAsync();
        return ContentDialogResult.None;
    }

    private ContentDialogResult ShowEnvironmentAdminErrorAsync(string title, string message)
        => ShowEnvironmentErrorAsync(title, $"{message}\n\n{L("Errors", "Administrator needed")}");

    /// <summary>
    /// The environment service is asynchronous; the list's operations report synchronously, so the
    /// change runs off the UI thread and is waited for.
    /// </summary>
    private static EnvironmentOperationResults RunEnvironmentChange(string change, Func<Task> operation)
    {
        try
        {
            Task.Run(operation).GetAwaiter().GetResult();
            return new EnvironmentOperationResults([change], []);
        }
        catch (Exception ex)
        {
            return new EnvironmentOperationResults([], [ex.Message]);
        }
    }
}
