using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;

namespace BrivoTor.Services;

/// <summary>
/// Runs one operation in BrivoTor.ElevatedHelper.exe behind a UAC prompt. The request and the
/// result travel as JSON files in the app's .jdk\.elevated folder, the only place the helper
/// reads and writes them; the request's SHA-256 travels on the helper's command line.
/// </summary>
internal static class ElevatedProcessRunner
{
    /// <summary>
    /// Operation names the helper dispatches on.
    /// </summary>
    internal const string FileOperationCommand = "FileOperation";
    internal const string EnvironmentOperationCommand = "EnvironmentOperation";
    internal const string HelperFileName = "BrivoTor.ElevatedHelper.exe";
    private const int ErrorCancelled = 1223;

    internal static string RequestDirectory => Path.Combine(AppDataPaths.RootDirectory, ".jdk", ".elevated");

    public static async Task RunAsync(string operation, object payload, CancellationToken cancellationToken)
    {
        var requestPath = WriteRequest(operation, payload, out var requestId, out var requestSha256);
        var resultPath = Path.Combine(RequestDirectory, requestId + ".result.json");
        try
        {
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, HelperFileName))
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            startInfo.ArgumentList.Add("--request-file");
            startInfo.ArgumentList.Add(requestPath);
            startInfo.ArgumentList.Add("--request-sha256");
            startInfo.ArgumentList.Add(requestSha256);
            startInfo.ArgumentList.Add("--result-file");
            startInfo.ArgumentList.Add(resultPath);

            Process process;
            try
            {
                process = Process.Start(startInfo) ?? throw new InvalidOperationException("The elevated helper did not start.");
            }
            catch (Win32Exception exception) when (exception.NativeErrorCode == ErrorCancelled)
            {
                // The user declined the UAC prompt.
                throw new OperationCanceledException("The administrator prompt was declined.", exception, cancellationToken);
            }

            using (process)
            {
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                var result = File.Exists(resultPath)
                    ? JsonSerializer.Deserialize(await File.ReadAllBytesAsync(resultPath, CancellationToken.None).ConfigureAwait(false), ElevatedJsonContext.Default.OperationResult)
                    : null;
                // A helper that failed before reading the request (not elevated, unreadable request)
                // reports its error without a request id.
                if (result is null || !string.Equals(result.RequestId ?? requestId, requestId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The elevated helper returned no result for this request.");
                }

                if (process.ExitCode != 0 || result.Error is not null)
                {
                    throw new InvalidOperationException(result.Error ?? $"The elevated helper failed with exit code {process.ExitCode}.");
                }
            }
        }
        finally
        {
            TryDelete(requestPath);
            TryDelete(resultPath);
        }
    }

    /// <summary>
    /// Writes &lt;id&gt;.request.json for the operation and returns its path and the SHA-256 of
    /// its bytes.
    /// </summary>
    internal static string WriteRequest(string operation, object payload, out string requestId, out string requestSha256)
    {
        requestId = Guid.NewGuid().ToString("N");
        var request = new ElevatedRequest(
            requestId,
            operation,
            JsonSerializer.SerializeToElement(payload, payload.GetType(), ElevatedJsonContext.Default));
        Directory.CreateDirectory(RequestDirectory);
        var requestPath = Path.Combine(RequestDirectory, requestId + ".request.json");
        var bytes = JsonSerializer.SerializeToUtf8Bytes(request, ElevatedJsonContext.Default.ElevatedRequest);
        File.WriteAllBytes(requestPath, bytes);
        requestSha256 = Convert.ToHexString(SHA256.HashData(bytes));
        return requestPath;
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}

/// <summary>
/// The records below match the helper's own (ElevatedHelper Program.cs) field for field.
/// </summary>
internal sealed record ElevatedRequest(string RequestId, string Operation, JsonElement Payload);

internal sealed record OperationResult(string? RequestId, string? Error);

internal sealed record ElevatedFileOperation(
    string Action,
    string? RootPath,
    string? JavaHome,
    string? SourcePath,
    string? TargetFolderName,
    string? ReplacementSourcePath,
    string[]? RemoveEnvironmentVariables,
    bool RemoveEnvironmentPath)
{
    internal const string DeleteOperation = "Delete";
    internal const string ReplaceOperation = "Replace";
}

internal sealed record ElevatedEnvironmentOperation(
    string Action,
    string? JavaHome,
    string? OldHome,
    string[]? RemovePathEntries,
    string[]? RemoveVariables);
