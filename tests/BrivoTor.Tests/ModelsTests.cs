using Xunit;
using BrivoTor.Models;
using BrivoTor.Services;

namespace BrivoTor.Tests;

public class ModelsTests
{
    [Theory]
    [InlineData("21.0.5+11-LTS", 21, 0, 5, 0, 11)]
    [InlineData("1.8.0_392", 8, 0, 392, 0, 0)]
    [InlineData("\"17.0.9.1\"", 17, 0, 9, 1, 0)]
    public void JavaVersionParsesReleaseValues(string text, int major, int minor, int security, int patch, int build)
    {
        Assert.True(JavaVersion.TryParse(text, out var version));
        Assert.Equal(new JavaVersion(major, minor, security, patch, build), version);
    }

    [Theory]
    [InlineData("+11")]
    [InlineData("LTS")]
    public void JavaVersionRejectsTextWithoutMajor(string text) => Assert.False(JavaVersion.TryParse(text, out _));

    [Theory]
    [InlineData(JavaDistribution.Temurin, "21.0.5", "OpenJDK21U-jdk_x64_windows_hotspot_21.0.5_11.zip", "21.0.5+11")]
    [InlineData(JavaDistribution.Temurin, "8", "OpenJDK8U-jdk_x64_windows_hotspot_8u392b08.zip", "8.0.392+8")]
    [InlineData(JavaDistribution.Corretto, "21.0.5", "amazon-corretto-21.0.5.11.1-windows-x64-jdk.zip", "21.0.5+11.1")]
    [InlineData(JavaDistribution.Corretto, "21.0.5", "java-21-amazon-corretto-jdk_21.0.5.1.11-1_amd64.deb", "21.0.5.1+11.1")]
    [InlineData(JavaDistribution.JetBrainsRuntime, "21.0.5", "jbrsdk-17.0.9.1-windows-x64-b1087.7.zip", "17.0.9.1+1087.7")]
    public void ProviderPackagesKeepTheirBuild(JavaDistribution distribution, string javaVersion, string fileName, string expected)
    {
        Assert.True(JavaProviderVersionParser.TryParsePackage(distribution, javaVersion, fileName, out var version));
        Assert.Equal(expected, version.ToString());
    }

    [Fact]
    public void JbrTagsGiveBuildAndRevisionInTheirFields()
    {
        Assert.True(JbrVersionParser.TryParseTag("jbr-release-21.0.5b631.16", out var tag));
        Assert.Equal(new JavaVersion(21, 0, 5, 0, 631, 16), tag);
        Assert.True(JbrVersionParser.TryParseInstalled("jbr_jcef-17.0.9.1-windows-x64-b1087.7", out var installed));
        Assert.Equal(new JavaVersion(17, 0, 9, 1, 1087, 7), installed);
        Assert.Equal("17.0.9+1087.7", JavaVersionDisplay.Format(JavaDistribution.JetBrainsRuntime, installed));
        Assert.False(JbrVersionParser.TryParseTag("jbr-release-21.0.5", out _));
    }

    [Fact]
    public async Task DiscoveryReadsKitsInTheInstallationRoot()
    {
        var root = Directory.CreateTempSubdirectory("brivotor-root-").FullName;
        var temurin = LayOutKit(root, "jdk-21.0.5+11", "IMPLEMENTOR=\"Eclipse Adoptium\"", "JAVA_VERSION=\"21.0.5\"", "JAVA_RUNTIME_VERSION=\"21.0.5+11-LTS\"", "OS_ARCH=\"amd64\"");
        var jbr = LayOutKit(root, "jbrsdk_jcef-21.0.5-windows-x64-b631.16", "IMPLEMENTOR=\"JetBrains s.r.o.\"", "JAVA_VERSION=\"21.0.5\"", "JAVA_RUNTIME_VERSION=\"21.0.5+13-b631.16\"");
        var ignored = LayOutKit(root, "jdk-17.0.9", "IMPLEMENTOR=\"Eclipse Adoptium\"", "JAVA_VERSION=\"17.0.9\"");
        var noLauncher = Path.Combine(root, "jdk-11.0.1");
        Directory.CreateDirectory(noLauncher);
        File.WriteAllText(Path.Combine(noLauncher, "release"), "JAVA_VERSION=\"11.0.1\"");
        var config = new JavaManagerConfig
        {
            InstallationRoots = [new InstallationRoot(root, "Root")],
            ManagedInstallations = [temurin.ToUpperInvariant()],
            IgnoredInstallations = [ignored]
        };

        var found = await new JavaInstallationService(new EnvironmentService()).DiscoverAsync(config);

        Assert.Equal(2, found.Count);
        var adoptium = Assert.Single(found, kit => kit.HomePath == temurin);
        Assert.Equal((JavaDistribution.Temurin, "21.0.5+11", "amd64", true, root), (adoptium.Distribution, adoptium.Version.ToString(), adoptium.Architecture, adoptium.IsManaged, adoptium.RootPath));
        var runtime = Assert.Single(found, kit => kit.HomePath == jbr);
        Assert.Equal((JavaDistribution.JetBrainsRuntime, new JavaVersion(21, 0, 5, 0, 631, 16), JavaManagerDefaults.JbrVariantJdkJcef, false), (runtime.Distribution, runtime.Version, runtime.Variant, runtime.IsManaged));
        Assert.True(runtime.SupportsUpdates);
        Assert.False((runtime with { Version = new JavaVersion(17, 0, 9, 0, 1087) }).SupportsUpdates);
    }

