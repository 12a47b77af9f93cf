/*
 * Reads and writes JSON config files in the app's config directory using source-generated
 * serializer metadata. LoadAsync and SaveAsync both resolve the name through GetConfigPath, then
 * get metadata from GetTypeInfo, which accepts only JavaManagerConfig, so any other type throws
 * NotSupportedException. Loading falls back to the caller's default when the file is absent or
 * deserializes to null.
 */
using System.Text.Json;

using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed class AppConfigService(
    )
    : IAppConfigService
{
    #region Methods

    // Loads a config file by name. If missing, returns the supplied default value.
    public async Task<T> LoadAsync<T>
    (
        string  fileName,
        T       defaultValue,
        CancellationToken cancellationToken = default
    )
    {
        var configPath = GetConfigPath( fileName );

        if ( !File.Exists( configPath ) )
        {
            return defaultValue;
        }


        await using var inputStream = File.OpenRead( configPath );
        var             loadedValue = await JsonSerializer.DeserializeAsync
                                      (
                                          inputStream,
                                          GetTypeInfo <T>(),
                                          cancellationToken
                                      ) ;

        return loadedValue ?? defaultValue;
    }
    
    // Writes the config file to disk using a temp-file swap for safety.
    public async Task SaveAsync<T>
    (
        string  fileName,
        T       value,
        CancellationToken cancellationToken = default
    )
    {
        // Loading never creates the directory but saving does, so the first save works on a fresh
        // root.
        Directory.CreateDirectory( _configDirectory );

        var configPath = GetConfigPath( fileName );
        var tempPath   = configPath + ".tmp";

        await using ( var outputStream = File.Create( tempPath ) )
        {
            await JsonSerializer.SerializeAsync( outputStream, value, GetTypeInfo <T>(), cancellationToken ) ;
        }

        // The existing file is replaced only after serialization finishes; if serialization
        // throws, the old file stays and only the .tmp file is left behind.
        File.Move( tempPath, configPath, overwrite: true );
    }

    // Maps runtime models to generated source-generated serializer metadata.
    private static System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> GetTypeInfo<T>
    (
    )
    {
        if ( typeof( T ) != typeof( JavaManagerConfig ) )
        {
            throw new NotSupportedException( "Unsupported config type: " + typeof( T ).FullName ) ;
        }

        // The cast goes through object because JsonTypeInfo<JavaManagerConfig> can't convert to
        // JsonTypeInfo<T> directly; the type check above makes it valid at run time.
        return ( System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> ) ( object ) AppConfigJsonContext
           .Default.JavaManagerConfig ;
    }

    // Resolves a config file name within the app-owned config directory.
    private string GetConfigPath
    (
        string fileName
    )
    {
        // Rejects names with directory parts: for "sub/a.json", GetFileName returns "a.json",
        // which differs from the input, so it throws.
        if ( string.IsNullOrWhiteSpace( fileName ) || Path.GetFileName( fileName ) != fileName )
        {
            throw new ArgumentException( "Config file names must be simple file names." , nameof( fileName ) ) ;
        }

        return Path.Combine( _configDirectory, fileName ) ;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Read once when the instance is built, so a later change to the override variable doesn't
    /// move this instance's files.
    /// </summary>
    private readonly string _configDirectory = AppDataPaths.ConfigDirectory ;

    #endregion
}
