/*
 * Builds and maintains the home page's list of Java runtime cards and the panels around it.
 * ApplyFilterAndSort filters known installations to the active root and orders them by the chosen
 * sort. It puts in-progress download cards first and reapplies remembered positions, then
 * ReconcileVisibleItems edits the bound _items collection in place instead of replacing it. Panel
 * visibility is driven by _isLoading, the one-way _hasEnteredNormalHomeState flag and
 * _stateTransitionVersion, which each new transition increments so that deferred fade and collapse
 * steps from an older one are dropped. Click handlers read their target from the sender's Tag and
 * pass the work on to the operation manager or folder helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using BrivoTor.Controls;
using BrivoTor.Models;
using BrivoTor.Localization;
using BrivoTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// Rebuilds the flyout from scratch on each call, so the checkmark placed by AddSortMenuItem
    /// always follows the current _installationSort; Sort_Click calls it again after the sort
    /// changes.
    /// </summary>
    private void BuildSortMenu()
    {
        var flyout = new MenuFlyout
        {
            Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft
        };

        AddSortMenuItem(flyout, AppLocalization.Instance.Get(AppStringKeys.SortNewest), InstallationSort.Newest);
        AddSortMenuItem(flyout, AppLocalization.Instance.Get(AppStringKeys.SortOldest), InstallationSort.Oldest);
        AddSortMenuItem(flyout, AppLocalization.Instance.Get(AppStringKeys.SortVendor), InstallationSort.Vendor);
        SortButton.Flyout = flyout;
        // Any sort value other than Oldest and Vendor labels the button Newest, matching the
        // default branch in ApplyFilterAndSort.
        SortButton.Content = _installationSort switch
        {
            InstallationSort.Oldest => AppLocalization.Instance.Get(AppStringKeys.SortOldest),
            InstallationSort.Vendor => AppLocalization.Instance.Get(AppStringKeys.SortVendor),
            _ => AppLocalization.Instance.Get(AppStringKeys.SortNewest)
        };
    }

    /// <summary>
    /// The sort value is stored in Tag, which Sort_Click pattern-matches to learn which option was
    /// picked; only the item equal to the current sort gets the Accept icon.
    /// </summary>
    private void AddSortMenuItem(
        MenuFlyout flyout,
        string text,
        InstallationSort sort)
    {
        var item = new MenuFlyoutItem
        {
            Text = text,
            Tag = sort,
            Icon = _installationSort == sort
                ? new SymbolIcon(Symbol.Accept)
                : null
        };
        item.Click += Sort_Click;
        flyout.Items.Add(item);
    }

    /// <summary>
    /// Keeps a path tooltip open for as long as the pointer is over target, rather than using the
    /// default hover timing. isPointerOver is a local captured by every handler below, so each
    /// target gets its own independent flag.
    /// </summary>
    private static void AddPersistentPathToolTip(FrameworkElement target, string path)
    {
        var toolTip = new ToolTip
        {
            Content = path,
            Placement = PlacementMode.Right,
            PlacementTarget = target
        };

        ToolTipService.SetToolTip(target, toolTip);
        var isPointerOver = false;

        target.PointerEntered += (_, _) =>
        {
            isPointerOver = true;
            toolTip.IsOpen = true;
        };

        target.PointerExited += (_, _) =>
        {
            isPointerOver = false;
            toolTip.IsOpen = false;
        };

        // Clearing the flag on unload stops the Closed handler from trying to reopen a tooltip for
        // an element leaving the tree.
        target.Unloaded += (_, _) =>
        {
            isPointerOver = false;
            toolTip.IsOpen = false;
        };

        // If the tooltip closes on its own while the pointer is still over the target, it is
        // reopened on a later dispatcher pass. It is forced shut only once the pointer has left.
        toolTip.Closed += (_, _) =>
        {
            if (!isPointerOver)
            {
                toolTip.IsOpen = false;
                return;
            }

            // Reopening is deferred to the dispatcher instead of being done inside Closed, and the
            // check is repeated there because the pointer may have left, or the element been
            // removed from the tree (XamlRoot null), in the meantime.
            target.DispatcherQueue.TryEnqueue(() =>
            {
                if (isPointerOver && target.XamlRoot != null)
                {
                    toolTip.IsOpen = true;
                }
            });
        };
    }

    /// <summary>
    /// The list is refiltered and refreshed only when the Tag holds a string and OpenLocationAsync
    /// reports success. ApplyFilterAndSort runs before the awaited RefreshAsync, so the already
    /// loaded installations are refiltered before the refresh finishes.
    /// </summary>
    private async void Location_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not string rootPath || !await OpenLocationAsync(rootPath))
        {
            return;
        }

        ApplyFilterAndSort();
        await RefreshAsync();
    }

    private void AddLocation_Click(object sender, RoutedEventArgs e)
    {
        ImportRootAsync();
    }

    /// <summary>
    /// Only elements whose Tag is an InstallationSort are handled; the menu is rebuilt so the
    /// checkmark moves, then the existing cards are reordered through reconciliation.
    /// </summary>
    private void Sort_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: InstallationSort sort })
        {
            return;
        }

        _installationSort = sort;
        BuildSortMenu();
        ApplyFilterAndSort();
    }

    /// <summary>
    /// Computes the complete ordered list of cards that should be visible and hands it to
    /// ReconcileVisibleItems. A blank ActiveRootPath turns off the root filter for both
    /// installations and downloads.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        var installations = _allInstallations.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(_config.ActiveRootPath))
        {
            installations = installations.Where(item =>
                PathsEqual(item.RootPath, _config.ActiveRootPath));
        }

        // Oldest sorts by Version ascending; Vendor sorts by vendor name ignoring case, newest
        // first within each vendor; anything else is newest first. With vendors "alpha" and
        // "Beta", an ordinal sort would put "Beta" first because uppercase B sorts before
        // lowercase a, but this comparer puts "alpha" first.
        installations = _installationSort switch
        {
            InstallationSort.Oldest => installations.OrderBy(item => item.Version),
            InstallationSort.Vendor => installations
                .OrderBy(item => item.Vendor, StringComparer.CurrentCultureIgnoreCase)
                .ThenByDescending(item => item.Version),
            _ => installations.OrderByDescending(item => item.Version)
        };

        // Maps each installation Id to its running update operation so that installation's card
        // can show progress. At most one update per source Id is allowed here, because a duplicate
        // key makes ToDictionary throw.
        var activeUpdates = _operationManager.Operations
            .Where(operation =>
                operation.Kind == JavaOperationKind.Update &&
                operation.SourceInstallation != null)
            .ToDictionary(
                operation => operation.SourceInstallation!.Id,
                StringComparer.Ordinal);

        var activeDownloads = _operationManager.Operations
            .Where(operation => operation.Kind == JavaOperationKind.Download);

        if (!string.IsNullOrWhiteSpace(_config.ActiveRootPath))
        {
            activeDownloads = activeDownloads.Where(operation =>
                PathsEqual(operation.RootPath, _config.ActiveRootPath));
        }

        // Download cards come first, in the operation manager's order, followed by the sorted
        // installation cards; an installation without an update gets a null operation from
        // GetValueOrDefault.
        var desired = activeDownloads
            .Select(operation => new JavaInstallationCard(operation))
            .Concat(installations.Select(item => new JavaInstallationCard(
                item,
                activeUpdates.GetValueOrDefault(item.Id))))
            .ToList();

        // Each pending entry moves the card whose installation HomePath matches back to the
        // recorded index and is removed once applied; entries with no matching card, download
        // cards included since their Installation is null, stay for a later pass. ToArray
        // snapshots the entries because the loop removes from the collection.
        foreach (var pending in _pendingUpdatePositions.ToArray())
        {
            var (path, position) = pending;
            var desiredIndex = desired.FindIndex(item =>
                PathsEqual(item.Installation?.HomePath, path));
            if (desiredIndex < 0)
            {
                continue;
            }

            var item = desired[desiredIndex];
            desired.RemoveAt(desiredIndex);
            // The index is clamped after the card is removed: with 5 cards and a stored position
            // of 9, the list shrinks to 4 and the card is inserted at index 4, the end.
            desired.Insert(Math.Clamp(position, 0, desired.Count), item);
            _pendingUpdatePositions.Remove(path);
        }

        ReconcileVisibleItems(desired);
    }

    /// <summary>
    /// Brings _items into line with desired through in-place edits, so existing list containers are
    /// reused where possible: first cards whose Id is no longer wanted are removed, then each
    /// desired index is filled by insert, move or replacement. A card that is not kept is disposed.
    /// </summary>
    private void ReconcileVisibleItems(IReadOnlyList<JavaInstallationCard> desired)
    {
        var desiredIds = desired.Select(item => item.Id).ToHashSet(StringComparer.Ordinal);
        // Walking backward keeps the indexes of not-yet-visited items valid while items are
        // removed.
        for (var index = _items.Count - 1; index >= 0; index--)
        {
            if (desiredIds.Contains(_items[index].Id))
            {
                continue;
            }

            _items[index].Dispose();
            _items.RemoveAt(index);
        }

        for (var index = 0; index < desired.Count; index++)
        {
            var desiredItem = desired[index];
            var currentIndex = _items
                .ToList()
                .FindIndex(item => item.Id.Equals(desiredItem.Id, StringComparison.Ordinal));
            // A card not yet shown is inserted at its target slot, which shifts the later cards
            // down.
            if (currentIndex < 0)
            {
                _items.Insert(index, desiredItem);
                continue;
            }

            if (currentIndex != index)
            {
                _items.Move(currentIndex, index);
            }

            // A shown card with the same Id is kept only if it wraps the very same installation
            // and operation objects; otherwise it is disposed and swapped for the new card. When
            // the old card is kept, the freshly built duplicate is disposed instead.
            if (!ReferenceEquals(_items[index].Installation, desiredItem.Installation) ||
                !ReferenceEquals(_items[index].Operation, desiredItem.Operation))
            {
                _items[index].Dispose();
                _items[index] = desiredItem;
            }
            else
            {
                desiredItem.Dispose();
            }
        }

        UpdateInstallationActionAvailability();
    }

    /// <summary>
    /// The non-animated pass used after reconciliation, tied to the current _stateTransitionVersion
    /// so pending transitions stay valid. It returns while loading because SetLoadingState owns the
    /// panels then. Once any installation card has appeared the flag stays true, so the first-run
    /// EmptyStatePanel stays hidden even if every card later goes; StandardEmptyStatePanel then
    /// covers the zero-card case.
    /// </summary>
    private void UpdateInstallationActionAvailability()
    {
        if (_isLoading)
        {
            return;
        }

        var hasInstallationCards = _items.Any(item => item.Installation is not null);
        _hasEnteredNormalHomeState |= hasInstallationCards;
        var showNormalHomeState = _hasEnteredNormalHomeState;

        UpdateInstallationCountText();
        SetStateSurfaceVisibility(InstalledRuntimeCommandRow, showNormalHomeState, _stateTransitionVersion, animate: false);
        SetStateSurfaceVisibility(InstallationList, isVisible: true, _stateTransitionVersion, animate: false);
        SetStateSurfaceVisibility(EmptyStatePanel, !showNormalHomeState, _stateTransitionVersion, animate: false);
        // Clears the downward offset that EnterNormalHomeState gives the empty-state panel.
        EmptyStatePanel.Translation = System.Numerics.Vector3.Zero;
        SetStateSurfaceVisibility(StandardEmptyStatePanel, showNormalHomeState && _items.Count == 0, _stateTransitionVersion, animate: false);
    }

    /// <summary>
    /// Each call increments _stateTransitionVersion, which cancels deferred fades and collapses
    /// from earlier calls. While loading, every content panel is hidden and only the loading panel
    /// shows. _isLoading is set first because UpdateInstallationActionAvailability returns early
    /// while it is true, and the animated pass in the else branch needs it false.
    /// </summary>
    private void SetLoadingState(bool isLoading)
    {
        _isLoading = isLoading;
        var transitionVersion = ++_stateTransitionVersion;
        SetStateSurfaceVisibility(HomeHeaderPanel, !isLoading, transitionVersion);
        SetStateSurfaceVisibility(LoadingStatePanel, isLoading, transitionVersion);

        if (isLoading)
        {
            SetStateSurfaceVisibility(InstalledRuntimeCommandRow, false, transitionVersion);
            SetStateSurfaceVisibility(InstallationList, false, transitionVersion);
            SetStateSurfaceVisibility(EmptyStatePanel, false, transitionVersion);
            SetStateSurfaceVisibility(StandardEmptyStatePanel, false, transitionVersion);
        }
        else
        {
            SetStateSurfaceVisibility(InstallationList, isVisible: true, transitionVersion);
            UpdateInstallationActionAvailability(animate: true, transitionVersion);
        }

        LoadingStateProgressBar.IsIndeterminate = isLoading;
    }

    private void SetLoadingStage(string stage, string step)
    {
        LoadingStageText.Text = stage;
        LoadingStageStepText.Text = step;
    }

    /// <summary>
    /// Same logic as the parameterless overload, but fades use the caller's animate flag and
    /// transition version, so they belong to the caller's transition.
    /// </summary>
    private void UpdateInstallationActionAvailability(bool animate, int transitionVersion)
    {
        if (_isLoading)
        {
            return;
        }

        var hasInstallationCards = _items.Any(item => item.Installation is not null);
        _hasEnteredNormalHomeState |= hasInstallationCards;
        var showNormalHomeState = _hasEnteredNormalHomeState;

        UpdateInstallationCountText();
        SetStateSurfaceVisibility(InstalledRuntimeCommandRow, showNormalHomeState, transitionVersion, animate);
        SetStateSurfaceVisibility(InstallationList, isVisible: true, transitionVersion, animate);
        SetStateSurfaceVisibility(EmptyStatePanel, !showNormalHomeState, transitionVersion, animate);
        SetStateSurfaceVisibility(StandardEmptyStatePanel, showNormalHomeState && _items.Count == 0, transitionVersion, animate);
    }

    /// <summary>
    /// Sets the flag without needing an installation card, starts a new transition and offsets the
    /// empty panel 24 pixels down before the animated pass fades it out.
    /// </summary>
    private void EnterNormalHomeState()
    {
        _hasEnteredNormalHomeState = true;
        var transitionVersion = ++_stateTransitionVersion;
        EmptyStatePanel.Translation = new System.Numerics.Vector3(0, 24, 0);
        UpdateInstallationActionAvailability(animate: true, transitionVersion);
    }

    private void UpdateInstallationCountText()
    {
        var count = _items.Count(item => item.Installation is not null);
        // Only installation cards are counted, not download cards. The plural suffix is left off
        // only when the count is exactly 1, so a count of 0 also takes the plural.
        InstallationCountText.Text = $"{count} {AppLocalization.Instance.Get(AppStringKeys.RuntimeWord)}{(count == 1 ? string.Empty : AppLocalization.Instance.Get(AppStringKeys.PluralSuffix))} {AppLocalization.Instance.Get(AppStringKeys.DetectedTotal)}";
    }

    /// <summary>
    /// With animate false the final state is applied at once. Showing with animation makes the
    /// element visible and hit-testable at opacity 0, then raises opacity on a later dispatcher
    /// pass unless a newer transition has started. Hiding drops opacity and hit testing at once and
    /// leaves collapsing to a follow-up keyed by the same version.
    /// </summary>
    private void SetStateSurfaceVisibility(
        FrameworkElement element,
        bool isVisible,
        int transitionVersion,
        bool animate = true)
    {
        if (!animate)
        {
            element.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            element.IsHitTestVisible = isVisible;
            element.Opacity = isVisible ? 1 : 0;
            return;
        }

        if (isVisible)
        {
            element.Visibility = Visibility.Visible;
            element.IsHitTestVisible = true;
            element.Opacity = 0;

            DispatcherQueue.TryEnqueue(() =>
            {
                if (transitionVersion != _stateTransitionVersion)
                {
                    return;
                }

                element.Opacity = 1;
            });
            return;
        }

        element.IsHitTestVisible = false;
        element.Opacity = 0;
        _ = CollapseAfterTransitionAsync(element, transitionVersion);
    }

    /// <summary>
    /// Collapses only while transitionVersion is still current; if a newer transition started, that
    /// transition's settings win.
    /// </summary>
    private async Task CollapseAfterStateTransitionAsync(
        FrameworkElement element,
        int transitionVersion)
    {
        if (transitionVersion != _stateTransitionVersion)
        {
            return;
        }

        element.Visibility = Visibility.Collapsed;
        element.IsHitTestVisible = false;
        element.Opacity = 0;
    }

    private async void OpenInstallationFolder_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not JavaInstallationCard card)
        {
            return;
        }

        // A folder deleted outside the app gets a hint instead of an attempt to open it.
        if (!Directory.Exists(card.HomePath))
        {
            ShowMessage(AppText.HomeInstallationFolderMissing, InfoBarSeverity.Warning);
            return;
        }

        await OpenHomeFolderAsync(card.HomePath);
    }

    /// <summary>
    /// Scrolls the list to the first card whose installation HomePath matches. The work is queued
    /// on the page's dispatcher so the scan and the scroll run on the UI thread. If the matching
    /// container is not realized, nothing scrolls. A ratio of 0.35 places the item about a third of
    /// the way down the viewport.
    /// </summary>
    public void RevealInstallation(string homePath)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            for (var index = 0; index < _items.Count; index++)
            {
                var item = _items[index];
                if (item.Installation is null ||
                    !PathsEqual(item.Installation.HomePath, homePath))
                {
                    continue;
                }

                if (InstallationList.ContainerFromIndex(index) is ListViewItem container)
                {
                    container.StartBringIntoView(new BringIntoViewOptions
                    {
                        VerticalAlignmentRatio = 0.35,
                        AnimationDesired = true
                    });
                }

                break;
            }
        });
    }

    /// <summary>
    /// Forwards only when the Tag holds an installation card; any other sender is ignored.
    /// </summary>
    private void Update_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not JavaInstallationCard)
        {
            return;
        }

        UpdateInstallation_Click(sender, e);
    }

    /// <summary>
    /// Operation buttons carry their JavaOperation in Tag; a sender without one is ignored, here
    /// and in the retry and dismiss handlers.
    /// </summary>
    private void CancelOperation_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is JavaOperation operation)
        {
            _operationManager.Cancel(operation);
        }
    }

    private void RetryOperation_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is JavaOperation operation)
        {
            _operationManager.Retry(operation);
        }
    }

    private void DismissOperation_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is JavaOperation operation)
        {
            _operationManager.Dismiss(operation);
        }
    }

    public static Microsoft.UI.Xaml.Visibility BoolToVisibility(bool value)
    {
        return value ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
    }

    public static Microsoft.UI.Xaml.Visibility InvertBoolToVisibility(bool value)
    {
        return value ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
    }

    private void ShowMessage(string message, InfoBarSeverity severity) => ShowMessage(string.Empty, message, severity);

    /// <summary>
    /// ActionButton is cleared so that one set for an earlier message does not carry over.
    /// Visibility is restored because PageInfoBar_Closed collapses the bar.
    /// </summary>
    private void ShowMessage(string title, string message, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        PageInfoBar.Title = title;
        PageInfoBar.Message = message;
        PageInfoBar.Severity = severity;
        PageInfoBar.ActionButton = null;
        PageInfoBar.Visibility = Visibility.Visible;
        PageInfoBar.IsOpen = true;
    }

    private void PageInfoBar_Closed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        PageInfoBar.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The target is the root joined with the release's FolderSlug; for example, root C:\Java and
    /// slug jdk-21 give C:\Java\jdk-21. The path is returned only when it conflicts; otherwise the
    /// result is null.
    /// </summary>
    private string? GetConflictingInstallTarget(
        JavaRelease release,
        string rootPath,
        JavaInstallation? sourceInstallation)
    {
        var target = Path.Combine(rootPath, release.FolderSlug);
        return HasInstallTargetConflict(target, sourceInstallation) ? target : null;
    }

    /// <summary>
    /// Lays out a two-column grid capped at 520 wide: the glyph goes in an auto-width column, and
    /// the stack of message, warning, selectable target path and instruction goes in the star
    /// column. The glyph gets an automation name because a font glyph has no readable text.
    /// Resources are looked up by key and cast, so a missing key throws.
    /// </summary>
    private static FrameworkElement BuildInstallTargetConflictContent(string target)
    {
        var glyph = new TextBlock
        {
            Text = "\uEA39",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 28,
            Foreground = (Brush)Application.Current.Resources["SystemControlForegroundAccentBrush"],
            VerticalAlignment = VerticalAlignment.Top
        };
        AutomationProperties.SetName(glyph, AppLocalization.Instance.Get(AppStringKeys.WarningSymbolName));

        var message = new TextBlock
        {
            Text = AppLocalization.Instance.Get(AppStringKeys.InstallTargetExistsBody),
            TextWrapping = TextWrapping.Wrap
        };

        var warning = new TextBlock
        {
            Text = AppLocalization.Instance.Get(AppStringKeys.InstallTargetExistsWarning),
            Style = (Style)Application.Current.Resources["CaptionStyleSemibold"],
            Foreground = (Brush)Application.Current.Resources["DangerousColor"]
        };

        var targetText = new TextBlock
        {
            Text = target,
            TextWrapping = TextWrapping.Wrap,
            IsTextSelectionEnabled = true
        };

        var targetBox = new Border
        {
            Padding = new Thickness(12),
            Background = (Brush)Application.Current.Resources["ControlInputContrastSolidBgEnabled"],
            BorderBrush = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = (CornerRadius)Application.Current.Resources["CornerRadiusMedium"],
            Child = targetText
        };

        var instruction = new TextBlock
        {
            Text = AppLocalization.Instance.Get(AppStringKeys.InstallTargetExistsInstruction),
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)Application.Current.Resources["DangerousColor"]
        };

        var textStack = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                message,
                warning,
                targetBox,
                instruction
            }
        };

        var panel = new Grid
        {
            ColumnSpacing = 16,
            MaxWidth = 520
        };
        panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(glyph, 0);
        Grid.SetColumn(textStack, 1);
        panel.Children.Add(glyph);
        panel.Children.Add(textStack);

        return panel;
    }

    /// <summary>
    /// A target equal to the source installation's own home is not a conflict, so an operation is
    /// never blocked by its own source. Otherwise the target conflicts if it matches any listed
    /// installation, any managed path or an existing directory on disk, the last case covering
    /// folders the app does not track.
    /// </summary>
    private bool HasInstallTargetConflict(string target, JavaInstallation? sourceInstallation)
    {
        if (PathsEqual(target, sourceInstallation?.HomePath))
        {
            return false;
        }

        return _allInstallations.Any(installation => PathsEqual(installation.HomePath, target)) ||
               _config.ManagedInstallations.Any(managedHomePath => PathsEqual(managedHomePath, target)) ||
               Directory.Exists(target);
    }

    /// <summary>
    /// Used for every path match in this partial: root filters, pending positions, reveal lookups
    /// and conflict checks.
    /// </summary>
    private static bool PathsEqual(string? left, string? right)
    {
        // A null, blank or malformed path never equals anything, not even another blank path.
        if (left is null || right is null || !TryNormalizePath(left, out var normalizedLeft) || !TryNormalizePath(right, out var normalizedRight))
        {
            return false;
        }

        // Paths are made full and a trailing separator is dropped, then compared ignoring case.
        // For example, C:\Java\jdk\ and c:\java\JDK are treated as equal.
        return string.Equals(normalizedLeft, normalizedRight, StringComparison.OrdinalIgnoreCase);
    }
}
