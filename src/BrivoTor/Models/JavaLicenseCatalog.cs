/*
 * Maps a distribution and version to the license record shown for an installation: a name, a link,
 * a summary and a flag telling callers whether the terms need the user's attention. Only the
 * OracleGraalVm case looks at the version; every other case is fixed per distribution, and unknown
 * distributions get a generic fallback. JavaInstallation reads RequiresAttention for its license
 * warning and Summary for its notice.
 */
namespace BrivoTor.Models;

/// <summary>
/// Distribution-level license disclosures and Oracle's GFTC/OTN terms for catalog-exposed GraalVM builds.
/// </summary>
public static class JavaLicenseCatalog
{
    private static readonly Uri GplWithClasspathException = new("https://openjdk.org/legal/");

    /// <summary>
    /// A new record is built on each call, and every fixed case sets RequiresAttention to false.
    /// </summary>
    public static JavaLicense Get(JavaDistribution distribution, JavaVersion version) => distribution switch
    {
        JavaDistribution.GraalVmCommunity => new("GPL-2.0 with Classpath Exception", new("https://www.oracle.com/downloads/licenses/gftc-license-v1.0.html"), "GraalVM Community uses Oracle's GFTC; production use requires GraalVM EE or Oracle Java SE Subscription.", false),
        JavaDistribution.OracleGraalVm => GetOracleGraalVm(version),
        JavaDistribution.OracleOpenJdk => new("GPL-2.0 with Classpath Exception", GplWithClasspathException, "Free per-release Oracle JDK; production use is not a no-fee Oracle JDK or GraalVM commercial entitlement.", false),
        JavaDistribution.Temurin => new("GPL-2.0 with Classpath Exception", GplWithClasspathException, "Free per-release Adoptium/Eclipse Temurin build.", false),
        JavaDistribution.Corretto => new("GPL-2.0 with Classpath Exception", GplWithClasspathException, "Free OpenJDK package. AWS notices also include third-party components listed in corretto-notices.txt.", false),
        JavaDistribution.Zulu => new("GPL-2.0 with Classpath Exception", new("https://www.azul.com/products/azul-support-roadmap/"), "Free Azul OpenJDK build; production support is Azul's separate commercial subscription.", false),
        JavaDistribution.JetBrainsRuntime => new("GPL-2.0 with Classpath Exception", new("https://www.jetbrains.com/legal/docs/terms/jb-sdk/"), "Free JetBrains JBR build; server-side or commercial use requires JetBrains' recurring fee.", false),
        _ => new("Refer to the distributor licence files", GplWithClasspathException, "License terms depend on the distributor.", false)
    };

    /// <summary>
    /// Only major 17 builds at or above 17.0.13 get the developer-only terms with RequiresAttention
    /// true, and every major 17 build is marked RequiresRelicense. Example: 17.0.12 returns the
    /// no-fee terms with RequiresRelicense true, 17.0.13+5 returns the developer-only terms, and
    /// 21.0.5 returns the no-fee terms with both flags false.
    /// </summary>
    private static JavaLicense GetOracleGraalVm(JavaVersion version)
    {
        bool requiresRelicense = version.Major == 17 && version.CompareTo(new(17, 0, 13, 0, 0)) >= 0;
        return !requiresRelicense
            ? new JavaLicense("Oracle No-Fee Terms & Conditions", new("https://www.oracle.com/downloads/licenses/no-fee-license.html"), version.Major == 17 ? "Replaces GFTC beginning with GraalVM EE 17.0.13/Java SE 17.0.13 and requires attention because eligibility was amended effective April 16, 2026." : "Permits a qualified organisation or individual to self-determine commercial use; include attribution, the license copy, and any Notices text.", RequiresAttention: false, RequiresRelicense: version.Major == 17)
            : new JavaLicense("OTN Developer License + GFTC", new("https://www.oracle.com/downloads/licenses/graal-free-license.html"), "ONLY FOR DEVELOPING, TESTING, PROTOTYPING, DEMONSTRATING BY A SINGLE INDIVIDUAL; License Managed Use counts do not apply.", RequiresAttention: true, RequiresRelicense: true);
    }

    /// <summary>
    /// True only for majors 17, 21 and 25, whatever the minor, security or build values.
    /// </summary>
    public static bool IsOracleGraalVmOffered(int major) => major is 17 or 21 or 25;
}
