// Stand-in for the PostHog .NET client (not served by the package feed). It has only the members
// BrivoTor uses, accepts events and flushes, and sends nothing anywhere.
namespace PostHog;

public sealed class PostHogOptions
{
    public string? ProjectApiKey { get; set; }
    public Uri? HostUrl { get; set; }
}

public sealed class PostHogClient
{
    public PostHogClient(PostHogOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
    }

    /// <summary>
    /// Accepts an event and drops it: this stand-in sends nothing.
    /// </summary>
    public void Capture(string distinctId, string eventName, IReadOnlyDictionary<string, object?>? properties = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(distinctId);
        ArgumentException.ThrowIfNullOrWhiteSpace(eventName);
    }

    public Task FlushAsync() => Task.CompletedTask;
}
