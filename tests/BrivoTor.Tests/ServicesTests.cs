using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.Extensions.Logging;

namespace BrivoTor.Tests;

public sealed class ServicesTests
{
    [Theory]
    [InlineData(HttpStatusCode.OK, GitHubTokenValidationStatus.Valid)]
    [InlineData(HttpStatusCode.Unauthorized, GitHubTokenValidationStatus.Invalid)]
    [InlineData(HttpStatusCode.Forbidden, GitHubTokenValidationStatus.Forbidden)]
    public async Task Token_validation_maps_the_GitHub_user_response(HttpStatusCode statusCode, GitHubTokenValidationStatus expected)
    {
        HttpRequestMessage? sent = null;
        var handler = new FakeHandler(request =>
        {
            sent = request;
            return new HttpResponseMessage(statusCode) { Content = new StringContent("{\"login\":\"octocat\"}") };
        });
        var service = new GitHubTokenValidationService(new HttpClient(handler), new FakeTokenStore("ghp_stored"), new ProviderRequestScheduler());

        var result = await service.ValidateAsync();

        Assert.Equal(expected, result.Status);
        Assert.Equal("https://api.github.com/user", sent!.RequestUri!.ToString());
        Assert.Equal("Bearer ghp_stored", sent.Headers.Authorization!.ToString());
    }

    [Fact]
    public async Task Token_validation_reports_rate_limits_missing_tokens_and_storage_failures()
    {
        var handler = new FakeHandler(_ => ExhaustedQuota());
        var client = new HttpClient(handler);

        var limited = await new GitHubTokenValidationService(client, new FakeTokenStore(null), new ProviderRequestScheduler())
            .ValidateTokenAsync("ghp_new");
        Assert.Equal(GitHubTokenValidationStatus.RateLimited, limited.Status);
        Assert.True(limited.TokenWasAccepted);
        Assert.True(limited.RetryAfter > TimeSpan.FromMinutes(50));

        var missing = await new GitHubTokenValidationService(client, new FakeTokenStore(null), new ProviderRequestScheduler()).ValidateAsync();
        Assert.Equal(GitHubTokenValidationStatus.Missing, missing.Status);

        var unavailable = await new GitHubTokenValidationService(client, new FakeTokenStore(null, fails: true), new ProviderRequestScheduler()).ValidateAsync();
        Assert.Equal(GitHubTokenValidationStatus.SecureStorageUnavailable, unavailable.Status);
        Assert.Equal(1, handler.Calls);
    }

