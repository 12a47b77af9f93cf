using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text.Json;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrivoTor.Tests;

/// <summary>
/// The app's jobs through the services wired as App.xaml.cs wires them, on a temp app-data root.
/// Fakes stand only for what is Windows-only (token vault, device identity, toasts, registry) or
/// network (HTTP, the Velopack feed).
/// </summary>
public sealed class JobTests : IDisposable
{
    private readonly string _temp = Directory.CreateTempSubdirectory("brivotor-jobs-").FullName;
    private string Root => Path.Combine(_temp, "Java");
    private readonly GatedHandler _http = new();
    private readonly RecordingEnvironment _environment = new();
    private readonly RecordingToasts _toasts = new();
    private readonly FakeUpdates _updates = new();
    private readonly FakeTokens _tokens = new();
    private readonly ServiceProvider _services;

    public JobTests()
    {
        Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", Path.Combine(_temp, "BrivoTor"));
        _services = new ServiceCollection()
            .AddLogging()
            .AddSingleton(new HttpClient(_http))
            .AddSingleton(new TelemetryConfiguration())
            .AddSingleton<IJavaInstallerService, JavaInstallerService>()
            .AddSingleton<IJavaOperationManager, JavaOperationManager>()
            .AddSingleton<IInstallationRootValidator, InstallationRootValidator>()
            .AddSingleton<IJavaDeletionService, JavaDeletionService>()
            .AddSingleton<IEnvironmentService>(_environment)
            .AddSingleton<IAppConfigService, AppConfigService>()
            .AddSingleton<IApplicationMaintenanceService, ApplicationMaintenanceService>()
            .AddSingleton<IUserNotificationService, UserNotificationService>()
            .AddSingleton<IAppNotificationSender>(_toasts)
            .AddSingleton<IAppUpdateCoordinator, AppUpdateCoordinator>()
            .AddSingleton<IAppUpdateService>(_updates)
            .AddSingleton<IGitHubTokenStore>(_tokens)
            .AddSingleton<IDiagnosticsExporter, DiagnosticsExporter>()
            .AddSingleton<IDesktopTelemetry, DesktopTelemetry>()
            .AddSingleton<ITelemetryIdentityStore, TelemetryIdentityStore>()
            .AddSingleton<IDeviceIdentitySource>(new FakeDevice())
            .AddSingleton<ILegalAcceptanceStore, LegalAcceptanceStore>()
            .AddSingleton<ISettingsService, SettingsService>()
            .BuildServiceProvider();
    }

    public void Dispose()
    {
        _services.GetRequiredService<IJavaOperationManager>().ShutdownAsync().Wait();
        _services.Dispose();
        Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", null);
        Directory.Delete(_temp, recursive: true);
    }

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    [Fact]
    public async Task Reset_clears_token_config_ledgers_and_settings_but_keeps_logs_and_identity()
    {
        Get<ISettingsService>().Set(SettingsKeys.HasCompletedOnboarding, true);
        await Get<ITelemetryIdentityStore>().GetOrCreateAsync();
        string[] removed = [AppDataPaths.SettingsFile, AppDataPaths.LegalAcceptancesFile, AppDataPaths.LegacyLicenseAcceptancesFile];
        string[] kept = [AppDataPaths.TelemetryIdentityFile, Path.Combine(AppDataPaths.LogDirectory, "brivotor.log"), AppDataPaths.LegalAcceptancesFile + ".invalid-1"];
        Directory.CreateDirectory(AppDataPaths.LogDirectory);
        foreach (var path in removed.Concat(kept.Skip(1)))
            File.WriteAllText(path, "{}");

        await Get<IApplicationMaintenanceService>().ResetAsync();

        Assert.Equal(1, _tokens.Removals);
        Assert.All(removed, path => Assert.False(File.Exists(path), path));
        Assert.All(kept, path => Assert.True(File.Exists(path), path));
        Assert.False(new SettingsService().Get(SettingsKeys.HasCompletedOnboarding, false));
    }

