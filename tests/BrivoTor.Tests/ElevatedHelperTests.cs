using System.Text.Json;
using BrivoTor.ElevatedHelper;
using BrivoTor.Services;

namespace BrivoTor.Tests;

// The app's XAML-generated BrivoTor.Program would hide the helper's.
using Program = BrivoTor.ElevatedHelper.Program;

// The elevated helper's rules and file work, run through its own code. The administrator check,
// the machine environment writes and the broadcast run only on Windows and are read through.
public sealed class ElevatedHelperTests : IDisposable
{
    private const string Slug = "jdk-21.0.5-temurin";
    private readonly string _temp = Directory.CreateTempSubdirectory("brivotor-helper-").FullName;

    // The helper accepts staged sources and control files only below ...\BrivoTor\.jdk.
    private string Workspace => Path.Combine(_temp, "BrivoTor", ".jdk");

    private string Root => Path.Combine(_temp, "Java");

    public void Dispose() => Directory.Delete(_temp, recursive: true);

    [Fact]
    public void StagedRuntimeIsInstalledAndReplacesOnlyTheRegisteredSource()
    {
        var target = Path.Combine(Root, Slug);
        Program.ExecuteFileOperation(Replace(Stage("v1"), Slug, null));
        Assert.Equal("v1", File.ReadAllText(Path.Combine(target, "release")));

        Assert.Throws<InvalidOperationException>(() => Program.ExecuteFileOperation(Replace(Stage("v2"), Slug, null)));
        Assert.Throws<InvalidOperationException>(() =>
            Program.ExecuteFileOperation(Replace(Stage("v2"), Slug, Path.Combine(Root, "jdk-17"))));
        Assert.Equal("v1", File.ReadAllText(Path.Combine(target, "release")));

        Program.ExecuteFileOperation(Replace(Stage("v2"), Slug, target + Path.DirectorySeparatorChar));
        Assert.Equal("v2", File.ReadAllText(Path.Combine(target, "release")));
        Assert.Equal([target], Directory.GetDirectories(Root));
    }

    [Fact]
    public void InstallRefusesTargetNamesAndSourcesOutsideTheWorkspace()
    {
        Assert.Throws<InvalidDataException>(() => Program.ExecuteFileOperation(Replace(Stage("v1"), "../jdk-21", null)));
        Assert.Throws<InvalidDataException>(() =>
            Program.ExecuteFileOperation(Replace(MakeRuntime(Path.Combine(_temp, "Downloads", "jdk-21")), Slug, null)));
        Assert.Throws<InvalidDataException>(() => Program.ExecuteFileOperation(
            Replace(MakeRuntime(Path.Combine(_temp, "Other", ".jdk", "jdk_extracted", "t", "jdk-21")), Slug, null)));

        var linked = Stage("v1");
        if (Link(Path.Combine(linked, "lib"), Directory.CreateDirectory(Path.Combine(_temp, "elsewhere")).FullName) is not null)
        {
            Assert.Throws<InvalidDataException>(() => Program.ExecuteFileOperation(Replace(linked, Slug, null)));
        }

        Assert.False(Directory.Exists(Root));
    }

    [Fact]
    public void DeleteRemovesOnlyAJdkDirectlyInsideTheRoot()
    {
        var jdk = MakeRuntime(Path.Combine(Root, "jdk-21"));
        var notJdk = Directory.CreateDirectory(Path.Combine(Root, "tools")).FullName;
        var nested = MakeRuntime(Path.Combine(Root, "vendor", "jdk-17"));
        var link = Link(Path.Combine(Root, "jdk-link"), jdk);

        foreach (var refused in new[] { notJdk, nested, link, MakeRuntime(Path.Combine(_temp, "jdk-11")) }.OfType<string>())
        {
            Assert.Throws<InvalidDataException>(() => Program.ExecuteFileOperation(Delete(refused)));
            Assert.True(Directory.Exists(refused));
        }

        Program.ExecuteFileOperation(Delete(jdk));
        Assert.False(Directory.Exists(jdk));
        Assert.True(Directory.Exists(nested));
    }

