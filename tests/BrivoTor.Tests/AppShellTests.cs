using BrivoTor.Models;
using BrivoTor.Services;
using Xunit;

namespace BrivoTor.Tests;

/// <summary>
/// The start-up gate as App applies it.
/// </summary>
public class AppShellTests
{
    private static readonly string[] PrivacyScenario = ["--dev-legal-entry=update", "--dev-legal-documents=privacy"];

    private static LegalGateDecision Decision(bool license, bool privacy) => new(
        new LegalBundle(
            new LicenseBundle(new LicenseDescriptor { DocumentRevision = "L1" }, "license"),
            new PrivacyBundle(new PrivacyDescriptor { DocumentRevision = "P1" }, "privacy")),
        requiresLicenseAcceptance: license,
        requiresPrivacyAcknowledgement: privacy,
        entryPoint: LegalGateEntryPoint.NewInstallation);

    [Fact]
    public void DevelopmentScenario_AddsTheReviewItNamesOnlyInDeveloperModeAndNeverLiftsOne()
    {
        var applied = DevelopmentLegalGateScenario.ApplyInDevelopmentMode(Decision(false, false), true, PrivacyScenario);
        Assert.Equal((false, true, LegalGateEntryPoint.DocumentUpdate), (applied.RequiresLicenseAcceptance, applied.RequiresPrivacyAcknowledgement, applied.EntryPoint));

        applied = DevelopmentLegalGateScenario.ApplyInDevelopmentMode(Decision(true, true), true, PrivacyScenario);
        Assert.True(applied.RequiresLicenseAcceptance && applied.RequiresPrivacyAcknowledgement);

        var decision = Decision(true, false);
        Assert.Same(decision, DevelopmentLegalGateScenario.ApplyInDevelopmentMode(decision, false, PrivacyScenario));
    }
}
