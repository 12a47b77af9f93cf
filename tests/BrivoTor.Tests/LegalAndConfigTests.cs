using Xunit;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using BrivoTor.Models;
using BrivoTor.Services;

// Several tests point the process-wide BRIVOTOR_APPDATA at their own folder: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoTor.Tests;

public class LegalAndConfigTests
{
    private readonly string _dir = Directory.CreateTempSubdirectory("brivotor-legal-").FullName;

    [Fact]
    public async Task LegalGateAsksOnceAndAgainForANewRevision()
    {
        WriteDocument("LICENSE", "Licence text v1", "r1", "\"LicenseVersion\":\"1\",\"AcceptanceId\":\"license\"");
        WriteDocument("PRIVACY", "Privacy text v1", "p1", "\"PrivacyVersion\":\"1\",\"AcknowledgementId\":\"privacy\"");
        var gate = CreateGate();

        var first = await gate.EvaluateAsync();
        Assert.Equal((true, true, LegalGateEntryPoint.NewInstallation), (first.RequiresLicenseAcceptance, first.RequiresPrivacyAcknowledgement, first.EntryPoint));
        Assert.Equal("r1|p1", first.Bundle.RevisionKey);
        await gate.AcceptAsync(first);
        Assert.False((await CreateGate().EvaluateAsync()).RequiresAnyAcknowledgement);

        WriteDocument("LICENSE", "Licence text v2", "r2", "\"LicenseVersion\":\"2\",\"AcceptanceId\":\"license\"");
        var second = await CreateGate().EvaluateAsync();
        Assert.Equal((true, false, LegalGateEntryPoint.DocumentUpdate), (second.RequiresLicenseAcceptance, second.RequiresPrivacyAcknowledgement, second.EntryPoint));
    }

    [Fact]
    public async Task LegalGateRefusesADocumentThatDoesNotMatchItsMetadata()
    {
        WriteDocument("LICENSE", "Licence text", "r1", "\"LicenseVersion\":\"1\",\"AcceptanceId\":\"license\"");
        WriteDocument("PRIVACY", "Privacy text", "p1", "\"PrivacyVersion\":\"1\",\"AcknowledgementId\":\"privacy\"");
        File.WriteAllText(Path.Combine(_dir, "LICENSE.txt"), "Licence text, edited");

        await Assert.ThrowsAsync<InvalidDataException>(() => CreateGate().EvaluateAsync());
    }

    [Theory]
    [InlineData("[]")]
    [InlineData("{\"SchemaVersion\":")]
    public async Task UnreadableLedgerIsQuarantined(string ledger)
    {
        WriteDocument("LICENSE", "Licence text", "r1", "\"LicenseVersion\":\"1\",\"AcceptanceId\":\"license\"");
        WriteDocument("PRIVACY", "Privacy text", "p1", "\"PrivacyVersion\":\"1\",\"AcknowledgementId\":\"privacy\"");
        File.WriteAllText(LedgerPath, ledger);

        var decision = await CreateGate().EvaluateAsync();

        Assert.True(decision.RequiresLicenseAcceptance && decision.RequiresPrivacyAcknowledgement);
        Assert.Single(Directory.GetFiles(_dir, "ledger.json.invalid-*"));
        Assert.Equal(2, JsonDocument.Parse(File.ReadAllText(LedgerPath)).RootElement.GetProperty("SchemaVersion").GetInt32());
    }

    [Fact]
    public async Task RateLimitedProviderThrowsAndCoolsDown()
    {
        var calls = 0;
        var now = DateTimeOffset.UtcNow;
        var scheduler = new ProviderRequestScheduler(new ProviderConcurrencyLimits(1, 1, 1), () => now);
        var client = new HttpClient(new FakeHandler(request =>
        {
            calls++;
            var response = new HttpResponseMessage(request.RequestUri!.Host == "api.github.com" ? HttpStatusCode.Forbidden : HttpStatusCode.TooManyRequests);
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                response.Headers.Add("X-RateLimit-Remaining", "0");
                response.Headers.Add("X-RateLimit-Reset", (now + TimeSpan.FromSeconds(90)).ToUnixTimeSeconds().ToString());
            }
            else
            {
                response.Headers.RetryAfter = new(TimeSpan.FromSeconds(30));
            }

            return response;
        }));

        var secondary = await Assert.ThrowsAsync<ProviderRateLimitException>(() =>
            scheduler.SendAsync("foojay", client, () => new HttpRequestMessage(HttpMethod.Get, "https://api.foojay.io/x")));
        var primary = await Assert.ThrowsAsync<ProviderRateLimitException>(() =>
            scheduler.SendAsync("github", client, () => new HttpRequestMessage(HttpMethod.Get, "https://api.github.com/x")));
        var cooling = await Assert.ThrowsAsync<ProviderRateLimitException>(() =>
            scheduler.SendAsync("foojay", client, () => new HttpRequestMessage(HttpMethod.Get, "https://api.foojay.io/x")));

