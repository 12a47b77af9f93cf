using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using BrivoTor.Models;
using BrivoTor.Services;
using Windows.System;

namespace BrivoTor.Controls;

/// <summary>
/// Presents the License and privacy notice for new installations or modified documents.
/// </summary>
/// <remarks>
/// This view describes every document that needs confirmation and exposes the current revision metadata. Online links open the canonical public documents, while the full-text flyouts always show the resources currently embedded in this build.
/// </remarks>
public sealed partial class LegalAcknowledgementContent : UserControl
{
    private readonly LegalGateDecision _decision;
    private readonly Uri _licenseUri;
    private readonly Uri _privacyUri;
    private Flyout? _documentFlyout;

    /// <summary>
    /// Occurs after the confirmation state changes and can authorize the controller's next action.
    /// </summary>
    public event EventHandler? AcknowledgementChanged;

    /// <summary>
    /// Initializes the disclosure from the current license and privacy decision.
    /// </summary>
    /// <param name="decision">Required acceptance and acknowledgement decision; must not be null.</param>
    /// <remarks>
    /// The term URL uses the License revision and the privacy URL uses the Privacy revision embedded
    /// in this build.
    /// </remarks>
    public LegalAcknowledgementContent(LegalGateDecision decision)
    {
        // The null check runs before InitializeComponent so a missing decision fails before any UI
        // is built.
        _decision = decision ?? throw new ArgumentNullException(nameof(decision));
        InitializeComponent();
        // Both links are resolved from the bundled document revisions, so the online copy matches
        // the text embedded in this build.
        _licenseUri = AppMetadata.GetLegalDocumentUri(LegalDocumentKind.License, decision.Bundle.License.Descriptor.DocumentRevision);
        _privacyUri = AppMetadata.GetLegalDocumentUri(LegalDocumentKind.Privacy, decision.Bundle.Privacy.Descriptor.DocumentRevision);
        // Presentation and acknowledgement setup both read _decision and the named elements, so
        // they must follow InitializeComponent.
        ConfigurePresentation();
        ConfigureAcknowledgements();
    }

    /// <summary>
    /// Indicates whether the acknowledgement checkbox is checked.
    /// </summary>
    public bool IsComplete => LegalAcknowledgement.IsChecked == true;

    /// <summary>
    /// Constrains the disclosure's scrollable area to the visible window height.
    /// </summary>
    /// <param name="availableHeight">Current height available for the disclosure's vertically scrollable area.</param>
    /// <remarks>
    /// The fixed decision content and its bottom padding stay visible below the scrollable summary. This adaptation state is intentionally not the authorization result consumed by the controller.
    /// </remarks>
    public void UpdateAvailableHeight(double availableHeight)
    {
        // Reserves 190 pixels below the scroller for the status line, checkbox and padding, with a
        // 160 pixel floor; for example an available height of 500 gives 310, while 300 gives 160
        // rather than 110.
        ContentScroller.MaxHeight = Math.Max(160, availableHeight - 190);
    }

    /// <summary>
    /// Dismisses this disclosure's open document flyout when its agreement chrome must close.
    /// </summary>
    /// <remarks>
    /// Reading a document does not change authorization. This owner-scoped close only closes the content displayed by this disclosure.
    /// </remarks>
    public void CloseDocumentFlyout()
    {
        _documentFlyout?.Hide();
    }

    private void ConfigurePresentation()
    {
        IntroductionText.Text = _decision.EntryPoint == LegalGateEntryPoint.NewInstallation
            ? BuildNewInstallationIntroduction()
            : BuildDocumentUpdateIntroduction();

        string license = LegalText.Title + " " + _decision.Bundle.License.Descriptor.LicenseVersion;
        // Each document row appears only when that document needs confirming, so a single-document
        // decision hides the other row.
        LicenseDocumentRow.Visibility = _decision.RequiresLicenseAcceptance ? Visibility.Visible : Visibility.Collapsed;
        PrivacyDocumentRow.Visibility = _decision.RequiresPrivacyAcknowledgement ? Visibility.Visible : Visibility.Collapsed;
        LicenseOnlineLink.Content = license;
        AutomationProperties.SetName(LicenseOnlineLink, Shell.LegalAcknowledgement.OpenOnlineTermsRevisionAutomationNamePrefix + license + ".");
        AutomationProperties.SetName(PrivacyOnlineLink, Shell.LegalAcknowledgement.OpenOnlinePrivacyPolicyAutomationName);
    }

