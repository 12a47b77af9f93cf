/*
 * Persists user preferences as one JSON object keyed by string. The file is loaded once, in the
 * constructor, into a dictionary of JsonElement values, and every read is served from memory. Each
 * change rewrites the whole file by writing a .tmp file and moving it over the original. One lock
 * guards both the dictionary and the write, so concurrent Set, Remove and Clear calls run one at a
 * time. SettingsKeys holds the key names.
 */
using System.Text.Json;

namespace BrivoTor.Services;

public interface ISettingsService
{
    T Get<T>(string key, T defaultValue);

    void Set<T>(string key, T value);

    void Remove(string key);

    void Clear();
}

/// <summary>
/// Keeps the preferences as a JSON object in settings.json in the config directory, held in memory
/// behind a lock and written through on every change with a temp-file swap, as AppConfigService
/// does. A missing or unreadable file starts empty, so every Get returns its default.
/// </summary>
public sealed class SettingsService : ISettingsService
{
    /// <summary>
    /// The parameterless constructor joins this name with the config directory.
    /// </summary>
    public const string FileName = "settings.json";

    /// <summary>
    /// Created once and shared, so every save writes indented JSON.
    /// </summary>
    private static readonly JsonSerializerOptions IndentedOptions = new() { WriteIndented = true };

    /// <summary>
    /// Guards both _values and the file write, so the two never diverge between threads.
    /// </summary>
    private readonly object _syncRoot = new();
    private readonly string _filePath;
    /// <summary>
    /// Values stay as JsonElement until they are read, so each Get picks its type at call time.
    /// Keys are compared ordinally, so "Theme" and "theme" are different settings.
    /// </summary>
    private readonly Dictionary<string, JsonElement> _values;

    public SettingsService()
        : this(Path.Combine(AppDataPaths.ConfigDirectory, FileName))
    {
    }

    /// <summary>
    /// Takes any file path. Load runs here, so an unreadable file leaves an empty store instead of
    /// throwing from the constructor.
    /// </summary>
    internal SettingsService(string filePath)
    {
        _filePath = filePath;
        _values = Load(filePath);
    }

    public T Get<T>(string key, T defaultValue)
    {
        lock (_syncRoot)
        {
            // A missing key returns the caller's default without touching the file.
            if (!_values.TryGetValue(key, out var element))
            {
                return defaultValue;
            }

            // A stored JSON null deserialises to null for a reference or nullable type, and the ??
            // below replaces it with the default as well.
            try
            {
                // A value stored under another type (e.g. a string where a bool is asked for)
                // yields the default rather than an exception.
                return element.Deserialize<T>() ?? defaultValue;
            }
            catch (Exception exception) when (exception is JsonException or NotSupportedException or InvalidOperationException)
            {
                // Only these three exception types become the default; any other exception
                // propagates to the caller.
                return defaultValue;
            }
        }
    }

    public void Set<T>(string key, T value)
    {
        // Blank keys are rejected here before anything changes, so none can be written to the
        // file.
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        lock (_syncRoot)
        {
            // The value is serialised at once, so later changes to a mutable object that was
            // passed in do not reach the store.
            _values[key] = JsonSerializer.SerializeToElement(value);
            // The whole file is rewritten on every Set. If Save throws, the new value stays in
            // memory while the file keeps its old content.
            Save();
        }
    }

    public void Remove(string key)
    {
        lock (_syncRoot)
        {
            // Removing an absent key returns without writing the file.
            if (_values.Remove(key))
            {
                Save();
            }
        }
    }

    public void Clear()
    {
        lock (_syncRoot)
        {
            // Clear always writes, which leaves the file holding an empty JSON object, {}.
            _values.Clear();
            Save();
        }
    }

