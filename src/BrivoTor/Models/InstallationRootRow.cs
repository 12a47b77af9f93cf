using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrivoTor.Models;

/// <summary>
/// Represents one installation root in the presentation table.
/// </summary>
public sealed class InstallationRootRow : INotifyPropertyChanged
{
    private bool _isCurrent;
    private bool _isRemovable;

    /// <summary>
    /// Creates a row from an immutable installation-root model.
    /// </summary>
    public InstallationRootRow(InstallationRoot root)
    {
        // Root never changes after construction, so Path and the automation names built from it
        // need no change notifications.
        Root = root;
    }

    /// <summary>
    /// Gets the immutable installation root represented by this row.
    /// </summary>
    public InstallationRoot Root { get; }

    /// <summary>
    /// Gets the absolute installation-root path.
    /// </summary>
    public string Path => Root.Path;

    /// <summary>
    /// Gets whether writing to this root requires Windows administrator rights.
    /// </summary>
    public bool RequiresElevationForWrites => Root.RequiresElevationForWrites;

    /// <summary>
    /// Gets or sets whether this root is the currently loaded installation root.
    /// </summary>
    public bool IsCurrent
    {
        get => _isCurrent;
        set
        {
            // Raising no event when the value is unchanged avoids redundant binding updates.
            if (_isCurrent == value)
            {
                return;
            }

            _isCurrent = value;
            OnPropertyChanged();
            // RowAutomationName is computed from IsCurrent, so it needs its own notification.
            // Without it, bound screen-reader labels keep the old text.
            OnPropertyChanged(nameof(RowAutomationName));
        }
    }

    /// <summary>
    /// Gets or sets whether the root can be removed from this session.
    /// </summary>
    public bool IsRemovable
    {
        get => _isRemovable;
        set
        {
            if (_isRemovable == value)
            {
                return;
            }

            _isRemovable = value;
            // No computed property reads IsRemovable, so only its own change is raised.
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the stable automation name for the row.
    /// </summary>
    public string RowAutomationName =>
        IsCurrent ? $"Current Java installation root, {Path}" : $"Java installation root, {Path}";

    /// <summary>
    /// Gets the stable automation name for the inline load command.
    /// </summary>
    public string LoadAutomationName => $"Load Java installation root, {Path}";

    /// <summary>
    /// Gets the stable automation name for the overflow command.
    /// </summary>
    public string OverflowAutomationName => $"More actions for Java installation root, {Path}";

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
