using System.Text.Json.Serialization;

namespace BrivoTor.Services
{
    /// <summary>
    /// Provides a source-generated <see cref="JsonSerializerContext"/> for the
    /// configuration-schema types (<see cref="Models.JavaManagerConfig"/> and
    /// <see cref="Models.InstallationRoot"/>). Passing <see cref="JsonSerializerContext"/> metadata
    /// to the serializer avoids reflection-based (de)serialization.
    /// </summary>
    /// <remarks>
    /// No <c>PropertyNamingPolicy</c> is set: member names map 1:1 to property names.
    /// Property names are matched case-insensitively on read and output is written indented.
    /// </remarks>
    [JsonSourceGenerationOptions(
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    )]
    [JsonSerializable(typeof(global::BrivoTor.Models.JavaManagerConfig))]
    internal sealed partial class AppConfigJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
