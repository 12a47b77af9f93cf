using BrivoTor.Localization;

namespace BrivoTor.Controls;

/// <summary>
/// Front over <see cref="AppLocalization"/> for the legal acknowledgement texts.
/// </summary>
public static class Shell
{
    public static class LegalAcknowledgement
    {
        public static string NewInstallationIntroduction => Get(nameof(NewInstallationIntroduction));
        public static string NewInstallationLicenseOnlyIntroduction => Get(nameof(NewInstallationLicenseOnlyIntroduction));
        public static string NewInstallationPrivacyOnlyIntroduction => Get(nameof(NewInstallationPrivacyOnlyIntroduction));
        public static string DocumentUpdateIntroduction => Get(nameof(DocumentUpdateIntroduction));
        public static string LicensePrivacyUpdateIntroduction => Get(nameof(LicensePrivacyUpdateIntroduction));
        public static string PrivacyUpdateIntroduction => Get(nameof(PrivacyUpdateIntroduction));
        public static string OpenOnlineTermsRevisionAutomationNamePrefix => Get(nameof(OpenOnlineTermsRevisionAutomationNamePrefix));
        public static string OpenOnlinePrivacyPolicyAutomationName => Get(nameof(OpenOnlinePrivacyPolicyAutomationName));
        public static string AcceptBothPrefix => Get(nameof(AcceptBothPrefix));
        public static string AcceptBothMiddle => Get(nameof(AcceptBothMiddle));
        public static string AcceptLicenseSuffix => Get(nameof(AcceptLicenseSuffix));
        public static string AcknowledgePrivacyText => Get(nameof(AcknowledgePrivacyText));
        public static string CannotOpenStatus => Get(nameof(CannotOpenStatus));
        public static string PrivacyNoticeTitle => Get(nameof(PrivacyNoticeTitle));
        public static string FullTextOfAutomationNamePrefix => Get(nameof(FullTextOfAutomationNamePrefix));
        public static string RevisionLabel => Get(nameof(RevisionLabel));
        public static string EffectiveLabel => Get(nameof(EffectiveLabel));

        private static string Get(string name) => AppLocalization.Instance.Get("LegalAcknowledgement_" + name);
    }
}

/// <summary>
/// Front over <see cref="AppLocalization"/> for the name of the licence document.
/// </summary>
public static class LegalText
{
    public static string Title => AppLocalization.Instance.Get("LegalText_Title");
}

/// <summary>
/// Front over <see cref="AppLocalization"/> for the texts the controls look up by key.
/// </summary>
public sealed class LocalizationService
{
    public static LocalizationService Instance { get; } = new();

    public string GetString(string key) => AppLocalization.Instance.Get(key);
}
