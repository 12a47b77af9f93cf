using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BrivoTor.Services;

/// <summary>
/// Keeps the pseudonymous telemetry identity in telemetry.json. The raw profile SID and hardware id
/// are only hashed here and never stored or sent: the profile fingerprint is a salted SHA-256 of
/// both, the device cohort one of 256 coarse buckets of the hardware id.
/// </summary>
public sealed class TelemetryIdentityStore(IDeviceIdentitySource deviceIdentitySource) : ITelemetryIdentityStore
{
    private const string ProfileSalt = "BrivoTor.ProfileFingerprint.v1";
    private const string CohortSalt = "BrivoTor.DeviceCohort.v1";

    private readonly SemaphoreSlim _gate = new(1, 1);
    private TelemetryIdentity? _identity;

    public async Task<TelemetryIdentity> GetOrCreateAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_identity is not null)
            {
                return _identity;
            }

            var path = AppDataPaths.TelemetryIdentityFile;
            _identity = await ReadAsync(path, cancellationToken).ConfigureAwait(false);
            if (_identity is not null)
            {
                return _identity;
            }

            var signals = deviceIdentitySource.Read();
            var identity = new TelemetryIdentity(
                Guid.NewGuid().ToString("N"),
                Hash(ProfileSalt + "|" + signals.ProfileSid + "|" + signals.HardwareId),
                "cohort-" + Hash(CohortSalt + "|" + signals.HardwareId)[..2]);

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var tempPath = path + ".tmp";
            await File.WriteAllBytesAsync(tempPath, JsonSerializer.SerializeToUtf8Bytes(identity), cancellationToken).ConfigureAwait(false);
            File.Move(tempPath, path, overwrite: true);
            return _identity = identity;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ClearAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            File.Delete(AppDataPaths.TelemetryIdentityFile);
            _identity = null;
        }
        finally
        {
            _gate.Release();
        }
    }

    private static async Task<TelemetryIdentity?> ReadAsync(string path, CancellationToken cancellationToken)
    {
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }

            await using var stream = File.OpenRead(path);
            var identity = await JsonSerializer.DeserializeAsync<TelemetryIdentity>(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
            // A damaged file is replaced by a new identity.
            return identity is { InstallationId.Length: > 0, ProfileFingerprintId.Length: > 0, DeviceCohortId.Length: > 0 }
                ? identity
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Hash(string value)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
}