    private static Dictionary<string, JsonElement> Load(string filePath)
    {
        try
        {
            // A missing file is not an error; it falls through to an empty store.
            if (File.Exists(filePath))
            {
                using var stream = File.OpenRead(filePath);
                // A file holding the literal null deserialises to null and also ends in an empty
                // store; a file holding an array or invalid JSON throws JsonException, which is
                // caught below.
                var stored = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(stream);
                if (stored is not null)
                {
                    // Rebuilt with the ordinal comparer, the same one the empty store uses below.
                    return new Dictionary<string, JsonElement>(stored, StringComparer.Ordinal);
                }
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
        }

        // Reached when the file is absent, holds null, or cannot be read or parsed. A broken file
        // stays on disk until the next write replaces it.
        return new Dictionary<string, JsonElement>(StringComparer.Ordinal);
    }

    // Called under the lock, so writes reach the file in the order they were made.
    private void Save()
    {
        // The config directory may not exist yet on the first write; CreateDirectory does nothing
        // when it already does.
        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        // The same temp name is reused on every save; the lock keeps two saves from this instance
        // from writing it at once.
        var tempPath = _filePath + ".tmp";
        // The full content goes to the temp file first, so a failure partway through leaves the
        // previous settings file untouched.
        File.WriteAllBytes(tempPath, JsonSerializer.SerializeToUtf8Bytes(_values, IndentedOptions));
        // Moving over the target with overwrite swaps in the new content only after it has been
        // fully written.
        File.Move(tempPath, _filePath, overwrite: true);
    }
}

/// <summary>
/// Key names for ISettingsService. nameof makes each value equal its constant's name, so renaming a
/// constant also renames the stored key and strands any value saved under the old name.
/// </summary>
public static class SettingsKeys
{
    public const string HasCompletedOnboarding = nameof(HasCompletedOnboarding);
    public const string Theme = nameof(Theme);
    public const string CheckForAppUpdatesAutomatically = nameof(CheckForAppUpdatesAutomatically);
    public const string DownloadAppUpdatesAutomatically = nameof(DownloadAppUpdatesAutomatically);
    public const string CheckForJavaUpdatesAutomatically = nameof(CheckForJavaUpdatesAutomatically);
    public const string AllowSecondaryUpdateCheck = nameof(AllowSecondaryUpdateCheck);
    public const string DeleteOldFoldersAfterMigrationUpdates = nameof(DeleteOldFoldersAfterMigrationUpdates);
    public const string NotifyWhenJavaDownloadCompletes = nameof(NotifyWhenJavaDownloadCompletes);
    public const string NotifyWhenJavaUpdateCompletes = nameof(NotifyWhenJavaUpdateCompletes);
    public const string NotifyWhenJavaUpdatesFound = nameof(NotifyWhenJavaUpdatesFound);
    public const string NotifyWhenAppUpdateAvailable = nameof(NotifyWhenAppUpdateAvailable);
    public const string ConcurrentDownloadLimit = nameof(ConcurrentDownloadLimit);
    public const string ConcurrentUpdateLimit = nameof(ConcurrentUpdateLimit);
    public const string LastAppUpdateStatus = nameof(LastAppUpdateStatus);
    public const string LastAppUpdateCheckedAt = nameof(LastAppUpdateCheckedAt);
    public const string LastAppUpdateAvailableVersion = nameof(LastAppUpdateAvailableVersion);
    public const string LastAppUpdateReleaseNotesUrl = nameof(LastAppUpdateReleaseNotesUrl);
    public const string LastAppUpdateDiagnosticReason = nameof(LastAppUpdateDiagnosticReason);
    public const string LastAppUpdateFeedIdentity = nameof(LastAppUpdateFeedIdentity);
    public const string NextAutomaticAppUpdateCheckAt = nameof(NextAutomaticAppUpdateCheckAt);
    public const string ConsecutiveAppUpdateCheckFailures = nameof(ConsecutiveAppUpdateCheckFailures);
    public const string AppUpdateReadyToRestartVersion = nameof(AppUpdateReadyToRestartVersion);
    public const string AppUpdateRestartDeferred = nameof(AppUpdateRestartDeferred);
    public const string LastSelectedJdkId = nameof(LastSelectedJdkId);
    /// <summary>
    /// Window position and size are stored as four separate keys, plus a flag for the maximised
    /// state.
    /// </summary>
    public const string WindowX = nameof(WindowX);
    public const string WindowY = nameof(WindowY);
    public const string WindowWidth = nameof(WindowWidth);
    public const string WindowHeight = nameof(WindowHeight);
    public const string IsWindowMaximized = nameof(IsWindowMaximized);
    public const string EnablePostHogInDevelopment = nameof(EnablePostHogInDevelopment);
    public const string EnableSentryInDevelopment = nameof(EnableSentryInDevelopment);
}
