namespace BrivoTor.Localization;

// Thin fronts over AppLocalization holding the members the home page reads.

public static class Loc
{
    public static string Get(string key) => AppLocalization.Instance.Get("Home." + key);
}

public static class Text
{
    public static string AddPathUnderJavaHome => AppLocalization.Instance.Get("Home.AddPathUnderJavaHome");
    public static string AddPathsUnderJavaHomeToPath => AppLocalization.Instance.Get("Home.AddPathsUnderJavaHomeToPath");
    public static string AddedPathUnderJavaHomeToPath => AppLocalization.Instance.Get("Home.AddedPathUnderJavaHomeToPath");
    public static string ApplyPathOnly => AppLocalization.Instance.Get("Home.ApplyPathOnly");
    public static string ApplyingChanges => AppLocalization.Instance.Get("Home.ApplyingChanges");
    public static string DeleteRelatedPaths => AppLocalization.Instance.Get("Home.DeleteRelatedPaths");
    public static string EnvironmentVariable => AppLocalization.Instance.Get("Home.EnvironmentVariable");
    public static string JavaHomeApplyTo => AppLocalization.Instance.Get("Home.JavaHomeApplyTo");
    public static string JavaMasterCouldNotDetectMoreInstallationForSynchronizing => AppLocalization.Instance.Get("Home.JavaMasterCouldNotDetectMoreInstallationForSynchronizing");
    public static string JavaMasterCouldNotDetectVariablesThatCanBeSwitched => AppLocalization.Instance.Get("Home.JavaMasterCouldNotDetectVariablesThatCanBeSwitched");
    public static string JavaMasterCouldNotDetectVariablesThatCanBeApplied => AppLocalization.Instance.Get("Home.JavaMasterCouldNotDetectVariablesThatCanBeApplied");
    public static string JavaVersion => AppLocalization.Instance.Get("Home.JavaVersion");
    public static string ReferenceInstallation => AppLocalization.Instance.Get("Home.ReferenceInstallation");
    public static string RemoveFromScopePathPrefix => AppLocalization.Instance.Get("Home.RemoveFromScopePathPrefix");
    public static string RemoveFromScopePathSuffix => AppLocalization.Instance.Get("Home.RemoveFromScopePathSuffix");
    public static string Scope => AppLocalization.Instance.Get("Home.Scope");
    public static string SwitchPath => AppLocalization.Instance.Get("Home.SwitchPath");
    public static string SwitchPathApplyTo => AppLocalization.Instance.Get("Home.SwitchPathApplyTo");
    public static string SwitchPathOnly => AppLocalization.Instance.Get("Home.SwitchPathOnly");
    public static string SwitchedToSelectedJavaVersion => AppLocalization.Instance.Get("Home.SwitchedToSelectedJavaVersion");
    public static string TheRelatedJavaPathsAreBeingCleaned => AppLocalization.Instance.Get("Home.TheRelatedJavaPathsAreBeingCleaned");
}

public static class SR
{
    public static string Common_Cancel => AppLocalization.Instance.Get("Home.Common_Cancel");
    public static string Common_Confirm => AppLocalization.Instance.Get("Home.Common_Confirm");
    public static string Common_OK => AppLocalization.Instance.Get("Home.Common_OK");
    public static string HomePage_EnvironmentReference_None => AppLocalization.Instance.Get("Home.HomePage_EnvironmentReference_None");
    public static string HomePage_InstallConflict_Title => AppLocalization.Instance.Get("Home.HomePage_InstallConflict_Title");
    public static string HomePage_ShellReload_Path => AppLocalization.Instance.Get("Home.HomePage_ShellReload_Path");
    public static string HomePage_ShellReload_Title => AppLocalization.Instance.Get("Home.HomePage_ShellReload_Title");
    public static string HomePage_UpdateEnvironmentReferenceDialog_Content => AppLocalization.Instance.Get("Home.HomePage_UpdateEnvironmentReferenceDialog_Content");
    public static string HomePage_UpdateEnvironmentReferenceDialog_Primary => AppLocalization.Instance.Get("Home.HomePage_UpdateEnvironmentReferenceDialog_Primary");
    public static string HomePage_UpdateEnvironmentReferenceDialog_Title => AppLocalization.Instance.Get("Home.HomePage_UpdateEnvironmentReferenceDialog_Title");
    public static string HomePage_UpdateEnvironmentReference_Leave => AppLocalization.Instance.Get("Home.HomePage_UpdateEnvironmentReference_Leave");
    public static string HomePage_UpdateEnvironmentReference_Migrate => AppLocalization.Instance.Get("Home.HomePage_UpdateEnvironmentReference_Migrate");
}

