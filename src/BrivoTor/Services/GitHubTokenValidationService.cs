/*
 * Checks whether a GitHub token works by calling GET /user and maps the outcome to a
 * GitHubTokenValidationStatus. ValidateAsync reads the stored token and turns a store failure into
 * SecureStorageUnavailable. ValidateTokenAsync checks a token it is given, clearing the GitHub
 * cooldown first. Both end in CheckTokenAsync, which classifies the HTTP status, a rate-limit
 * exception from the scheduler, or a network, parse or timeout failure.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace BrivoTor.Services;

public enum GitHubTokenValidationStatus
{
    Missing,
    Valid,
    RateLimited,
    Invalid,
    Forbidden,
    Failed,
    SecureStorageUnavailable
}

internal enum GitHubApiFailureKind
{
    RateLimited,
    AuthenticationFailed,
    Forbidden,
    Network,
    InvalidResponse
}

public interface IGitHubTokenValidationService
{
    Task<GitHubTokenValidationResult> ValidateAsync(CancellationToken cancellationToken = default);

    Task<GitHubTokenValidationResult> ValidateTokenAsync(
        string token,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Tests a token with GET /user on the GitHub API, sent through the scheduler's GitHub slot so the
/// check shares the GitHub quota and cooldown with the release lookups; only a new token's check
/// clears that cooldown first.
/// </summary>
public sealed class GitHubTokenValidationService(
    HttpClient httpClient,
    IGitHubTokenStore tokenStore,
    IProviderRequestScheduler scheduler)
    : IGitHubTokenValidationService
{
    private const string UserEndpoint = "https://api.github.com/user";

    public async Task<GitHubTokenValidationResult> ValidateAsync(CancellationToken cancellationToken = default)
    {
        string? token;
        // Only GitHubTokenStoreException is caught here; any other exception from the store
        // propagates to the caller.
        try
        {
            token = tokenStore.GetToken();
        }
        catch (GitHubTokenStoreException)
        {
            return new GitHubTokenValidationResult(GitHubTokenValidationStatus.SecureStorageUnavailable);
        }

        // A null token becomes empty, so CheckTokenAsync reports Missing without sending any
        // request.
        return await CheckTokenAsync(token ?? string.Empty, cancellationToken).ConfigureAwait(false);
    }

    public Task<GitHubTokenValidationResult> ValidateTokenAsync(
        string token,
        CancellationToken cancellationToken = default)
    {
        // A new token is not held back by the GitHub cooldown that requests without it left behind.
        scheduler.ResetCooldown(ProviderRequestScheduler.GitHubProvider);
        // The cooldown is reset before the blank check, so it is cleared even when the token given
        // turns out to be empty.
        return CheckTokenAsync(token, cancellationToken);
    }

    private async Task<GitHubTokenValidationResult> CheckTokenAsync(string token, CancellationToken cancellationToken)
    {
        // Whitespace-only tokens count as missing; any other token is trimmed before it goes into
        // the Authorization header.
        if (string.IsNullOrWhiteSpace(token))
        {
            return new GitHubTokenValidationResult(GitHubTokenValidationStatus.Missing);
        }

        try
        {
            // The response is disposed when the method returns, after any body has been read.
            using var response = await scheduler.SendAsync(
                    ProviderRequestScheduler.GitHubProvider,
                    httpClient,
                    () => CreateRequest(token.Trim()),
                    cancellationToken)
                .ConfigureAwait(false);
            // The cases are tried in order, so a 403 first meets the rate-limit case and reaches
            // Forbidden only when IsRateLimited is false.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    // The body must be the user object; anything else is not a usable answer.
                    var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    // A malformed body makes Parse throw JsonException, which the catch filter
                    // below turns into Failed.
                    using (var document = JsonDocument.Parse(body))
                    {
                        // A body that is an array or scalar, such as [] or null, yields Failed
                        // even with status 200.
                        return document.RootElement.ValueKind == JsonValueKind.Object
                            ? new GitHubTokenValidationResult(GitHubTokenValidationStatus.Valid)
                            : new GitHubTokenValidationResult(GitHubTokenValidationStatus.Failed);
                    }
                // 401 means GitHub rejected the credential itself.
                case HttpStatusCode.Unauthorized:
                    return new GitHubTokenValidationResult(GitHubTokenValidationStatus.Invalid);
                // A 429, or a 403 that IsRateLimited recognises, counts as the token being
                // accepted. Retry-After is passed on only when it is given as a delay; a
                // Retry-After given as a date yields null.
                case HttpStatusCode.TooManyRequests:
                case HttpStatusCode.Forbidden when IsRateLimited(response):
                    return new GitHubTokenValidationResult(
                        GitHubTokenValidationStatus.RateLimited,
                        TokenWasAccepted: true,
                        RetryAfter: response.Headers.RetryAfter?.Delta);
                // Any other 403 is a permission refusal, not a quota.
                case HttpStatusCode.Forbidden:
                    return new GitHubTokenValidationResult(GitHubTokenValidationStatus.Forbidden);
                // Every other status, for example a 5xx, is reported as Failed.
                default:
                    return new GitHubTokenValidationResult(GitHubTokenValidationStatus.Failed);
            }
        }
        catch (ProviderRateLimitException exception)
        {
            // Only an exhausted primary quota proves GitHub authenticated the token; a cooldown
            // left by an earlier request never sent this one.
            return new GitHubTokenValidationResult(
                GitHubTokenValidationStatus.RateLimited,
                TokenWasAccepted: exception.Kind == ProviderRateLimitKind.Primary,
                RetryAfter: exception.RetryAfter);
        }
        catch (Exception exception) when (
            exception is HttpRequestException or JsonException or IOException
            || (exception is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // A timeout arrives as OperationCanceledException while the caller's token is not
            // cancelled, and counts as Failed. A cancellation the caller asked for is not caught
            // and propagates.
            return new GitHubTokenValidationResult(GitHubTokenValidationStatus.Failed);
        }
    }

    /// <summary>
    /// Builds the GET /user request with Bearer authentication, the GitHub JSON media type and a
    /// BrivoTor user agent that carries the app version.
    /// </summary>
    private static HttpRequestMessage CreateRequest(string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, UserEndpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.github+json"));
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("BrivoTor", AppMetadata.Version));
        return request;
    }

    /// <summary>
    /// A response counts as rate limited when it has a Retry-After header or an
    /// X-RateLimit-Remaining value equal to "0". For example, Remaining: 0 qualifies, while
    /// Remaining: 12 without Retry-After does not.
    /// </summary>
    private static bool IsRateLimited(HttpResponseMessage response)
        => response.Headers.RetryAfter is not null
            || (response.Headers.TryGetValues("X-RateLimit-Remaining", out var values)
                && values.Contains("0"));
}