    [Fact]
    public void OnlyAMigratedUpdateDeletesTheOldFolder()
    {
        var root = Path.Combine(Path.GetTempPath(), "root");
        var release = new JavaRelease(JavaDistribution.Temurin, "Eclipse Adoptium", 21, new JavaVersion(21, 0, 5, 0, 11),
            "x64", new Uri("https://api.adoptium.net/x.zip"), "x.zip", "jdk-21.0.5-11-temurin");
        JavaInstallation Installed(string folder) => new(Path.Combine(root, folder), Path.Combine(root, folder), "Eclipse Adoptium",
            JavaDistribution.Temurin, new JavaVersion(21, 0, 4, 0, 7), "x64", root, true);

        var inPlace = new JavaOperation(JavaOperationKind.Update, release, root, Installed("jdk-21.0.5-11-temurin"), true);
        var migrated = new JavaOperation(JavaOperationKind.Update, release, root, Installed("jdk-21.0.4-7-temurin"), true);

        Assert.False(inPlace.RequiresMigration || inPlace.RequiresSourceCleanup);
        Assert.True(migrated.RequiresMigration && migrated.RequiresSourceCleanup);
        Assert.False(new JavaOperation(JavaOperationKind.Update, release, root, Installed("old"), false).RequiresSourceCleanup);
    }

    [Fact]
    public void DownloadProgressIsIndeterminateOnlyWithoutATotalAndItsCardFollowsTheOperation()
    {
        var reports = new List<InstallationProgress>();
        var sink = new SyncProgress(reports.Add);
        new DownloadProgressThrottler(sink, 1000).Report(10, TimeSpan.Zero);
        new DownloadProgressThrottler(sink, null).Report(10, TimeSpan.Zero);

        Assert.Equal(new[] { false, true }, reports.Select(report => report.IsIndeterminate));
        Assert.All(reports, report => Assert.True(report.CanCancel && report.UpdatedFields == TransferProgressFields.All));
        var operation = new JavaOperation(JavaOperationKind.Download, new JavaRelease(JavaDistribution.Temurin, "v", 21, default, "x64",
            new Uri("https://github.com/x.zip"), "x.zip", "jdk-21"), Path.GetTempPath());
        using var card = new JavaInstallationCard(operation);
        var raised = new List<string?>();
        card.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        operation.Start();
        operation.Report(reports[0]);
        Assert.Equal((JavaOperationState.Downloading, 1d, false), (operation.State, operation.ProgressValue, operation.IsIndeterminate));
        Assert.True(card.HasTransferTotal && raised.Contains(nameof(card.HasTransferTotal)));
        Assert.True(card.HasTransferSize && raised.Contains(nameof(card.HasTransferSize)));

        // HomePage.xaml hides the progress row beside the error only when the card says so.
        operation.Fail(new IOException("disk full"));
        Assert.False(card.ShowOperationProgress);
        Assert.Contains(nameof(card.ShowOperationProgress), raised);
    }

    private static string LayOutKit(string root, string folder, params string[] releaseLines)
    {
        var home = Path.Combine(root, folder);
        Directory.CreateDirectory(Path.Combine(home, "bin"));
        File.WriteAllLines(Path.Combine(home, "release"), releaseLines);
        File.WriteAllBytes(Path.Combine(home, "bin", "java.exe"), []);
        return home;
    }

    private sealed class SyncProgress(Action<InstallationProgress> report) : IProgress<InstallationProgress>
    {
        public void Report(InstallationProgress value) => report(value);
    }
}
