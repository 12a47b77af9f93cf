using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BrivoTor.Tests;

/// <summary>
/// Release listing, download/install and update lookup, through the app's own services wired as
/// App.xaml.cs wires them; HTTP answers come from a fake handler, never the network.
/// </summary>
public sealed class ReleaseTests : IDisposable
{
    private const string Foojay = "https://api.foojay.io/disco/v3.0/";
    private const string TemurinDownload = "https://github.com/adoptium/temurin21-binaries/releases/download/jdk/OpenJDK21U-jdk.zip";
    private const string ZuluDownload = "https://cdn.azul.com/zulu/bin/zulu21-ca-jdk-win.zip";

    private readonly string _root = Path.Combine(Path.GetTempPath(), "brivotor-releases-" + Guid.NewGuid().ToString("N"));
    private readonly FakeHandler _handler = new();
    private readonly FakeTokenStore _tokens = new();
    private readonly JobTests.RecordingEnvironment _environment = new();

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", null);
        foreach (string path in new[] { _root, _root + "-appdata" })
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    [Fact]
    public async Task Foojay_answers_map_to_lts_majors_and_releases_and_an_error_answer_throws()
    {
        IServiceProvider services = CreateServices();
        var releases = services.GetRequiredService<IJavaReleaseService>();
        _handler.Json("major_versions", """{"result":[{"major_version":25,"term_of_support":"LTS"},{"major_version":24,"term_of_support":"STS"},{"major_version":21,"term_of_support":"LTS"},{"major_version":17,"term_of_support":"lts"}]}""");
        _handler.Json("distributions/zulu", """{"result":[{"api_parameter":"zulu","versions":["24.0.1+9","21.0.5+11","21.0.4+7","17.0.13+11"]}]}""");

        // 25 is LTS but not shipped by Zulu, 24 is shipped but not LTS; 21 appears twice.
        Assert.Equal(new[] { 21, 17 }, await releases.GetLtsMajorsAsync(JavaDistribution.Zulu));

        byte[] archive = CreateJdkArchive("21.0.5");
        Serve("temurin", TemurinDownload, "21.0.5+11", archive);
        JavaRelease temurin = (await releases.GetLatestAsync(JavaDistribution.Temurin, 21, string.Empty))!;
        Assert.Equal(new JavaVersion(21, 0, 5, 0, 11), temurin.Version);
        Assert.Equal(new Uri(TemurinDownload), temurin.DownloadUri);
        Assert.Equal("temurin-jdk_21.0.5+11.zip", temurin.FileName);
        Assert.Equal("jdk-21.0.5-11-temurin", temurin.FolderSlug);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(archive)).ToLowerInvariant(), temurin.Sha256);
        Assert.Equal(JavaArchiveType.Zip, temurin.ArchiveType);
        Assert.Equal(FoojayReleaseProvider.GetArchitecture(), temurin.Architecture);
        Assert.Equal(JavaLicenseCatalog.Get(JavaDistribution.Temurin, temurin.Version).Name, temurin.License!.Name);
        Assert.Contains("distro=temurin", _handler.Requests.Last(request => request.Contains("packages?")));

        // JetBrains flavours are file-name prefixes: "jbr-" must not pick the jbrsdk package.
        _handler.Json("packages?version=21&distro=jetbrains", """
            {"result":[
            {"id":"a","filename":"jbrsdk-21.0.5-windows-x64-b631.16.tar.gz","java_version":"21.0.5+631","archive_type":"tar.gz"},
            {"id":"b","filename":"jbr-21.0.5-windows-x64-b631.16.tar.gz","java_version":"21.0.5+631","archive_type":"tar.gz"}]}
            """);
        _handler.Json("ids/a", """{"result":[{"direct_download_uri":"https://cache-redirector.jetbrains.com/intellij-jbr/jbrsdk-21.0.5-windows-x64-b631.16.tar.gz","checksum":"","checksum_type":"sha512"}]}""");
        JavaRelease jbr = (await releases.GetLatestAsync(JavaDistribution.JetBrainsRuntime, 21, "jbrsdk"))!;
        Assert.Equal("jbrsdk-21.0.5-windows-x64-b631.16.tar.gz", jbr.FileName);
        Assert.Equal(new JavaVersion(21, 0, 5, 0, 631, 16), jbr.Version);
        Assert.Equal(("jbrsdk", JavaArchiveType.TarGz, (string?)null), (jbr.Variant, jbr.ArchiveType, jbr.Sha256));
        Assert.Equal("jdk-21.0.5-631.16-jetbrains-jbrsdk", jbr.FolderSlug);
        foreach (string slug in new[] { temurin.FolderSlug, jbr.FolderSlug })
        {
            Assert.Matches(@"^[a-z0-9][a-z0-9.\-]*$", slug);
            Assert.Matches(@"^jdk-[0-9A-Za-z._+-]{1,128}$", slug);
        }

        _handler.Status("packages?version=17&distro=corretto", HttpStatusCode.NotFound);
        await Assert.ThrowsAsync<HttpRequestException>(() => releases.GetLatestAsync(JavaDistribution.Corretto, 17, string.Empty));
    }

    [Fact]
    public async Task Release_is_downloaded_verified_and_installed_then_found_by_the_lookup_and_updated()
    {
        IServiceProvider services = CreateServices();
        var releases = services.GetRequiredService<IJavaReleaseService>();
        var manager = services.GetRequiredService<IJavaOperationManager>();
        Serve("zulu", ZuluDownload, "21.0.5+11", CreateJdkArchive("21.0.5"));

        JavaRelease release = (await releases.GetLatestAsync(JavaDistribution.Zulu, 21, string.Empty))!;
        JavaOperation download = manager.EnqueueDownload(release, _root);
        await WaitUntilDoneAsync(manager, download);

        Assert.False(download.IsFailed, download.ErrorMessage);
        string home = Path.Combine(_root, "jdk-21.0.5-11-zulu");
        Assert.True(File.Exists(Path.Combine(home, "bin", "java.exe")));
        string[] metadata = File.ReadAllLines(Path.Combine(home, "release"));
        Assert.Contains("IMPLEMENTOR=\"Zulu\"", metadata);
        Assert.Contains("JAVA_RUNTIME_VERSION=\"21.0.5+11\"", metadata);
        Assert.Contains($"OS_ARCH=\"{release.Architecture}\"", metadata);
        Assert.Equal(new[] { "jdk-21.0.5-11-zulu" }, Directory.GetFileSystemEntries(_root).Select(Path.GetFileName));
        var config = await services.GetRequiredService<IAppConfigService>().LoadAsync(AppConfigFiles.JavaManager, new JavaManagerConfig());
        Assert.Contains(home, config.ManagedInstallations);

        // A newer build appears; the lookup offers it under the key the home page reads, and the
        // update installs it beside the old kit, moves the references and removes the old folder.
        Serve("zulu", ZuluDownload, "21.0.6+7", CreateJdkArchive("21.0.6"));
        var installed = new JavaInstallation(home, home, "Zulu", JavaDistribution.Zulu, new JavaVersion(21, 0, 5, 0, 11), release.Architecture, _root, true);
        var result = await services.GetRequiredService<IJavaUpdateLookupService>().LookupAsync([installed]);
        JavaRelease newer = result.SuccessfulReleases[JavaUpdateLookupKeys.Create(installed.Distribution, installed.Version.Major, installed.Variant)];
        Assert.True((installed with { LatestRelease = newer }).IsUpdateAvailable);

        JavaOperation update = manager.EnqueueUpdate(installed, newer, _root, deleteOldFolderAfterMigration: true);
        await WaitUntilDoneAsync(manager, update);

        Assert.False(update.IsFailed, update.ErrorMessage);
        string newHome = Path.Combine(_root, "jdk-21.0.6-7-zulu");
        Assert.Equal(new[] { (home, newHome) }, _environment.Migrations);
        Assert.Equal(new[] { "jdk-21.0.6-7-zulu" }, Directory.GetFileSystemEntries(_root).Select(Path.GetFileName));
        config = await services.GetRequiredService<IAppConfigService>().LoadAsync(AppConfigFiles.JavaManager, new JavaManagerConfig());
        Assert.Equal(new[] { newHome }, config.ManagedInstallations);
    }

    [Fact]
    public async Task Checksum_mismatch_fails_the_download_and_leaves_nothing_behind()
    {
        IServiceProvider services = CreateServices();
        var manager = services.GetRequiredService<IJavaOperationManager>();
        Serve("zulu", ZuluDownload, "21.0.5+11", CreateJdkArchive("21.0.5"), checksumOf: CreateJdkArchive("21.0.4"));
        JavaRelease release = (await services.GetRequiredService<IJavaReleaseService>().GetLatestAsync(JavaDistribution.Zulu, 21, string.Empty))!;

        JavaOperation download = manager.EnqueueDownload(release, _root);
        await WaitUntilDoneAsync(manager, download);

        Assert.True(download.IsFailed);
        Assert.Contains("SHA-256", download.ErrorMessage);
        Assert.Empty(Directory.GetFiles(_root, "*", SearchOption.AllDirectories));
        Assert.False(Directory.Exists(Path.Combine(_root, release.FolderSlug)));
    }

    [Fact]
    public async Task Update_lookup_keeps_the_successful_group_and_reports_the_failed_one_without_secrets()
    {
        IServiceProvider services = CreateServices();
        _tokens.Token = "ghp_secret";
        string arch = FoojayReleaseProvider.GetArchitecture();
        string Link(string file) => $"[{file}](https://cache-redirector.jetbrains.com/intellij-jbr/{file})";
        string body = string.Join("\\n", new[] { "x64", "aarch64" }.SelectMany(a => new[]
        {
            $"| Windows-{a} JBRSDK (JCEF) | {Link($"jbrsdk_jcef-21.0.5-windows-{a}-b631.16.tar.gz")} | {Link($"jbrsdk_jcef-21.0.5-windows-{a}-b631.16.tar.gz.checksum")} |",
            $"| Windows-{a} JBRSDK | {Link($"jbrsdk-21.0.5-windows-{a}-b631.16.tar.gz")} | {Link($"jbrsdk-21.0.5-windows-{a}-b631.16.tar.gz.checksum")} |",
        }));
        _handler.Routes["api.github.com/repos/JetBrains/JetBrainsRuntime/releases"] = () => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent($$"""
                [{"tag_name":"jbr-release-21.0.6b700.1","draft":false,"prerelease":true,"body":""},
                 {"tag_name":"jbr-release-21.0.5b631.16","draft":false,"prerelease":false,"body":"{{body}}"},
                 {"tag_name":"jbr-release-17.0.14b1367.22","draft":false,"prerelease":false,"body":""}]
                """),
        };
        var rateLimited = new HttpResponseMessage(HttpStatusCode.TooManyRequests);
        rateLimited.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(TimeSpan.FromSeconds(60));
        _handler.Routes[Foojay["https://".Length..] + "packages?version=21&distro=temurin"] = () => rateLimited;
        JavaInstallation temurin = Installation(JavaDistribution.Temurin, null);
        JavaInstallation jbr = Installation(JavaDistribution.JetBrainsRuntime, JavaManagerDefaults.JbrVariantJdk);
        var reports = new List<JavaUpdateLookupProgress>();

        var result = await services.GetRequiredService<IJavaUpdateLookupService>().LookupAsync(
            [jbr, jbr with { Id = "second" }, temurin],
            new SynchronousProgress<JavaUpdateLookupProgress>(reports.Add));

        Assert.Equal((1, 1), (result.CheckedGroupCount, result.FailedGroupCount));
        var (key, release) = Assert.Single(result.SuccessfulReleases);
        Assert.Equal(JavaUpdateLookupKeys.Create(jbr.Distribution, jbr.Version.Major, jbr.Variant), key);
        Assert.Equal(new Uri($"https://cache-redirector.jetbrains.com/intellij-jbr/jbrsdk-21.0.5-windows-{arch}-b631.16.tar.gz"), release.DownloadUri);
        Assert.Equal((new JavaVersion(21, 0, 5, 0, 631, 16), JavaArchiveType.TarGz, "jdk-21.0.5-631.16-jetbrains-jbrsdk"), (release.Version, release.ArchiveType, release.FolderSlug));
        Assert.Equal("Bearer ghp_secret", _handler.Authorizations.Single());
        Assert.Equal(
            new JavaUpdateLookupFailure(JavaDistribution.Temurin, 21, string.Empty, JavaUpdateProvider.Foojay, JavaUpdateFailureKind.RateLimitedSecondary, false, TimeSpan.FromSeconds(60)),
            Assert.Single(result.Failures));
        Assert.Equal(new[] { 1, 2 }, reports.Select(report => report.CompletedGroups).Order());
        Assert.All(reports, report => Assert.Equal(2, report.TotalGroups));
        Assert.Equal(new[] { JavaUpdateProvider.Foojay, JavaUpdateProvider.GitHub }, reports[0].ActiveProviders.Order());
    }

    private JavaInstallation Installation(JavaDistribution distribution, string? variant)
        => new(distribution.ToString(), Path.Combine(_root, distribution.ToString()), distribution.ToString(), distribution, new JavaVersion(21, 0, 5, 0, 11), "x64", _root, true, variant);

    /// <summary>
    /// The registrations of App.xaml.cs for the release chain; the token store and the environment
    /// (Windows-only) and settings (another area) are small fakes.
    /// </summary>
    private IServiceProvider CreateServices()
    {
        Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", _root + "-appdata");
        return new ServiceCollection()
            .AddSingleton(new HttpClient(_handler))
            .AddSingleton<IProviderRequestScheduler>(services => new ProviderRequestScheduler(services.GetRequiredService<IGitHubTokenStore>(), null, null))
            .AddSingleton<IFoojayReleaseProvider, FoojayReleaseProvider>()
            .AddSingleton<IOracleGraalVmProvider, OracleGraalVmProvider>()
            .AddSingleton<IJavaReleaseService, JavaReleaseService>()
            .AddSingleton<IJavaUpdateLookupService, JavaUpdateLookupService>()
            .AddSingleton<IJavaInstallerService, JavaInstallerService>()
            .AddSingleton<IJavaOperationManager, JavaOperationManager>()
            .AddSingleton<IAppConfigService, AppConfigService>()
            .AddSingleton<IEnvironmentService>(_environment)
            .AddSingleton<IGitHubTokenStore>(_tokens)
            .AddSingleton<ISettingsService>(new DefaultSettings())
            .BuildServiceProvider();
    }

    private void Serve(string distro, string downloadUri, string javaVersion, byte[] archive, byte[]? checksumOf = null)
    {
        _handler.Json("packages?version=21&distro=" + distro, $$"""
            {"result":[
            {"id":"old","filename":"{{distro}}-jdk_21.0.4+7.zip","java_version":"21.0.4+7","archive_type":"zip"},
            {"id":"targz","filename":"{{distro}}-jdk_{{javaVersion}}.tar.gz","java_version":"{{javaVersion}}","archive_type":"tar.gz"},
            {"id":"zip","filename":"{{distro}}-jdk_{{javaVersion}}.zip","java_version":"{{javaVersion}}","archive_type":"zip"}]}
            """);
        _handler.Json("ids/zip", $$"""{"result":[{"direct_download_uri":"{{downloadUri}}","checksum":"{{Convert.ToHexString(SHA256.HashData(checksumOf ?? archive)).ToLowerInvariant()}}","checksum_type":"sha256"}]}""");
        _handler.Routes[downloadUri["https://".Length..]] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(archive) };
    }

    /// <summary>
    /// A zip shaped like a Windows JDK: one top folder with bin\java.exe and a release file.
    /// </summary>
    private static byte[] CreateJdkArchive(string version)
    {
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in new[] { ("bin/java.exe", "MZ"), ("release", $"JAVA_VERSION=\"{version}\"") })
            {
                using var writer = new StreamWriter(zip.CreateEntry($"jdk-{version}/{name}").Open());
                writer.Write(text);
            }
        }

        return buffer.ToArray();
    }

    private static async Task WaitUntilDoneAsync(IJavaOperationManager manager, JavaOperation operation)
    {
        for (int attempt = 0; attempt < 500 && !operation.IsFailed && manager.Operations.Contains(operation); attempt++)
        {
            await Task.Delay(20);
        }
    }

    private sealed class FakeHandler : HttpMessageHandler
    {
        public Dictionary<string, Func<HttpResponseMessage>> Routes { get; } = new();
        public List<string> Requests { get; } = [];
        public List<string> Authorizations { get; } = [];

        public void Json(string foojayPath, string json)
            => Routes[Foojay["https://".Length..] + foojayPath] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

        public void Status(string foojayPath, HttpStatusCode status)
            => Routes[Foojay["https://".Length..] + foojayPath] = () => new HttpResponseMessage(status);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string uri = request.RequestUri!.ToString();
            lock (Requests)
            {
                Requests.Add(uri);
                if (request.Headers.Authorization is { } authorization)
                {
                    Authorizations.Add(authorization.ToString());
                }
            }

            // The longest registered prefix of host and path answers; anything else is a 404.
            var answer = Routes.Where(pair => uri.StartsWith("https://" + pair.Key, StringComparison.Ordinal))
                .OrderByDescending(pair => pair.Key.Length)
                .Select(pair => pair.Value)
                .FirstOrDefault();
            return Task.FromResult(answer?.Invoke() ?? new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }

    private sealed class FakeTokenStore : IGitHubTokenStore
    {
        public string? Token { get; set; }
        public event EventHandler? TokenChanged { add { } remove { } }
        public bool HasToken => Token is not null;
        public string? GetToken() => Token;
        public void SetToken(string token) => Token = token;
        public void RemoveToken() => Token = null;
    }

    private sealed class DefaultSettings : ISettingsService
    {
        public T Get<T>(string key, T defaultValue) => defaultValue;
        public void Set<T>(string key, T value) { }
        public void Remove(string key) { }
        public void Clear() { }
    }

    private sealed class SynchronousProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value)
        {
            lock (this)
            {
                report(value);
            }
        }
    }
}