public static class AppResources
{
    public static class HomePage
    {
        public static string BrokenJavaEntryReference => AppLocalization.Instance.Get("Home.BrokenJavaEntryReference");
        public static string BrokenJavaHomeTip => AppLocalization.Instance.Get("Home.BrokenJavaHomeTip");
        public static string BrokenPathTip => AppLocalization.Instance.Get("Home.BrokenPathTip");
        public static string CleanUpAllJavaHomeEntries => AppLocalization.Instance.Get("Home.CleanUpAllJavaHomeEntries");
        public static string ConfiguredJavaHomeTip => AppLocalization.Instance.Get("Home.ConfiguredJavaHomeTip");
        public static string ConfiguredPathTip => AppLocalization.Instance.Get("Home.ConfiguredPathTip");
        public static string CopyJavaHomePath => AppLocalization.Instance.Get("Home.CopyJavaHomePath");
        public static string CopyReference => AppLocalization.Instance.Get("Home.CopyReference");
        public static string CopyThisPath => AppLocalization.Instance.Get("Home.CopyThisPath");
        public static string EffectiveJavaHomeTip => AppLocalization.Instance.Get("Home.EffectiveJavaHomeTip");
        public static string EffectivePathTip => AppLocalization.Instance.Get("Home.EffectivePathTip");
        public static string EnvironmentCopy => AppLocalization.Instance.Get("Home.EnvironmentCopy");
        public static string EnvironmentTip => AppLocalization.Instance.Get("Home.EnvironmentTip");
        public static string ExternalJavaHomeTip => AppLocalization.Instance.Get("Home.ExternalJavaHomeTip");
        public static string ExternalPathTip => AppLocalization.Instance.Get("Home.ExternalPathTip");
        public static string FixThisJavaEntry => AppLocalization.Instance.Get("Home.FixThisJavaEntry");
        public static string JavaHomeAndBinNotConfigured => AppLocalization.Instance.Get("Home.JavaHomeAndBinNotConfigured");
        public static string MachineJavaHomeTip => AppLocalization.Instance.Get("Home.MachineJavaHomeTip");
        public static string MachinePathTip => AppLocalization.Instance.Get("Home.MachinePathTip");
        public static string NoJavaNotConfigured => AppLocalization.Instance.Get("Home.NoJavaNotConfigured");
        public static string OpenFile => AppLocalization.Instance.Get("Home.OpenFile");
        public static string RemoveThisJavaEntry => AppLocalization.Instance.Get("Home.RemoveThisJavaEntry");
        public static string RepairJavaHomePath => AppLocalization.Instance.Get("Home.RepairJavaHomePath");
        public static string SwitchTo => AppLocalization.Instance.Get("Home.SwitchTo");
        public static string SystemPath => AppLocalization.Instance.Get("Home.SystemPath");
        public static string UserJavaHomeTip => AppLocalization.Instance.Get("Home.UserJavaHomeTip");
        public static string UserPath => AppLocalization.Instance.Get("Home.UserPath");
        public static string UserPathTip => AppLocalization.Instance.Get("Home.UserPathTip");
    }

    public static class Common
    {
        public static string Apply => AppLocalization.Instance.Get("Home.Apply");
        public static string LaterOrNow => AppLocalization.Instance.Get("Home.LaterOrNow");
    }
}

/// <summary>
/// Keys of the home page texts that callers read through AppLocalization directly.
/// </summary>
public static class AppStringKeys
{
    public const string DetectedTotal = "Home.DetectedTotal";
    public const string InstallTargetExistsBody = "Home.InstallTargetExistsBody";
    public const string InstallTargetExistsInstruction = "Home.InstallTargetExistsInstruction";
    public const string InstallTargetExistsWarning = "Home.InstallTargetExistsWarning";
    public const string PluralSuffix = "Home.PluralSuffix";
    public const string RuntimeWord = "Home.RuntimeWord";
    public const string SortNewest = "Home.SortNewest";
    public const string SortOldest = "Home.SortOldest";
    public const string SortVendor = "Home.SortVendor";
    public const string WarningSymbolName = "Home.WarningSymbolName";
}

public static class LocalizationCatalog
{
    public static string InstallTargetConflict => AppLocalization.Instance.Get("Home.InstallTargetConflict");
    public static string LicenseAgreementLeading => AppLocalization.Instance.Get("Home.LicenseAgreementLeading");
    public static string LicenseAgreementTrailing => AppLocalization.Instance.Get("Home.LicenseAgreementTrailing");
    public static string LicenseWarningAttentionMessage => AppLocalization.Instance.Get("Home.LicenseWarningAttentionMessage");
    public static string LicenseWarningAttentionTitle => AppLocalization.Instance.Get("Home.LicenseWarningAttentionTitle");
    public static string LicenseWarningRestrictedMessage => AppLocalization.Instance.Get("Home.LicenseWarningRestrictedMessage");
    public static string LicenseWarningRestrictedTitle => AppLocalization.Instance.Get("Home.LicenseWarningRestrictedTitle");
    public static string MetadataLoadingMajors => AppLocalization.Instance.Get("Home.MetadataLoadingMajors");
    public static string MetadataLoadingRelease => AppLocalization.Instance.Get("Home.MetadataLoadingRelease");
    public static string MetadataRefreshFailed => AppLocalization.Instance.Get("Home.MetadataRefreshFailed");
    public static string MetadataUnavailable => AppLocalization.Instance.Get("Home.MetadataUnavailable");
    public static string VersionUnavailable => AppLocalization.Instance.Get("Home.VersionUnavailable");

    // An automation id, not a text.
    public const string AutomationLicenseAgreementHyperlink = "Dialog.LicenseAgreementHyperlink";
}

public static class EnvironmentVariables
{
    public static string Java11OrLaterHomeHint => AppLocalization.Instance.Get("Home.Java11OrLaterHomeHint");
    public static string PathTargetHint => AppLocalization.Instance.Get("Home.PathTargetHint");
}
