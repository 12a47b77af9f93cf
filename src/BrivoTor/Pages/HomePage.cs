/*
 * Holds the static data and nested records for the home page's Java setup: a table that pairs each
 * Java distribution with its display label, two variant strings, and small records. One record
 * keeps an undo snapshot of a removed installation, one reads the user/machine scope radio
 * buttons, one bundles the PATH cleanup controls, and one is an environment row whose computed
 * properties decide which parts of its view show.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// Seven pairs, one per distribution value listed, each mapping the enum value to the label
    /// text kept with it.
    /// </summary>
    private static readonly KeyValuePair<JavaDistribution, string>[] SupportedDistributions =
    [
        new(JavaDistribution.Temurin, "Eclipse Temurin"),
        new(JavaDistribution.Zulu, "Azul Zulu (GPL)"),
        new(JavaDistribution.Corretto, "Amazon Corretto"),
        new(JavaDistribution.OracleOpenJdk, "Oracle OpenJDK (NFTC)"),
        new(JavaDistribution.JetBrainsRuntime, "JetBrains Runtime"),
        new(JavaDistribution.OracleGraalVm, "GraalVM Oracle (NFTC)"),
        new(JavaDistribution.GraalVmCommunity, "GraalVM Community"),
    ];

    private static readonly string[] JbrVariants = ["jbr", "jbrsdk"];

    /// <summary>
    /// The short form stores only the home path and managed flag; every other property then keeps
    /// its initializer default, so Installation, AllInstallations and PreviousInstallationRoots are
    /// null and the texts are empty.
    /// </summary>
    private sealed record RemovedInstallationUndo(string HomePath, bool WasManaged)
    {
        /// <summary>
        /// The fuller snapshot taken by RemoveFromList_Click: besides the home it keeps the list,
        /// the diagnostics card, the empty-state title, the config flags, the roots and the sort.
        /// </summary>
        public RemovedInstallationUndo(
            JavaInstallation installation,
            IReadOnlyList<JavaInstallation> allInstallations,
            string previousDiagnosticsText,
            Visibility previousDiagnosticsVisibility,
            string previousEmptyStateTitle,
            bool previousAutoSync,
            bool previousAutoDiscover,
            List<InstallationRoot> previousInstallationRoots,
            InstallationSort previousInstallationSort)
            : this(installation.HomePath, installation.IsManaged)
        {
            // The chained call has already set HomePath and WasManaged from this same
            // installation, so they always agree with Installation.
            Installation = installation;
            AllInstallations = allInstallations;
            PreviousDiagnosticsText = previousDiagnosticsText;
            PreviousDiagnosticsVisibility = previousDiagnosticsVisibility;
            PreviousEmptyStateTitle = previousEmptyStateTitle;
            PreviousAutoSync = previousAutoSync;
            PreviousAutoDiscover = previousAutoDiscover;
            // The list is stored as the same reference, not copied, so later changes made through
            // the caller's reference show up in this snapshot.
            PreviousInstallationRoots = previousInstallationRoots;
            PreviousInstallationSort = previousInstallationSort;
        }

        public JavaInstallation? Installation { get; }
        public IReadOnlyList<JavaInstallation>? AllInstallations { get; }
        /// <summary>
        /// These initializers run for both constructors, but the full constructor overwrites each
        /// one.
        /// </summary>
        public string PreviousDiagnosticsText { get; } = string.Empty;
        public Visibility PreviousDiagnosticsVisibility { get; } = Visibility.Collapsed;
        public string PreviousEmptyStateTitle { get; } = string.Empty;
        public bool PreviousAutoSync { get; }
        public bool PreviousAutoDiscover { get; }
        public List<InstallationRoot>? PreviousInstallationRoots { get; }
        public InstallationSort PreviousInstallationSort { get; }
    }

    private sealed record ScopeControls(
        RadioButton User,
        RadioButton Machine)
    {
        /// <summary>
        /// Only an exact true on Machine yields Machine; false or an indeterminate null falls back
        /// to User.
        /// </summary>
        public EnvironmentScope SelectedScope =>
            Machine.IsChecked == true ? EnvironmentScope.Machine : EnvironmentScope.User;

        /// <summary>
        /// This reads the User button separately, so with neither checked SelectedScope is User
        /// while this is false.
        /// </summary>
        public bool UserScopeSelected => User.IsChecked == true;
    }

    private sealed record PathCleanupControls(
        CheckBox Cleanup,
        TextBlock Status,
        StackPanel List,
        ScrollViewer Scroller);

    private sealed record JavaEnvironmentRow(
        string RowKey,
        JavaEnvironmentKind Kind,
        EnvironmentScope Scope,
        JavaEnvironmentState State,
        string Title,
        string Value,
        string? DetailPath,
        string? JavaHomePath,
        string? PathEntry,
        JavaInstallation? Installation,
        bool IsEffective)
    {
        /// <summary>
        /// Any kind other than Path, TempCleanup included, reports JAVA_HOME.
        /// </summary>
        public string VariableName => Kind == JavaEnvironmentKind.Path ? "Path" : "JAVA_HOME";
        public string DisplayName => Title;
        public string? ExpandedPath { get; init; }
        /// <summary>
        /// TempCleanup rows always count as recoverable; the other kinds only in the Mismatch or
        /// Broken state, so a Broken JavaHome row gives true.
        /// </summary>
        public bool HasRecoveryActions => Kind == JavaEnvironmentKind.TempCleanup
            || State is JavaEnvironmentState.Mismatch or JavaEnvironmentState.Broken;

        // Each kind shows its own recovery button (when it has recovery actions) and the actions
        // its handlers take: the from-PATH / to-PATH pair per kind, move and cleanup for variables.
        public Visibility JavaHomeRecoveryVisibility => BoolToVisibility(Kind == JavaEnvironmentKind.JavaHome && HasRecoveryActions);
        public Visibility PathRecoveryVisibility => BoolToVisibility(Kind == JavaEnvironmentKind.Path && HasRecoveryActions);
        public Visibility TempCleanupRecoveryVisibility => BoolToVisibility(Kind == JavaEnvironmentKind.TempCleanup && HasRecoveryActions);
        public Visibility JavaHomeVisibility => BoolToVisibility(Kind == JavaEnvironmentKind.JavaHome);
        public Visibility PathVisibility => BoolToVisibility(Kind == JavaEnvironmentKind.Path);
        /// <summary>
        /// The condition is true for JavaHome and Path rows and false only for TempCleanup rows.
        /// </summary>
        public Visibility VariableVisibility => BoolToVisibility(Kind != JavaEnvironmentKind.TempCleanup);
    }
}
