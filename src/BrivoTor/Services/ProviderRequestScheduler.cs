/*
 * Sends HTTP requests for three named providers through a per-provider concurrency gate and a
 * shared cooldown deadline. It retries once after a transient status or after a rate limit whose
 * wait is short. SendAsync checks the cooldown, takes a semaphore slot and sends. It releases the
 * slot before choosing to retry, return the response or throw ProviderRateLimitException.
 * Rate-limit responses set the cooldown, so later callers for that provider fail fast in
 * ThrowIfOnCooldown until it passes. When a token store is supplied, a GitHub token change clears
 * the GitHub cooldown.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

public sealed class ProviderRequestScheduler : IProviderRequestScheduler
{
    internal const string FoojayProvider = "foojay";
    internal const string GitHubProvider = "github";
    internal const string SdkmanProvider = "sdkman";

    /// <summary>
    /// This allows one first try plus at most one retry. The second attempt always returns or
    /// throws.
    /// </summary>
    private const int MaxAttempts = 2;
    /// <summary>
    /// A rate-limit wait longer than this is not slept through. It is thrown to the caller instead.
    /// </summary>
    private static readonly TimeSpan MaxAutomaticRetryDelay = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Used when a rate-limited response has no usable Retry-After header or, for GitHub, no future
    /// reset time.
    /// </summary>
    private static readonly TimeSpan FallbackRateLimitDelay = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan TransientRetryDelay = TimeSpan.FromMilliseconds(250);

    private readonly Dictionary<string, ProviderState> _states;
    private readonly Func<DateTimeOffset> _utcNow;
    private readonly ILogger<ProviderRequestScheduler>? _logger;
    private readonly IDesktopTelemetry? _telemetry;

    /// <summary>
    /// By default, Foojay allows up to 5 concurrent requests, GitHub 1 and Sdkman 3.
    /// </summary>
    public ProviderRequestScheduler()
        : this(new ProviderConcurrencyLimits(Foojay: 5, GitHub: 1, Sdkman: 3))
    {
    }

    /// <summary>
    /// Because of this subscription, replacing the GitHub token lifts a GitHub cooldown at once
    /// instead of waiting it out.
    /// </summary>
    public ProviderRequestScheduler(IGitHubTokenStore githubTokenStore)
        : this()
    {
        ArgumentNullException.ThrowIfNull(githubTokenStore);
        githubTokenStore.TokenChanged += GitHubTokenStore_TokenChanged;
    }

    public ProviderRequestScheduler(
        IGitHubTokenStore githubTokenStore,
        ILogger<ProviderRequestScheduler>? logger,
        IDesktopTelemetry? telemetry)
        : this(githubTokenStore)
    {
        _logger = logger;
        _telemetry = telemetry;
    }

    /// <summary>
    /// Each limit becomes the initial and maximum count of that provider's semaphore. When utcNow
    /// is given, it replaces the system clock in all cooldown and reset arithmetic.
    /// </summary>
    internal ProviderRequestScheduler(
        ProviderConcurrencyLimits limits,
        Func<DateTimeOffset>? utcNow = null)
    {
        if (limits.Foojay < 1 || limits.GitHub < 1 || limits.Sdkman < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(limits), "Provider limits must be at least one.");
        }

        _utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
        // Lookup ignores case, so "GitHub" and "github" share one state.
        _states = new Dictionary<string, ProviderState>(StringComparer.OrdinalIgnoreCase)
        {
            [FoojayProvider] = new ProviderState(limits.Foojay),
            [GitHubProvider] = new ProviderState(limits.GitHub),
            [SdkmanProvider] = new ProviderState(limits.Sdkman)
        };
    }

    public async Task<HttpResponseMessage> SendAsync(
        string provider,
        HttpClient httpClient,
        Func<HttpRequestMessage> requestFactory,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(provider);
        ArgumentNullException.ThrowIfNull(httpClient);
        ArgumentNullException.ThrowIfNull(requestFactory);
        if (!_states.TryGetValue(provider, out var state))
        {
            throw new ArgumentException($"Unknown provider '{provider}'.", nameof(provider));
        }

        for (var attempt = 0; attempt < MaxAttempts; attempt++)
        {
            var stopwatch = Stopwatch.StartNew();
            // The span is disposed at the end of each loop pass, so a retried request gets its own
            // span.
            using var span = _telemetry?.StartOperation($"http.{provider}", "http.client", sampled: false);
            // The first check fails fast, without queuing for a slot.
            ThrowIfOnCooldown(provider, state, cancellationToken);
            await state.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            HttpRequestMessage? request = null;
            HttpResponseMessage? response = null;
            try
            {
                // This is checked again after the wait, because another request may have set a
                // cooldown while this one was queued.
                ThrowIfOnCooldown(provider, state, cancellationToken);
                request = requestFactory();
                // Only the headers are awaited. The returned response and its body stream belong
                // to the caller, who must dispose them.
                response = await httpClient.SendAsync(
                        request,
                        HttpCompletionOption.ResponseHeadersRead,
                        cancellationToken)
                    .ConfigureAwait(false);
                _logger?.LogInformation(
                        new EventId(2001, "http.completed"),
                        "Provider request completed. provider={Provider} statusCode={StatusCode} attempt={Attempt} elapsedMS={ElapsedMs}",
                        provider,
                        (int)response.StatusCode,
                        attempt + 1,
                        stopwatch.ElapsedMilliseconds);
                _telemetry?.Capture(
                    "http.completed",
                    new Dictionary<string, object?>
                    {
                        ["provider"] = provider,
                        ["status_code"] = (int)response.StatusCode,
                        ["attempt"] = attempt + 1,
                        ["duration_ms"] = stopwatch.ElapsedMilliseconds
                    });
            }
            finally
            {
                // The slot is released before any retry delay, so waiting out a rate limit or
                // transient status never holds the semaphore. An exception from the send
                // propagates from here without a retry.
                request?.Dispose();
                state.Gate.Release();
            }

            // For example, a 429 with a Retry-After of 3 seconds sets a cooldown 3 seconds ahead
            // and, on the first attempt, sleeps and retries. A Retry-After of 30 seconds throws at
            // once with a 30-second delay.
            if (IsRateLimited(provider, response))
            {
                var delay = GetRateLimitDelay(provider, response);
                SetCooldown(state, delay);
                if (attempt == 0 && delay <= MaxAutomaticRetryDelay)
                {
                    response.Dispose();
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                var kind = GetRateLimitKind(provider, response);
                response.Dispose();
                throw new ProviderRateLimitException(provider, delay, kind);
            }

            // A transient status is retried once, after 250 ms. On the second attempt the response
            // is returned as it is.
            if (IsTransient(response.StatusCode) && attempt == 0)
            {
                response.Dispose();
                await Task.Delay(TransientRetryDelay, cancellationToken).ConfigureAwait(false);
                continue;
            }

            return response;
        }

        // Reached only if the loop ends without returning or throwing, which the branches above do
        // not allow.
        throw new InvalidOperationException("Provider request retry engine ended unexpectedly.");
    }

    public void ResetCooldown(string provider)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(provider);
        if (!_states.TryGetValue(provider, out var state))
        {
            throw new ArgumentException($"Unknown provider '{provider}'.", nameof(provider));
        }

        // Clearing under the lock keeps this in step with ThrowIfOnCooldown and SetCooldown, which
        // use the same field under the same lock.
        lock (state.SyncRoot)
        {
            state.CooldownUntil = null;
        }
    }

    private void GitHubTokenStore_TokenChanged(object? sender, EventArgs e)
        => ResetCooldown(GitHubProvider);

    private void ThrowIfOnCooldown(
        string provider,
        ProviderState state,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        TimeSpan remaining;
        lock (state.SyncRoot)
        {
            // A deadline already passed gives a negative remaining time, which is treated as no
            // cooldown. The stale value is left in place.
            remaining = state.CooldownUntil is { } until
                ? until - _utcNow()
                : TimeSpan.Zero;
        }

        if (remaining > TimeSpan.Zero)
        {
            // The kind is Unknown because only the deadline is stored, not the reason it was set.
            throw new ProviderRateLimitException(provider, remaining, ProviderRateLimitKind.Unknown);
        }
    }

    private void SetCooldown(ProviderState state, TimeSpan delay)
    {
        // A zero delay, such as a past Retry-After date, leaves any existing cooldown untouched.
        if (delay <= TimeSpan.Zero)
        {
            return;
        }

        var until = _utcNow() + delay;
        lock (state.SyncRoot)
        {
            // The later deadline is kept, so a 10-second cooldown set while a 60-second one is
            // active does not shorten it.
            if (state.CooldownUntil is { } current && current >= until)
            {
                return;
            }

            state.CooldownUntil = until;
        }
    }

    private TimeSpan GetRateLimitDelay(string provider, HttpResponseMessage response)
    {
        // The order of precedence is Retry-After seconds, then the Retry-After date, then GitHub's
        // X-RateLimit-Reset, then the one-minute fallback.
        if (response.Headers.RetryAfter?.Delta is { } delta && delta >= TimeSpan.Zero)
        {
            return delta;
        }

        if (response.Headers.RetryAfter?.Date is { } retryDate)
        {
            // A date already passed yields zero, which SetCooldown ignores and which is within the
            // automatic retry limit.
            var retryDelay = retryDate - _utcNow();
            return retryDelay >= TimeSpan.Zero ? retryDelay : TimeSpan.Zero;
        }

        if (string.Equals(provider, GitHubProvider, StringComparison.OrdinalIgnoreCase)
            && response.Headers.TryGetValues("X-RateLimit-Reset", out var resetValues)
            && long.TryParse(resetValues.FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var resetSeconds))
        {
            // The header holds Unix epoch seconds. With reset 1060 and a clock of 1000 the delay
            // is 60 seconds. A reset time already passed falls through to the fallback.
            var resetAt = DateTimeOffset.FromUnixTimeSeconds(resetSeconds);
            var resetDelay = resetAt - _utcNow();
            if (resetDelay >= TimeSpan.Zero)
            {
                return resetDelay;
            }
        }

        return FallbackRateLimitDelay;
    }

    private static bool IsRateLimited(string provider, HttpResponseMessage response)
    {
        // A response counts as rate limited if it is a 429, any 403 that carries Retry-After, or a
        // GitHub 403 whose X-RateLimit-Remaining is "0".
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
        {
            return true;
        }

        if (response.StatusCode == HttpStatusCode.Forbidden
            && response.Headers.RetryAfter is not null)
        {
            return true;
        }

        return string.Equals(provider, GitHubProvider, StringComparison.OrdinalIgnoreCase)
            && response.StatusCode == HttpStatusCode.Forbidden
            && response.Headers.TryGetValues("X-RateLimit-Remaining", out var values)
            && values.Any(value => string.Equals(value, "0", StringComparison.Ordinal));
    }

    private static ProviderRateLimitKind GetRateLimitKind(
        string provider,
        HttpResponseMessage response)
    {
        // Primary depends only on a GitHub X-RateLimit-Remaining of "0", not on the status code.
        if (string.Equals(provider, GitHubProvider, StringComparison.OrdinalIgnoreCase)
            && response.Headers.TryGetValues("X-RateLimit-Remaining", out var values)
            && values.Any(value => string.Equals(value, "0", StringComparison.Ordinal)))
        {
            return ProviderRateLimitKind.Primary;
        }

        // Otherwise, a Retry-After header or a 429 marks the limit as Secondary.
        return response.Headers.RetryAfter is not null
               || response.StatusCode == HttpStatusCode.TooManyRequests
            ? ProviderRateLimitKind.Secondary
            : ProviderRateLimitKind.Unknown;
    }

    private static bool IsTransient(HttpStatusCode statusCode)
    {
        // Only 408, 500, 502, 503 and 504 count as transient. Any other status is returned on the
        // first attempt.
        return statusCode is HttpStatusCode.RequestTimeout
            or HttpStatusCode.InternalServerError
            or HttpStatusCode.BadGateway
            or HttpStatusCode.ServiceUnavailable
            or HttpStatusCode.GatewayTimeout;
    }

    /// <summary>
    /// State shared by every concurrent SendAsync call for one provider. Gate bounds how many sends
    /// run at once, and SyncRoot guards CooldownUntil.
    /// </summary>
    private sealed class ProviderState
    {
        public ProviderState(int limit)
        {
            Gate = new SemaphoreSlim(limit, limit);
        }

        public SemaphoreSlim Gate { get; }

        public object SyncRoot { get; } = new();

        /// <summary>
        /// Null means no cooldown. It is read and written only under SyncRoot.
        /// </summary>
        public DateTimeOffset? CooldownUntil { get; set; }
    }
}
