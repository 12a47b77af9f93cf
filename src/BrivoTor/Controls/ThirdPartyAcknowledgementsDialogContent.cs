/*
 * Builds the body of a third-party licence dialog: a search box above a scrollable stack of
 * package cards, plus a message shown when a search finds nothing. The constructor sorts the
 * entries by package id, ignoring case, builds the layout once, and then renders every entry
 * through an empty filter. Each time the user types, the card stack is cleared and rebuilt from
 * the sorted list. An entry is kept when any of six text fields contains the trimmed query,
 * ignoring case. Cards are created anew on every pass, and theme brushes and styles come from the
 * application's resources, staying null when a key is missing.
 */
using BrivoTor.Models;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace BrivoTor.Controls;

public sealed class ThirdPartyAcknowledgementsDialogContent : UserControl
{
    /// <summary>
    /// Used by both the outer grid and the card stack so their widths match.
    /// </summary>
    private const double DialogBodyWidth = 500;

    /// <summary>
    /// Sorted snapshot that every filter pass reads from, so filtered results keep the alphabetical
    /// order.
    /// </summary>
    private readonly IReadOnlyList<ThirdPartyLicenseEntry> _allEntries;
    /// <summary>
    /// One panel is reused for the life of the control: ApplyFilter empties it and refills it with
    /// cards.
    /// </summary>
    private readonly StackPanel _packageStack = new();
    private readonly TextBlock _emptySearchText = new();

