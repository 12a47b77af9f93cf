/*
 * Nothing is sent until ActivateAsync has loaded or created the installation identity, started
 * each backend that is configured, and set _isActive. Until then Capture, CaptureException,
 * StartOperation, MarkSessionCleanlyClosed and ShutdownAsync do nothing. Each session is tracked
 * in a JSON record under AppDataPaths. StartSession reads the previous record, reports it if it
 * was not clean, and then writes a new record with CleanExit false; MarkSessionCleanlyClosed
 * rewrites that record with true. A process that ends before that call leaves a false record for
 * the next launch to find.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using PostHog;
using Sentry;

namespace BrivoTor.Services;

/// <summary>
/// Crash reports go to Sentry, usage events to PostHog, each only when configured, and nothing at
/// all before ActivateAsync, which App calls once the legal gate has passed. Activation also checks
/// whether the previous session ended without MarkSessionCleanlyClosed and reports it.
/// </summary>
public sealed class DesktopTelemetry(
    TelemetryConfiguration configuration,
    ITelemetryIdentityStore identityStore,
    ISettingsService settings,
    ILogger<DesktopTelemetry> logger)
    : IDesktopTelemetry
{
    /// <summary>
    /// Event name that StartSession sends to PostHog when the stored record shows the previous
    /// session was not closed cleanly.
    /// </summary>
    internal const string PreviousSessionCrashedEvent = "app.previous_session_crashed";

    /// <summary>
    /// Guards only WriteSessionState, so the startup write and the clean-exit write cannot
    /// interleave on the shared .tmp file.
    /// </summary>
    private readonly object _syncRoot = new();
    /// <summary>
    /// Null until ActivateAsync obtains it; Capture checks it again, so no event is sent without an
    /// installation id.
    /// </summary>
    private TelemetryIdentity? _identity;
    private string _legalRevision = string.Empty;
    /// <summary>
    /// A fresh GUID in "N" format (32 hex digits, no dashes) set by StartSession; it is added to
    /// every event and identifies the record in the session file.
    /// </summary>
    private string _sessionId = string.Empty;
    /// <summary>
    /// Kept in the session record so the next launch can say when an unclean session began.
    /// </summary>
    private DateTimeOffset _sessionStartedAt;
    /// <summary>
    /// The handle returned by SentrySdk.Init; non-null means Sentry started, and CaptureException,
    /// StartOperation and ShutdownAsync use it as their switch.
    /// </summary>
    private IDisposable? _sentry;
    /// <summary>
    /// Created only when an API key is set and the development rule allows it; while null, Capture
    /// sends nothing.
    /// </summary>
    private PostHogClient? _postHog;
    /// <summary>
    /// volatile, so a thread calling Capture sees the flag that the activating thread set, without
    /// taking a lock.
    /// </summary>
    private volatile bool _isActive;

    public bool IsActive => _isActive;

    public async Task ActivateAsync(string legalRevision, CancellationToken cancellationToken = default)
    {
        // A call after activation changes nothing, so the first legal revision and session stay in
        // place.
        if (_isActive)
        {
            return;
        }

        try
        {
            // Cancellation propagates to the caller; any other failure leaves telemetry off.
            _identity = await identityStore.GetOrCreateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Telemetry never stops the app: without an identity it simply stays off.
            logger.LogWarning(exception, "Telemetry identity unavailable; telemetry stays inactive.");
            return;
        }

        // Stored for Capture, which adds it to every event payload.
        _legalRevision = legalRevision;
        // In developer mode each backend stays off unless its setting turns it on.
        if (!string.IsNullOrWhiteSpace(configuration.SentryDsn)
            && (!configuration.IsDevelopment || settings.Get(SettingsKeys.EnableSentryInDevelopment, false)))
        {
            try
            {
                // Global mode makes the scope configured below apply to events from every thread;
                // with SendDefaultPii off, the only user data attached is the installation id.
                _sentry = SentrySdk.Init(options =>
                {
                    options.Dsn = configuration.SentryDsn;
                    options.Environment = configuration.Environment;
                    options.Release = "brivotor@" + AppMetadata.Version;
                    options.TracesSampleRate = configuration.TracesSampleRate;
                    options.IsGlobalModeEnabled = true;
                    options.SendDefaultPii = false;
                });
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new SentryUser { Id = _identity.InstallationId };
                    scope.SetTag("legal_revision", legalRevision);
                    scope.SetTag("device_cohort", _identity.DeviceCohortId);
                    scope.SetTag("architecture", AppMetadata.Architecture);
                });
            }
            catch (Exception exception) when (exception is ArgumentException or UriFormatException)
            {
                // A malformed DSN leaves crash reporting off instead of stopping the app.
                _sentry = null;
                logger.LogWarning(exception, "Sentry could not be started; crash reports stay off.");
            }
        }

        // PostHog follows the same development rule as Sentry, using its own setting.
        if (!string.IsNullOrWhiteSpace(configuration.PostHogApiKey)
            && (!configuration.IsDevelopment || settings.Get(SettingsKeys.EnablePostHogInDevelopment, false)))
        {
            _postHog = new PostHogClient(new PostHogOptions
            {
                ProjectApiKey = configuration.PostHogApiKey,
                HostUrl = configuration.PostHogHost
            });
        }

        // Set before StartSession, because Capture inside it returns early while the flag is
        // false, which would drop the previous-crash event.
        _isActive = true;
        StartSession();
    }

    public void Capture(string eventName, IReadOnlyDictionary<string, object?>? properties = null)
    {
        // Copied to a local so the null check and the later call use the same instance.
        var postHog = _postHog;
        if (!_isActive || postHog is null || _identity is null)
        {
            return;
        }

        // The standard fields go in first, so a caller property with the same key overwrites them;
        // for example, a caller's session_id replaces the current one.
        var payload = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["app_version"] = AppMetadata.Version,
            ["architecture"] = AppMetadata.Architecture,
            ["environment"] = configuration.Environment,
            ["legal_revision"] = _legalRevision,
            ["session_id"] = _sessionId,
            ["device_cohort"] = _identity.DeviceCohortId
        };
        if (properties is not null)
        {
            foreach (var (key, value) in properties)
            {
                payload[key] = value;
            }
        }

        try
        {
            // Failures are logged and swallowed, so an event never throws into the caller.
            postHog.Capture(_identity.InstallationId, eventName, payload);
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Could not capture telemetry event {EventName}.", eventName);
        }
    }

    public void CaptureException(
        Exception exception,
        string operation,
        IReadOnlyDictionary<string, object?>? context = null)
    {
        if (!_isActive || _sentry is null)
        {
            return;
        }

        // The operation becomes a tag; context entries are added as extras on this event's scope
        // only.
        SentrySdk.CaptureException(exception, scope =>
        {
            scope.SetTag("operation", operation);
            if (context is null)
            {
                return;
            }

            foreach (var (key, value) in context)
            {
                scope.SetExtra(key, value);
            }
        });
    }

    public IDisposable StartOperation(string name, string operation, bool isStartup = false, bool sampled = true)
    {
        if (!_isActive || _sentry is null)
        {
            // A shared no-op disposable, so callers can wrap work in a using block whether or not
            // Sentry is on.
            return NoOperation.Instance;
        }

        // An unsampled operation (e.g. one per HTTP request) is never sent as a transaction.
        var transaction = SentrySdk.StartTransaction(new TransactionContext(name, operation, isSampled: sampled ? null : false));
        if (isStartup)
        {
            transaction.SetTag("startup", "true");
        }

        // Disposing the result finishes the transaction, so its duration runs from this call to
        // the end of the caller's using block.
        return new Operation(transaction);
    }

    public void MarkSessionCleanlyClosed()
    {
        if (!_isActive)
        {
            return;
        }

        // Overwrites the startup record with the same id and start time, changing only CleanExit.
        WriteSessionState(cleanExit: true);
    }

    public async Task ShutdownAsync(CancellationToken cancellationToken = default)
    {
        if (!_isActive)
        {
            return;
        }

        // PostHog is flushed first; the token can abandon either flush, and Sentry gets at most
        // two seconds.
        if (_postHog is { } postHog)
        {
            await postHog.FlushAsync().WaitAsync(cancellationToken).ConfigureAwait(false);
        }

        if (_sentry is not null)
        {
            await SentrySdk.FlushAsync(TimeSpan.FromSeconds(2)).WaitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reads what the last session left in session-state.json, reports it when it was not marked
    /// clean, and records this session as running.
    /// </summary>
    private void StartSession()
    {
        // Must be read before the write at the end of this method, which replaces the previous
        // session's record.
        var previous = ReadSessionState();
        _sessionId = Guid.NewGuid().ToString("N");
        _sessionStartedAt = DateTimeOffset.UtcNow;
        // A missing or unreadable file gives null and counts as no crash; only a record with
        // CleanExit false is reported.
        if (previous is { CleanExit: false })
        {
            logger.LogWarning(
                "Previous session {SessionId} (version {Version}, started {StartedAt}) ended without a clean exit.",
                previous.SessionId,
                previous.AppVersion,
                previous.StartedAt);
            Capture(PreviousSessionCrashedEvent, new Dictionary<string, object?>
            {
                ["previous_session_id"] = previous.SessionId,
                ["previous_app_version"] = previous.AppVersion,
                ["previous_started_at"] = previous.StartedAt
            });
            // The same report also goes to Sentry as an error-level message, even when PostHog is
            // off.
            if (_sentry is not null)
            {
                SentrySdk.CaptureMessage("Previous session ended without a clean exit.", scope =>
                {
                    scope.SetExtra("previous_session_id", previous.SessionId);
                    scope.SetExtra("previous_app_version", previous.AppVersion);
                    scope.SetExtra("previous_started_at", previous.StartedAt);
                }, SentryLevel.Error);
            }
        }

        // Written last, so until MarkSessionCleanlyClosed runs, the file says this session is
        // still running.
        WriteSessionState(cleanExit: false);
    }

    private SessionState? ReadSessionState()
    {
        try
        {
            var path = AppDataPaths.SessionStateFile;
            return File.Exists(path)
                ? JsonSerializer.Deserialize<SessionState>(File.ReadAllBytes(path))
                : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // Read failures are only logged; the caller then treats the previous session as clean.
            logger.LogWarning(exception, "Could not read the previous session state.");
            return null;
        }
    }

    private void WriteSessionState(bool cleanExit)
    {
        lock (_syncRoot)
        {
            try
            {
                var path = AppDataPaths.SessionStateFile;
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                // The record is written to a side file and then moved over the target, so the real
                // file is replaced whole rather than left partly written.
                var tempPath = path + ".tmp";
                File.WriteAllBytes(tempPath, JsonSerializer.SerializeToUtf8Bytes(
                    new SessionState(_sessionId, AppMetadata.Version, _sessionStartedAt, cleanExit)));
                File.Move(tempPath, path, overwrite: true);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                logger.LogWarning(exception, "Could not write the session state.");
            }
        }
    }

    /// <summary>
    /// Serialized with default options, so these property names are the JSON keys; renaming them
    /// stops earlier records from being read.
    /// </summary>
    private sealed record SessionState(string SessionId, string AppVersion, DateTimeOffset StartedAt, bool CleanExit);

    /// <summary>
    /// Wraps the transaction so callers get only Dispose, never the Sentry type.
    /// </summary>
    private sealed class Operation(ITransactionTracer transaction) : IDisposable
    {
        public void Dispose() => transaction.Finish();
    }

    private sealed class NoOperation : IDisposable
    {
        /// <summary>
        /// One instance serves every inactive call, because Dispose holds no state.
        /// </summary>
        public static NoOperation Instance { get; } = new();

        public void Dispose()
        {
        }
    }
}
