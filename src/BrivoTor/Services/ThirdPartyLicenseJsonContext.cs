using System.Text.Json.Serialization;
using BrivoTor.Models;

namespace BrivoTor.Services;

[JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(ThirdPartyLicenseEntry[]))]
internal sealed partial class ThirdPartyLicenseJsonContext : JsonSerializerContext;
