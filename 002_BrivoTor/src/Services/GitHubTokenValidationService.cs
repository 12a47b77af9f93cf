using System.Net.Http.Headers;

namespace BrivoTor.Services;

public enum GitHubTokenValidationStatus
{
    Missing,
    Valid,
    RateLimited,
    Invalid,
    Forbidden,
    Failed,
    /// <summary>
    /// Separate from Invalid: the token could not be read from secure storage, so nothing was sent
    /// to the server.
    /// </summary>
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

    /// <summary>
    /// Checks the given token without storing it, so it can be tested before saving.
    /// </summary>
    Task<GitHubTokenValidationResult> ValidateTokenAsync(
        string token,
        CancellationToken cancellationToken = default);
}
