namespace BrivoTor;

/// <summary>
/// Values stored under SettingsKeys.Theme; they are also the Tag values of the theme menu items.
/// </summary>
public static class AppTheme
{
    public const string System = "System";
    public const string Light = "Light";
    public const string Dark = "Dark";
}