    [Fact]
    public async Task New_token_is_checked_past_the_cooldown_the_anonymous_lookups_left()
    {
        var handler = new FakeHandler(request => request.Headers.Authorization is null
            ? ExhaustedQuota()
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"login\":\"octocat\"}") });
        var client = new HttpClient(handler);
        var tokens = new FakeTokenStore(null);
        var scheduler = new ProviderRequestScheduler(tokens);
        await Assert.ThrowsAsync<ProviderRateLimitException>(() => scheduler.SendAsync(
            ProviderRequestScheduler.GitHubProvider, client, () => new HttpRequestMessage(HttpMethod.Get, "https://api.github.com/repos/JetBrains/JetBrainsRuntime/releases")));

        var result = await new GitHubTokenValidationService(client, tokens, scheduler).ValidateTokenAsync("ghp_new");

        Assert.Equal(GitHubTokenValidationStatus.Valid, result.Status);
        Assert.Equal(2, handler.Calls);
    }

    /// <summary>An exhausted primary quota that resets in an hour: too long for the scheduler to retry.</summary>
    private static HttpResponseMessage ExhaustedQuota()
    {
        var response = new HttpResponseMessage(HttpStatusCode.Forbidden);
        response.Headers.Add("X-RateLimit-Remaining", "0");
        response.Headers.Add("X-RateLimit-Reset", DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString());
        return response;
    }

    [Fact]
    public async Task App_update_offered_before_a_restart_is_downloaded_and_applied_after_it()
    {
        var settings = new SettingsService(Path.Combine(TempDirectory(), "settings.json"));
        var client = new FakeUpdateClient { Plan = new AppUpdateClientPlan("99.0.0", new object()) };
        await new AppUpdateCoordinator(new VelopackAppUpdateService(new FakeUpdateClientFactory(client)), settings)
            .CheckForUpdatesAsync(userInitiated: true);

        // After the restart the offer is restored from settings, and the new service has checked nothing yet.
        var coordinator = new AppUpdateCoordinator(new VelopackAppUpdateService(new FakeUpdateClientFactory(client)), settings);
        Assert.Equal(AppUpdateStatus.UpdateAvailable, coordinator.State.Status);
        var ready = await coordinator.DownloadUpdateAsync();
        Assert.Equal((AppUpdateStatus.ReadyToRestart, "99.0.0"), (ready.Status, ready.AvailableVersion));
        Assert.Equal(AppMetadata.GetReleaseNotesUrl("99.0.0"), ready.ReleaseNotesUrl);

        coordinator.ApplyUpdateAndRestart();
        Assert.Equal("99.0.0", client.Applied!.Version);
    }

    [Fact]
    public async Task Update_service_reports_a_pending_restart_failures_and_a_missing_install()
    {
        // A download asked for when the feed has nothing newer ends without one.
        Assert.Equal(AppUpdateStatus.UpToDate, (await new VelopackAppUpdateService(new FakeUpdateClientFactory(new FakeUpdateClient())).DownloadUpdateAsync()).Status);

        var pending = new FakeUpdateClient { PendingRestart = new AppUpdateClientAsset("1.9.0", new object()) };
        var service = new VelopackAppUpdateService(new FakeUpdateClientFactory(pending));
        Assert.Equal(new AppUpdatePendingRestartResult(true, "1.9.0", AppMetadata.GetReleaseNotesUrl("1.9.0")), service.GetPendingRestartUpdate());
        Assert.Equal(AppUpdateStatus.ReadyToRestart, (await service.CheckForUpdatesAsync()).Status);

        var offline = new FakeUpdateClient { CheckFailure = new HttpRequestException("offline", new SocketException((int)SocketError.HostNotFound)) };
        var failed = await new VelopackAppUpdateService(new FakeUpdateClientFactory(offline)).CheckForUpdatesAsync();
        Assert.Equal(AppUpdateStatus.Failed, failed.Status);
        Assert.Equal(Localization.AppLocalization.Instance.Get("/update/reasonNetwork"), failed.DiagnosticReason);

        var notInstalled = new VelopackAppUpdateService(new FakeUpdateClientFactory(null));
        var result = await notInstalled.CheckForUpdatesAsync();
        Assert.Equal(AppUpdateStatus.NotConfigured, result.Status);
        Assert.False(string.IsNullOrWhiteSpace(result.DiagnosticReason));
        Assert.Null(result.CheckedAt);
        Assert.Equal(AppUpdateStatus.NotConfigured, (await notInstalled.DownloadUpdateAsync()).Status);
        Assert.Same(AppUpdatePendingRestartResult.None, notInstalled.GetPendingRestartUpdate());
    }

    [Fact]
    public async Task Shipped_legal_bundles_load_and_a_changed_text_is_refused()
    {
        var shipped = AppContext.BaseDirectory;
        var license = await new LicenseBundleService(shipped).LoadAsync();
        var privacy = await new PrivacyBundleService(shipped).LoadAsync();
        Assert.StartsWith("BrivoTor End-User Licence", license.Text);
        Assert.StartsWith("BrivoTor Privacy Notice", privacy.Text);

        var thirdParty = JsonSerializer.Deserialize(
            File.ReadAllText(Path.Combine(shipped, "THIRD-PARTY-LICENSES.json")),
            ThirdPartyLicenseJsonContext.Default.ThirdPartyLicenseEntryArray)!;
        Assert.Contains(thirdParty, entry => entry.PackageId == "Velopack" && entry.License == "MIT");
        Assert.DoesNotContain(thirdParty, entry => entry.HasValidationErrors || string.IsNullOrWhiteSpace(entry.License));

        var changed = TempDirectory();
        foreach (var name in new[] { "LICENSE.txt", "LICENSE-METADATA.json", "PRIVACY.txt", "PRIVACY-METADATA.json" })
        {
            File.Copy(Path.Combine(shipped, name), Path.Combine(changed, name));
        }

        File.AppendAllText(Path.Combine(changed, "LICENSE.txt"), " ");
        File.WriteAllText(Path.Combine(changed, "PRIVACY.txt"), privacy.Text.Replace("Sentry", "Sentry and others"));
        await Assert.ThrowsAsync<InvalidDataException>(() => new LicenseBundleService(changed).LoadAsync());
        await Assert.ThrowsAsync<InvalidDataException>(() => new PrivacyBundleService(changed).LoadAsync());
    }

    internal static string TempDirectory()
    {
        var path = Path.Combine(Path.GetTempPath(), "brivotor-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    private sealed class FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
    {
        public int Calls { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            return Task.FromResult(respond(request));
        }
    }

    internal sealed class FakeTokenStore(string? token, bool fails = false) : IGitHubTokenStore
    {
        public event EventHandler? TokenChanged;

        public bool HasToken => GetToken() is not null;

        public string? GetToken()
            => fails ? throw new GitHubTokenStoreException("vault unavailable") : token;

        public void SetToken(string value) => TokenChanged?.Invoke(this, EventArgs.Empty);

        public void RemoveToken() => TokenChanged?.Invoke(this, EventArgs.Empty);
    }

    private sealed class FakeUpdateClientFactory(IAppUpdateClient? client) : IAppUpdateClientFactory
    {
        public IAppUpdateClient? Create() => client;
    }

    private sealed class FakeUpdateClient : IAppUpdateClient
    {
        public AppUpdateClientPlan? Plan { get; init; }
        public Exception? CheckFailure { get; init; }
        public AppUpdateClientAsset? PendingRestart { get; set; }
        public AppUpdateClientAsset? Applied { get; private set; }

        public Task<AppUpdateClientPlan?> CheckForUpdatesAsync(CancellationToken cancellationToken)
            => CheckFailure is null ? Task.FromResult(Plan) : Task.FromException<AppUpdateClientPlan?>(CheckFailure);

        public Task<AppUpdateClientAsset> DownloadUpdateAsync(AppUpdateClientPlan update, Action<int>? progress, CancellationToken cancellationToken)
        {
            progress?.Invoke(50);
            progress?.Invoke(100);
            return Task.FromResult(new AppUpdateClientAsset(update.Version, new object()));
        }

        public void ApplyUpdateAndRestart(AppUpdateClientAsset update, string[]? restartArgs) => Applied = update;
    }
}

public sealed class TelemetryAndAppDataTests : IDisposable
{
    private readonly string? _previous = Environment.GetEnvironmentVariable("BRIVOTOR_APPDATA");

    public TelemetryAndAppDataTests()
        => Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", ServicesTests.TempDirectory());

    public void Dispose()
        => Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", _previous);

    [Fact]
    public void Settings_survive_a_new_instance_and_default_for_absent_or_mistyped_keys()
    {
        // Built as the container builds it: its own settings.json in the config folder, not the JDK configuration.
        var settings = new SettingsService();
        settings.Set(SettingsKeys.HasCompletedOnboarding, true);
        settings.Set(SettingsKeys.ConcurrentDownloadLimit, 3);
        settings.Set(SettingsKeys.Theme, "Dark");
        settings.Set(SettingsKeys.WindowX, 10);
        settings.Remove(SettingsKeys.WindowX);

        Assert.True(File.Exists(Path.Combine(AppDataPaths.ConfigDirectory, "settings.json")));
        Assert.False(File.Exists(AppDataPaths.SettingsFile));
        var reloaded = new SettingsService();
        Assert.True(reloaded.Get(SettingsKeys.HasCompletedOnboarding, false));
        Assert.Equal(3, reloaded.Get(SettingsKeys.ConcurrentDownloadLimit, 1));
        Assert.Equal("Dark", reloaded.Get(SettingsKeys.Theme, "Default"));
        Assert.Equal(-1, reloaded.Get(SettingsKeys.WindowX, -1));
        Assert.Equal(7, reloaded.Get(SettingsKeys.WindowWidth, 7));
        Assert.Equal(5, reloaded.Get(SettingsKeys.Theme, 5));

        reloaded.Clear();
        Assert.Equal("Default", new SettingsService().Get(SettingsKeys.Theme, "Default"));
    }

    [Fact]
    public async Task Telemetry_does_nothing_before_activation()
    {
        var identities = new CountingIdentityStore(new TelemetryIdentityStore(new FakeDeviceIdentity()));
        var telemetry = CreateTelemetry(identities, new ListLogger());

        telemetry.Capture("app.started");
        telemetry.CaptureException(new InvalidOperationException("boom"), "test");
        telemetry.StartOperation("app_start", "Desktop startup", isStartup: true).Dispose();
        telemetry.MarkSessionCleanlyClosed();
        await telemetry.ShutdownAsync();

        Assert.False(telemetry.IsActive);
        Assert.Equal(0, identities.Calls);
        Assert.False(File.Exists(AppDataPaths.SessionStateFile));
        Assert.False(File.Exists(AppDataPaths.TelemetryIdentityFile));
    }

    [Fact]
    public async Task Activation_reports_a_previous_session_that_did_not_close_cleanly()
    {
        var identities = new TelemetryIdentityStore(new FakeDeviceIdentity());
        var cleanLog = new ListLogger();
        var first = CreateTelemetry(identities, new ListLogger());
        await first.ActivateAsync("eula|privacy");
        first.MarkSessionCleanlyClosed();

        // The previous session closed cleanly: nothing to report; this one is left unclosed.
        await CreateTelemetry(identities, cleanLog).ActivateAsync("eula|privacy");
        Assert.DoesNotContain(cleanLog.Warnings, message => message.Contains("clean exit"));

        var crashLog = new ListLogger();
        var third = CreateTelemetry(identities, crashLog);
        await third.ActivateAsync("eula|privacy");

        Assert.True(third.IsActive);
        Assert.Contains(crashLog.Warnings, message => message.Contains("without a clean exit"));
        var identityJson = File.ReadAllText(AppDataPaths.TelemetryIdentityFile);
        Assert.DoesNotContain(FakeDeviceIdentity.Sid, identityJson);
        Assert.DoesNotContain(FakeDeviceIdentity.HardwareId, identityJson);
    }

    private static DesktopTelemetry CreateTelemetry(ITelemetryIdentityStore identities, ListLogger logger)
        => new(
            new TelemetryConfiguration(),
            identities,
            new SettingsService(Path.Combine(AppDataPaths.ConfigDirectory, "settings.json")),
            logger);

    private sealed class FakeDeviceIdentity : IDeviceIdentitySource
    {
        public const string Sid = "S-1-5-21-1111111111-2222222222-3333333333-1001";
        public const string HardwareId = "4c4c4544-0042-3510-8052-b4c04f4d4e32";

        public DeviceIdentitySignals Read() => new(Sid, HardwareId);
    }

    private sealed class CountingIdentityStore(ITelemetryIdentityStore inner) : ITelemetryIdentityStore
    {
        public int Calls { get; private set; }

        public Task<TelemetryIdentity> GetOrCreateAsync(CancellationToken cancellationToken = default)
        {
            Calls++;
            return inner.GetOrCreateAsync(cancellationToken);
        }

        public Task ClearAsync(CancellationToken cancellationToken = default) => inner.ClearAsync(cancellationToken);
    }

    private sealed class ListLogger : ILogger<DesktopTelemetry>
    {
        public List<string> Warnings { get; } = [];

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (logLevel == LogLevel.Warning)
            {
                Warnings.Add(formatter(state, exception));
            }
        }
    }
}
