/*
 * Builds display text for a Java version, giving JetBrains Runtime builds their own form.
 */
namespace BrivoTor.Models;

public static class JavaVersionDisplay
{
    public static string Format(JavaDistribution distribution, JavaVersion version)
    {
        // Other distributions, and builds numbered zero or below, use the version's ToString.
        if (distribution != JavaDistribution.JetBrainsRuntime || version.Build <= 0)
            return version.ToString();

        string value = $"{version.Major}.{version.Minor}.{version.Security}+{version.Build}";
        // Patch is dropped and the revision is appended only when positive, so build 1087 with
        // revision 7 gives 17.0.9+1087.7.
        string revision = version.BuildRevision > 0
            ? $".{version.BuildRevision}"
            : string.Empty;
        return value + revision;
    }
}
