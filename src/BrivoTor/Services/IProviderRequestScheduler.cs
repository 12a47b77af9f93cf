/*
 * Contract for sending HTTP requests under a named provider, given a client and a request factory,
 * and for resetting a provider's cooldown. Rate limits are classed as Unknown, Primary or
 * Secondary.
 */
using BrivoTor.Models;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace BrivoTor.Services;

public enum ProviderRateLimitKind
{
    Unknown,
    Primary,
    Secondary
}

public interface IProviderRequestScheduler
{
    Task<HttpResponseMessage> SendAsync(
        string provider,
        HttpClient httpClient,
        Func<HttpRequestMessage> requestFactory,
        CancellationToken cancellationToken = default);

    void ResetCooldown(string provider);
}
