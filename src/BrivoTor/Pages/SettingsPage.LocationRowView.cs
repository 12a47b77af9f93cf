/*
 * Builds one installation-root row in code: a border around a horizontal strip with a
 * current-state icon, a load button, an overflow button whose menu holds two entries and a
 * separated remove entry, and a stacked path and elevation note. Fixed row data is written once.
 * The current and removable states are applied at build time and then reapplied from the row's
 * PropertyChanged events.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;
using WinRT.Interop;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml.Navigation;

namespace BrivoTor.Pages;

public sealed partial class SettingsPage : Page, System.ComponentModel.INotifyPropertyChanged
{
    // Row layout for one installation root: current marker, load button,
    // overflow menu (remove entries only for removable roots), path and elevation note.
    private static Border CreateInstallationRootRowView(InstallationRootRow row)
    {
        var currentIcon = new SymbolIcon();
        var loadButton = new Button();
        var overflowButton = new Button();
        var firstMenuItem = new MenuFlyoutItem();
        var secondMenuItem = new MenuFlyoutItem();
        var removeSeparator = new MenuFlyoutSeparator();
        var removeMenuItem = new MenuFlyoutItem();
        var pathText = new TextBlock();
        var elevationText = new TextBlock();

        var flyout = new MenuFlyout();
        flyout.Items.Add(firstMenuItem);
        flyout.Items.Add(secondMenuItem);
        flyout.Items.Add(removeSeparator);
        flyout.Items.Add(removeMenuItem);
        overflowButton.Flyout = flyout;

        var texts = new StackPanel();
        texts.Children.Add(pathText);
        texts.Children.Add(elevationText);

        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.Children.Add(currentIcon);
        content.Children.Add(loadButton);
        content.Children.Add(overflowButton);
        content.Children.Add(texts);

        var border = new Border { Child = content };

        // A null row gets the bare layout with default control values and no event subscription.
        if (row is null)
            return border;

        // One-time values
        AutomationProperties.SetName(loadButton, row.LoadAutomationName);
        // The load button and all three menu items carry the row's path in Tag, and the overflow
        // button uses it as its automation id.
        loadButton.Tag = row.Path;
        AutomationProperties.SetAutomationId(overflowButton, row.Path);
        AutomationProperties.SetName(overflowButton, row.OverflowAutomationName);
        firstMenuItem.Tag = row.Path;
        secondMenuItem.Tag = row.Path;
        removeMenuItem.Tag = row.Path;
        // A null path shows as empty text.
        pathText.Text = row.Path ?? "";
        ToolTipService.SetToolTip(pathText, row.Path);
        // The elevation note is set only here, so it does not follow later changes to
        // RequiresElevationForWrites.
        elevationText.Visibility = BoolToVisibility(row.RequiresElevationForWrites);

        // Values that follow the row's changes
        void ApplyCurrent()
        {
            // The icon and the load button exclude each other: a current root shows the marker and
            // hides its load button.
            currentIcon.Visibility = BoolToVisibility(row.IsCurrent);
            loadButton.Visibility = InvertBoolToVisibility(row.IsCurrent);
        }

        void ApplyRemovable()
        {
            // The separator and the remove entry share one visibility, so a non-removable root
            // shows no trailing separator.
            var visibility = BoolToVisibility(row.IsRemovable);
            removeSeparator.Visibility = visibility;
            removeMenuItem.Visibility = visibility;
        }

        // These calls are needed because the handler below runs only on later changes.
        ApplyCurrent();
        ApplyRemovable();

        row.PropertyChanged += (_, e) =>
        {
            // A null or empty name means any property may have changed, so both states are
            // refreshed; other property names are ignored.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                ApplyCurrent();
                ApplyRemovable();
            }
            else if (e.PropertyName == nameof(InstallationRootRow.IsCurrent))
            {
                ApplyCurrent();
            }
            else if (e.PropertyName == nameof(InstallationRootRow.IsRemovable))
            {
                ApplyRemovable();
            }
        };

        return border;
    }
}
