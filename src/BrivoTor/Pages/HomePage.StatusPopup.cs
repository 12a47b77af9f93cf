/*
 * Builds and runs the home page's Java status popup, and sends installations found from
 * environment variables back into the installation list. The popup surface is built in code as a
 * header with a close button, a command bar and a scroller around the shared
 * `_environmentRowsPanel`. Its width and height come from the window size and the current number
 * of environment rows. Operation-completion events are handled in two phases: downloads are queued
 * in `_pendingCompletionReveals` until `RevealCompletedDownloads` scrolls them into view, while
 * updates record their source card's position and notify at once. Completion notifications are
 * raised only while the main window is not in the foreground.
 */
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI;
using Microsoft.UI.Windowing;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// Managed installations are revealed in the list. Any other home opens in the installation
    /// list of its parent folder when that is a configured location, else in Explorer.
    /// </summary>
    private async Task OpenEnvironmentTargetAsync(string homePath)
    {
        // A home that matches a listed installation is only highlighted, and no folder or root
        // change happens.
        var installation = FindInstallation(homePath);
        if (installation is not null)
        {
            await RevealInstallationAsync(installation.HomePath);
            return;
        }

        // For a drive root, `GetDirectoryName` returns null, so the home itself is offered as the
        // root. The list is only revealed when `SetActiveRootAsync` reports that the folder became
        // the active root.
        if (await SetActiveRootAsync(Path.GetDirectoryName(homePath) ?? homePath))
            RevealInstallation(homePath);
        else
            await OpenHomeFolderAsync(homePath);
    }

    private Task RevealInstallationAsync(string homePath) => FlashInstallationAsync(homePath);

    private static async Task FlashInstallationAsync(JavaInstallationCard card)
    {
        const uint flashCount = 6;
        const uint intervalMilliseconds = 180;

        // Even passes turn the highlight on and odd passes turn it off, so six passes give three
        // blinks over about 1080 ms.
        for (var index = 0; index < flashCount; index++)
        {
            card.SetHighlighted(index % 2 == 0);
            await Task.Delay(TimeSpan.FromMilliseconds(intervalMilliseconds));
        }

        // Clears the highlight so the card always ends in its normal state, whatever the final
        // pass set.
        card.SetHighlighted(false);
    }

    /// <summary>
    /// Returns the first match only, so with duplicate homes the earlier entry wins.
    /// </summary>
    private JavaInstallation? FindInstallation(string home) =>
        _allInstallations.FirstOrDefault(item => PathsEqual(item.HomePath, home));

    private static string GetExternalJavaDisplayName(string home)
    {
        try
        {
            // Parses the JDK `release` file as KEY=VALUE lines, splitting on the first '=' only.
            // Lines without '=' are dropped, and surrounding quotes and whitespace are removed
            // from the value. Keys are matched case-insensitively.
            var config = File.ReadLines(Path.Combine(home, "release"))
                .Select(line => line.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .Select(parts => new
                {
                    Name = parts[0],
                    Value = parts[1].Trim().Trim('"')
                })
                .ToDictionary(item => item.Name, item => item.Value, StringComparer.OrdinalIgnoreCase);

            // For example, JAVA_VERSION="17.0.2" with no IMPLEMENTOR gives "17.0.2". A missing
            // version falls back to "Java", and any implementor is appended after a space.
            var version = config.GetValueOrDefault("JAVA_VERSION", "Java");
            var implementor = config.GetValueOrDefault("IMPLEMENTOR", string.Empty);
            return string.IsNullOrWhiteSpace(implementor) ? version : $"{version} {implementor}";
        }
        catch (IOException)
        {
            // A missing or unreadable `release` file yields the generic name instead of an error.
            return "Java";
        }
        catch (UnauthorizedAccessException)
        {
            return "Java";
        }
    }

    /// <summary>
    /// A home counts as valid only when it normalizes and contains bin\java.exe; the existence of
    /// the folder alone is not enough.
    /// </summary>
    private static bool IsValidJavaHome(string home) =>
        TryNormalizePath(home, out var normalized) &&
        File.Exists(Path.Combine(normalized, "bin", "java.exe"));

    private static bool SafePathsEqual(string left, string right)
    {
        try
        {
            // Turns path-format exceptions from `PathsEqual` into "not equal", so malformed stored
            // values cannot abort a comparison loop.
            return PathsEqual(left, right);
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (NotSupportedException)
        {
            return false;
        }
        catch (PathTooLongException)
        {
            return false;
        }
    }

    private static bool TryNormalizePath(string path, out string normalized)
    {
        normalized = string.Empty;
        // Null, empty or whitespace-only input fails without trying to resolve a path.
        if (string.IsNullOrWhiteSpace(path)) return false;

        try
        {
            // Expands %VAR% references, resolves the result to an absolute path and strips
            // trailing separators. For example, "C:\jdk\" becomes "C:\jdk", so the same folder
            // compares equal whether or not it was written with a trailing slash.
            normalized = Path.GetFullPath(Environment.ExpandEnvironmentVariables(path))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (NotSupportedException)
        {
            return false;
        }
        catch (PathTooLongException)
        {
            return false;
        }
    }

    /// <summary>
    /// Any scope other than User maps to User, so only User maps to Machine.
    /// </summary>
    private static EnvironmentScope OppositeScope(EnvironmentScope scope) =>
        scope == EnvironmentScope.User ? EnvironmentScope.Machine : EnvironmentScope.User;

    /// <summary>
    /// Every scope other than Machine is shown as the current-user label.
    /// </summary>
    private static string FormatScope(EnvironmentScope scope) => scope switch
    {
        EnvironmentScope.Machine => "系统级",
        _ => "当前用户"
    };

    /// <summary>
    /// States with no case of their own fall through to the neutral brush.
    /// </summary>
    private Brush GetStateBrush(JavaEnvironmentState state) => state switch
    {
        JavaEnvironmentState.Configured => GetJavaStatusPopupBrush("StatusSuccessForegroundBrush"),
        JavaEnvironmentState.Broken => GetJavaStatusPopupBrush("StatusDangerForegroundBrush"),
        JavaEnvironmentState.External => GetJavaStatusPopupBrush("StatusInfoForegroundBrush"),
        _ => GetJavaStatusPopupBrush("StatusNeutralForegroundBrush")
    };

    private static Brush GetBrush(string key, string fallbackKey = "TextFillColorSecondaryBrush")
    {
        // Uses the app resource when it exists and is a `Brush`; otherwise it indexes the fallback
        // key directly.
        return Application.Current.Resources.TryGetValue(key, out var value) && value is Brush brush
            ? brush
            : (Brush)Application.Current.Resources[fallbackKey];
    }

    private FrameworkElement BuildJavaStatusPopupSurface()
    {
        // Size is fixed when the surface is built, from the window size and the current row count
        // at that moment. `RequestedTheme` copies the page theme so the flyout content matches the
        // hand-picked brushes below.
        var surface = new Border
        {
            Width = GetJavaStatusPopupWidth(),
            Height = GetJavaStatusPopupHeight(),
            Padding = new Thickness(20),
            Background = GetJavaStatusSurfaceBrush(),
            BorderBrush = GetJavaStatusStrokeBrush(),
            BorderThickness = new Thickness(1),
            CornerRadius = (CornerRadius)Application.Current.Resources["OverlayCornerRadius"],
            Child = BuildJavaStatusPopupContent(),
            RequestedTheme = ActualTheme
        };
        AutomationProperties.SetName(surface, "Java 状态");
        return surface;
    }

    private FrameworkElement BuildJavaStatusPopupContent()
    {
        // The three auto-height rows are the header, the command bar and the scrollable
        // environment rows, in that order.
        var root = new Grid { RowSpacing = 12 };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var header = new Grid { ColumnSpacing = 12 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        title.Children.Add(new TextBlock
        {
            Text = "Java 状态",
            Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"]
        });

        var guideIcon = new FontIcon
        {
            FontFamily = (FontFamily)Application.Current.Resources["SymbolThemeFontFamily"],
            FontSize = 14,
            Glyph = "\uE946",
            Foreground = GetBrush("StatusNeutralForegroundBrush")
        };
        AutomationProperties.SetName(guideIcon, "Java 状态说明");
        // Explains the four states that the rows' state brushes distinguish.
        ToolTipService.SetToolTip(guideIcon, new TextBlock
        {
            MaxWidth = 360,
            Text = "托管：设置 JAVA_HOME，并将指向 bin 目录的路径置顶。\n兼容：设置 JAVA_HOME，保留 PATH。\n外部：指向其他 Java 目录。\n失效：配置指向不可用位置。",
            TextWrapping = TextWrapping.Wrap
        });
        title.Children.Add(guideIcon);

        header.Children.Add(title);

        var closeButton = new Button
        {
            Style = (Style)Application.Current.Resources["SubtleIconButtonStyle"],
            Content = new FontIcon { Glyph = "\uE8BB" }
        };
        AutomationProperties.SetAutomationId(closeButton, "JavaStatusPopupCloseButton");
        AutomationProperties.SetName(closeButton, "关闭");
        ToolTipService.SetToolTip(closeButton, "关闭");
        closeButton.Click += (_, _) => CloseJavaStatusPopup();
        Grid.SetColumn(closeButton, 1);
        header.Children.Add(closeButton);
        root.Children.Add(header);

        var commandBar = BuildJavaStatusCommandBar();
        Grid.SetRow(commandBar, 1);
        root.Children.Add(commandBar);

        // Hosts the shared `_environmentRowsPanel` instead of a new panel, so rows filled
        // elsewhere appear here. Its height cap comes from the same height calculation as the
        // surface.
        var contentScroller = new ScrollViewer
        {
            Content = _environmentRowsPanel,
            MaxHeight = GetJavaStatusPopupRowsHeight(),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Grid.SetRow(contentScroller, 2);
        root.Children.Add(contentScroller);

        return root;
    }

    private void CloseJavaStatusPopup()
    {
        // Safe to call before any flyout exists, because a null flyout is skipped.
        _javaStatusFlyout?.Hide();
    }

    private double GetJavaStatusPopupWidth()
    {
        // Prefers the XAML root size and falls back to the page's laid-out width. Before layout,
        // both can be zero, and a fixed default is used.
        var availableWidth = XamlRoot?.Size.Width > 0 ? XamlRoot.Size.Width : PageRoot.ActualWidth;
        if (availableWidth <= 0)
        {
            return 600;
        }

        // For example, a 1000-wide window gives 936, clamped to 640, and a 560-wide window gives
        // 496, raised to 520.
        return Math.Clamp(availableWidth - 64, 520, 640);
    }

    /// <summary>
    /// Worked example with two rows: 128 + 2×88 + 1×8 + 40 = 352. The result is clamped to at least
    /// 320 and at most the smaller of 520 and the window height minus 40; a window too short for
    /// 320 still gets 320. Zero rows are counted as one.
    /// </summary>
    private double GetJavaStatusPopupHeight()
    {
        // Uses the same source order as the width calculation, with a fixed 360 when no size is
        // known yet.
        var availableHeight = XamlRoot?.Size.Height > 0 ? XamlRoot.Size.Height : PageRoot.ActualHeight;
        if (availableHeight <= 0)
        {
            return 360;
        }

        // Builds the environment rows only to count them. Calling this again after the environment
        // changes can give a different height.
        var rowCount = Math.Max(1, BuildEnvironmentRows().Count);
        const double rowHeight = 88;
        const double rowSpacingHeight = 8;
        const double chromeHeight = 40;
        const double minimumHeight = 320;
        const double maximumHeight = 520;
        const double popupVerticalMargin = 40;

        var desiredHeight = 128 + rowCount * rowHeight + Math.Max(0, rowCount - 1) * rowSpacingHeight + chromeHeight;
        return Math.Clamp(desiredHeight, minimumHeight, Math.Max(minimumHeight, Math.Min(maximumHeight, availableHeight - popupVerticalMargin)));
    }

    /// <summary>
    /// Leaves the 128 reserved for the header and command bar, with a floor of 192. For example, a
    /// 352-high popup gives 224 for the rows.
    /// </summary>
    private double GetJavaStatusPopupRowsHeight() => Math.Max(192, GetJavaStatusPopupHeight() - 128);

    private CommandBar BuildJavaStatusCommandBar()
    {
        var commandBar = new CommandBar
        {
            ClosedDisplayMode = AppBarClosedDisplayMode.Compact,
            DefaultLabelPosition = CommandBarDefaultLabelPosition.Right,
            HorizontalAlignment = HorizontalAlignment.Left,
            IsDynamicOverflowEnabled = false
        };
        // Both commands start from the user-scope JAVA_HOME, or an empty string when none is set.
        commandBar.PrimaryCommands.Add(BuildStatusAppBarButton(
            "设置 JAVA_HOME",
            "\uE943",
            () => RunSetJavaHomeDialogAsync(CurrentJavaHome(EnvironmentScope.User) ?? string.Empty, null, EnvironmentVariables.Java11OrLaterHomeHint)));
        commandBar.PrimaryCommands.Add(BuildStatusAppBarButton(
            "写入 PATH",
            "\uE70E",
            () => RunPathTargetDialogAsync(CurrentJavaHome(EnvironmentScope.User) ?? string.Empty, null, EnvironmentVariables.PathTargetHint)));
        AutomationProperties.SetAutomationId(commandBar, "JavaStatusPopupCommandBar");
        return commandBar;
    }

    private AppBarButton BuildStatusAppBarButton(string text, string glyph, Func<Task> action)
    {
        var button = new AppBarButton
        {
            Label = text,
            Icon = new FontIcon { Glyph = glyph }
        };
        // The automation id is the label with its spaces removed plus "Button", so changing a
        // label also changes its id.
        AutomationProperties.SetAutomationId(button, text.Replace(" ", string.Empty, StringComparison.Ordinal) + "Button");
        button.Click += async (_, _) =>
        {
            // The popup is closed before the action runs, so any dialog opens without the flyout
            // on top.
            try
            {
                CloseJavaStatusPopup();
                await action();
            }
            catch (IOException ex)
            {
                // Only IO and access failures become a warning message. Other exceptions are not
                // caught here.
                ShowMessage(ex.Message, InfoBarSeverity.Warning);
            }
            catch (UnauthorizedAccessException ex)
            {
                ShowMessage(ex.Message, InfoBarSeverity.Warning);
            }
        };

        return button;
    }

    /// <summary>
    /// These colors are chosen when the brush is created and do not follow later theme changes on
    /// their own.
    /// </summary>
    private SolidColorBrush GetJavaStatusSurfaceBrush() => new(IsLightTheme()
        ? Color.FromArgb(255, 250, 251, 253)
        : Color.FromArgb(255, 43, 43, 43));

    private SolidColorBrush GetJavaStatusCardBrush() => new(IsLightTheme()
        ? Color.FromArgb(255, 255, 255, 255)
        : Color.FromArgb(255, 50, 50, 50));

    private SolidColorBrush GetJavaStatusBadgeBrush() => new(IsLightTheme()
        ? Color.FromArgb(255, 236, 239, 244)
        : Color.FromArgb(255, 64, 64, 64));

    /// <summary>
    /// Keys are matched against a fixed set, not looked up in app resources. The accent key shares
    /// the info color, and unknown keys get plain text colors.
    /// </summary>
    private SolidColorBrush GetJavaStatusPopupBrush(string key) => key switch
    {
        "StatusSuccessForegroundBrush" => new SolidColorBrush(IsLightTheme()
            ? Color.FromArgb(255, 15, 123, 15)
            : Color.FromArgb(255, 108, 203, 95)),
        "StatusDangerForegroundBrush" => new SolidColorBrush(IsLightTheme()
            ? Color.FromArgb(255, 196, 43, 28)
            : Color.FromArgb(255, 255, 153, 164)),
        "StatusInfoForegroundBrush" or "AccentTextFillColorPrimaryBrush" => new SolidColorBrush(IsLightTheme()
            ? Color.FromArgb(255, 0, 95, 184)
            : Color.FromArgb(255, 121, 207, 255)),
        "StatusNeutralForegroundBrush" => new SolidColorBrush(IsLightTheme()
            ? Color.FromArgb(255, 82, 89, 101)
            : Color.FromArgb(255, 205, 205, 205)),
        _ => new SolidColorBrush(IsLightTheme()
            ? Color.FromArgb(255, 32, 32, 32)
            : Color.FromArgb(255, 255, 255, 255))
    };

    private SolidColorBrush GetJavaStatusStrokeBrush() => new(IsLightTheme()
        ? Color.FromArgb(255, 218, 222, 229)
        : Color.FromArgb(255, 72, 72, 72));

    /// <summary>
    /// Default and Light themes are both treated as light.
    /// </summary>
    private bool IsLightTheme() => ActualTheme != ElementTheme.Dark;

    private void OperationManager_OperationCompleted(
        object? sender,
        JavaOperationCompletedEventArgs e)
    {
        // Downloads are not revealed yet. They are queued by installed path, and a later
        // completion for the same path replaces the earlier entry.
        if (e.Kind == JavaOperationKind.Download)
        {
            _pendingCompletionReveals[e.InstalledPath] = e;
            return;
        }

        var sourceCard = _items.FirstOrDefault(i => PathsEqual(
            i.Installation?.HomePath,
            e.SourceHomePath));
        // Records where the source card sits so the updated installation can later take the same
        // slot. No position is stored when the source card is not in the list.
        var sourcePosition = _items.ToList().FindIndex(i => PathsEqual(
            i.Installation?.HomePath,
            e.SourceHomePath));
        if (sourcePosition >= 0)
        {
            _pendingUpdatePositions[e.InstalledPath] = sourcePosition;
        }

        // Updates notify right away, using the source card's installation for display names when
        // it is still present.
        NotifyJavaOperationIfWindowIsNotForeground(
            UserNotificationTrigger.JavaUpdateCompleted,
            CreateNotificationItem(e, sourceCard?.Installation));
    }

    private void ReplaceUpdateCardInPlace(
        string? installationId,
        JavaOperation? operation)
    {
        // A null id, or one that matches no card, leaves the list unchanged.
        if (installationId is null)
        {
            return;
        }

        var index = _items.ToList().FindIndex(card => PathsEqual(
            card.Installation?.HomePath,
            installationId));
        if (index < 0)
        {
            return;
        }

        var oldItem = _items[index];
        // Builds a fresh card for the same installation with the new operation. The old card is
        // disposed before its slot is overwritten, so the list keeps its order.
        var newItem = new JavaInstallationCard(oldItem.Installation!, operation);
        oldItem.Dispose();
        _items[index] = newItem;
    }

    private void RevealCompletedDownloads()
    {
        // Iterates over a snapshot so entries can be removed inside the loop.
        foreach (var (path, completion) in _pendingCompletionReveals.ToArray())
        {
            var card = _items.FirstOrDefault(item => PathsEqual(
                item.Installation?.HomePath,
                path));
            if (card is not null)
            {
                // A completion whose card is not in the list still sends its notification and is
                // still dequeued, just without scrolling.
                InstallationList.ScrollIntoView(card, ScrollIntoViewAlignment.Leading);
            }

            NotifyJavaOperationIfWindowIsNotForeground(
                UserNotificationTrigger.JavaDownloadCompleted,
                CreateNotificationItem(completion, card?.Installation));
            _pendingCompletionReveals.Remove(path);
        }
    }

    private static JavaOperationNotificationItem CreateNotificationItem(
        JavaOperationCompletedEventArgs completion,
        JavaInstallation? sourceInstallation)
    {
        return new JavaOperationNotificationItem(
            completion.NotificationBatchId,
            completion.Kind,
            sourceInstallation?.DisplayName ?? GetRuntimeName(completion.Release),
            JavaVersionDisplay.Format(completion.Release.Distribution, completion.Release.Version),
            completion.Release.Architecture,
            sourceInstallation?.VersionText,
            completion.InstalledPath);
    }

    /// <summary>
    /// One distribution uses the release vendor, and another appends its variant only when the
    /// variant is non-blank. All others use the shared display name.
    /// </summary>
    private static string GetRuntimeName(JavaRelease release) => release.Distribution switch
    {
        JavaDistribution.Temurin => release.Vendor,
        JavaDistribution.JetBrainsRuntime when !string.IsNullOrWhiteSpace(release.Variant) => "JetBrains Java " + release.Variant,
        _ => JavaDistributionDisplay.GetName(release.Distribution)
    };

    public static Brush ResolveInstallationCardBackground(bool isHighlighted) =>
        (Brush)Application.Current.Resources[
            isHighlighted ? "SmartDiffHighlightBrush" : "InlineOperationPanelBackgroundBrush"];

    public static Brush ResolveInstallationCardBorder(bool isHighlighted) =>
        (Brush)Application.Current.Resources[
            isHighlighted ? "StatusSuccessForegroundBrush" : "DividerStrokeColorDefaultBrush"];

    /// <summary>
    /// Highlighted cards get a 2-wide border, paired with the resources chosen in the two methods
    /// above.
    /// </summary>
    public static Thickness ResolveInstallationCardBorderThickness(bool isHighlighted) =>
        isHighlighted ? new Thickness(2) : new Thickness(1);

    private void NotifyJavaOperationIfWindowIsNotForeground(
        UserNotificationTrigger trigger,
        JavaOperationNotificationItem item)
    {
        var mainWindow = ((App)Application.Current).MainWindow;
        // Notifications are suppressed while the user is looking at the window, so in-app feedback
        // alone covers that case.
        if (mainWindow.IsForegroundWindow)
        {
            return;
        }

        _userNotificationService.TryShowJavaOperationCompletion(trigger, item);
    }
}