    private string BuildNewInstallationIntroduction()
    {
        // Any decision that is not license-only falls through to the privacy-only text, so this
        // assumes at least one document is required.
        if (_decision.RequiresLicenseAcceptance && _decision.RequiresPrivacyAcknowledgement)
        {
            return Shell.LegalAcknowledgement.NewInstallationIntroduction;
        }

        return _decision.RequiresLicenseAcceptance
            ? Shell.LegalAcknowledgement.NewInstallationLicenseOnlyIntroduction
            : Shell.LegalAcknowledgement.NewInstallationPrivacyOnlyIntroduction;
    }

    private string BuildDocumentUpdateIntroduction()
    {
        if (_decision.RequiresLicenseAcceptance && _decision.RequiresPrivacyAcknowledgement)
        {
            return Shell.LegalAcknowledgement.DocumentUpdateIntroduction;
        }

        return _decision.RequiresLicenseAcceptance
            ? Shell.LegalAcknowledgement.LicensePrivacyUpdateIntroduction
            : Shell.LegalAcknowledgement.PrivacyUpdateIntroduction;
    }

    private void ConfigureAcknowledgements()
    {
        bool bothDocuments = _decision.RequiresLicenseAcceptance && _decision.RequiresPrivacyAcknowledgement;
        string license = LegalText.Title + " " + _decision.Bundle.License.Descriptor.LicenseVersion;
        // One checkbox covers whatever set of documents is required; its wording, automation name
        // and automation ID all come from the same three-way choice.
        string acknowledgement = bothDocuments
            ? Shell.LegalAcknowledgement.AcceptBothPrefix + license + Shell.LegalAcknowledgement.AcceptBothMiddle
            : _decision.RequiresLicenseAcceptance
                ? Shell.LegalAcknowledgement.AcceptBothPrefix + license + Shell.LegalAcknowledgement.AcceptLicenseSuffix
                : Shell.LegalAcknowledgement.AcknowledgePrivacyText;
        // These automation IDs are fixed strings per case, so UI automation can find the checkbox
        // regardless of the localized text.
        string automationId = bothDocuments
            ? "JavaMaster_AcknowledgeUsageAgreementAndPrivacyNotice"
            : _decision.RequiresLicenseAcceptance
                ? "JavaMaster_AcceptUsageAgreement"
                : "JavaMaster_AcknowledgePrivacyNotice";

        LegalAcknowledgementText.Text = acknowledgement;
        AutomationProperties.SetAutomationId(LegalAcknowledgement, automationId);
        AutomationProperties.SetName(LegalAcknowledgement, acknowledgement);
    }

    private void LegalAcknowledgementContent_Loaded(object sender, RoutedEventArgs e)
    {
        // Focus starts on the checkbox so keyboard users land on the control that decides the
        // outcome.
        LegalAcknowledgement.Focus(FocusState.Programmatic);
    }

    private async void OnlineLegalLink_Click(object sender, RoutedEventArgs args)
    {
        // Any sender other than the license link opens the privacy URI.
        Uri uri = ReferenceEquals(sender, LicenseOnlineLink) ? _licenseUri : _privacyUri;
        await OpenOnlineLinkAsync(uri);
    }

    private void LocalCopyLink_Click(object sender, RoutedEventArgs args)
    {
        HyperlinkButton target = (HyperlinkButton)sender;
        ShowLocalDocument(ReferenceEquals(target, ReviewLocalLicenseLink) ? LegalDocumentKind.License : LegalDocumentKind.Privacy, target);
    }

    private void Acknowledgement_Changed(object sender, RoutedEventArgs e)
    {
        // Fired on both check and uncheck, so listeners must read IsComplete instead of assuming a
        // direction.
        AcknowledgementChanged?.Invoke(this, EventArgs.Empty);
    }

    private async System.Threading.Tasks.Task OpenOnlineLinkAsync(Uri uri)
    {
        try
        {
            // A false result and an exception both show the same status; a later successful launch
            // hides it again.
            if (await Launcher.LaunchUriAsync(uri))
            {
                LinkStatusText.Visibility = Visibility.Collapsed;
            }
            else
            {
                LinkStatusText.Text = Shell.LegalAcknowledgement.CannotOpenStatus;
                LinkStatusText.Visibility = Visibility.Visible;
            }
        }
        catch (Exception)
        {
            LinkStatusText.Text = Shell.LegalAcknowledgement.CannotOpenStatus;
            LinkStatusText.Visibility = Visibility.Visible;
        }
    }

