using System.Globalization;
using System.Text.Json;

namespace BrivoTor.Services;

/// <summary>
/// Where crash reports and usage events may go. Read once at startup from an optional
/// telemetry-config.json beside the app, then from BRIVOTOR_* environment variables, which win. An
/// empty Sentry DSN or PostHog key leaves that backend off; nothing here is ever sent by itself.
/// </summary>
public sealed class TelemetryConfiguration
{
    public const string FileName = "telemetry-config.json";

    public string? SentryDsn { get; init; }

    public string? PostHogApiKey { get; init; }

    public Uri? PostHogHost { get; init; }

    public string Environment { get; init; } = "production";

    public double TracesSampleRate { get; init; } = 0.1;

    /// <summary>
    /// Set when the app was started with the developer argument; both backends then stay off
    /// unless their EnableXInDevelopment setting is on.
    /// </summary>
    public bool IsDevelopment { get; init; }

    public static TelemetryConfiguration Load()
    {
        var file = ReadFile(Path.Combine(AppContext.BaseDirectory, FileName));
        // Developer mode is read from the raw process arguments, as App does.
        var isDevelopment = Array.Exists(
            System.Environment.GetCommandLineArgs(),
            argument => string.Equals(argument, AppMetadata.StartDeveloperModeArgument, StringComparison.OrdinalIgnoreCase));
        var host = Variable("BRIVOTOR_POSTHOG_HOST");
        var sampleRate = Variable("BRIVOTOR_SENTRY_TRACES_SAMPLE_RATE");
        return new TelemetryConfiguration
        {
            SentryDsn = Variable("BRIVOTOR_SENTRY_DSN") ?? file?.SentryDsn,
            PostHogApiKey = Variable("BRIVOTOR_POSTHOG_API_KEY") ?? file?.PostHogApiKey,
            PostHogHost = Uri.TryCreate(host, UriKind.Absolute, out var hostUri) ? hostUri : file?.PostHogHost,
            Environment = Variable("BRIVOTOR_TELEMETRY_ENVIRONMENT")
                ?? (isDevelopment ? "development" : file?.Environment ?? "production"),
            TracesSampleRate = double.TryParse(sampleRate, NumberStyles.Float, CultureInfo.InvariantCulture, out var rate)
                ? Math.Clamp(rate, 0, 1)
                : file?.TracesSampleRate ?? 0.1,
            IsDevelopment = isDevelopment
        };
    }

    private static TelemetryConfiguration? ReadFile(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<TelemetryConfiguration>(
                File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // An unreadable file leaves telemetry unconfigured rather than stopping the app.
            return null;
        }
    }

    private static string? Variable(string name)
    {
        var value = System.Environment.GetEnvironmentVariable(name);
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
