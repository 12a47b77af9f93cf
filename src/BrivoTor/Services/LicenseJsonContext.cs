using BrivoTor.Models;
using System.Text.Json.Serialization;

namespace BrivoTor.Services
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNameCaseInsensitive = true, WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(LicenseDescriptor))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(PrivacyDescriptor))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(LegalAcceptanceLedger))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(LegacyLicenseAcceptanceLedger))]
    internal sealed partial class LicenseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
