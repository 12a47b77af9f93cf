namespace BrivoTor.Models;

/// <summary>
/// Describes one environment reference to analyze.
/// </summary>
public sealed record EnvironmentReference(
    EnvironmentScope Scope,
    string Variable,
    string Value,
    bool IsPathEntry);
