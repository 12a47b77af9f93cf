/*
 * Builds the home page's Java status popup and the helpers its dialogs use. Clicking the status
 * button creates a flyout with an empty rows panel, and `RefreshStatus` fills that panel. It reads
 * the user and machine JAVA_HOME values and the Java-related PATH entries, turns them into
 * `JavaEnvironmentRow` records, and renders each record as a card with badges and an actions menu.
 * The flyout and rows panel fields are shared state: both are set when the popup opens and both
 * are cleared when it closes, so rows are only redrawn while the popup is showing. Menu actions
 * call the environment service or open dialogs, and removing an entry refreshes the rows
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivoTor;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// Makes the scroller's enabled state follow the cleanup checkbox. Unchecking also clears every
    /// child checkbox, so re-checking the box starts with nothing selected; the Checked handler
    /// does not restore earlier choices.
    /// </summary>
    private void WireCleanupEnabled(PathCleanupControls controls)
    {
        controls.Cleanup.Checked += (_, _) => controls.Scroller.IsEnabled = true;
        controls.Cleanup.Unchecked += (_, _) =>
        {
            controls.Scroller.IsEnabled = false;
            foreach (var child in controls.List.Children.OfType<CheckBox>())
                child.IsChecked = false;
        };
    }

    /// <summary>
    /// Wraps the content in a scroll viewer capped at 560 pixels high, so long content scrolls
    /// inside the dialog. Returns true only when the primary Apply button is pressed; the close
    /// button or any other dismissal gives false.
    /// </summary>
    async Task<bool> ShowApplyDialogAsync(string title, FrameworkElement content)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new ScrollViewer { Content = content, MaxHeight = 560, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            PrimaryButtonText = AppResources.Common.Apply,
            CloseButtonText = AppResources.Common.LaterOrNow,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Prefers installations under the active root path, ordered newest version first and then by
    /// display name ignoring case. If that filter leaves nothing, the whole installation list is
    /// returned in the same order. For example, an active root matching no installation yields all
    /// installations, so the result is empty only when no installations are known.
    /// </summary>
    JavaInstallation[] GetRepairCandidates()
    {
        IEnumerable<JavaInstallation> candidates = _allInstallations;

        // A blank or whitespace-only active root counts as unset, so no filtering happens.
        if (!string.IsNullOrWhiteSpace(_config.ActiveRootPath))
        {
            candidates = candidates.Where(item => PathsEqual(item.RootPath, _config.ActiveRootPath));
        }

        var selected = candidates
            .OrderByDescending(item => item.Version)
            .ThenBy(item => item.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
        if (selected.Length > 0)
        {
            return selected;
        }

        return _allInstallations.OrderByDescending(item => item.Version)
            .ThenBy(item => item.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Returns the raw PATH entry strings of the checked boxes. The result is empty when the
    /// cleanup checkbox is unchecked or indeterminate, and boxes whose Tag is not a
    /// `JavaPathEntryCandidate` are skipped.
    /// </summary>
    static string[] GetSelectedCleanupEntries(PathCleanupControls controls)
    {
        if (controls.Cleanup.IsChecked != true)
        {
            return [];
        }

        return controls.List.Children
            .OfType<CheckBox>()
            .Where(item => item.IsChecked == true && item.Tag is JavaPathEntryCandidate)
            .Select(item => ((JavaPathEntryCandidate)item.Tag!).Entry)
            .ToArray();
    }

    /// <summary>
    /// The environment cards are updated on every call, even with the popup closed; the popup rows
    /// are rebuilt only while the rows panel exists.
    /// </summary>
    void RefreshStatus()
    {
        UpdateEnvironmentCards();
        if (_environmentRowsPanel is null)
        {
            return;
        }

        // Clearing first keeps repeated refreshes from stacking duplicate rows.
        _environmentRowsPanel.Children.Clear();
        var rows = BuildEnvironmentRows();
        if (rows.Count == 0)
        {
            // With no JAVA_HOME and no Java PATH rows, a single placeholder card replaces the
            // list.
            _environmentRowsPanel.Children.Add(BuildEmptyEnvironmentState());
            return;
        }

        foreach (var row in rows)
        {
            _environmentRowsPanel.Children.Add(BuildEnvironmentRow(row));
        }
    }

    /// <summary>
    /// Acts as a toggle: a click while the popup is open hides it, and the Closed handler then
    /// resets the fields. On open, the fields are set before `RefreshStatus` so it fills the new
    /// panel, and `ShowAt` comes last so the popup appears already populated.
    /// </summary>
    void JavaStatus_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_javaStatusFlyout is not null)
        {
            _javaStatusFlyout.Hide();
            return;
        }

        _environmentRowsPanel = new StackPanel { Spacing = 8 };
        // The presenter style removes the default padding and border and caps the width, so the
        // popup surface controls its own look.
        var style = new Microsoft.UI.Xaml.Style(typeof(FlyoutPresenter));
        style.Setters.Add(new Microsoft.UI.Xaml.Setter(Control.PaddingProperty, new Microsoft.UI.Xaml.Thickness(0)));
        style.Setters.Add(new Microsoft.UI.Xaml.Setter(Control.BorderThicknessProperty, new Microsoft.UI.Xaml.Thickness(0)));
        style.Setters.Add(new Microsoft.UI.Xaml.Setter(FrameworkElement.MaxWidthProperty, GetJavaStatusPopupWidth()));
        var flyout = new Flyout
        {
            Content = BuildJavaStatusPopupSurface(),
            FlyoutPresenterStyle = style,
            Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.RightEdgeAlignedTop,
            ShouldConstrainToRootBounds = false,
            XamlRoot = XamlRoot
        };
        // Clearing both fields lets the next click build a fresh popup and stops later refreshes
        // from drawing into a detached panel.
        flyout.Closed += (_, _) =>
        {
            _javaStatusFlyout = null;
            _environmentRowsPanel = null;
        };
        _javaStatusFlyout = flyout;
        RefreshStatus();
        flyout.ShowAt(JavaStatusButton);
    }

    /// <summary>
    /// Rows come out in a fixed order: user JAVA_HOME, machine JAVA_HOME, machine PATH entries,
    /// then user PATH entries. A row is marked active only when both scopes have something of that
    /// kind. When both JAVA_HOME values are set, the user one is marked; when only one is set,
    /// neither row is marked.
    /// </summary>
    IReadOnlyList<JavaEnvironmentRow> BuildEnvironmentRows()
    {
        var rows = new List<JavaEnvironmentRow>();
        var user = _environmentService.GetVariable("JAVA_HOME", EnvironmentScope.User);
        var machine = _environmentService.GetVariable("JAVA_HOME", EnvironmentScope.Machine);
        var hasUserJavaHome = !string.IsNullOrWhiteSpace(user);
        var hasMachineJavaHome = !string.IsNullOrWhiteSpace(machine);
        EnvironmentScope? effectiveScope = hasUserJavaHome && hasMachineJavaHome ? EnvironmentScope.User : null;
        if (hasUserJavaHome && user is not null)
        {
            rows.Add(BuildJavaHomeRow(EnvironmentScope.User, user, effectiveScope == EnvironmentScope.User));
        }
        if (hasMachineJavaHome && machine is not null)
        {
            rows.Add(BuildJavaHomeRow(EnvironmentScope.Machine, machine, effectiveScope == EnvironmentScope.Machine));
        }
        var machinePathRows = BuildPathRows(EnvironmentScope.Machine);
        var userPathRows = BuildPathRows(EnvironmentScope.User);
        var hasMachinePath = machinePathRows.Count > 0;
        var hasUserPath = userPathRows.Count > 0;
        // The active PATH row is the first Configured or External row, searching machine rows
        // before user rows. For example, if the machine has one broken entry and the user has one
        // configured entry, the user row is marked. Broken rows are never chosen.
        var effectivePath = hasMachinePath && hasUserPath
            ? machinePathRows.Concat(userPathRows).FirstOrDefault(row => row.State is JavaEnvironmentState.Configured or JavaEnvironmentState.External)
            : null;
        // `with` makes copies, so the reference comparison must run against the original rows from
        // `BuildPathRows`, which is where `effectivePath` was picked from.
        rows.AddRange(machinePathRows.Select(row => row with { IsEffective = ReferenceEquals(row, effectivePath) }));
        rows.AddRange(userPathRows.Select(row => row with { IsEffective = ReferenceEquals(row, effectivePath) }));
        return rows;
    }

    /// <summary>
    /// State is Broken when the value fails validation, External when it is valid but matches no
    /// known installation, and Configured otherwise. The title and key use the enum name of the
    /// scope, for example "JAVA_HOME / User" and "JAVA_HOME-User". An invalid value that still
    /// matches an installation stays Broken but shows that installation's name.
    /// </summary>
    JavaEnvironmentRow BuildJavaHomeRow(EnvironmentScope scope, string value, bool isEffective)
    {
        var installation = FindInstallation(value);
        var valid = IsValidJavaHome(value);
        var title = $"JAVA_HOME / {scope}";
        var state = !valid ? JavaEnvironmentState.Broken : installation is null ? JavaEnvironmentState.External : JavaEnvironmentState.Configured;
        var subtitle = installation is null ? GetExternalJavaDisplayName(value) : $"{installation.DisplayName} · {installation.VersionText}";
        return new JavaEnvironmentRow(
            RowKey: $"JAVA_HOME-{scope}",
            Kind: JavaEnvironmentKind.JavaHome,
            Scope: scope,
            State: state,
            Title: title,
            Value: value,
            DetailPath: subtitle,
            JavaHomePath: value,
            PathEntry: null,
            Installation: installation,
            IsEffective: isEffective);
    }

    /// <summary>
    /// Asks the service for this scope's Java PATH entries, passing the home paths of all known
    /// installations. A 1-based number is added to the title only when there are several entries,
    /// for example three entries give titles ending "1", "2" and "3". Row keys use the 0-based
    /// index. Every row starts as not active, and `BuildEnvironmentRows` decides which one is.
    /// </summary>
    IReadOnlyList<JavaEnvironmentRow> BuildPathRows(EnvironmentScope scope)
    {
        var candidates = _environmentService.FindJavaPathEntries(scope, null, _allInstallations.Select(item => item.HomePath)).ToArray();
        if (candidates.Length == 0)
        {
            return [];
        }
        return candidates.Select((candidate, index) =>
        {
            // An installation is looked up only for valid entries that resolved to a home path;
            // all other entries get none.
            var installation = candidate.Valid ? candidate.HomePath is null ? null : FindInstallation(candidate.HomePath) : null;
            var state = !candidate.Valid ? JavaEnvironmentState.Broken : installation is null ? JavaEnvironmentState.External : JavaEnvironmentState.Configured;
            var fallbackTitle = scope == EnvironmentScope.Machine ? AppResources.HomePage.SystemPath : AppResources.HomePage.UserPath;
            var title = candidates.Length > 1 ? $"{fallbackTitle} {index + 1}" : fallbackTitle;
            string subtitle;
            if (!candidate.Valid)
            {
                subtitle = AppResources.HomePage.BrokenJavaEntryReference;
            }
            else if (installation is null)
            {
                // Without a matching installation, the display name comes from the home path when
                // one is known, and from the resolved path otherwise.
                subtitle = GetExternalJavaDisplayName(candidate.HomePath ?? candidate.ResolvedPath);
            }
            else
            {
                subtitle = $"{installation.DisplayName} · {installation.VersionText}";
            }
            // The detail line joins the subtitle with the home path, or with the resolved path
            // when no home was found.
            var detailPath = candidate.HomePath is null ? candidate.ResolvedPath : candidate.HomePath;
            return new JavaEnvironmentRow(
                RowKey: $"Path-{scope}-{index}",
                Kind: JavaEnvironmentKind.Path,
                Scope: scope,
                State: state,
                Title: title,
                Value: candidate.Entry,
                DetailPath: $"{subtitle} · {detailPath}",
                JavaHomePath: candidate.HomePath,
                PathEntry: candidate.Entry,
                Installation: installation,
                IsEffective: false)
            {
                ExpandedPath = candidate.ExpandedPath
            };
        }).ToArray();
    }

    /// <summary>
    /// Uses the same card brushes and corner radius as a normal row, so the empty state looks like
    /// part of the list.
    /// </summary>
    FrameworkElement BuildEmptyEnvironmentState()
    {
        var border = new Border
        {
            Padding = new Microsoft.UI.Xaml.Thickness(16),
            Background = GetJavaStatusCardBrush(),
            BorderBrush = GetJavaStatusStrokeBrush(),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
            CornerRadius = (Microsoft.UI.Xaml.CornerRadius)Microsoft.UI.Xaml.Application.Current.Resources["ControlCornerRadius"]
        };
        border.Child = new StackPanel
        {
            Spacing = 6,
            Children =
            {
                new TextBlock { Text = AppResources.HomePage.NoJavaNotConfigured, Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["BodyStrongTextBlockStyle"] },
                new TextBlock { Text = AppResources.HomePage.JavaHomeAndBinNotConfigured, Foreground = GetBrush("TextFillColorSecondaryBrush", "TextFillColorSecondaryBrush"), TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap }
            }
        };
        return border;
    }

    /// <summary>
    /// Lays out each card as a three-column grid: an icon sized to fit, the text stack taking the
    /// remaining width, and the actions button sized to fit. The icon's colour comes from the row
    /// state.
    /// </summary>
    FrameworkElement BuildEnvironmentRow(JavaEnvironmentRow row)
    {
        var border = new Border
        {
            Padding = new Microsoft.UI.Xaml.Thickness(12),
            Background = GetJavaStatusCardBrush(),
            BorderBrush = GetJavaStatusStrokeBrush(),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
            CornerRadius = (Microsoft.UI.Xaml.CornerRadius)Microsoft.UI.Xaml.Application.Current.Resources["ControlCornerRadius"]
        };
        // The accessible name joins scope, title and value, so screen readers announce the whole
        // row.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(border, $"{FormatScope(row.Scope)}，{row.Title}，{row.Value}");
        var layout = new Grid { ColumnSpacing = 12 };
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
        var icon = new FontIcon
        {
            Width = 24,
            Glyph = row.Kind == JavaEnvironmentKind.JavaHome ? "\uE8B7" : "\uE71B",
            FontFamily = (Microsoft.UI.Xaml.Media.FontFamily)Microsoft.UI.Xaml.Application.Current.Resources["SymbolThemeFontFamily"],
            Foreground = GetStateBrush(row.State),
            FontSize = 18
        };
        Grid.SetColumn(icon, 0);
        layout.Children.Add(icon);

        var content = new StackPanel { Spacing = 4 };
        Grid.SetColumn(content, 1);
        var titleRow = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 6 };
        titleRow.Children.Add(new TextBlock { Text = row.Title, Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["BodyStrongTextBlockStyle"] });
        foreach (var badge in BuildBadges(row))
        {
            titleRow.Children.Add(badge);
        }
        content.Children.Add(titleRow);
        content.Children.Add(new TextBlock { IsTextSelectionEnabled = true, Text = row.Value, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap });
        // A blank detail path adds no line. When shown, the line is cut with an ellipsis, and its
        // full text is available in the tooltip.
        if (!string.IsNullOrWhiteSpace(row.DetailPath))
        {
            var detail = new TextBlock
            {
                IsTextSelectionEnabled = true,
                Text = row.DetailPath,
                Foreground = GetJavaStatusPopupBrush("TextFillColorSecondaryBrush"),
                Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["CaptionTextBlockStyle"],
                TextTrimming = Microsoft.UI.Xaml.TextTrimming.CharacterEllipsis
            };
            ToolTipService.SetToolTip(detail, row.DetailPath);
            content.Children.Add(detail);
        }
        layout.Children.Add(content);

        // The actions menu is built eagerly for each card, and its items capture this row record
        // as it was at build time.
        var actionsButton = new DropDownButton
        {
            Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["SubtleButtonStyle"],
            Flyout = BuildEnvironmentActionsFlyout(row),
            Content = new FontIcon { Glyph = "\uE712" }
        };
        // The automation id is made from the kind and scope names, for example
        // "PathMachineEnvironmentRowActions".
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(actionsButton, $"{row.Kind}{row.Scope}EnvironmentRowActions");
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(actionsButton, $"{FormatScope(row.Scope)}，{row.Title}，操作");
        ToolTipService.SetToolTip(actionsButton, "操作");
        Grid.SetColumn(actionsButton, 2);
        layout.Children.Add(actionsButton);
        border.Child = layout;
        return border;
    }

    /// <summary>
    /// Yields lazily: the scope badge first, the Active badge only for the marked row, then one
    /// state badge, so each row gets two or three badges.
    /// </summary>
    IEnumerable<FrameworkElement> BuildBadges(JavaEnvironmentRow row)
    {
        yield return BuildBadge(FormatScope(row.Scope), null, null, GetScopeBadgeTooltip(row));
        if (row.IsEffective)
        {
            yield return BuildBadge(Loc.Get("Active"), null, null, GetEffectiveBadgeTooltip(row));
        }
        yield return row.State switch
        {
            JavaEnvironmentState.Configured => BuildBadge(Loc.Get("ConfiguredByThisApp"), "InfoBarSuccessSeverityIconBackground", "TextFillColorPrimaryBrush", GetStateBadgeTooltip(row), "InfoBarSuccessSeverityIconBorderBrush"),
            JavaEnvironmentState.External => BuildBadge(Loc.Get("ConfiguredExternally"), "InfoBarInformationalSeverityIconBackground", "TextFillColorPrimaryBrush", GetStateBadgeTooltip(row), "InfoBarInformationalSeverityIconBorderBrush"),
            JavaEnvironmentState.Broken => BuildBadge(Loc.Get("Broken"), "InfoBarErrorSeverityIconBackground", "TextFillColorPrimaryBrush", GetStateBadgeTooltip(row), "InfoBarErrorSeverityIconBorderBrush"),
            _ => BuildBadge(Loc.Get("NotConfigured"), null, null, GetStateBadgeTooltip(row))
        };
    }

    /// <summary>
    /// Without a background key the default badge brush is used, and a border is drawn only when a
    /// border key is passed; otherwise its thickness is zero. The tooltip text wraps at 320 pixels.
    /// </summary>
    FrameworkElement BuildBadge(string text, string? backgroundKey, string? foregroundKey, string tooltip, string? borderKey = null)
    {
        var badge = new Border
        {
            Padding = new Microsoft.UI.Xaml.Thickness(6, 2, 6, 2),
            Background = backgroundKey is null ? GetJavaStatusBadgeBrush() : GetBrush(backgroundKey, "ControlFillColorSecondaryBrush"),
            BorderBrush = borderKey is null ? null : GetBrush(borderKey, "TextFillColorSecondaryBrush"),
            BorderThickness = borderKey is null ? new Microsoft.UI.Xaml.Thickness(0) : new Microsoft.UI.Xaml.Thickness(1),
            CornerRadius = (Microsoft.UI.Xaml.CornerRadius)Microsoft.UI.Xaml.Application.Current.Resources["ControlCornerRadius"],
            Child = new TextBlock
            {
                Text = text,
                Foreground = GetJavaStatusPopupBrush(foregroundKey),
                Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["CaptionTextBlockStyle"]
            }
        };
        ToolTipService.SetToolTip(badge, new TextBlock { Text = tooltip, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, MaxWidth = 320 });
        return badge;
    }

    /// <summary>
    /// Chooses one of four tips from the combination of scope and row kind.
    /// </summary>
    static string GetScopeBadgeTooltip(JavaEnvironmentRow row)
    {
        return row.Scope == EnvironmentScope.Machine
            ? row.Kind == JavaEnvironmentKind.JavaHome ? AppResources.HomePage.MachineJavaHomeTip : AppResources.HomePage.MachinePathTip
            : row.Kind == JavaEnvironmentKind.JavaHome ? AppResources.HomePage.UserJavaHomeTip : AppResources.HomePage.UserPathTip;
    }

    static string GetEffectiveBadgeTooltip(JavaEnvironmentRow row)
    {
        return row.Kind == JavaEnvironmentKind.JavaHome
            ? AppResources.HomePage.EffectiveJavaHomeTip
            : AppResources.HomePage.EffectivePathTip;
    }

    /// <summary>
    /// Each known state has separate JAVA_HOME and PATH tips; any other state gets the general
    /// environment tip.
    /// </summary>
    static string GetStateBadgeTooltip(JavaEnvironmentRow row)
    {
        return row.State switch
        {
            JavaEnvironmentState.Configured => row.Kind == JavaEnvironmentKind.JavaHome ? AppResources.HomePage.ConfiguredJavaHomeTip : AppResources.HomePage.ConfiguredPathTip,
            JavaEnvironmentState.External => row.Kind == JavaEnvironmentKind.JavaHome ? AppResources.HomePage.ExternalJavaHomeTip : AppResources.HomePage.ExternalPathTip,
            JavaEnvironmentState.Broken => row.Kind == JavaEnvironmentKind.JavaHome ? AppResources.HomePage.BrokenJavaHomeTip : AppResources.HomePage.BrokenPathTip,
            _ => AppResources.HomePage.EnvironmentTip
        };
    }

    /// <summary>
    /// JAVA_HOME rows always offer repair and cleanup. Moving to the other scope, copying the path
    /// and opening the folder are offered only when the home path is not blank. PATH rows always
    /// offer fix and remove. With a known home path they add a move through the cleanup dialog, a
    /// copy and an open folder item; otherwise they add a copy reference item.
    /// </summary>
    MenuFlyout BuildEnvironmentActionsFlyout(JavaEnvironmentRow row)
    {
        var flyout = new MenuFlyout();
        if (row.Kind == JavaEnvironmentKind.JavaHome)
        {
            AddMenuItem(flyout, AppResources.HomePage.RepairJavaHomePath, "\uE90F", () => ShowPathRepairDialogAsync(AppResources.HomePage.RepairJavaHomePath, row.Scope, row.JavaHomePath));
            AddMenuItem(flyout, AppResources.HomePage.CleanUpAllJavaHomeEntries, "\uE74D", () => CleanOldScopeAsync(row.Scope, row.JavaHomePath));
            if (!string.IsNullOrWhiteSpace(row.JavaHomePath))
            {
                AddMenuItem(flyout, AppResources.HomePage.SwitchTo + FormatScope(OppositeScope(row.Scope)) + AppResources.HomePage.EnvironmentCopy, "\uE8AB", () => ReassignScopeAsync(row, OppositeScope(row.Scope)));
                // The non-null assertions hold because of the blank check above. The clipboard
                // result is wrapped in a finished task to fit `Func<Task>`, and that result is
                // discarded.
                AddMenuItem(flyout, AppResources.HomePage.CopyJavaHomePath, "\uE8C8", () => Task.FromResult(ClipboardText.TrySetText(row.JavaHomePath!)));
                AddOpenFolderMenuItem(flyout, row.JavaHomePath!);
            }
            return flyout;
        }

        // An entry with no resolved home passes an empty string to the switch dialog.
        AddMenuItem(flyout, AppResources.HomePage.FixThisJavaEntry, "\uE90F", () => ShowSwitchDialogAsync(AppResources.HomePage.FixThisJavaEntry, row.Scope, row.JavaHomePath ?? string.Empty));
        // Removes only this row's raw entry text from the scope's PATH, then redraws. On failure
        // the message is shown as an error and the rows are left unchanged.
        AddMenuItem(flyout, AppResources.HomePage.RemoveThisJavaEntry, "\uE738", async () =>
        {
            try
            {
                await _environmentService.CleanPathAsync(row.Scope, [row.Value]);
                RefreshStatus();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, InfoBarSeverity.Error);
            }
        });
        if (!string.IsNullOrWhiteSpace(row.JavaHomePath))
        {
            AddMenuItem(flyout, AppResources.HomePage.SwitchTo + FormatScope(OppositeScope(row.Scope)) + AppResources.HomePage.EnvironmentCopy, "\uE8AB", () => ShowAddPathCleanupDialogAsync(row, OppositeScope(row.Scope)));
            AddMenuItem(flyout, AppResources.HomePage.CopyThisPath, "\uE8C8", () => Task.FromResult(ClipboardText.TrySetText(row.Value)));
            AddOpenFolderMenuItem(flyout, row.JavaHomePath!);
        }
        else
        {
            // Copies the best-known form of the entry: the expanded path first, then the detail
            // text, then the raw value.
            AddMenuItem(flyout, AppResources.HomePage.CopyReference, "\uE8C8", () => Task.FromResult(ClipboardText.TrySetText(row.ExpandedPath ?? row.DetailPath ?? row.Value)));
        }
        return flyout;
    }

    /// <summary>
    /// The action runs on every click. Exceptions it throws are not handled here, which is why the
    /// remove action catches its own.
    /// </summary>
    void AddMenuItem(MenuFlyout flyout, string text, string glyph, Func<Task> action)
    {
        var item = new MenuFlyoutItem
        {
            Text = text,
            Icon = new FontIcon { Glyph = glyph }
        };
        item.Click += async (_, _) => await action();
        flyout.Items.Add(item);
    }

    /// <summary>
    /// The separator puts the open folder item, which each caller adds last, in its own group at
    /// the bottom of the menu.
    /// </summary>
    void AddOpenFolderMenuItem(MenuFlyout flyout, string homePath)
    {
        flyout.Items.Add(new MenuFlyoutSeparator());
        AddMenuItem(flyout, AppResources.HomePage.OpenFile, "\uE838", async () =>
        {
            await OpenHomeFolderAsync(homePath);
        });
    }
}
