/*
 * Holds the maximum number of concurrent requests for each of the three providers.
 */
namespace BrivoTor.Services;

internal readonly record struct ProviderConcurrencyLimits(int Foojay, int GitHub, int Sdkman);
