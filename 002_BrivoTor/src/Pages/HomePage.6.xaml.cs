using BrivoTor.Constants;
using BrivoTor.Models;
using BrivoTor.Models.Messages;
using BrivoTor.Services.Java;
using BrivoTor.Services.Localization;
using BrivoTor.ViewModels;
using BrivoTor.ViewModels.Pages;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Diagnostics.CodeAnalysis;
using Windows.Graphics;
using WinRT.Interop;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    ///     Java 环境变量的一行展示数据。
    /// </summary>
    private sealed record JavaEnvironmentRow
    {
        /// <summary>
        /// String properties default to empty rather than null, so a row built without them still
        /// binds and compares without null checks.
        /// </summary>
        public string RowKey { get; init; } = string.Empty;
        public JavaEnvironmentKind Kind { get; init; }
        public EnvironmentScope Scope { get; init; }
        public JavaEnvironmentState State { get; init; }
        public string Title { get; init; } = string.Empty;
        public string Value { get; init; } = string.Empty;
        public string DetailPath { get; init; } = string.Empty;
        public string JavaHomePath { get; init; } = string.Empty;
        public string PathEntry { get; init; } = string.Empty;
        /// <summary>
        /// Null when the row has no matching installation.
        /// </summary>
        public JavaInstallation? Installation { get; init; }
        /// <summary>
        /// Because this is a record, equality covers every property, IsEffective included.
        /// </summary>
        public bool IsEffective { get; init; }

        /// <summary>
        /// Deconstructs into all eleven properties in declaration order, so positional patterns and
        /// tuple deconstruction of a row must list all eleven in that order. Adding, removing or
        /// reordering a property means updating both this signature and every deconstructing
        /// caller.
        /// </summary>
        public void Deconstruct(
            out string RowKey,
            out JavaEnvironmentKind Kind,
            out EnvironmentScope Scope,
            out JavaEnvironmentState State,
            out string Title,
            out string Value,
            out string DetailPath,
            out string JavaHomePath,
            out string PathEntry,
            out JavaInstallation? Installation,
            out bool IsEffective)
        {
            RowKey = this.RowKey;
            Kind = this.Kind;
            Scope = this.Scope;
            State = this.State;
            Title = this.Title;
            Value = this.Value;
            DetailPath = this.DetailPath;
            JavaHomePath = this.JavaHomePath;
            PathEntry = this.PathEntry;
            Installation = this.Installation;
            IsEffective = this.IsEffective;
        }
    }
}
