using Windows.Storage;
using Windows.System;

namespace BrivoTor.Services;

// Handles cross-store app maintenance operations exposed from Settings.
public sealed class ApplicationMaintenanceService
(
ISettingsService settingsService,
IGitHubTokenStore githubTokenStore,
ILegalAcceptanceStore legalAcceptanceStore
)
    : IApplicationMaintenanceService
{
    #region Constants

    /// <summary>
    /// The same file as AppDataPaths.SettingsFile; both take the name from AppConfigFiles.
    /// </summary>
    private const string ConfigFileName = AppConfigFiles.JavaManager ;

    #endregion

    #region Methods

    // Opens the canonical logs folder in File Explorer.
    public async Task<bool> OpenLogsFolderAsync
    (
    )
    {
        var logDirectoryPath = AppDataPaths.LogDirectory ;

        // StorageFolder lookup fails on a missing path, so the folder is created first, even on a
        // fresh install.
        Directory.CreateDirectory( logDirectoryPath ) ;

        var folder = await StorageFolder.GetFolderFromPathAsync( logDirectoryPath ) ;

        return await Launcher.LaunchFolderAsync( folder ) ;
    }

    // Removes the stored token, config file and legal acceptances, then clears settings.
    public async Task ResetAsync
    (
    )
    {
        // The token goes first, then the config file, then legal acceptances, then settings. If a
        // later step throws, the earlier removals remain.
        githubTokenStore.RemoveToken() ;

        var configPath = Path.Combine( AppDataPaths.ConfigDirectory, ConfigFileName ) ;

        if ( File.Exists( configPath ) )
        {
            // The delete runs on a worker thread to keep the caller's thread free during disk I/O.
            await Task.Run( () => File.Delete( configPath ) ) ;
        }

        await legalAcceptanceStore.ClearAsync() ;
        settingsService.Clear() ;
    }

    #endregion
}
