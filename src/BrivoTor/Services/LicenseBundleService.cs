/*
 * Reads LICENSE.txt and its JSON metadata from a base directory, by default the application
 * directory, then validates the metadata and checks the license bytes against the SHA-256 hash it
 * records. Only after that are the bytes decoded as strict UTF-8 and returned with the descriptor
 * as a LicenseBundle. Read, parse, validation, hash and decoding failures all surface as
 * InvalidDataException, with the underlying exception attached where there is one.
 */
using BrivoTor.Models;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoTor.Services;

public sealed class LicenseBundleService : ILicenseBundleService
{
    public const string LicenseFileName = "LICENSE.txt";
    public const string MetadataFileName = "LICENSE-METADATA.json";

    /// <summary>
    /// Metadata declaring any other schema version is rejected by ValidateDescriptor.
    /// </summary>
    private const int CurrentSchemaVersion = 1;

    private readonly string _baseDirectory;

    public LicenseBundleService()
        : this(AppContext.BaseDirectory)
    {
    }

    /// <summary>
    /// The directory is used as given; both file names are combined with it in LoadAsync.
    /// </summary>
    public LicenseBundleService(string baseDirectory)
    {
        _baseDirectory = baseDirectory;
    }

    public async Task<LicenseBundle> LoadAsync(CancellationToken cancellationToken = default)
    {
        var licensePath = Path.Combine(_baseDirectory, LicenseFileName);
        var metadataPath = Path.Combine(_baseDirectory, MetadataFileName);

        byte[] licenseBytes;
        LicenseDescriptor? descriptor;
        try
        {
            // The whole file is read once so that hashing and decoding work on exactly the same
            // bytes.
            licenseBytes = await File.ReadAllBytesAsync(licensePath, cancellationToken);

            await using var metadataStream = File.OpenRead(metadataPath);
            descriptor = await JsonSerializer.DeserializeAsync(
                metadataStream,
                LicenseJsonContext.Default.LicenseDescriptor,
                cancellationToken);
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // IO, access and JSON errors from either file are wrapped here; other exceptions,
            // including cancellation, propagate unchanged.
            throw new InvalidDataException(
                $"Unable to read a valid {MetadataFileName}.",
                exception);
        }

        // DeserializeAsync returns null for a JSON null document, and ValidateDescriptor throws in
        // that case, which is what lets the null-forgiving access below hold.
        ValidateDescriptor(descriptor);

        // Convert.ToHexString yields 64 uppercase hex characters for the 32-byte digest, and the
        // comparison ignores case, so a lowercase hash in the metadata still matches.
        var computedHash = Convert.ToHexString(SHA256.HashData(licenseBytes));
        if (!string.Equals(computedHash, descriptor!.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("LICENSE.txt does not match its integrity metadata.");
        }

        try
        {
            // With throwOnInvalidBytes set, malformed byte sequences raise
            // DecoderFallbackException instead of being replaced with substitute characters.
            var text = new UTF8Encoding(
                encoderShouldEmitUTF8Identifier: false,
                throwOnInvalidBytes: true).GetString(licenseBytes);

            return new LicenseBundle(descriptor, text);
        }
        catch (DecoderFallbackException exception)
        {
            throw new InvalidDataException("LICENSE.txt is not valid UTF-8 text.", exception);
        }
    }

    private static void ValidateDescriptor(LicenseDescriptor? descriptor)
    {
        // Length 64 matches a hex-encoded SHA-256 digest; the characters are not checked here, but
        // a non-hex value can never equal the computed hash. EffectiveDate must parse exactly as
        // four-digit year, month and day with dashes, and the parsed value is discarded.
        // LicenseVersion only has to be non-blank.
        if (descriptor is null
            || descriptor.SchemaVersion != CurrentSchemaVersion
            || string.IsNullOrWhiteSpace(descriptor.LicenseVersion)
            || string.IsNullOrWhiteSpace(descriptor.DocumentRevision)
            || string.IsNullOrWhiteSpace(descriptor.AcceptanceId)
            || string.IsNullOrWhiteSpace(descriptor.Sha256)
            || descriptor.Sha256.Length is not 64
            || !DateOnly.TryParseExact(
                descriptor.EffectiveDate,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out _))
        {
            throw new InvalidDataException("LICENSE-METADATA.json is invalid.");
        }
    }
}
