using System.Globalization;

namespace BrivoTor.Localization;

/// <summary>
/// The one store of the app's UI texts: key → English text. Every text front (Res, AppText,
/// Strings, L, Loc, …) reads its texts from here, so the same text is kept once.
/// </summary>
public sealed class AppLocalization
{
    public static AppLocalization Instance { get; } = new();

    private static readonly Dictionary<string, string> Texts = new(StringComparer.Ordinal)
    {
        // ── Services and models ──────────────────────────────────────────────

        // ── App, MainWindow, onboarding and controls ─────────────────────────
        ["Shell_LegalGate_EvaluationStep"] = "checking the local agreement versions",
        ["Shell_LicenseFailure_Title"] = "BrivoTor cannot start",
        ["Shell_LicenseFailure_MessageFormat"] = "BrivoTor stopped because {0} failed. The details are in the log folder.",
        ["Shell_LegalAgreement_NewInstallationTitle"] = "Before you start",
        ["Shell_LegalAgreement_DocumentUpdateTitle"] = "Updated terms",
        ["Shell_LegalAgreement_Accept"] = "Accept and continue",
        ["Shell_LicenseSaveFailure_Title"] = "Your acceptance could not be saved",
        ["Shell_LicenseSaveFailure_Message"] = "BrivoTor records your acceptance before it continues. Try again, or exit and start BrivoTor later.",
        ["Shell_Retry"] = "Retry",
        ["Shell_Exit"] = "Exit",
        ["Shell_Cancel"] = "Cancel",
        ["Shell_PendingOperations_Title"] = "Downloads or updates are still running",
        ["Shell_PendingOperations_CloseMessage"] = "Closing BrivoTor stops the downloads and updates that are still running.",
        ["Shell_PendingOperations_ResetMessage"] = "Resetting BrivoTor stops the downloads and updates that are still running.",
        ["Shell_PendingOperations_Confirm"] = "Stop them",
        ["Strings_OK"] = "OK",
        ["Strings_CouldNotUseRecommendedFolder"] = @"C:\Java could not be used",
        ["LegalText_Title"] = "BrivoTor License Agreement",
        ["LegalAcknowledgement_NewInstallationIntroduction"] = "Please review the license agreement and the privacy notice before you use BrivoTor.",
        ["LegalAcknowledgement_NewInstallationLicenseOnlyIntroduction"] = "Please review the license agreement before you use BrivoTor.",
        ["LegalAcknowledgement_NewInstallationPrivacyOnlyIntroduction"] = "Please review the privacy notice before you use BrivoTor.",
        ["LegalAcknowledgement_DocumentUpdateIntroduction"] = "The license agreement and the privacy notice have changed since you last accepted them. Please review both to continue using BrivoTor.",
        ["LegalAcknowledgement_LicensePrivacyUpdateIntroduction"] = "The license agreement has changed since you last accepted it. Please review it to continue using BrivoTor.",
        ["LegalAcknowledgement_PrivacyUpdateIntroduction"] = "The privacy notice has changed since you last read it. Please review it to continue using BrivoTor.",
        ["LegalAcknowledgement_OpenOnlineTermsRevisionAutomationNamePrefix"] = "Open the online copy of ",
        ["LegalAcknowledgement_OpenOnlinePrivacyPolicyAutomationName"] = "Open the online copy of the privacy notice.",
        ["LegalAcknowledgement_AcceptBothPrefix"] = "I have read and accept the ",
        ["LegalAcknowledgement_AcceptBothMiddle"] = ", and I have read the privacy notice.",
        ["LegalAcknowledgement_AcceptLicenseSuffix"] = ".",
        ["LegalAcknowledgement_AcknowledgePrivacyText"] = "I have read the privacy notice.",
        ["LegalAcknowledgement_CannotOpenStatus"] = "The link could not be opened. Use Read local copy to review the document here.",
        ["LegalAcknowledgement_PrivacyNoticeTitle"] = "Privacy notice",
        ["LegalAcknowledgement_FullTextOfAutomationNamePrefix"] = "Full text of ",
        ["LegalAcknowledgement_RevisionLabel"] = "Revision ",
        ["LegalAcknowledgement_EffectiveLabel"] = " · effective ",
        ["ThirdPartyLicensesSearchPlaceholder"] = "Search packages and licenses",
        ["ThirdPartyLicensesSearchBox"] = "Search third-party acknowledgements",
        ["ThirdPartyLicensesNoSearchResults"] = "No package matches your search.",
        ["ThirdPartyLicensesDialogTitle"] = "Third-party acknowledgements",
        ["ThirdPartyLicensesDialogAuthors"] = "Authors",
        ["ThirdPartyLicensesDialogPackageLink"] = "Project website",
        ["ThirdPartyLicensesDialogLicenseLink"] = "License",
        ["ThirdPartyLicensesDialogFullLicense"] = "Full license text",
        ["ThirdPartyLicensesValidationWarningTitle"] = "The license record of this package is incomplete",
        ["ThirdPartyLicensesNotSpecified"] = "not specified",
        ["ColonSeparator"] = ": ",
        ["java.deletion.removeConfirmation"] = "The installation folder and everything in it will be deleted. This cannot be undone.",
        ["controls.selectedPath"] = "Folder",
        ["controls.scanningReferences"] = "Looking for environment variables that point to this installation",
        ["java.deletion.scanning"] = "Looking for environment variables that point to this installation…",
        ["controls.deletionHasNoReferences"] = "No environment variable points to this installation.",
        ["common.separator"] = " · ",
        ["java.deletion.updateReference"] = "Remove the reference",
        ["java.deletion.summary.single"] = "One environment variable points to this installation. A selected reference is removed with it.",
        ["java.deletion.summary.multiple"] = "{0} environment variables point to this installation. Selected references are removed with it.",
        ["java.deletion.scanError"] = "Environment variables could not be checked",
        ["java.deletion.scanErrorSuffix"] = " Retry the check, or delete the folder and leave the environment variables as they are.",
        ["common.retry"] = "Retry",
        ["java.deletion.scanFailed"] = "The check of the environment variables failed.",
        ["environment.scopeUser"] = "User",
        ["environment.scopeSystem"] = "System",

        // ── Settings page ────────────────────────────────────────────────────

        // ── Home page ────────────────────────────────────────────────────────

    };

    public string Get(string key) => Texts.TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);
}
