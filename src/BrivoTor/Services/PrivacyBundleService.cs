/*
 * Loads a privacy notice and its JSON metadata from one directory and returns them only if the
 * metadata passes structural checks and its SHA-256 value matches the notice. LoadAsync reads both
 * files and calls Validate. Only after that does it decode the notice as UTF-8 into a
 * PrivacyBundle. Any failed check surfaces as InvalidDataException.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed class PrivacyBundleService : IPrivacyBundleService
{
    public const string PrivacyFileName = "PRIVACY.txt";
    public const string MetadataFileName = "PRIVACY-METADATA.json";
    private const int CurrentSchemaVersion = 1;
    /// <summary>
    /// Both file names are resolved against this directory. The parameterless constructor uses the
    /// application's base directory.
    /// </summary>
    private readonly string _baseDirectory;

    public PrivacyBundleService()
        : this(AppContext.BaseDirectory)
    {
    }

    public PrivacyBundleService(string baseDirectory)
    {
        _baseDirectory = baseDirectory;
    }

    public async Task<PrivacyBundle> LoadAsync(CancellationToken cancellationToken = default)
    {
        var privacyPath = Path.Combine(_baseDirectory, PrivacyFileName);
        var metadataPath = Path.Combine(_baseDirectory, MetadataFileName);
        // The raw bytes are kept so the checksum covers the file exactly as stored, before any
        // text decoding.
        var privacyBytes = await File.ReadAllBytesAsync(privacyPath, cancellationToken).ConfigureAwait(false);
        await using var metadataStream = File.OpenRead(metadataPath);
        var descriptor = await JsonSerializer.DeserializeAsync(
                              metadataStream,
                              LicenseJsonContext.Default.PrivacyDescriptor,
                              cancellationToken)
                          .ConfigureAwait(false)
            ?? throw new InvalidDataException("Privacy metadata yielded null.");
        Validate(descriptor, privacyBytes);
        return new PrivacyBundle(descriptor, Encoding.UTF8.GetString(privacyBytes));
    }

    private static void Validate(PrivacyDescriptor descriptor, byte[] privacyBytes)
    {
        // Every check must pass. The schema version must equal CurrentSchemaVersion, three strings
        // must be non-blank, EffectiveDate must be exact yyyy-MM-dd, and the checksum must have 64
        // characters, the length of a hex-encoded 32-byte digest.
        if (descriptor.SchemaVersion != CurrentSchemaVersion
            || string.IsNullOrWhiteSpace(descriptor.PrivacyVersion)
            || string.IsNullOrWhiteSpace(descriptor.DocumentRevision)
            || string.IsNullOrWhiteSpace(descriptor.AcknowledgementId)
            || !DateOnly.TryParseExact(
                descriptor.EffectiveDate,
                "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out _)
            || descriptor.Sha256.Length != 64)
        {
            throw new InvalidDataException("Invalid privacy metadata.");
        }

        // Both sides are lowercased, so hex case in the metadata does not matter. After the length
        // check, the fixed-time comparison sees two 64-byte arrays.
        var actual = Convert.ToHexString(SHA256.HashData(privacyBytes)).ToLowerInvariant();
        if (!CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(actual),
                Encoding.ASCII.GetBytes(descriptor.Sha256.ToLowerInvariant())))
        {
            throw new InvalidDataException("Privacy checksum mismatch.");
        }
    }
}
