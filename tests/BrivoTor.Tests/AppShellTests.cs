using System.Reflection;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Xunit;

namespace BrivoTor.Tests;

/// <summary>
/// The start-up gate as App applies it, the toast actions MainWindow routes, and the text fronts
/// of the shell.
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

    [Fact]
    public void Toasts_CarryActionIdsTheWindowRoutes()
    {
        // MainWindow.HandleNotificationActivation dispatches on these ids; a label text would
        // fall through to Home.
        Assert.Equal(NotificationActions.ShowHome, UserNotificationFactory.CreateJavaUpdatesFound("t", "m").Action);
        Assert.Equal(NotificationActions.ShowSettings, UserNotificationFactory.CreateAppUpdateAvailable("m").Action);
        Assert.Equal(NotificationActions.ShowAppUpdateRestart, UserNotificationFactory.CreateAppUpdateReadyToRestart("1.2.0").Action);
    }

    [Fact]
    public void TextFronts_FindEveryTextInTheStore()
    {
        // The store returns the key (Prefix_Name, or Home.… for the home page) for a text it
        // lacks, so a misspelt key would show raw.
        Type[] fronts =
        [
            typeof(Shell.LegalAcknowledgement), typeof(LegalText), typeof(Pages.Strings), typeof(AppText), typeof(Text),
            typeof(SR), typeof(AppResources.HomePage), typeof(AppResources.Common), typeof(LocalizationCatalog),
            typeof(EnvironmentVariables)
        ];
        foreach (var property in fronts.SelectMany(front => front.GetProperties(BindingFlags.Public | BindingFlags.Static))
                     .Where(property => property.PropertyType == typeof(string)))
        {
            var text = (string)property.GetValue(null)!;
            Assert.DoesNotContain("_" + property.Name, text);
            Assert.False(text.StartsWith("Home.", StringComparison.Ordinal), property.Name);
        }

        foreach (var key in typeof(AppStringKeys).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => (string)field.GetValue(null)!))
        {
            Assert.NotEqual(key, AppLocalization.Instance.Get(key));
        }
    }
}
