/*
 * Contract for telemetry: activation tied to a legal revision, event and exception capture with
 * optional properties, disposable timed operations that can be flagged as startup or unsampled, a
 * clean-close marker and an asynchronous shutdown.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using PostHog;
using Sentry;

namespace BrivoTor.Services;

public interface IDesktopTelemetry
{
    bool IsActive { get; }

    Task ActivateAsync(string legalRevision, CancellationToken cancellationToken = default);

    void Capture(
        string eventName,
        IReadOnlyDictionary<string, object?>? properties = null);

    void CaptureException(
        Exception exception,
        string operation,
        IReadOnlyDictionary<string, object?>? context = null);

    IDisposable StartOperation(string name, string operation, bool isStartup = false, bool sampled = true);

    void MarkSessionCleanlyClosed();

    Task ShutdownAsync(CancellationToken cancellationToken = default);
}
