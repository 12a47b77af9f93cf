/*
 * Wraps each outgoing HTTP request in a diagnostics operation that records the URI and method,
 * then finishes it with the response status, "Canceled", or the exception, always rethrowing.
 */
using System.Net.Http;

namespace BrivoTor.Services;

public sealed class ApiDiagnosticsHttpMessageHandler(IAppUpdateDiagnostics diagnostics) : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var operation = diagnostics.Begin(
            AppUpdateDiagnosticOperationNames.UpdateApiRequest,
            request.RequestUri?.ToString() ?? "(none)",
            request.Method.Method);

        try
        {
            var response = await base.SendAsync(request, cancellationToken);
            // Error statuses such as 404 still count as completions, recorded as e.g. "404 Not
            // Found", because no exception is raised here.
            operation.Complete($"{(int)response.StatusCode} {response.ReasonPhrase}");
            return response;
        }
        catch (OperationCanceledException)
        {
            // This catch comes before the general one, so a cancellation is recorded as a
            // completion rather than a failure.
            operation.Complete("Canceled");
            throw;
        }
        catch (Exception exception)
        {
            operation.Fail(exception);
            throw;
        }
    }
}
