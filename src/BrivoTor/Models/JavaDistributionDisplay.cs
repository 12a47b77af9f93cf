using System.Text.RegularExpressions;

namespace BrivoTor.Models;

/// <summary>
/// Formats trusted runtime distribution identifiers for presentation.
/// </summary>
public static class JavaDistributionDisplay
{
    /// <summary>
    /// Gets the readable name for a trusted runtime distribution.
    /// </summary>
    public static string GetName(JavaDistribution distribution)
    {
        // The listed names need spellings the capital-letter split can't produce; for example,
        // OracleOpenJdk would become "Oracle Open Jdk".
        return distribution switch
        {
            JavaDistribution.OracleOpenJdk => "Oracle OpenJDK",
            JavaDistribution.OracleGraalVm => "Oracle GraalVM",
            JavaDistribution.GraalVmCommunity => "GraalVM Community Edition",
            _ => Regex.Replace(distribution.ToString(), "(?<!^)([A-Z])", " $1")
        };
    }
}
