using BrivoTor.Localization;

namespace BrivoTor.Properties;

/// <summary>
/// Texts of the installation-root check, read from AppLocalization.
/// </summary>
internal static class AppStrings
{
    public static string Validation_InvalidInstallation_Title => Get(nameof(Validation_InvalidInstallation_Title));
    public static string InstallLocation_Invalid_Description => Get(nameof(InstallLocation_Invalid_Description));
    public static string InstallLocation_Invalid_PermissionDenied_Description => Get(nameof(InstallLocation_Invalid_PermissionDenied_Description));
    public static string InstallLocation_NeedsElevation_Title => Get(nameof(InstallLocation_NeedsElevation_Title));
    public static string InstallLocation_NeedsElevation_Description => Get(nameof(InstallLocation_NeedsElevation_Description));

    private static string Get(string key) => AppLocalization.Instance.Get(key);
}
