namespace BrivoTor.Models;

/// <summary>
/// Release-file keys the version parser reads; the installer writes the same keys.
/// </summary>
internal static class JavaMetadataKeys
{
    public const string RuntimeVersion = "JAVA_RUNTIME_VERSION";
    public const string ImplementationVersion = "IMPLEMENTOR_VERSION";
    public const string JavaVersion = "JAVA_VERSION";

    /// <summary>
    /// Read when the release file has no runtime version, as older kits do.
    /// </summary>
    public const string FallbackVersion = "JAVA_VERSION";
}