    private void ShowLocalDocument(LegalDocumentKind documentKind, FrameworkElement target)
    {
        bool license = documentKind == LegalDocumentKind.License;
        string title = license ? LegalText.Title + " " + _decision.Bundle.License.Descriptor.LicenseVersion : Shell.LegalAcknowledgement.PrivacyNoticeTitle;
        string revision = license ? _decision.Bundle.License.Descriptor.DocumentRevision : _decision.Bundle.Privacy.Descriptor.DocumentRevision;
        string effectiveDate = license ? _decision.Bundle.License.Descriptor.EffectiveDate : _decision.Bundle.Privacy.Descriptor.EffectiveDate;
        string body = license ? _decision.Bundle.License.Text : _decision.Bundle.Privacy.Text;
        Uri onlineUri = license ? _licenseUri : _privacyUri;

        // Before the control is attached, or while the root reports zero size, the sizing falls
        // back to an assumed 840 by 620 window.
        double windowWidth = XamlRoot?.Size.Width is > 0 ? XamlRoot.Size.Width : 840;
        double windowHeight = XamlRoot?.Size.Height is > 0 ? XamlRoot.Size.Height : 620;
        // The reader is 64 pixels narrower and shorter than the window, clamped to 440–720 wide
        // and 360–640 tall; an 840 by 620 window gives 720 by 556.
        double width = Math.Min(720, Math.Max(440, windowWidth - 64));
        double height = Math.Min(640, Math.Max(360, windowHeight - 64));

        // The reader takes the control's actual theme, since the flyout is rendered outside this
        // control's tree.
        LegalDocumentReader reader = new LegalDocumentReader(title, FormatMetadata(revision, effectiveDate), body, onlineUri)
        {
            RequestedTheme = ActualTheme
        };
        reader.SetSize(width, height);

        Style presenterStyle = new Style(typeof(FlyoutPresenter));
        presenterStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
        presenterStyle.Setters.Add(new Setter(Control.CornerRadiusProperty, (CornerRadius)Application.Current.Resources[Theme.ControlCornerKey]));
        // The presenter's MaxWidth matches the reader width so the default presenter limit does
        // not clip it.
        presenterStyle.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, width));

        // Only one document flyout is tracked at a time, so any open one is hidden before the
        // replacement is created and assigned.
        _documentFlyout?.Hide();
        Flyout flyout = new Flyout
        {
            Content = reader,
            FlyoutPresenterStyle = presenterStyle,
            LightDismissOverlayMode = LightDismissOverlayMode.On,
            Placement = FlyoutPlacementMode.RightEdgeAlignedTop,
            ShouldConstrainToRootBounds = false,
            XamlRoot = XamlRoot
        };
        reader.CloseRequested += (_, _) => flyout.Hide();
        // Closing an older flyout fires its Closed handler after _documentFlyout already points at
        // the newer one, so the reference check keeps the newer flyout tracked; focus still
        // returns to the link that opened the closing flyout.
        flyout.Closed += (_, _) =>
        {
            // Drop our reference once it refers to this now-closed flyout. A
            // newer flyout replaces the reference before this one closes, so
            // that check leaves the newer flyout untouched.
            if (ReferenceEquals(_documentFlyout, flyout))
            {
                _documentFlyout = null;
            }

            target.Focus(FocusState.Programmatic);
        };
        _documentFlyout = flyout;

        AutomationProperties.SetName(reader, Shell.LegalAcknowledgement.FullTextOfAutomationNamePrefix + title);
        flyout.ShowAt(target);
    }

    private static string FormatMetadata(string revision, string effectiveDate)
    {
        // The effective date must parse exactly in the bundle's invariant format, or ParseExact
        // throws while the flyout is being built; it is then shown in the user's current culture.
        string localDate = System.DateOnly.ParseExact(effectiveDate, LegalBundleDefinition.EffectiveDateFormat, System.Globalization.CultureInfo.InvariantCulture).ToString(Theme.DateFormat, System.Globalization.CultureInfo.CurrentCulture);
        return Shell.LegalAcknowledgement.RevisionLabel + revision + Shell.LegalAcknowledgement.EffectiveLabel + localDate;
    }
}
