namespace BrivoTor.Controls;

/// <summary>
/// Keys of application resources (App.xaml and WinUI's XamlControlsResources) and display
/// formats the controls read.
/// </summary>
public static class Theme
{
    public const string ControlCornerKey = "ControlCornerRadius";

    /// <summary>
    /// Short date of the current culture.
    /// </summary>
    public const string DateFormat = "d";
}

public static class Tokens
{
    public const string CaptionTextStyle = "CaptionTextBlockStyle";
    public const string TextSecondaryBrush = "TextFillColorSecondaryBrush";
}
