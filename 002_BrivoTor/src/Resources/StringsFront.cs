using BrivoTor.Localization;

namespace BrivoTor.Pages;

/// <summary>
/// Front over <see cref="AppLocalization"/> for the named texts the pages read as
/// <c>Strings.Name</c>. (The hidden-string table in Resources/Strings.cs is another class.)
/// </summary>
public static class Strings
{
    public static string OK => AppLocalization.Instance.Get("Strings_OK");
    public static string CouldNotUseRecommendedFolder => AppLocalization.Instance.Get("Strings_CouldNotUseRecommendedFolder");
}