        Assert.Equal((ProviderRateLimitKind.Secondary, TimeSpan.FromSeconds(30)), (secondary.Kind, secondary.RetryAfter));
        Assert.Equal(ProviderRateLimitKind.Primary, primary.Kind);
        Assert.True(primary.RetryAfter > TimeSpan.FromSeconds(60));
        Assert.Equal("foojay", cooling.Provider);
        Assert.Equal(2, calls);
    }

    [Fact]
    public async Task GraalVmProviderKeepsOracleRowsWithAnInstallableFolder()
    {
        const string listing = """
             Vendor        | Use | Version      | Dist    | Status     | Identifier
            --------------------------------------------------------------------------------
             Oracle        |     | 21.0.5       | graal   |            | 21.0.5-graal
                           |     | 17.0.13      | graal   |            | 17.0.13-graal
             GraalVM CE    |     | 21.0.5       | graalce |            | 21.0.5-graalce
             Temurin       |     | 23.0.1       | tem     |            | 23.0.1-tem
            """;
        var client = new HttpClient(new FakeHandler(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(listing) }));
        var provider = new OracleGraalVmProvider(client, new ProviderRequestScheduler());

        Assert.Equal([21, 17], await provider.GetAvailableMajorsAsync());
        var release = await provider.GetLatestAsync(21);

        Assert.NotNull(release);
        Assert.Equal((JavaDistribution.OracleGraalVm, "21.0.5"), (release.Distribution, release.Version.ToString()));
        Assert.Equal("jdk-21.0.5-oracle-graalvm", release.FolderSlug);
        Assert.Matches(new Regex(@"^[a-z0-9][a-z0-9.\-]*$"), release.FolderSlug);
        Assert.Matches(new Regex(@"^jdk-[0-9A-Za-z._+-]{1,128}$"), release.FolderSlug);
    }

    private string LedgerPath => Path.Combine(_dir, "ledger.json");

    private LegalGateService CreateGate() =>
        new(new LicenseBundleService(_dir), new PrivacyBundleService(_dir), new LegalAcceptanceStore(LedgerPath));

    private void WriteDocument(string name, string text, string revision, string fields)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        File.WriteAllBytes(Path.Combine(_dir, name + ".txt"), bytes);
        File.WriteAllText(
            Path.Combine(_dir, name + "-METADATA.json"),
            $"{{\"SchemaVersion\":1,\"DocumentRevision\":\"{revision}\",\"EffectiveDate\":\"2026-01-31\",\"Sha256\":\"{Convert.ToHexString(SHA256.HashData(bytes))}\",{fields}}}");
    }

    internal sealed class FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(respond(request));
    }
}

/// <summary>
/// Tests that move the app data root through BRIVOTOR_APPDATA, which is process-wide, run here one
/// after another.
/// </summary>
public class AppDataTests : IDisposable
{
    private readonly string _root = Path.Combine(Directory.CreateTempSubdirectory("brivotor-appdata-").FullName, "BrivoTor");

    public AppDataTests() => Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", _root);

    public void Dispose() => Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", null);

    [Fact]
    public async Task ConfigRoundTripsUnderItsOwnFileName()
    {
        var service = new AppConfigService();
        var config = new JavaManagerConfig
        {
            InstallationRoots = [new InstallationRoot(@"C:\Java", "Java", true), new InstallationRoot(@"D:\Kits", "Kits")],
            ManagedInstallations = [@"C:\Java\jdk-21"],
            ActiveRootPath = @"E:\Gone"
        };
        Assert.True(config.EnsureActiveRoot());
        Assert.False(config.EnsureActiveRoot());

        await service.SaveAsync(AppConfigFiles.JavaManager, config);
        var loaded = await service.LoadAsync(AppConfigFiles.JavaManager, new JavaManagerConfig());

        Assert.Equal(AppDataPaths.SettingsFile, Path.Combine(_root, "Config", "java-manager.json"));
        Assert.True(File.Exists(AppDataPaths.SettingsFile));
        Assert.Equal(@"C:\Java", loaded.ActiveRootPath);
        Assert.Equal(config.InstallationRoots, loaded.InstallationRoots);
        Assert.Equal(config.ManagedInstallations, loaded.ManagedInstallations);
        await Assert.ThrowsAsync<ArgumentException>(() => service.LoadAsync(Path.Combine("..", "x.json"), config));
    }
}
