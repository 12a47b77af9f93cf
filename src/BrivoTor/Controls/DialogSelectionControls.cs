/*
 * Builds a labelled single-choice picker: a DropDownButton whose menu flyout lists the items as
 * radio entries and is kept as wide as the button. SetItems rebuilds the entries and quietly
 * selects a clamped starting index. Entry clicks go through MenuItem_Click to the private
 * SelectIndex, which updates the selected index and item, the button text, the accessible name and
 * the check marks, then raises SelectionChanged. The button is enabled only while IsEnabled is
 * true and at least one item exists.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace BrivoTor.Controls;

internal static class MenuFlyoutLayout
{
    /// <summary>
    /// Pins both the minimum and maximum width of the flyout presenter to the target's current
    /// width through a new style, so a 240-pixel button gets a 240-pixel menu.
    /// </summary>
    public static void MatchTargetWidth(MenuFlyout flyout, FrameworkElement target)
    {
        // Before layout ActualWidth is 0, and pinning that would give a zero-width menu, so the
        // current style is kept instead.
        if (target.ActualWidth <= 0)
            return;

        var style = new Style(typeof(MenuFlyoutPresenter));
        style.Setters.Add(new Setter
        {
            Property = FrameworkElement.MinWidthProperty,
            Value = target.ActualWidth
        });
        style.Setters.Add(new Setter
        {
            Property = FrameworkElement.MaxWidthProperty,
            Value = target.ActualWidth
        });
        // Each call replaces the whole presenter style, so any style set earlier on this flyout is
        // discarded.
        flyout.MenuFlyoutPresenterStyle = style;
    }
}

/// <summary>
/// 单选 DropDownButton，弹出菜单宽度追随按钮实际宽度。
/// </summary>
internal sealed class MenuFlyoutSelection<T>
{
    private readonly DropDownButton   _button;
    private readonly MenuFlyout       _flyout = new();
    private readonly Func<T, string>  _displayText;
    private readonly string           _automationId;

    /// <summary>
    /// Stays empty until SetItems runs, which is also where UpdateEnabledState is first called.
    /// </summary>
    private IReadOnlyList<T> _items      = Array.Empty<T>();
    private bool             _isEnabled  = true;
    /// <summary>
    /// -1 means no selection, and HasSelection reads this field rather than SelectedItem, so an
    /// item equal to default(T) still counts as selected.
    /// </summary>
    private int              _selectedIndex = -1;

    public MenuFlyoutSelection(
        string          header,
        string          automationId,
        double          minWidth,
        Func<T, string> displayText)
    {
        _displayText   = displayText;
        _automationId  = automationId;

        _button = new DropDownButton
        {
            HorizontalAlignment        = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            MinWidth                   = minWidth,
            Padding                    = new Thickness(11, 5, 5, 6),
            Flyout                     = _flyout
        };

        // Reapplies the width on every resize, so a stretched button's menu follows layout
        // changes.
        _button.SizeChanged += (_, _) => MenuFlyoutLayout.MatchTargetWidth(_flyout, _button);
        AutomationProperties.SetAutomationId(_button, automationId);

        Root = new StackPanel
        {
            Spacing             = 4,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Children = { new TextBlock { Text = header }, _button }
        };
        Header = header;
    }

    public FrameworkElement Root         { get; }
    public string           Header       { get; }
    public T?               SelectedItem { get; private set; }

    public bool HasSelection =>
        _selectedIndex >= 0;

    public int SelectedIndex
    {
        get => _selectedIndex;
        private set => _selectedIndex = value;
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set { _isEnabled = value; UpdateEnabledState(); }
    }

    public Visibility Visibility
    {
        get => Root.Visibility;
        set => Root.Visibility = value;
    }

    public event EventHandler? SelectionChanged;

    public void SetItems(IEnumerable<T> items, int selectedIndex = 0)
    {
        // Takes a snapshot so later changes to the caller's collection cannot shift the positions
        // stored in each entry's Tag.
        _items = items.ToArray();
        _flyout.Items.Clear();

        // A new group name on every call keeps these radio entries out of any group shared with
        // other radio items, including this picker's earlier set.
        string groupName = $"ds-{Guid.NewGuid():N}";

        for (int i = 0; i < _items.Count; i++)
        {
            T item = _items[i];
            var flyoutItem = new RadioMenuFlyoutItem
            {
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Text      = _displayText(item),
                GroupName = groupName,
                Tag       = i
            };
            // Each entry's automation ID appends its index, so with automationId "mode" the third
            // item gets "mode-2".
            AutomationProperties.SetAutomationId(flyoutItem, $"{_automationId}-{i}");
            flyoutItem.Click += MenuItem_Click;
            _flyout.Items.Add(flyoutItem);
        }

        // Requests are clamped: 7 with 3 items selects index 2, -5 selects 0, and an empty list
        // selects -1. No event is raised, so callers read the selection themselves after SetItems.
        SelectIndex(_items.Count == 0 ? -1 : Math.Clamp(selectedIndex, 0, _items.Count - 1), false);
        UpdateEnabledState();
    }

    public void SelectIndex(int index) => SelectIndex(index, true);

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Tag holds the position set in SetItems, and any sender without an int Tag is ignored.
        if (sender is RadioMenuFlyoutItem { Tag: int index })
            SelectIndex(index);
    }

    private void SelectIndex(int index, bool raiseChanged)
    {
        SelectedIndex = index;
        SelectedItem  = index >= 0 && index < _items.Count ? _items[index] : default;

        // With no selection the button shows a fixed placeholder prompt instead of an item.
        _button.Content = HasSelection ? _displayText(SelectedItem!) : "选择";
        // The accessible name combines the header with the current button text, so screen readers
        // announce both.
        AutomationProperties.SetName(_button, $"{Header}，当前 {_button.Content}");

        // Sets the check on the matching entry and clears all the others, so an index of -1 leaves
        // every entry unchecked.
        for (int i = 0; i < _flyout.Items.Count; i++)
        {
            if (_flyout.Items[i] is RadioMenuFlyoutItem radio)
                radio.IsChecked = (i == index);
        }

        // Only clicks and the public SelectIndex pass true; the initial pick in SetItems stays
        // silent.
        if (raiseChanged)
            SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateEnabledState()
    {
        // An empty list disables the button even when IsEnabled is true.
        _button.IsEnabled = _isEnabled && _items.Count > 0;
    }
}
