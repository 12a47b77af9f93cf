using BrivoTor.Models;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security;
using System.Text.Json;

namespace BrivoTor.Services;

public enum JavaUpdateProvider
{
    Foojay,
    Sdkman,
    GitHub
}

public enum JavaUpdateFailureKind
{
    Unknown,
    /// <summary>
    /// Primary and secondary rate limits are kept apart because they recover in different ways.
    /// </summary>
    RateLimitedPrimary,
    RateLimitedSecondary,
    AuthenticationFailed,
    PermissionDenied,
    SecureStorageUnavailable,
    Network,
    InvalidResponse
}

public interface IJavaUpdateLookupService
{
    /// <summary>
    /// Looks up updates for several installations in one batch and reports per-item progress.
    /// </summary>
    Task<JavaUpdateLookupBatchResult> LookupAsync(
        IReadOnlyList<JavaInstallation> installations,
        IProgress<JavaUpdateLookupProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
