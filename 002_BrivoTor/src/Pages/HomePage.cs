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
    /// Order here is the order vendors are offered; the second value is only the display label, so
    /// renaming it leaves the enum untouched.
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

    /// <summary>
    /// Both names are JetBrains Runtime package variants to choose between.
    /// </summary>
    private static readonly string[] JbrVariants = ["jbr", "jbrsdk"];

    /// <summary>
    /// Captures what an undo needs to restore a removed installation: its home path and whether it
    /// was managed by this tool.
    /// </summary>
    private sealed record RemovedInstallationUndo(string HomePath, bool WasManaged);

    private sealed record ScopeControls(
        RadioButton User,
        RadioButton Machine)
    {
        /// <summary>
        /// Only an explicit true on the machine button selects Machine; unchecked or indeterminate
        /// (null) falls back to User, so the result always names one of the two scopes.
        /// </summary>
        public EnvironmentScope SelectedScope =>
            Machine.IsChecked == true ? EnvironmentScope.Machine : EnvironmentScope.User;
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
        public string VariableName => Kind == JavaEnvironmentKind.Path ? "Path" : "JAVA_HOME";
        public string DisplayName => Title;
        public string? ExpandedPath { get; init; }
        public bool HasRecoveryActions => Kind == JavaEnvironmentKind.TempCleanup
            || State is JavaEnvironmentState.Mismatch or JavaEnvironmentState.Broken;
    }
}
