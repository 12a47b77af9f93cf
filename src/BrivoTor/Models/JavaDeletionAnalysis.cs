using System.Collections.Generic;

namespace BrivoTor.Models;

/// <summary>
/// Describes the outcome of a Java deletion analysis.
/// </summary>
public sealed record JavaDeletionAnalysis(
    string JavaHome,
    IReadOnlyList<EnvironmentReference> EnvironmentReferences);