    [Fact]
    public async Task Diagnostics_export_zips_the_logs_and_a_manifest_with_the_identity()
    {
        Directory.CreateDirectory(AppDataPaths.LogDirectory);
        File.WriteAllText(Path.Combine(AppDataPaths.LogDirectory, "A.log"), "first");
        // The app's file sink (shared: true) keeps today's log open for writing all session.
        using var open = new FileStream(Path.Combine(AppDataPaths.LogDirectory, "b.log"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        open.Write("second"u8);
        open.Flush();

        var path = await Get<IDiagnosticsExporter>().ExportAsync();

        Assert.Equal(Path.Combine(AppDataPaths.RootDirectory, "Diagnostics"), Path.GetDirectoryName(path));
        using var zip = ZipFile.OpenRead(path);
        Assert.Equal(["logs/A.log", "logs/b.log", "logs/manifest.json"], zip.Entries.Select(entry => entry.FullName));
        using (var log = new StreamReader(zip.Entries[0].Open()))
            Assert.Equal("first", log.ReadToEnd());
        var manifest = JsonDocument.Parse(zip.Entries[2].Open()).RootElement;
        var identity = await Get<ITelemetryIdentityStore>().GetOrCreateAsync();
        Assert.Equal(identity.InstallationId, manifest.GetProperty("InstallationId").GetString());
        Assert.Equal(identity.ProfileFingerprintId, manifest.GetProperty("ProfileFingerprintId").GetString());
        Assert.Equal(identity.DeviceCohortId, manifest.GetProperty("DeviceCohortId").GetString());
        Assert.Equal(AppMetadata.Version, manifest.GetProperty("appVersion").GetString());
        Assert.False(manifest.GetProperty("telemetryActive").GetBoolean());
    }

    [Fact]
    public async Task Deletion_removes_the_listed_user_references_and_only_the_kit()
    {
        var home = LayOutKit(Root, "jdk-21");
        var sibling = LayOutKit(Root, "jdk-17");
        EnvironmentReference[] references = [new(EnvironmentScope.User, "JAVA_HOME", home, false), new(EnvironmentScope.User, "Path", Path.Combine(home, "bin"), true)];
        _environment.References = references;

        var analysis = await Get<IJavaDeletionService>().AnalyzeAsync(home);
        await Get<IJavaDeletionService>().DeleteAsync(Kit(home, Root), analysis.EnvironmentReferences);

        Assert.Equal((home, references), (_environment.Lookups.Single(), analysis.EnvironmentReferences));
        Assert.Equal(references, _environment.Removed.Single());
        Assert.False(Directory.Exists(home));
        Assert.True(File.Exists(Path.Combine(sibling, "bin", "java.exe")));
    }

    [Fact]
    public async Task Deletion_refuses_anything_but_a_kit_under_the_root_before_touching_references()
    {
        var home = LayOutKit(Root, "jdk-21");
        var nested = LayOutKit(home, "jre");
        Directory.CreateDirectory(Path.Combine(Root, "notes"));
        Directory.CreateSymbolicLink(Path.Combine(Root, "jdk-link"), home);
        EnvironmentReference[] user = [new(EnvironmentScope.User, "JAVA_HOME", home, false)];
        var deletion = Get<IJavaDeletionService>();

        await Assert.ThrowsAsync<ArgumentException>(() => deletion.DeleteAsync(Kit("jdk-21", Root), user));
        await Assert.ThrowsAsync<InvalidOperationException>(() => deletion.DeleteAsync(Kit(Root, Root), user));
        await Assert.ThrowsAsync<InvalidOperationException>(() => deletion.DeleteAsync(Kit(nested, Root), user));
        await Assert.ThrowsAsync<InvalidDataException>(() => deletion.DeleteAsync(Kit(Path.Combine(Root, "notes"), Root), user));
        await Assert.ThrowsAsync<InvalidDataException>(() => deletion.DeleteAsync(Kit(Path.Combine(Root, "jdk-link"), Root), user));
        // A drive root keeps its separator: a folder directly in it is inside the root, and only the
        // missing kit layout refuses it.
        var driveRoot = Path.GetPathRoot(Root)!;
        await Assert.ThrowsAsync<InvalidDataException>(() => deletion.DeleteAsync(Kit(Path.Combine(driveRoot, "brivotor-no-jdk"), driveRoot), user));

        Assert.Empty(_environment.Removed);
        Assert.True(File.Exists(Path.Combine(nested, "bin", "java.exe")));
    }

    [Fact]
    public async Task Deletion_cancelled_after_references_went_says_so()
    {
        var home = LayOutKit(Root, "jdk-21");
        using var cancellation = new CancellationTokenSource();
        _environment.OnRemove = cancellation.Cancel;

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Get<IJavaDeletionService>().DeleteAsync(
            Kit(home, Root), [new(EnvironmentScope.User, "JAVA_HOME", home, false)], cancellation.Token));

        Assert.Equal("1 user-scoped Java reference was removed, but installation deletion was cancelled.", error.Message);
        Assert.True(Directory.Exists(home));
    }

    [Fact]
    public void Environment_backup_saves_only_the_variables_its_restore_writes_back()
    {
        foreach (var scope in new[] { EnvironmentScope.User, EnvironmentScope.Machine })
        {
            foreach (var name in new[] { "JAVA_HOME", "JDK_HOME", "Path" })
            {
                _environment.Variables[(name, scope)] = Path.Combine(Root, name);
            }
        }

        // The Home page's backup store is private to the page, which needs WinUI; it is built here as the page builds it.
        var store = Activator.CreateInstance(typeof(Pages.HomePage).GetNestedType("EnvironmentTempCleanup", BindingFlags.NonPublic)!, _environment)!;
        store.GetType().GetMethod("Backup")!.Invoke(store, null);

        var saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppDataPaths.ConfigDirectory, "environment-backup.json"))).RootElement;
        Assert.Equal(["JAVA_HOME", "Path", "JAVA_HOME", "Path"], saved.EnumerateArray().Select(backup => backup.GetProperty("Variable").GetString()));
    }

    [Fact]
    public void Toasts_follow_their_settings_and_a_repeat_only_refreshes()
    {
        var notifications = Get<IUserNotificationService>();
        var found = UserNotificationFactory.CreateJavaUpdatesFound("Updates", "2 updates");
        var ready = UserNotificationFactory.CreateAppUpdateReadyToRestart("2.0.0");
        bool Found(UserNotification toast) => notifications.TryShow(UserNotificationTrigger.JavaUpdatesFound, toast);

        // Update and app notices are opt-in; completions are on until switched off.
        Assert.False(Found(found));
        Assert.False(notifications.TryShow(UserNotificationTrigger.AppUpdateReadyToRestart, ready));
        Assert.True(notifications.IsEnabled(UserNotificationTrigger.JavaDownloadCompleted));
        foreach (var (key, on) in new[] { (SettingsKeys.NotifyWhenJavaUpdatesFound, true), (SettingsKeys.NotifyWhenAppUpdateAvailable, true), (SettingsKeys.NotifyWhenJavaDownloadCompletes, false) })
            Get<ISettingsService>().Set(key, on);

        Assert.True(Found(found));
        Assert.True(Found(found));
        Assert.True(Found(found with { Message = "3 updates" }));
        Assert.True(notifications.TryShow(UserNotificationTrigger.AppUpdateReadyToRestart, ready));
        Assert.False(notifications.TryShowJavaOperationCompletion(UserNotificationTrigger.JavaDownloadCompleted, Item(Guid.NewGuid(), JavaOperationKind.Download, "a")));
        Assert.True(notifications.TryShowPreview(found));

        Assert.Equal([false, true, false, false, false], _toasts.Shown.Select(toast => toast.SuppressDisplay));
        Assert.Equal(NotificationActions.ShowAppUpdateRestart, _toasts.Shown[3].Action);
        Assert.Equal((null, null), (_toasts.Shown[4].Tag, _toasts.Shown[4].Group));
    }

    [Fact]
    public void Completions_of_one_batch_share_one_toast_opening_the_kit()
    {
        var notifications = Get<IUserNotificationService>();
        var batch = Guid.NewGuid();
        bool Completed(JavaOperationKind kind, string path) => notifications.TryShowJavaOperationCompletion(
            kind == JavaOperationKind.Update ? UserNotificationTrigger.JavaUpdateCompleted : UserNotificationTrigger.JavaDownloadCompleted, Item(batch, kind, path));
        _toasts.Fails = true;
        Assert.False(Completed(JavaOperationKind.Update, "a"));
        _toasts.Fails = false;

        Assert.True(Completed(JavaOperationKind.Update, "a"));
        Assert.False(Completed(JavaOperationKind.Update, "A"));
        Assert.False(Completed(JavaOperationKind.Download, "c"));
        Assert.True(Completed(JavaOperationKind.Update, "b"));

        var (single, summary) = (_toasts.Shown[0], _toasts.Shown[1]);
        Assert.Equal((NotificationActions.ShowHome, "a", false), (single.Action, single.TargetPath, single.SuppressDisplay));
        Assert.Contains("17.0.1 → 21.0.5", single.Message);
        Assert.Equal((NotificationActions.ShowHome, null, true, single.Tag), (summary.Action, summary.TargetPath, summary.SuppressDisplay, summary.Tag));
        Assert.Contains("2", summary.Title);
        Assert.Equal(2, _toasts.Shown.Count);
    }

    [Fact]
    public async Task Update_coordinator_checks_downloads_defers_and_restores_after_restart()
    {
        var coordinator = Get<IAppUpdateCoordinator>();
        var seen = new List<AppUpdateState>();
        coordinator.StateChanged += (_, args) => seen.Add(args.State);
        _updates.Check = () => new(AppUpdateStatus.UpdateAvailable, "new", "99.0.0", "https://notes", CheckedAt: DateTimeOffset.UtcNow);

        Assert.Equal("99.0.0", (await coordinator.CheckForUpdatesAsync(userInitiated: true)).AvailableVersion);
        Assert.Equal(AppUpdateStatus.UpdateAvailable, Restarted().State.Status);
        await coordinator.CheckForUpdatesAsync(userInitiated: false);
        Assert.Equal(1, _updates.Checks);

        var ready = await coordinator.DownloadUpdateAsync();
        Assert.Equal((AppUpdateStatus.ReadyToRestart, "99.0.0"), (ready.Status, ready.AvailableVersion));
        Assert.Equal("Checking UpdateAvailable Downloading Downloading Downloading ReadyToRestart", string.Join(" ", seen.Select(state => state.Status)));
        Assert.Equal(("99.0.0", 40), (seen[3].AvailableVersion, seen[3].ProgressPercent));

        _updates.Pending = new(true, "99.0.0", null);
        Assert.False(Restarted().State.IsRestartDeferred);
        coordinator.DeferRestart();
        var restored = Restarted().State;
        Assert.Equal((AppUpdateStatus.ReadyToRestart, true, "https://notes"), (restored.Status, restored.IsRestartDeferred, restored.ReleaseNotesUrl));
        _updates.Pending = new(true, "99.0.1", null);
        Assert.False(Restarted().State.IsRestartDeferred);

        coordinator.ApplyUpdateAndRestart();
        Assert.Equal(1, _updates.Applied);
        _updates.ApplyFailure = new IOException("locked");
        coordinator.ApplyUpdateAndRestart();
        Assert.Equal((AppUpdateStatus.Failed, "locked", null), (coordinator.State.Status, coordinator.State.DiagnosticReason, coordinator.State.AvailableVersion));
    }

    [Fact]
    public async Task Update_coordinator_backs_off_and_forgets_an_installed_update()
    {
        _updates.Check = () => throw new HttpRequestException("offline");
        var before = DateTimeOffset.UtcNow;

        var failed = await Get<IAppUpdateCoordinator>().CheckForUpdatesAsync(userInitiated: false);
        await Get<IAppUpdateCoordinator>().CheckForUpdatesAsync(userInitiated: false);

        Assert.Equal((AppUpdateStatus.Failed, "offline", 1), (failed.Status, failed.DiagnosticReason, _updates.Checks));
        var next = DateTimeOffset.Parse(Get<ISettingsService>().Get(SettingsKeys.NextAutomaticAppUpdateCheckAt, ""));
        Assert.InRange(next - before, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(21));
        Assert.Equal((AppUpdateStatus.Failed, "offline"), (Restarted().State.Status, Restarted().State.DiagnosticReason));

        // A stored offer or pending package no newer than the running build is dropped at start.
        _updates.Check = () => new(AppUpdateStatus.UpdateAvailable, "new", "1.0.0", null, CheckedAt: DateTimeOffset.UtcNow);
        await Get<IAppUpdateCoordinator>().CheckForUpdatesAsync(userInitiated: true);
        _updates.Pending = new(true, AppMetadata.Version, null);
        Assert.Equal(AppUpdateStatus.NotChecked, Restarted().State.Status);
        Assert.Equal("", new SettingsService().Get(SettingsKeys.LastAppUpdateStatus, ""));
    }

    [Fact]
    public async Task Operations_queue_past_the_limit_and_cancel_retry_dismiss()
    {
        var manager = Get<IJavaOperationManager>();
        JavaOperation Enqueue(string name) => manager.EnqueueDownload(Release(name), Root);
        manager.UpdateLimits(1, 1);
        var (a, b, c) = (Enqueue("a"), Enqueue("b"), Enqueue("c"));
        await WaitFor(() => _http.Started.Count == 1);

        Assert.Equal((1, 2), (b.QueuePosition, c.QueuePosition));
        Assert.Throws<InvalidOperationException>(() => Enqueue("b"));
        manager.Cancel(c);
        manager.Cancel(a);
        await WaitFor(() => _http.Started.Count == 2);
        Assert.Equal([b], manager.Operations);
        _http.Answer("b", null);
        await WaitFor(() => b.IsFailed);

        Assert.False(manager.HasPendingOperations);
        Assert.Throws<InvalidOperationException>(() => Enqueue("b"));
        _http.Answer("b", JdkArchive());
        manager.Retry(b);
        await WaitFor(() => manager.Operations.Count == 0);
        Assert.Equal(["jdk-21.0.5-b"], Directory.GetDirectories(Root).Select(Path.GetFileName));
        Assert.Equal(["a", "b", "b"], _http.Started.Select(uri => uri[^5..^4]));

        var d = Enqueue("d");
        manager.Dismiss(d);
        Assert.Contains(d, manager.Operations);
        _http.Answer("d", null);
        await WaitFor(() => d.IsFailed);
        manager.Dismiss(d);
        Assert.Empty(manager.Operations);
    }

    [Fact]
    public async Task Install_root_must_be_an_existing_full_path_and_keeps_no_probe()
    {
        var validator = Get<IInstallationRootValidator>();

        Assert.Same(InstallationRootValidationResult.Eligible, await validator.ValidateAsync(_temp));
        Assert.Empty(Directory.GetFiles(_temp));
        foreach (var path in new[] { Path.Combine(_temp, "missing"), Path.GetRelativePath(Environment.CurrentDirectory, _temp) })
        {
            var result = await validator.ValidateAsync(path);
            Assert.False(result.IsEligible || result.RequiresElevationForWrites);
            Assert.False(string.IsNullOrWhiteSpace(result.Message));
        }
    }

    [Fact]
    public void Path_entries_offered_for_cleanup_and_rewritten_path()
    {
        var known = LayOutKit(Root, "kit");
        var found = LayOutKit(Root, "found");
        var kept = LayOutKit(Root, "kept");
        var loose = Directory.CreateDirectory(Path.Combine(_temp, "tools")).FullName;
        File.WriteAllText(Path.Combine(loose, "java.exe"), "");
        var stale = Path.Combine(_temp, "gone", "temurin-8", "bin");
        var bin = (string home) => Path.Combine(home, "bin");
        var path = string.Join(';', bin(known), bin(known) + "/", found, bin(kept), loose, stale, "/usr/bin", " ");

        var entries = EnvironmentService.FindJavaPathEntriesCore(path, EnvironmentScope.User, kept, [known]);

        Assert.Equal([bin(known), found, loose, stale], entries.Select(entry => entry.Entry));
        Assert.Equal([known, found, null, Path.GetDirectoryName(stale)], entries.Select(entry => entry.JavaHome));
        Assert.Equal([true, true, true, false], entries.Select(entry => entry.Exists));
        Assert.Equal($"{bin(kept)};{bin(known)};/usr/bin", EnvironmentService.BuildPathWithJavaHome($"{bin(known)};{bin(kept)}/;/usr/bin;{stale}", kept, [stale]));
        Assert.Equal("/usr/bin", EnvironmentService.BuildPathWithoutEntries($"/usr/bin;{bin(known)};/USR/BIN", [bin(known) + "/"]));
    }

    [Fact]
    public void Environment_list_badges_the_PATH_entry_that_takes_effect()
    {
        // The Home page's environment rows are private to the page, which needs WinUI; they are ordered here as the page orders them.
        var page = typeof(Pages.HomePage);
        var rowType = page.GetNestedType("JavaEnvironmentRow", BindingFlags.NonPublic)!;
        var path = Enum.Parse(page.GetNestedType("JavaEnvironmentKind", BindingFlags.NonPublic)!, "Path");
        var ready = Enum.Parse(page.GetNestedType("JavaEnvironmentState", BindingFlags.NonPublic)!, "Configured");
        // As the scan lists them: machine entries before the user's, each in PATH order; the first sorts last by text.
        var rows = Array.CreateInstance(rowType, 3);
        foreach (var (index, scope, entry) in new[] { (0, EnvironmentScope.Machine, @"Z:\jdk-21\bin"), (1, EnvironmentScope.Machine, @"A:\jdk-17\bin"), (2, EnvironmentScope.User, @"B:\jdk-11\bin") })
            rows.SetValue(Activator.CreateInstance(rowType, $"path-{scope}-{index}", path, scope, ready, "Path", entry, entry, null, entry, null, false), index);

        var ordered = (IEnumerable<object>)page.GetMethod("PrioritizeEnvironmentRows", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [rows])!;

        var effective = ordered.Where(row => (bool)rowType.GetProperty("IsEffective")!.GetValue(row)!);
        Assert.Equal(["path-Machine-0"], effective.Select(row => (string)rowType.GetProperty("RowKey")!.GetValue(row)!));
    }

    private AppUpdateCoordinator Restarted() => new(_updates, new SettingsService());

    private static JavaInstallation Kit(string home, string root)
        => new(home, home, "Zulu", JavaDistribution.Zulu, new JavaVersion(21, 0, 5, 0, 11), "x64", root, true);

    private static JavaOperationNotificationItem Item(Guid batch, JavaOperationKind kind, string path)
        => new(batch, kind, "Zulu", "21.0.5", "x64", kind == JavaOperationKind.Update ? "17.0.1" : null, path);

    private static JavaRelease Release(string name)
        => new(JavaDistribution.Zulu, "Azul", 21, new JavaVersion(21, 0, 5, 0, 11), "x64",
            new Uri($"https://cdn.azul.com/zulu/{name}.zip"), name + ".zip", "jdk-21.0.5-" + name);

    private static string LayOutKit(string root, string folder)
    {
        var home = Path.Combine(root, folder);
        Directory.CreateDirectory(Path.Combine(home, "bin"));
        File.WriteAllText(Path.Combine(home, "release"), "JAVA_VERSION=\"21.0.5\"");
        File.WriteAllText(Path.Combine(home, "bin", "java.exe"), "MZ");
        return home;
    }

    private byte[] JdkArchive()
    {
        var archive = Path.Combine(_temp, "jdk.zip");
        ZipFile.CreateFromDirectory(Path.GetDirectoryName(LayOutKit(Path.Combine(_temp, "archive"), "jdk"))!, archive);
        return File.ReadAllBytes(archive);
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (var attempt = 0; attempt < 500 && !condition(); attempt++)
            await Task.Delay(10);
        Assert.True(condition());
    }

    /// <summary>Each download waits until the test answers it: an archive, or null for a 404.</summary>
    private sealed class GatedHandler : HttpMessageHandler
    {
        private readonly ConcurrentDictionary<string, byte[]?> _answers = new();

        public ConcurrentQueue<string> Started { get; } = new();

        public void Answer(string name, byte[]? archive) => _answers[name] = archive;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Started.Enqueue(request.RequestUri!.ToString());
            byte[]? archive;
            while (!_answers.TryRemove(Path.GetFileNameWithoutExtension(request.RequestUri.AbsolutePath), out archive))
                await Task.Delay(5, cancellationToken);
            return archive is null ? new(HttpStatusCode.NotFound) : new(HttpStatusCode.OK) { Content = new ByteArrayContent(archive) };
        }
    }

    /// <summary>The registry is Windows-only: references are given by the test, removals and migrations recorded.</summary>
    internal sealed class RecordingEnvironment : IEnvironmentService
    {
        public List<(string OldHome, string NewHome)> Migrations { get; } = [];
        public IReadOnlyList<EnvironmentReference> References { get; set; } = [];
        public List<string> Lookups { get; } = [];
        public List<IReadOnlyCollection<EnvironmentReference>> Removed { get; } = [];
        public Action? OnRemove { get; set; }
        public Dictionary<(string Name, EnvironmentScope Scope), string> Variables { get; } = [];

        public IReadOnlyList<EnvironmentReference> FindReferences(string javaHome)
        {
            Lookups.Add(javaHome);
            return References;
        }

        public Task RemoveReferencesAsync(string javaHome, IReadOnlyCollection<EnvironmentReference> references, CancellationToken cancellationToken = default)
        {
            Removed.Add(references);
            OnRemove?.Invoke();
            return Task.CompletedTask;
        }

        public Task MigrateReferencesAsync(string oldHome, string newHome, CancellationToken cancellationToken = default)
        {
            Migrations.Add((oldHome, newHome));
            return Task.CompletedTask;
        }

        public IReadOnlyList<JavaPathEntryCandidate> FindJavaPathEntries(EnvironmentScope scope, string? excludedJavaHome = null, IEnumerable<string>? knownJavaHomes = null) => throw new NotSupportedException();
        public string? GetVariable(string name, EnvironmentScope scope) => Variables.GetValueOrDefault((name, scope));
        public Task ClearJavaHomeAsync(EnvironmentScope scope, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SetJavaHomeAsync(string javaHome, EnvironmentScope scope, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task AddToPathAsync(string javaHome, EnvironmentScope scope, IReadOnlyCollection<string>? removePathEntries = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task CleanPathAsync(EnvironmentScope scope, IReadOnlyCollection<string> removePathEntries, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private sealed class RecordingToasts : IAppNotificationSender
    {
        public List<UserNotification> Shown { get; } = [];
        public bool Fails { get; set; }

        public bool TryShow(UserNotification notification)
        {
            if (!Fails)
                Shown.Add(notification);
            return !Fails;
        }
    }

    private sealed class FakeUpdates : IAppUpdateService
    {
        public Func<AppUpdateCheckResult> Check { get; set; } = () => new(AppUpdateStatus.UpToDate, "");
        public AppUpdatePendingRestartResult Pending { get; set; } = AppUpdatePendingRestartResult.None;
        public Exception? ApplyFailure { get; set; }
        public int Checks { get; private set; }
        public int Applied { get; private set; }
        public AppUpdateCheckResult LastResult => Check();

        public AppUpdatePendingRestartResult GetPendingRestartUpdate() => Pending;

        public Task<AppUpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken = default)
        {
            Checks++;
            return Task.FromResult(Check());
        }

        public Task<AppUpdateDownloadResult> DownloadUpdateAsync(IProgress<int>? progress = null, CancellationToken cancellationToken = default)
        {
            progress?.Report(40);
            progress?.Report(100);
            var offer = Check();
            return Task.FromResult(new AppUpdateDownloadResult(AppUpdateStatus.ReadyToRestart, "ready", offer.AvailableVersion, offer.ReleaseNotesUrl));
        }

        public void ApplyUpdateAndRestart(string[]? restartArgs = null)
            => Applied += ApplyFailure is null ? 1 : throw ApplyFailure;
    }

    private sealed class FakeTokens : IGitHubTokenStore
    {
        public int Removals { get; private set; }
        public event EventHandler? TokenChanged { add { } remove { } }
        public bool HasToken => false;
        public string? GetToken() => null;
        public void SetToken(string token) { }
        public void RemoveToken() => Removals++;
    }

    private sealed class FakeDevice : IDeviceIdentitySource
    {
        public DeviceIdentitySignals Read() => new("S-1-5-21-1-2-3-1001", "hardware");
    }
}
