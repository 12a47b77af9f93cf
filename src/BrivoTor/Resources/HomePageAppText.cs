using BrivoTor.Localization;

namespace BrivoTor.Services;

/// <summary>
/// The home page's members of the AppText front.
/// </summary>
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
    public static string ChangeJavaHome => AppLocalization.Instance.Get("Home.ChangeJavaHome");
    public static string PathTargetComplete(BrivoTor.Models.EnvironmentScope scope, bool cleaned)
        => AppLocalization.Instance.Format(cleaned ? "Home.PathTargetCompleteCleaned" : "Home.PathTargetComplete", scope);
    public static string HomeOperationBusy => AppLocalization.Instance.Get("Home.HomeOperationBusy");
    public static string HomeMigrateReplacesTarget => AppLocalization.Instance.Get("Home.HomeMigrateReplacesTarget");
    public static string DeleteJavaHomeFilesInUseMessage => AppLocalization.Instance.Get("Home.DeleteJavaHomeFilesInUseMessage");
    public static string HomeDeleted => AppLocalization.Instance.Get("Home.HomeDeleted");
    public static string AddedPathMoved => AppLocalization.Instance.Get("Home.AddedPathMoved");
}
