using System.Net.Http;
using Velopack.Sources;

namespace BrivoTor.Services;

/// <summary>
/// Velopack's HTTP downloader with ApiDiagnosticsHttpMessageHandler in front of its handler, so every
/// feed and package request of the update manager appears in the update diagnostics.
/// </summary>
internal sealed class DiagnosticsFileDownloader(IAppUpdateDiagnostics diagnostics) : HttpClientFileDownloader
{
    protected override HttpClient CreateHttpClient(IDictionary<string, string>? headers, double timeout)
    {
        // Built as the base class builds its client (user agent, headers, timeout in minutes),
        // with the diagnostics handler wrapping the handler the base would use.
        var handler = new ApiDiagnosticsHttpMessageHandler(diagnostics)
        {
            InnerHandler = CreateHttpClientHandler()
        };
        var client = new HttpClient(handler, disposeHandler: true);
        client.DefaultRequestHeaders.UserAgent.Add(UserAgent);
        foreach (var header in headers ?? new Dictionary<string, string>())
        {
            client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
        }

        client.Timeout = TimeSpan.FromMinutes(timeout);
        return client;
    }
}
