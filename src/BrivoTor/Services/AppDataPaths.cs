namespace BrivoTor.Services;

// Centralizes canonical userappfolder paths for config and diagnostics.
public static class AppDataPaths
{
    #region Constants

    private const string AppDirectoryName = "BrivoTor" ;
    private const string ConfigDirectoryName = "Config" ;
    private const string LogDirectoryName = "Logs" ;
    private const string EnvironmentOverrideName = "BRIVOTOR_APPDATA" ;

    #endregion

    #region Properties

    public static string RootDirectory
    {
        get
        {
            // A non-blank BRIVOTOR_APPDATA replaces the whole root, used as given; Config and Logs
            // then sit directly beneath it.
            var overridePath = Environment.GetEnvironmentVariable( EnvironmentOverrideName ) ;

            if ( !string.IsNullOrWhiteSpace( overridePath ) )
            {
                return overridePath ;
            }

            // Without the override, the root is LocalApplicationData plus BrivoTor. This is
            // evaluated on every access, so a change to the variable applies to later reads.
            var localAppDataPath = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) ;

            return Path.Combine( localAppDataPath, AppDirectoryName ) ;
        }
    }

    public static string ConfigDirectory
    {
        get { return Path.Combine( RootDirectory, ConfigDirectoryName ) ; }
    }

    public static string LogDirectory
    {
        get { return Path.Combine( RootDirectory, LogDirectoryName ) ; }
    }

    public static string SettingsFile
    {
        get { return Path.Combine( ConfigDirectory, AppConfigFiles.JavaManager ) ; }
    }

    public static string LegalAcceptancesFile
    {
        get { return Path.Combine( ConfigDirectory, "legal-acceptances.json" ) ; }
    }

    /// <summary>
    /// This is a separate file from LegalAcceptancesFile; ResetAsync does not delete it directly.
    /// </summary>
    public static string LegacyLicenseAcceptancesFile
    {
        get { return Path.Combine( ConfigDirectory, "license-acceptances.json" ) ; }
    }

    public static string TelemetryIdentityFile
    {
        get { return Path.Combine( ConfigDirectory, "telemetry.json" ) ; }
    }

    public static string SessionStateFile
    {
        get { return Path.Combine( ConfigDirectory, "session-state.json" ) ; }
    }

    #endregion
}
