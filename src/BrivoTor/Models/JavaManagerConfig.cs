namespace BrivoTor.Models;

/// <summary>
/// The JDK configuration kept in java-manager.json: the installation roots, the active one, and
/// the homes the app manages or the user chose to ignore.
/// </summary>
public sealed class JavaManagerConfig
{
    public string? ActiveRootPath { get; set; }
    public List<InstallationRoot> InstallationRoots { get; set; } = [];
    public List<string> ManagedInstallations { get; set; } = [];
    public List<string> IgnoredInstallations { get; set; } = [];

    /// <summary>
    /// Turned off when the user edits the list by hand (home page RemoveFromList_Click); undo turns
    /// them back on.
    /// </summary>
    public bool AutoSync { get; set; } = true;
    public bool AutoDiscover { get; set; } = true;

    /// <summary>
    /// Points ActiveRootPath at a configured root: kept when it names one, else the first root (or
    /// null without roots). Returns true when it changed, so the caller saves.
    /// </summary>
    public bool EnsureActiveRoot()
    {
        if (ActiveRootPath is not null && InstallationRoots.Any(root => JavaOperation.PathsEqual(root.Path, ActiveRootPath)))
        {
            return false;
        }

        var active = InstallationRoots.FirstOrDefault()?.Path;
        var changed = !string.Equals(active, ActiveRootPath, StringComparison.Ordinal);
        ActiveRootPath = active;
        return changed;
    }
}
