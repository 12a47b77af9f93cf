using System.IO;

namespace BrivoTor.Models;

/// <summary>
/// Describes a session-scoped installation root that can be inspected.
/// </summary>
public sealed record InstallationRoot(
    string Path,
    string DisplayName,
    bool RequiresElevationForWrites = false)
{
    private const int ParentFolderDisplayLimit = 13;
    private const int CurrentFolderDisplayLimit = 24;

    /// <summary>
    /// Gets a concise access description for table rows.
    /// </summary>
    public string AccessDescription =>
        RequiresElevationForWrites ? "Requires Administrator access" : string.Empty;

    /// <summary>
    /// Gets an accessible remove action name including the installation path.
    /// </summary>
    public string RemoveAutomationName => $"Remove installation root, {Path}";

    /// <summary>
    /// Gets a compact path for constrained row width, preserving the current folder and its parent folder.
    /// </summary>
    public string CompactPath
    {
        get
        {
            // Trimming first matters because GetFileName of a path ending in a separator returns
            // an empty string.
            var normalizedPath = System.IO.Path.TrimEndingDirectorySeparator(Path);
            var currentFolder = System.IO.Path.GetFileName(normalizedPath);

            // An empty folder name means the path is a root such as "C:\", so the display name is
            // shown instead.
            if (string.IsNullOrWhiteSpace(currentFolder))
            {
                return TruncateFolderName(DisplayName, CurrentFolderDisplayLimit);
            }

            var parentPath = System.IO.Path.GetDirectoryName(normalizedPath);
            var parentFolder = string.IsNullOrWhiteSpace(parentPath)
                ? string.Empty
                : System.IO.Path.GetFileName(System.IO.Path.TrimEndingDirectorySeparator(parentPath));

            // A folder directly under a drive root uses the root itself, so "C:\jdk" shows as
            // "C:\jdk".
            if (string.IsNullOrWhiteSpace(parentFolder))
            {
                parentFolder = System.IO.Path.GetPathRoot(normalizedPath)?.TrimEnd('\\', '/') ?? string.Empty;
            }

            var displayedCurrentFolder = TruncateFolderName(currentFolder, CurrentFolderDisplayLimit);

            // Example: "D:\Development Tools\jdk-21.0.2" shows as "Development T...\jdk-21.0.2",
            // the 13-character parent limit cutting the parent folder name.
            return string.IsNullOrWhiteSpace(parentFolder)
                ? displayedCurrentFolder
                : TruncateFolderName(parentFolder, ParentFolderDisplayLimit) + @"\" + displayedCurrentFolder;
        }
    }

    private static string TruncateFolderName(string folderName, int characterLimit)
    {
        // The limit counts the characters kept before the ellipsis, so a truncated name is limit +
        // 3 characters long.
        return folderName.Length > characterLimit
            ? folderName[..characterLimit] + "..."
            : folderName;
    }
}

/// <summary>
/// How many installation roots the Settings location list holds at most.
/// </summary>
public static class InstallationRootLimits
{
    public const int MaximumLocations = 10;
}
