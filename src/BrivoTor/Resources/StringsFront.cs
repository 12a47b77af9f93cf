using BrivoTor.Localization;

namespace BrivoTor.Pages;

/// <summary>
/// Front over <see cref="AppLocalization"/> for the named texts the pages read as
/// <c>Strings.Name</c>.
/// </summary>
public static class Strings
{
    public static string OK => AppLocalization.Instance.Get("Strings_OK");
    public static string CouldNotUseRecommendedFolder => AppLocalization.Instance.Get("Strings_CouldNotUseRecommendedFolder");
    public static string AddDialog_Distribution_Title => AppLocalization.Instance.Get("Home.AddDialog_Distribution_Title");
    public static string AddDialog_Install => AppLocalization.Instance.Get("Home.AddDialog_Install");
    public static string AddDialog_License_ConsentAutomation => AppLocalization.Instance.Get("Home.AddDialog_License_ConsentAutomation");
    public static string AddDialog_License_Heading => AppLocalization.Instance.Get("Home.AddDialog_License_Heading");
    public static string AddDialog_License_WarningTitle => AppLocalization.Instance.Get("Home.AddDialog_License_WarningTitle");
    public static string AddDialog_LoadingDetails => AppLocalization.Instance.Get("Home.AddDialog_LoadingDetails");
    public static string AddDialog_LoadingDetailsAutomation => AppLocalization.Instance.Get("Home.AddDialog_LoadingDetailsAutomation");
    public static string AddDialog_LoadingMetadataStatus => AppLocalization.Instance.Get("Home.AddDialog_LoadingDetails");
    public static string AddDialog_Major_Title => AppLocalization.Instance.Get("Home.AddDialog_Major_Title");
    public static string AddDialog_MetadataReadyFormat => AppLocalization.Instance.Get("Home.AddDialog_MetadataReadyFormat");
    public static string AddDialog_NoEffectiveConsent => AppLocalization.Instance.Get("Home.AddDialog_NoEffectiveConsent");
    public static string AddDialog_Title => AppLocalization.Instance.Get("Home.AddDialog_Title");
    public static string AddDialog_Variant_Title => AppLocalization.Instance.Get("Home.AddDialog_Variant_Title");
    public static string General_Cancel => AppLocalization.Instance.Get("Home.General_Cancel");
    public static string HomeActivation_ConfigureRootFirst => AppLocalization.Instance.Get("Home.HomeActivation_ConfigureRootFirst");
    public static string RemoveDialog_Delete => AppLocalization.Instance.Get("Home.RemoveDialog_Delete");
    public static string RemoveDialog_Deleted_Item_Plural => AppLocalization.Instance.Get("Home.RemoveDialog_Deleted_Item_Plural");
    public static string RemoveDialog_Deleted_Item_Singular => AppLocalization.Instance.Get("Home.RemoveDialog_Deleted_Item_Singular");
    public static string RemoveDialog_Deleted_Prefix => AppLocalization.Instance.Get("Home.RemoveDialog_Deleted_Prefix");
    public static string RemoveDialog_Deleted_Skipped => AppLocalization.Instance.Get("Home.RemoveDialog_Deleted_Skipped");
    public static string RemoveDialog_Deleted_Suffix => AppLocalization.Instance.Get("Home.RemoveDialog_Deleted_Suffix");
    public static string RemoveDialog_Deleting => AppLocalization.Instance.Get("Home.RemoveDialog_Deleting");
    public static string RemoveDialog_DeletingWithReferences => AppLocalization.Instance.Get("Home.RemoveDialog_DeletingWithReferences");
    public static string RemoveDialog_OperationCancelled => AppLocalization.Instance.Get("Home.RemoveDialog_OperationCancelled");
    public static string RemoveDialog_ScanError => AppLocalization.Instance.Get("Home.RemoveDialog_ScanError");
    public static string RemoveDialog_ScanErrorAfterDeletion => AppLocalization.Instance.Get("Home.RemoveDialog_ScanErrorAfterDeletion");
    public static string RemoveDialog_Title_Prefix => AppLocalization.Instance.Get("Home.RemoveDialog_Title_Prefix");
    public static string RemoveDialog_Title_Suffix => AppLocalization.Instance.Get("Home.RemoveDialog_Title_Suffix");
}