    public ThirdPartyAcknowledgementsDialogContent(IReadOnlyList<ThirdPartyLicenseEntry> entries)
    {
        // OrderBy is a stable sort, so ids that differ only in case keep their input order.
        _allEntries = entries
            .OrderBy(entry => entry.PackageId, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        Content = CreateLayout();
        // Must run after CreateLayout, because it fills the stack and sets the empty message's
        // visibility. An empty query takes the unfiltered branch, so every entry shows at first,
        // and an empty input list shows the no-results text.
        ApplyFilter(string.Empty);
    }

    private FrameworkElement CreateLayout()
    {
        // Row 0 holds the search box, row 1 the scrolling list and row 2 the empty message. With
        // MaxHeight 560, the star row gets only the height left over, so long lists scroll instead
        // of growing the dialog.
        var layout = new Grid
        {
            Width = DialogBodyWidth,
            HorizontalAlignment = HorizontalAlignment.Center,
            MaxHeight = 560,
            RowSpacing = 14,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        var searchBox = new AutoSuggestBox
        {
            PlaceholderText = LocalizationService.Instance.GetString("ThirdPartyLicensesSearchPlaceholder"),
            QueryIcon = new SymbolIcon(Symbol.Find),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetName(searchBox, LocalizationService.Instance.GetString("ThirdPartyLicensesSearchBox"));
        searchBox.TextChanged += SearchBox_TextChanged;
        layout.Children.Add(searchBox);

        FrameworkElement packageList = CreatePackageList();
        Grid.SetRow(packageList, 1);
        layout.Children.Add(packageList);

        _emptySearchText.Text = LocalizationService.Instance.GetString("ThirdPartyLicensesNoSearchResults");
        _emptySearchText.TextWrapping = TextWrapping.Wrap;
        // Starts collapsed; the first ApplyFilter call gives it its real state.
        _emptySearchText.Visibility = Visibility.Collapsed;
        Grid.SetRow(_emptySearchText, 2);
        layout.Children.Add(_emptySearchText);

        return layout;
    }

    private FrameworkElement CreatePackageList()
    {
        _packageStack.Spacing = 10;
        _packageStack.Width = DialogBodyWidth;
        _packageStack.HorizontalAlignment = HorizontalAlignment.Center;
        AutomationProperties.SetName(_packageStack, LocalizationService.Instance.GetString("ThirdPartyLicensesDialogTitle"));

        // Horizontal scrolling is disabled so that card text wraps within the fixed width.
        return new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = _packageStack
        };
    }

    private void SearchBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Only typed edits refilter; programmatic text changes and chosen suggestions are ignored.
        if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
        {
            ApplyFilter(sender.Text);
        }
    }

    private void ApplyFilter(string query)
    {
        // Surrounding spaces are dropped, so "  mit " becomes "mit" and matches a ShortLicense of
        // "MIT" through the case-insensitive compare.
        var trimmedQuery = query.Trim();
        var visibleEntries = string.IsNullOrWhiteSpace(trimmedQuery)
            ? _allEntries
            : _allEntries.Where(entry => Matches(entry, trimmedQuery));

        // The lazy Where sequence is enumerated exactly once here, and the count is tallied during
        // that pass rather than by a second enumeration.
        _packageStack.Children.Clear();
        var visibleCount = 0;
        foreach (var entry in visibleEntries)
        {
            _packageStack.Children.Add(CreatePackageListItem(entry));
            visibleCount++;
        }

        _emptySearchText.Visibility = visibleCount == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private static bool Matches(ThirdPartyLicenseEntry entry, string query)
    {
        // Stops at the first field that matches; any single field is enough to keep the entry.
        return Contains(entry.PackageId, query)
            || Contains(entry.ShortLicense, query)
            || Contains(entry.License, query)
            || Contains(entry.Authors, query)
            || Contains(entry.Description, query)
            || Contains(entry.Summary, query);
    }

    /// <summary>
    /// A null field counts as no match instead of throwing.
    /// </summary>
    private static bool Contains(string? value, string query) =>
        value?.Contains(query, StringComparison.OrdinalIgnoreCase) == true;

    private static FrameworkElement CreatePackageListItem(ThirdPartyLicenseEntry entry)
    {
        var border = new Border
        {
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Background = TryGetResource<Brush>("CardBackgroundFillColorDefaultBrush"),
            BorderBrush = TryGetResource<Brush>("CardStrokeColorDefaultBrush"),
            Child = CreatePackageContent(entry)
        };

        // Gives screen readers the package id and licence; a null part is concatenated as empty
        // text.
        AutomationProperties.SetName(border, entry.PackageId + " " + entry.ShortLicense);
        return border;
    }

    private static FrameworkElement CreatePackageContent(ThirdPartyLicenseEntry entry)
    {
        var content = new StackPanel { Spacing = 10 };

        // The star column lets a long package id wrap, while the auto column keeps the badges at
        // their natural width on the right.
        var header = new Grid { ColumnSpacing = 12 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        header.Children.Add(new TextBlock
        {
            Text = entry.PackageId,
            Style = TryGetResource<Style>("BodyStrongTextBlockStyle"),
            TextWrapping = TextWrapping.Wrap
        });

        var badges = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        badges.Children.Add(CreateBadge(entry.PackageVersion));
        badges.Children.Add(CreateBadge(entry.ShortLicense));
        Grid.SetColumn(badges, 1);
        header.Children.Add(badges);

        content.Children.Add(header);

        // Summary wins when it has text; otherwise Description is used. If both are blank, no
        // description line is added, and a long one is cut to three lines with an ellipsis.
        var description = string.IsNullOrWhiteSpace(entry.Summary) ? entry.Description : entry.Summary;
        if (!string.IsNullOrWhiteSpace(description))
        {
            content.Children.Add(new TextBlock
            {
                Text = description,
                MaxLines = 3,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap
            });
        }

        // Always added, showing the not-specified text when Authors is blank.
        content.Children.Add(CreateMetadataLine(
            LocalizationService.Instance.GetString("ThirdPartyLicensesDialogAuthors"),
            entry.Authors));

        if (entry.HasValidationErrors)
        {
            // Duplicate error messages are collapsed and the rest shown one per line in a single
            // warning bar.
            var errorMessage = string.Join(Environment.NewLine,
                entry.ValidationErrors.Select(error => error.Error).Distinct());
            content.Children.Add(new InfoBar
            {
                IsOpen = true,
                Severity = InfoBarSeverity.Warning,
                Title = LocalizationService.Instance.GetString("ThirdPartyLicensesValidationWarningTitle"),
                Message = errorMessage
            });
        }

        var links = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        AddLinkButton(links, LocalizationService.Instance.GetString("ThirdPartyLicensesDialogPackageLink"), entry.PackageProjectUrl);
        AddLinkButton(links, LocalizationService.Instance.GetString("ThirdPartyLicensesDialogLicenseLink"), entry.LicenseUrl);
        // The links row is added only when at least one URL parsed as absolute.
        if (links.Children.Count > 0)
        {
            content.Children.Add(links);
        }

        // A plain ordinal string compare: when both are "MIT" no expander appears, while a full
        // licence text that differs from the short name gets one.
        if (entry.DisplayLicense != entry.ShortLicense)
        {
            // The inner scroll viewer caps the licence text at 260 pixels high, and the text stays
            // selectable for copying.
            var licenseExpander = new Expander
            {
                Header = LocalizationService.Instance.GetString("ThirdPartyLicensesDialogFullLicense"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = new ScrollViewer
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    MaxHeight = 260,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = new TextBlock
                    {
                        Text = entry.DisplayLicense,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        IsTextSelectionEnabled = true,
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            };
            content.Children.Add(licenseExpander);
        }

        return content;
    }

    private static FrameworkElement CreateMetadataLine(string label, string? value)
    {
        // Builds "label", then the localized colon separator, then the value, or the not-specified
        // text when the value is blank.
        return new TextBlock
        {
            Text = label + LocalizationService.Instance.GetString("ColonSeparator") +
                   (string.IsNullOrWhiteSpace(value)
                       ? LocalizationService.Instance.GetString("ThirdPartyLicensesNotSpecified")
                       : value),
            Style = TryGetResource<Style>("CaptionTextBlockStyle"),
            TextWrapping = TextWrapping.Wrap
        };
    }

    /// <summary>
    /// Used for the version and licence badges; blank text shows the not-specified string, and text
    /// wider than 180 pixels is trimmed with an ellipsis.
    /// </summary>
    private static FrameworkElement CreateBadge(string? text)
    {
        return new Border
        {
            Padding = new Thickness(8, 3, 8, 3),
            CornerRadius = new CornerRadius(6),
            Background = TryGetResource<Brush>("AccentFillColorDefaultBrush"),
            Child = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(text)
                    ? LocalizationService.Instance.GetString("ThirdPartyLicensesNotSpecified")
                    : text,
                Style = TryGetResource<Style>("CaptionTextBlockStyle"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 180
            }
        };
    }

    private static T? TryGetResource<T>(string key) where T : class
    {
        // Returns null both when the key is absent and when the stored value is not of type T, so
        // callers get an unset property instead of an exception.
        return Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(key, out var value)
            ? value as T
            : null;
    }

    private static void AddLinkButton(StackPanel links, string label, string? url)
    {
        // A null, relative or malformed URL fails to parse and produces no button.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return;
        }

        var button = new HyperlinkButton
        {
            Content = label,
            NavigateUri = uri
        };
        // The tooltip shows the full target address, since the button itself shows only the label.
        ToolTipService.SetToolTip(button, uri.ToString());
        links.Children.Add(button);
    }
}
