using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrivoTor.Services;

[JsonSerializable(typeof(ElevatedRequest))]
[JsonSerializable(typeof(OperationResult))]
[JsonSerializable(typeof(ElevatedFileOperation))]
[JsonSerializable(typeof(ElevatedEnvironmentOperation))]
internal sealed partial class ElevatedJsonContext : JsonSerializerContext;
