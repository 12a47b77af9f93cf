namespace BrivoTor.Localization;

// Thin fronts over AppLocalization holding the members the home page reads.

public static partial class AppText
{
    public static string AddPath => AppLocalization.Instance.Get("Home.AddPath");
    public static string AdjustedWindowsEntriesDescription => AppLocalization.Instance.Get("Home.AdjustedWindowsEntriesDescription");
    public static string Cancel => AppLocalization.Instance.Get("Home.Cancel");
    public static string CancelAction => AppLocalization.Instance.Get("Home.CancelAction");
    public static string ChooseEnvironmentRow => AppLocalization.Instance.Get("Home.ChooseEnvironmentRow");
    public static string ChoosePersistentJavaHome => AppLocalization.Instance.Get("Home.ChoosePersistentJavaHome");
    public static string ClearJavaHome => AppLocalization.Instance.Get("Home.ClearJavaHome");
    public static string ClearScopeAction => AppLocalization.Instance.Get("Home.ClearScopeAction");
    public static string ClearScopeTitlePrefix => AppLocalization.Instance.Get("Home.ClearScopeTitlePrefix");
    public static string ClearScopeTitleSuffix => AppLocalization.Instance.Get("Home.ClearScopeTitleSuffix");
    public static string CloseWindowConfirmButton => AppLocalization.Instance.Get("Home.CloseWindowConfirmButton");
    public static string Confirm => AppLocalization.Instance.Get("Home.Confirm");
    public static string ConfirmClearButton => AppLocalization.Instance.Get("Home.ConfirmClearButton");
    public static string ConfirmDeleteTitle => AppLocalization.Instance.Get("Home.ConfirmDeleteTitle");
    public static string ConfirmMigrateButton => AppLocalization.Instance.Get("Home.ConfirmMigrateButton");
    public static string CopyCommand => AppLocalization.Instance.Get("Home.CopyCommand");
    public static string Delete => AppLocalization.Instance.Get("Home.Delete");
    public static string DeleteBlockedCloseButton => AppLocalization.Instance.Get("Home.DeleteBlockedCloseButton");
    public static string DeleteBlockedCopyCommandButton => AppLocalization.Instance.Get("Home.DeleteBlockedCopyCommandButton");
    public static string DeleteJavaHomeFilesBlockedCloseButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesBlockedCloseButton");
    public static string DeleteJavaHomeFilesBlockedCopiedCloseButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesBlockedCopiedCloseButton");
    public static string DeleteJavaHomeFilesBlockedCopiedTitle => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesBlockedCopiedTitle");
    public static string DeleteJavaHomeFilesBlockedCopyCommandButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesBlockedCopyCommandButton");
    public static string DeleteJavaHomeFilesBlockedMessage => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesBlockedMessage");
    public static string DeleteJavaHomeFilesBlockedTitle => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesBlockedTitle");
    public static string DeleteJavaHomeFilesButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesButton");
    public static string DeleteJavaHomeFilesRescanButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesRescanButton");
    public static string DeleteJavaHomeReferencesCloseConfirmMessage => AppLocalization.Instance.Get("Home.DeleteJavaHomeReferencesCloseConfirmMessage");
    public static string DeleteJavaHomeReferencesCloseConfirmTitle => AppLocalization.Instance.Get("Home.DeleteJavaHomeReferencesCloseConfirmTitle");
    public static string DeleteJavaHomeRemoveReferencesButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeRemoveReferencesButton");
    public static string DeleteJavaHomeSelectedReferencesButton => AppLocalization.Instance.Get("Home.DeleteJavaHomeSelectedReferencesButton");
    public static string DeleteProtectedJavaHomeRootFormat => AppLocalization.Instance.Get("Home.DeleteProtectedJavaHomeRootFormat");
    public static string EditComplete => AppLocalization.Instance.Get("Home.EditComplete");
    public static string EnvironmentChangedReread => AppLocalization.Instance.Get("Home.EnvironmentChangedReread");
    public static string EnvironmentVerificationTimedOut => AppLocalization.Instance.Get("Home.EnvironmentVerificationTimedOut");
    public static string Files => AppLocalization.Instance.Get("Home.Files");
    public static string HomeCleanPathPrefix => AppLocalization.Instance.Get("Home.HomeCleanPathPrefix");
    public static string HomeCleanPathSuffix => AppLocalization.Instance.Get("Home.HomeCleanPathSuffix");
    public static string HomeCleanedLegacyEntries => AppLocalization.Instance.Get("Home.HomeCleanedLegacyEntries");
    public static string HomeCleaningStatus => AppLocalization.Instance.Get("Home.HomeCleaningStatus");
    public static string HomeClearingStatus => AppLocalization.Instance.Get("Home.HomeClearingStatus");
    public static string HomeInstallationFolderMissing => AppLocalization.Instance.Get("Home.HomeInstallationFolderMissing");
    public static string HomeInstallationsEmpty => AppLocalization.Instance.Get("Home.HomeInstallationsEmpty");
    public static string HomeLoadingPreferences => AppLocalization.Instance.Get("Home.HomeLoadingPreferences");
    public static string HomeLoadingPreferencesDetail => AppLocalization.Instance.Get("Home.HomeLoadingPreferencesDetail");
    public static string HomeLoadingScanning => AppLocalization.Instance.Get("Home.HomeLoadingScanning");
    public static string HomeLoadingScanningDetail => AppLocalization.Instance.Get("Home.HomeLoadingScanningDetail");
    public static string HomeLoadingUpdates => AppLocalization.Instance.Get("Home.HomeLoadingUpdates");
    public static string HomeLoadingUpdatesDetail => AppLocalization.Instance.Get("Home.HomeLoadingUpdatesDetail");
    public static string HomeNoUpdateTargets => AppLocalization.Instance.Get("Home.HomeNoUpdateTargets");
    public static string HomeOpenFolderFailed => AppLocalization.Instance.Get("Home.HomeOpenFolderFailed");
    public static string HomeOtherPathEntries => AppLocalization.Instance.Get("Home.HomeOtherPathEntries");
    public static string HomeReassignRemoveSuffix => AppLocalization.Instance.Get("Home.HomeReassignRemoveSuffix");
    public static string HomeReassignTitlePrefix => AppLocalization.Instance.Get("Home.HomeReassignTitlePrefix");
    public static string HomeReassigned => AppLocalization.Instance.Get("Home.HomeReassigned");
    public static string HomeReassigningStatus => AppLocalization.Instance.Get("Home.HomeReassigningStatus");
    public static string HomeUnableToOpenFolder => AppLocalization.Instance.Get("Home.HomeUnableToOpenFolder");
    public static string HomeUpdateCheckFailed => AppLocalization.Instance.Get("Home.HomeUpdateCheckFailed");
    public static string InspectAfterApply => AppLocalization.Instance.Get("Home.InspectAfterApply");
    public static string ItemSeparator => AppLocalization.Instance.Get("Home.ItemSeparator");
    public static string JavaHomeChangeEnvironmentOnlyPromptFormat => AppLocalization.Instance.Get("Home.JavaHomeChangeEnvironmentOnlyPromptFormat");
    public static string JavaHomeCleared => AppLocalization.Instance.Get("Home.JavaHomeCleared");
    public static string JavaHomeDeleteCanceled => AppLocalization.Instance.Get("Home.JavaHomeDeleteCanceled");
    public static string JavaHomeDeleteProtectionSaveFailed => AppLocalization.Instance.Get("Home.JavaHomeDeleteProtectionSaveFailed");
    public static string JavaHomeFilesReplaced => AppLocalization.Instance.Get("Home.JavaHomeFilesReplaced");
    public static string JavaHomeFilesRestoreFailed => AppLocalization.Instance.Get("Home.JavaHomeFilesRestoreFailed");
    public static string JavaHomeTargetPrompt => AppLocalization.Instance.Get("Home.JavaHomeTargetPrompt");
    public static string MachineScope => AppLocalization.Instance.Get("Home.MachineScope");
    public static string MachineScopeDescription => AppLocalization.Instance.Get("Home.MachineScopeDescription");
    public static string MetricSeparator => AppLocalization.Instance.Get("Home.MetricSeparator");
    public static string MigrateJavaHomeAction => AppLocalization.Instance.Get("Home.MigrateJavaHomeAction");
    public static string MigrateJavaHomeVerifyFailed => AppLocalization.Instance.Get("Home.MigrateJavaHomeVerifyFailed");
    public static string MigratePathAction => AppLocalization.Instance.Get("Home.MigratePathAction");
    public static string NewJavaHomeTitle => AppLocalization.Instance.Get("Home.NewJavaHomeTitle");
    public static string NewPathEntryTitle => AppLocalization.Instance.Get("Home.NewPathEntryTitle");
    public static string NoCleanableLegacyEntries => AppLocalization.Instance.Get("Home.NoCleanableLegacyEntries");
    public static string NoEnvironmentJavaTitle => AppLocalization.Instance.Get("Home.NoEnvironmentJavaTitle");
    public static string NoLocalJavaFound => AppLocalization.Instance.Get("Home.NoLocalJavaFound");
    public static string PathCleanupMachineMessage => AppLocalization.Instance.Get("Home.PathCleanupMachineMessage");
    public static string PathCleanupNoCandidates => AppLocalization.Instance.Get("Home.PathCleanupNoCandidates");
    public static string PathCleanupOptionalVisibility => AppLocalization.Instance.Get("Home.PathCleanupOptionalVisibility");
    public static string PathCleanupReplaceButton => AppLocalization.Instance.Get("Home.PathCleanupReplaceButton");
    public static string PathCleanupTitle => AppLocalization.Instance.Get("Home.PathCleanupTitle");
    public static string PathCleanupUserMessage => AppLocalization.Instance.Get("Home.PathCleanupUserMessage");
    public static string PathTargetPrompt => AppLocalization.Instance.Get("Home.PathTargetPrompt");
    public static string RemoveFromList => AppLocalization.Instance.Get("Home.RemoveFromList");
    public static string RemovedFromList => AppLocalization.Instance.Get("Home.RemovedFromList");
    public static string ReplaceButton => AppLocalization.Instance.Get("Home.ReplaceButton");
    public static string SaveImageCopyFailed => AppLocalization.Instance.Get("Home.SaveImageCopyFailed");
    public static string SelectPathCleanupMessage => AppLocalization.Instance.Get("Home.SelectPathCleanupMessage");
    public static string Space => AppLocalization.Instance.Get("Home.Space");
    public static string UndoRemove => AppLocalization.Instance.Get("Home.UndoRemove");
    public static string UserScope => AppLocalization.Instance.Get("Home.UserScope");
    public static string UserScopeDescription => AppLocalization.Instance.Get("Home.UserScopeDescription");

