using BrivoTor.Localization;
using BrivoTor.Models;

namespace BrivoTor.Helpers;

/// <summary>
/// One row of the home page's update-check status list: the installation being checked.
/// </summary>
public sealed class ProgressItem
{
    public ProgressItem(JavaInstallation javaInstallation)
    {
        JavaInstallation = javaInstallation;
    }

    public JavaInstallation JavaInstallation { get; }
}

/// <summary>
/// Thin front over AppLocalization for the keywords the home page's environment cards bind.
/// </summary>
public static class KeywordResources
{
    public static string Disabled => AppLocalization.Instance.Get("Home.Keyword.Disabled");
    public static string Missing => AppLocalization.Instance.Get("Home.Keyword.Missing");
}