    [Fact]
    public void UnknownOperationIsRefusedAndEveryEnvironmentActionTheAppSendsIsKnown()
    {
        Assert.Throws<InvalidDataException>(() =>
            Program.ExecuteFileOperation(new("Move", Root, null, null, null, null, null, false)));

        // Every environment action the app sends is known: a bad home fails its checks, not the name.
        foreach (var action in new[] { "SetJavaHome", "AddToPath", "MigrateReferences", "RemoveReferences" })
        {
            var error = Assert.Throws<InvalidDataException>(() =>
                Program.ExecuteEnvironmentOperation(new(action, Root, null, null, null)));
            Assert.DoesNotContain("Unknown", error.Message);
        }
    }

    [Fact]
    public void RequestsTheRunnerWritesReachTheHelperWithTheSameValues()
    {
        var previous = Environment.GetEnvironmentVariable("BRIVOTOR_APPDATA");
        Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", Path.Combine(_temp, "BrivoTor"));
        try
        {
            // Staged where JavaInstallerService stages an elevated install.
            var source = MakeRuntime(Path.Combine(AppDataPaths.RootDirectory, ".jdk", "jdk_extracted", "t", "extract", "jdk-21"));
            var install = new ElevatedFileOperation(ElevatedFileOperation.ReplaceOperation, Root, null, source, Slug, null, null, false);
            var request = Program.ReadRequest(ElevatedProcessRunner.WriteRequest(ElevatedProcessRunner.FileOperationCommand, install, out var id, out var sha256), sha256);
            Assert.Equal((id, "FileOperation"), (request.RequestId, request.Operation));
            var fileOperation = request.Payload.Deserialize<Program.FileOperation>()!;
            Assert.Equivalent(install, fileOperation, strict: true);
            Program.ExecuteFileOperation(fileOperation);
            Assert.True(File.Exists(Path.Combine(Root, Slug, "bin", "java.exe")));

            var environment = new ElevatedEnvironmentOperation("RemoveReferences", null, source, [source], ["NEW_JAVA_HOME"]);
            var requestPath = ElevatedProcessRunner.WriteRequest(ElevatedProcessRunner.EnvironmentOperationCommand, environment, out id, out sha256);
            request = Program.ReadRequest(requestPath, sha256);
            Assert.Equal((id, "EnvironmentOperation"), (request.RequestId, request.Operation));
            Assert.Equivalent(environment, request.Payload.Deserialize<Program.EnvironmentOperation>(), strict: true);

            // A request changed after the app wrote it no longer matches the digest the app passes.
            File.WriteAllText(requestPath, File.ReadAllText(requestPath).Replace("RemoveReferences", "MigrateReferences"));
            Assert.Throws<InvalidDataException>(() => Program.ReadRequest(requestPath, sha256));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIVOTOR_APPDATA", previous);
        }
    }

    private string Stage(string release) => MakeRuntime(
        Path.Combine(Workspace, "jdk_extracted", Guid.NewGuid().ToString("N"), "extract", "jdk-21.0.5+11"), release);

    // Windows creates a symbolic link only in Developer Mode or elevated; without either the link checks are skipped.
    private static string? Link(string path, string target)
    {
        try
        {
            return Directory.CreateSymbolicLink(path, target).FullName;
        }
        catch (Exception exception) when (OperatingSystem.IsWindows() && exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string MakeRuntime(string path, string release = "JAVA_VERSION=\"21\"")
    {
        Directory.CreateDirectory(Path.Combine(path, "bin"));
        File.WriteAllText(Path.Combine(path, "release"), release);
        File.WriteAllText(Path.Combine(path, "bin", "java.exe"), string.Empty);
        return path;
    }

    private Program.FileOperation Replace(string source, string targetFolderName, string? replacementSourcePath) =>
        new(ElevatedFileOperation.ReplaceOperation, Root, null, source, targetFolderName, replacementSourcePath, null, false);

    private Program.FileOperation Delete(string javaHome) =>
        new(ElevatedFileOperation.DeleteOperation, Root, javaHome, null, null, null, null, false);
}