    public static string ClearJavaHomeComplete(BrivoTor.Models.EnvironmentScope scope)
        => AppLocalization.Instance.Format("Home.ClearJavaHomeComplete", scope);
}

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
    public static string JavaMasterCouldNotDetectvariablesThatCanBeApplied => AppLocalization.Instance.Get("Home.JavaMasterCouldNotDetectvariablesThatCanBeApplied");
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
        public static string BrokenJavaHomeTipt => AppLocalization.Instance.Get("Home.BrokenJavaHomeTipt");
        public static string BrokenPathTipt => AppLocalization.Instance.Get("Home.BrokenPathTipt");
        public static string CleanUpAllJavaHoseEntries => AppLocalization.Instance.Get("Home.CleanUpAllJavaHoseEntries");
        public static string ConfiguredJavaHomeTipt => AppLocalization.Instance.Get("Home.ConfiguredJavaHomeTipt");
        public static string ConfiguredPathTipt => AppLocalization.Instance.Get("Home.ConfiguredPathTipt");
        public static string CopyJavaHomePath => AppLocalization.Instance.Get("Home.CopyJavaHomePath");
        public static string CopyReference => AppLocalization.Instance.Get("Home.CopyReference");
        public static string CopyThisPath => AppLocalization.Instance.Get("Home.CopyThisPath");
        public static string EffectiveJavaHomeTipt => AppLocalization.Instance.Get("Home.EffectiveJavaHomeTipt");
        public static string EffectivePathTipt => AppLocalization.Instance.Get("Home.EffectivePathTipt");
        public static string EnvironmentCopy => AppLocalization.Instance.Get("Home.EnvironmentCopy");
        public static string EnvironmentTipt => AppLocalization.Instance.Get("Home.EnvironmentTipt");
        public static string ExternalJavaHomeTipt => AppLocalization.Instance.Get("Home.ExternalJavaHomeTipt");
        public static string ExternalPathTipt => AppLocalization.Instance.Get("Home.ExternalPathTipt");
        public static string FixThisJavaEntry => AppLocalization.Instance.Get("Home.FixThisJavaEntry");
        public static string JavaHomeAndBinNotConfigured => AppLocalization.Instance.Get("Home.JavaHomeAndBinNotConfigured");
        public static string MachineJavaHomeTipt => AppLocalization.Instance.Get("Home.MachineJavaHomeTipt");
        public static string MachinePathTipt => AppLocalization.Instance.Get("Home.MachinePathTipt");
        public static string NoJavaNotConfigured => AppLocalization.Instance.Get("Home.NoJavaNotConfigured");
        public static string OpenFile => AppLocalization.Instance.Get("Home.OpenFile");
        public static string RemoveThisJavaEntry => AppLocalization.Instance.Get("Home.RemoveThisJavaEntry");
        public static string RepairJavaHosePath => AppLocalization.Instance.Get("Home.RepairJavaHosePath");
        public static string SwitchTo => AppLocalization.Instance.Get("Home.SwitchTo");
        public static string SystemPath => AppLocalization.Instance.Get("Home.SystemPath");
        public static string UserJavaHomeTipt => AppLocalization.Instance.Get("Home.UserJavaHomeTipt");
        public static string UserPath => AppLocalization.Instance.Get("Home.UserPath");
        public static string UserPathTipt => AppLocalization.Instance.Get("Home.UserPathTipt");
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

public static partial class Strings
{
    public static string AddDialog_Distribution_Title => AppLocalization.Instance.Get("Home.AddDialog_Distribution_Title");
    public static string AddDialog_Install => AppLocalization.Instance.Get("Home.AddDialog_Install");
    public static string AddDialog_License_ConsentAutomation => AppLocalization.Instance.Get("Home.AddDialog_License_ConsentAutomation");
    public static string AddDialog_License_Heading => AppLocalization.Instance.Get("Home.AddDialog_License_Heading");
    public static string AddDialog_License_WarningTitle => AppLocalization.Instance.Get("Home.AddDialog_License_WarningTitle");
    public static string AddDialog_LoadingDetails => AppLocalization.Instance.Get("Home.AddDialog_LoadingDetails");
    public static string AddDialog_LoadingDetailsAutomation => AppLocalization.Instance.Get("Home.AddDialog_LoadingDetailsAutomation");
    public static string AddDialog_Major_Title => AppLocalization.Instance.Get("Home.AddDialog_Major_Title");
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
