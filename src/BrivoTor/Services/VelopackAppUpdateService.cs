using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text.Json;
using BrivoTor.Localization;
using BrivoTor.Models;
using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

/// <summary>
/// Checks, downloads and applies app updates through an IAppUpdateClient. The client is built once;
/// when none can be built (the app is not installed through Velopack, e.g. a development run) every
/// call answers NotConfigured.
/// </summary>
public sealed class VelopackAppUpdateService : IAppUpdateService
{
    private readonly Lazy<IAppUpdateClient?> _client;
    private readonly ILogger? _logger;
    private readonly object _syncRoot = new();
    private AppUpdateClientPlan? _plan;
    private AppUpdateClientAsset? _downloaded;
    private AppUpdateCheckResult _lastResult = new(AppUpdateStatus.NotChecked, AppUpdateState.NotChecked.Message);

    public VelopackAppUpdateService(ILogger<VelopackAppUpdateService> logger, IAppUpdateDiagnostics diagnostics)
        : this(new VelopackAppUpdateClientFactory(diagnostics), logger)
    {
    }

    internal VelopackAppUpdateService(IAppUpdateClientFactory clientFactory, ILogger? logger = null)
    {
        _client = new Lazy<IAppUpdateClient?>(clientFactory.Create);
        _logger = logger;
    }

    public AppUpdateCheckResult LastResult
    {
        get
        {
            lock (_syncRoot)
            {
                return _lastResult;
            }
        }
    }

    public AppUpdatePendingRestartResult GetPendingRestartUpdate()
    {
        var pending = _client.Value?.PendingRestart;
        return pending is null
            ? AppUpdatePendingRestartResult.None
            : new AppUpdatePendingRestartResult(true, pending.Version, AppMetadata.GetReleaseNotesUrl(pending.Version));
    }

    public async Task<AppUpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken = default)
    {
        var client = _client.Value;
        if (client is null)
        {
            return Remember(new AppUpdateCheckResult(
                AppUpdateStatus.NotConfigured,
                Text("/update/notConfigured"),
                DiagnosticReason: Text("/update/reasonNotInstalled")));
        }

        try
        {
            // A package already downloaded wins over a new feed check: it only needs a restart.
            if (client.PendingRestart is { } pending)
            {
                lock (_syncRoot)
                {
                    _downloaded = pending;
                }

                return Remember(new AppUpdateCheckResult(
                    AppUpdateStatus.ReadyToRestart,
                    Text("/update/readyToRestart"),
                    pending.Version,
                    AppMetadata.GetReleaseNotesUrl(pending.Version),
                    CheckedAt: DateTimeOffset.UtcNow));
            }

            var plan = await client.CheckForUpdatesAsync(cancellationToken).ConfigureAwait(false);
            lock (_syncRoot)
            {
                // The plan is kept for DownloadUpdateAsync; a check finding nothing drops an older one.
                _plan = plan;
            }

            return Remember(plan is null
                ? new AppUpdateCheckResult(AppUpdateStatus.UpToDate, Text("/update/upToDate"), CheckedAt: DateTimeOffset.UtcNow)
                : new AppUpdateCheckResult(
                    AppUpdateStatus.UpdateAvailable,
                    Text("/update/available"),
                    plan.Version,
                    AppMetadata.GetReleaseNotesUrl(plan.Version),
                    CheckedAt: DateTimeOffset.UtcNow));
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception exception)
        {
            _logger?.LogWarning(exception, "Velopack update check failed.");
            return Remember(new AppUpdateCheckResult(
                AppUpdateStatus.Failed,
                Text("/update/checkFailed"),
                DiagnosticReason: Classify(exception),
                CheckedAt: DateTimeOffset.UtcNow));
        }
    }

    public async Task<AppUpdateDownloadResult> DownloadUpdateAsync(
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var client = _client.Value;
        if (client is null)
        {
            return new AppUpdateDownloadResult(
                AppUpdateStatus.NotConfigured,
                Text("/update/notConfigured"),
                DiagnosticReason: Text("/update/reasonNotInstalled"));
        }

        AppUpdateClientPlan? plan;
        lock (_syncRoot)
        {
            plan = _plan;
        }

        try
        {
            // No plan is held after a restart restored the offer without a check: the feed gives one
            // first, and a feed with nothing newer ends without a download.
            plan ??= await client.CheckForUpdatesAsync(cancellationToken).ConfigureAwait(false);
            if (plan is null)
            {
                return new AppUpdateDownloadResult(AppUpdateStatus.UpToDate, Text("/update/upToDate"));
            }

            var asset = await client.DownloadUpdateAsync(plan, p => progress?.Report(p), cancellationToken).ConfigureAwait(false);
            lock (_syncRoot)
            {
                _downloaded = asset;
            }

            return new AppUpdateDownloadResult(
                AppUpdateStatus.ReadyToRestart,
                Text("/update/readyToRestart"),
                asset.Version,
                AppMetadata.GetReleaseNotesUrl(asset.Version));
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception exception)
        {
            _logger?.LogWarning(exception, "Velopack update download failed.");
            return new AppUpdateDownloadResult(
                AppUpdateStatus.Failed,
                Text("/update/downloadFailed"),
                plan?.Version,
                DiagnosticReason: Classify(exception));
        }
    }

    public void ApplyUpdateAndRestart(string[]? restartArgs = null)
    {
        var client = _client.Value
            ?? throw new InvalidOperationException(Text("/update/notConfigured"));
        AppUpdateClientAsset? asset;
        lock (_syncRoot)
        {
            asset = _downloaded;
        }

        asset ??= client.PendingRestart
            ?? throw new InvalidOperationException(Text("/update/reasonNothingToApply"));
        client.ApplyUpdateAndRestart(asset, restartArgs);
    }

    private AppUpdateCheckResult Remember(AppUpdateCheckResult result)
    {
        lock (_syncRoot)
        {
            _lastResult = result;
        }

        return result;
    }

    /// <summary>
    /// A short reason for the update panel: the network, TLS, feed format or HTTP status, else the
    /// exception's own message.
    /// </summary>
    private static string Classify(Exception exception)
    {
        for (var current = exception; current is not null; current = current.InnerException)
        {
            switch (current)
            {
                case AuthenticationException:
                    return Text("/update/reasonTls");
                case SocketException:
                    return Text("/update/reasonNetwork");
                case JsonException:
                    return Text("/update/reasonInvalidFeed");
                case HttpRequestException { StatusCode: { } statusCode }:
                    return AppLocalization.Instance.Format("/update/reasonHttpStatus", (int)statusCode);
                case TimeoutException:
                case TaskCanceledException:
                    return Text("/update/reasonTimeout");
            }
        }

        return exception.Message;
    }

    private static string Text(string key)
        => AppLocalization.Instance.Get(key);
}
