/*
 * Keeps a JSON ledger of legal-document acceptance receipts, answers whether the current license
 * and privacy documents have been accepted, and appends new receipts. Each public operation holds
 * one SemaphoreSlim while it loads the ledger from the current path, or from the legacy path when
 * the current file is missing. A version-1 ledger is converted against the supplied bundle and
 * written to the current path. A file that is not valid JSON, has no readable schema version, has
 * an unknown version or has no acceptance list is renamed aside and replaced by an empty ledger.
 * Saves write a temporary file and then move it over the target.
 */
using System.Text.Json;
using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed class LegalAcceptanceStore : ILegalAcceptanceStore
{
    /// <summary>
    /// LoadPathAsync deserializes this version directly and migrates version 1; it quarantines any
    /// other value.
    /// </summary>
    private const int CurrentSchemaVersion = 2;
    private readonly string _path;
    private readonly string _legacyPath;
    /// <summary>
    /// Held for all of each public operation, so loads, migrations and saves made through this
    /// instance never interleave.
    /// </summary>
    private readonly SemaphoreSlim _syncRoot = new(1, 1);

    public LegalAcceptanceStore()
        : this(AppDataPaths.LegalAcceptancesFile, AppDataPaths.LegacyLicenseAcceptancesFile)
    {
    }

    /// <summary>
    /// With a single path the legacy path equals the current one, so PathsEqual turns the legacy
    /// fallback and the second delete into no-ops.
    /// </summary>
    public LegalAcceptanceStore(string path)
        : this(path, path)
    {
    }

    public LegalAcceptanceStore(string path, string legacyPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentException.ThrowIfNullOrWhiteSpace(legacyPath);
        _path = path;
        _legacyPath = legacyPath;
    }

    public async Task<LegalAcceptanceState> GetAcceptanceStateAsync(
        LegalBundle bundle,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(bundle);
        // Cancellation is honoured while waiting, and the finally only runs once the wait has
        // succeeded, so Release always matches an acquired slot.
        await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // This read path can still write: migrating a version-1 file or quarantining a bad one
            // saves a fresh ledger to the current path.
            var ledger = await LoadAndMigrateAsync(bundle, cancellationToken).ConfigureAwait(false);
            // The third flag counts any receipt at all. A ledger holding only an older license
            // revision yields (false, false, true).
            return new LegalAcceptanceState(
                HasExactReceipt(ledger, CreateKey(bundle.License)),
                HasExactReceipt(ledger, CreateKey(bundle.Privacy)),
                ledger.Acceptances.Count > 0);
        }
        finally
        {
            _syncRoot.Release();
        }
    }

    public async Task RecordAsync(
        LegalBundle bundle,
        IReadOnlyCollection<LegalAcceptanceReceipt> receipts,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(bundle);
        ArgumentNullException.ThrowIfNull(receipts);
        // Every receipt is checked before the lock is taken, so a single invalid receipt throws
        // ArgumentException and nothing is written.
        foreach (var receipt in receipts)
        {
            ValidateReceipt(receipt);
        }

        await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var ledger = await LoadAndMigrateAsync(bundle, cancellationToken).ConfigureAwait(false);
            foreach (var receipt in receipts)
            {
                // The ledger grows as receipts are added, so a duplicate inside the same batch is
                // also skipped. The first receipt's timestamp and version are kept.
                if (!HasExactReceipt(ledger, receipt))
                {
                    ledger.Acceptances.Add(receipt);
                }
            }

            // The ledger is saved even when nothing was added, so a ledger read from the legacy
            // path is rewritten to the current path.
            await SaveAsync(ledger, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _syncRoot.Release();
        }
    }

    public async Task ClearAsync(CancellationToken cancellationToken = default)
    {
        await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The current file is deleted first. If that delete throws, the legacy file is left
            // untouched.
            DeleteIfPresent(_path);
            if (!PathsEqual(_path, _legacyPath))
            {
                DeleteIfPresent(_legacyPath);
            }
        }
        finally
        {
            _syncRoot.Release();
        }
    }

    private async Task<LegalAcceptanceLedger> LoadAndMigrateAsync(
        LegalBundle bundle,
        CancellationToken cancellationToken)
    {
        // The current file wins whenever it exists. A migrated legacy file stays in place but is
        // not read again while the current file exists.
        if (File.Exists(_path))
        {
            return await LoadPathAsync(_path, bundle, cancellationToken).ConfigureAwait(false);
        }

        if (!PathsEqual(_path, _legacyPath) && File.Exists(_legacyPath))
        {
            return await LoadPathAsync(_legacyPath, bundle, cancellationToken).ConfigureAwait(false);
        }

        // Nothing is written when neither file exists, so a fresh install has no ledger file until
        // the first save.
        return new LegalAcceptanceLedger();
    }

    private async Task<LegalAcceptanceLedger> LoadPathAsync(
        string sourcePath,
        LegalBundle bundle,
        CancellationToken cancellationToken)
    {
        byte[] bytes;
        // Only JsonException leads to quarantine. Read and move failures propagate to the caller.
        try
        {
            bytes = await File.ReadAllBytesAsync(sourcePath, cancellationToken).ConfigureAwait(false);
            // The bytes are parsed twice: once as a JsonDocument to read the version, then into
            // the typed model that version selects.
            using var document = JsonDocument.Parse(bytes);
            if (!TryGetSchemaVersion(document.RootElement, out var schemaVersion))
            {
                return await QuarantineAndCreateAsync(sourcePath, cancellationToken).ConfigureAwait(false);
            }

            switch (schemaVersion)
            {
                case CurrentSchemaVersion:
                {
                    var ledger = JsonSerializer.Deserialize(bytes, LicenseJsonContext.Default.LegalAcceptanceLedger);
                    if (ledger?.Acceptances is null)
                    {
                        return await QuarantineAndCreateAsync(sourcePath, cancellationToken).ConfigureAwait(false);
                    }

                    // Invalid receipts are dropped only in memory. The file keeps them until the
                    // next save rewrites it.
                    ledger.Acceptances.RemoveAll(receipt => !IsValidReceipt(receipt));
                    return ledger;
                }
                case 1:
                {
                    var legacy = JsonSerializer.Deserialize(
                        bytes,
                        LicenseJsonContext.Default.LegacyLicenseAcceptanceLedger);
                    if (legacy?.Acceptances is null)
                    {
                        return await QuarantineAndCreateAsync(sourcePath, cancellationToken).ConfigureAwait(false);
                    }

                    // Only receipts that match the bundle's current revisions and hashes survive
                    // migration.
                    var migrated = MigrateLegacy(legacy, bundle);
                    // The migrated ledger is written to the current path at once, so later loads
                    // take the version-2 branch.
                    await SaveAsync(migrated, cancellationToken).ConfigureAwait(false);
                    return migrated;
                }
                default:
                    return await QuarantineAndCreateAsync(sourcePath, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (JsonException)
        {
            return await QuarantineAndCreateAsync(sourcePath, cancellationToken).ConfigureAwait(false);
        }
    }

    private static LegalAcceptanceLedger MigrateLegacy(
        LegacyLicenseAcceptanceLedger legacy,
        LegalBundle bundle)
    {
        var migrated = new LegalAcceptanceLedger();
        // License id "L" and privacy id "P" give the combined id "L|P" that older receipts used
        // for a joint acceptance.
        var combinedId = bundle.License.Descriptor.AcceptanceId + '|' + bundle.Privacy.Descriptor.AcknowledgementId;
        foreach (var receipt in legacy.Acceptances)
        {
            if (!IsValidLegacyReceipt(receipt))
            {
                continue;
            }

            var licenseMatches = string.Equals(
                receipt.DocumentRevision,
                bundle.License.Descriptor.DocumentRevision,
                StringComparison.Ordinal)
                && HashesEqual(receipt.Sha256, bundle.License.Descriptor.Sha256);
            var privacyMatches = string.Equals(
                receipt.PrivacyDocumentRevision,
                bundle.Privacy.Descriptor.DocumentRevision,
                StringComparison.Ordinal)
                && HashesEqual(receipt.PrivacySha256, bundle.Privacy.Descriptor.Sha256);

            // A combined receipt that matches both documents yields separate license and privacy
            // receipts. A license-only receipt with empty privacy fields yields a license receipt.
            // Every other receipt is dropped.
            if (string.Equals(receipt.AcceptanceId, combinedId, StringComparison.Ordinal)
                && licenseMatches
                && privacyMatches)
            {
                AddMigratedReceipt(migrated, CreateKey(bundle.License), receipt);
                AddMigratedReceipt(migrated, CreateKey(bundle.Privacy), receipt);
            }
            else if (string.Equals(receipt.AcceptanceId, bundle.License.Descriptor.AcceptanceId, StringComparison.Ordinal)
                && licenseMatches
                && string.IsNullOrWhiteSpace(receipt.PrivacyDocumentRevision)
                && string.IsNullOrWhiteSpace(receipt.PrivacySha256))
            {
                AddMigratedReceipt(migrated, CreateKey(bundle.License), receipt);
            }
        }

        return migrated;
    }

    private static void AddMigratedReceipt(
        LegalAcceptanceLedger ledger,
        LegalAcceptanceReceipt key,
        LegacyLicenseAcceptanceReceipt source)
    {
        // The first matching source receipt wins, so its timestamp and application version are
        // kept.
        if (HasExactReceipt(ledger, key))
        {
            return;
        }

        // Each CreateKey call builds a new receipt, so filling in and storing the key shares no
        // instance between entries.
        key.AcceptedAtUtc = source.AcceptedAtUtc;
        key.ApplicationVersion = source.ApplicationVersion;
        ledger.Acceptances.Add(key);
    }

    private async Task<LegalAcceptanceLedger> QuarantineAndCreateAsync(
        string sourcePath,
        CancellationToken cancellationToken)
    {
        // The UTC timestamp to the millisecond plus a hyphen-free GUID keeps repeated quarantines
        // from colliding. With overwrite false, an existing name would throw instead.
        var backupPath = $"{sourcePath}.invalid-{DateTimeOffset.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
        File.Move(sourcePath, backupPath, overwrite: false);
        var ledger = new LegalAcceptanceLedger();
        // The empty ledger goes to the current path even when the bad file was the legacy one. The
        // next load therefore finds the current file and does not retry the legacy file.
        await SaveAsync(ledger, cancellationToken).ConfigureAwait(false);
        return ledger;
    }

    private async Task SaveAsync(LegalAcceptanceLedger ledger, CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(_path);
        // GetDirectoryName gives an empty or null result for a bare file name, and then the
        // working directory is used as it is.
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // The process id and a GUID give each save its own temporary file, so concurrent writers
        // never share one.
        var tempPath = $"{_path}.{Environment.ProcessId}.{Guid.NewGuid():N}.tmp";
        try
        {
            await using (var stream = File.Create(tempPath))
            {
                await JsonSerializer.SerializeAsync(
                    stream,
                    ledger,
                    LicenseJsonContext.Default.LegalAcceptanceLedger,
                    cancellationToken).ConfigureAwait(false);
            }

            // The target is replaced only after the stream has been disposed, which flushes the
            // complete new content.
            File.Move(tempPath, _path, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file no longer exists. After a failure its
            // partial content is removed.
            DeleteIfPresent(tempPath);
        }
    }

    private static LegalAcceptanceReceipt CreateKey(LicenseBundle bundle) => new()
    {
        Kind = LegalDocumentKind.License,
        AcceptanceId = bundle.Descriptor.AcceptanceId,
        DocumentRevision = bundle.Descriptor.DocumentRevision,
        Sha256 = bundle.Descriptor.Sha256
    };

    private static LegalAcceptanceReceipt CreateKey(PrivacyBundle bundle) => new()
    {
        Kind = LegalDocumentKind.Privacy,
        AcceptanceId = bundle.Descriptor.AcknowledgementId,
        DocumentRevision = bundle.Descriptor.DocumentRevision,
        Sha256 = bundle.Descriptor.Sha256
    };

    /// <summary>
    /// The hash is compared case-insensitively and every other field ordinally, so uppercase and
    /// lowercase hex spellings of the same digest match.
    /// </summary>
    private static bool HasExactReceipt(LegalAcceptanceLedger ledger, LegalAcceptanceReceipt key)
        => ledger.Acceptances.Any(receipt =>
            receipt.Kind == key.Kind
            && string.Equals(receipt.AcceptanceId, key.AcceptanceId, StringComparison.Ordinal)
            && string.Equals(receipt.DocumentRevision, key.DocumentRevision, StringComparison.Ordinal)
            && HashesEqual(receipt.Sha256, key.Sha256));

    private static void ValidateReceipt(LegalAcceptanceReceipt receipt)
    {
        if (!IsValidReceipt(receipt))
        {
            throw new ArgumentException("Legal acceptance receipt is invalid.", nameof(receipt));
        }
    }

    /// <summary>
    /// Enum.IsDefined rejects a Kind outside the enum, and the default check rejects an
    /// AcceptedAtUtc that was never set.
    /// </summary>
    private static bool IsValidReceipt(LegalAcceptanceReceipt receipt)
        => Enum.IsDefined(receipt.Kind)
            && !string.IsNullOrWhiteSpace(receipt.AcceptanceId)
            && !string.IsNullOrWhiteSpace(receipt.DocumentRevision)
            && IsSha256(receipt.Sha256)
            && receipt.AcceptedAtUtc != default
            && !string.IsNullOrWhiteSpace(receipt.ApplicationVersion);

    private static bool IsValidLegacyReceipt(LegacyLicenseAcceptanceReceipt receipt)
        => !string.IsNullOrWhiteSpace(receipt.AcceptanceId)
            && !string.IsNullOrWhiteSpace(receipt.DocumentRevision)
            && IsSha256(receipt.Sha256)
            && receipt.AcceptedAtUtc != default
            && !string.IsNullOrWhiteSpace(receipt.ApplicationVersion);

    /// <summary>
    /// Requires exactly 64 hex digits in either case, for example a digest in lowercase or
    /// uppercase hex.
    /// </summary>
    private static bool IsSha256(string value)
        => value.Length == 64 && value.All(Uri.IsHexDigit);

    private static bool HashesEqual(string left, string right)
        => string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

    private static bool TryGetSchemaVersion(JsonElement root, out int schemaVersion)
    {
        // A ledger that is not a JSON object (null, an array, a number) has no version and is
        // quarantined like malformed JSON.
        schemaVersion = default;
        if (root.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        foreach (var property in root.EnumerateObject())
        {
            // The name is matched case-insensitively and the value must fit in Int32. A value such
            // as 2.5 fails, and the search moves on to later properties.
            if (string.Equals(property.Name, nameof(LegalAcceptanceLedger.SchemaVersion), StringComparison.OrdinalIgnoreCase)
                && property.Value.TryGetInt32(out schemaVersion))
            {
                return true;
            }
        }

        schemaVersion = default;
        return false;
    }

    private static bool PathsEqual(string left, string right)
        => string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);

    private static void DeleteIfPresent(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
