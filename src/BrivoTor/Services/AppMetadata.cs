using System.Reflection;
using System.Runtime.InteropServices;

using BrivoTor.Models;

using Windows.ApplicationModel;

namespace BrivoTor.Services;

// Centralizes application metadata reused by settings surfaces.
public static class AppMetadata
{
    #region Constants

    public const string WebsiteUrl = "https://app.example" ;
    public const string ReleaseNotesUrl = "https://app.example/changelog/" ;
    public const string PrivacyPolicyUrl = "https://app.example/privacy";
    public const string FeedbackEmailAddress = "feedback@app.example" ;
    // Root of the support API; ends with "/" so endpoint names are appended directly.
    public const string ApiEndpoint = "https://api.app.example/" ;
    // Start argument that turns on developer mode (read by App, compared case-insensitively).
    public const string StartDeveloperModeArgument = "--developer-mode";

    #endregion

    #region Properties

    // Velopack feed URL for this process's architecture.
    public static string UpdateFeedUrl
    {
        get { return "https://updates.app.example/" + RuntimeIdentifier + "/" ; }
    }

    // Builds the in-app release-notes URL for a semantic version.
    // Empty/null versions return the latest release-notes overview, so callers
    // outside of the update flow still get a sensible destination.
    public static string GetReleaseNotesUrl(
        string? version
    )
    {
        if ( string.IsNullOrWhiteSpace( version ) )
        {
            return ReleaseNotesUrl ;
        }

        // Only one leading v or V is stripped, so "v1.2.0" gives ".../changelog/1.2.0" and "1.2.0"
        // is unchanged.
        var normalized = System.Text.RegularExpressions.Regex
           .Replace( version, @"^[vV]", "" ) ;

        return ReleaseNotesUrl + normalized ;
    }

    // Builds a runtime legal-document URL including its canonical acceptance revision.
    public static Uri GetLegalDocumentUri
    (
        LegalDocumentKind kind,
        string documentRevision
    )
    {
        ArgumentException.ThrowIfNullOrWhiteSpace( documentRevision ) ;

        // Enum.IsDefined rejects casted integers outside the enum. Without it, an undefined value
        // would fall through to the privacy slug.
        if ( !Enum.IsDefined( kind ) )
        {
            throw new ArgumentOutOfRangeException( nameof( kind ) ) ;
        }

        var documentSlug = kind == LegalDocumentKind.License
            ? "terms-of-use"
            : "privacy" ;

        // The revision is escaped so a slash or space stays in one path segment. For example,
        // revision "2024 a" becomes ".../terms-of-use/2024%20a/".
        return new Uri( WebsiteUrl + "/" + documentSlug + "/" + Uri
           .EscapeDataString( documentRevision ) + "/" ) ;
    }

    public static string Version
    {
        get
        {
            try
            {
                var pkgVersion = Package.Current.Id.Version ;

                // Only Major.Minor.Build is shown; the package revision is exposed separately
                // through Build.
                return $"{pkgVersion.Major}.{pkgVersion.Minor}.{pkgVersion.Build}" ;
            }
            catch
            {
                // Fallback when running unpackaged or during development
                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version ;

                // Package.Current throws when there is no package identity, and the assembly
                // version is used instead.
                return assemblyVersion?.ToString(3) ?? "unknown" ;
            }
        }
    }

    // Exposes the package revision as the build number.
    public static string Build
    {
        get
        {
            try
            {
                var pkgVersion = Package.Current.Id.Version ;

                return pkgVersion.Revision.ToString() ;
            }
            catch
            {
                return Assembly.GetExecutingAssembly().GetName().Version?.Revision.ToString() ?? "unknown" ;
            }
        }
    }

    public static string Architecture
    {
        get { return RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant() ; }
    }

    // ProcessArchitecture is used rather than OSArchitecture so that an x64
    // process running under emulation on an ARM64 host receives x64 updates.
    private static string RuntimeIdentifier
    {
        get
        {
            // Every architecture other than Arm64, including x86, maps to the x64 feed.
            return RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64
                ? "arm64"
                : "x64" ;
        }
    }

    #endregion
}
