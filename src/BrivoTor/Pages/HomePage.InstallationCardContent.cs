/*
 * Builds, entirely in code, the element tree for one installation card and ties every shown value
 * and visibility switch to properties of a JavaInstallationCard through data bindings.
 * CreateInstallationCardContent creates each element and routes every binding through Bind, which
 * points each binding at the same card instance. Values that stay fixed for the card are read
 * once, while state such as progress, errors, transfer figures and button availability follows the
 * card as it changes. The finished tree is returned for the caller to place; nothing is stored on
 * the page.
 */
using System;
using BrivoTor.Controls;
using BrivoTor.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace BrivoTor.Pages
{
    public sealed partial class HomePage : Page
    {
        /// <summary>
        /// Attaches a binding whose source is the given card object, so the path is resolved
        /// against the card itself rather than the target's DataContext. A null converter leaves
        /// the value unconverted. The mode decides whether the target reads the property once or
        /// keeps following later changes that the source reports.
        /// </summary>
        private static void Bind(FrameworkElement target, DependencyProperty property, JavaInstallationCard card, string path, BindingMode mode, IValueConverter converter = null)
        {
            // SetBinding replaces any binding already set on the same property of the target, so
            // binding one property twice keeps only the later binding.
            target.SetBinding(property, new Binding
            {
                Source = card,
                Path = new PropertyPath(path),
                Mode = mode,
                Converter = converter
            });
        }

        /// <summary>
        /// Static and driven only by its argument, so each call yields a fresh, independent tree
        /// for one card. The order of the Children.Add calls below sets the on-screen order inside
        /// each StackPanel.
        /// </summary>
        private static FrameworkElement CreateInstallationCardContent(JavaInstallationCard card)
        {
            // Every Visibility binding in this method passes this shared converter, because the
            // card exposes these states as flags rather than Visibility values.
            var visibility = SharedBoolToVisibility;

            var displayNameText = new SelectableText();
            // OneTime takes the value once when the binding resolves; later changes to DisplayName
            // on the card do not reach this text.
            Bind(displayNameText, SelectableText.TextProperty, card, nameof(JavaInstallationCard.DisplayName), BindingMode.OneTime);

            var inlineVersionText = new SelectableText();
            Bind(inlineVersionText, SelectableText.TextProperty, card, nameof(JavaInstallationCard.InlineVersionText), BindingMode.OneTime);

            var vendorText = new SelectableText();
            Bind(vendorText, SelectableText.TextProperty, card, nameof(JavaInstallationCard.Vendor), BindingMode.OneTime);

            var updatingBadge = new Border();
            // OneWay lets the badge appear and disappear as the card's IsUpdating changes, without
            // rebuilding the tree.
            Bind(updatingBadge, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.IsUpdating), BindingMode.OneWay, visibility);

            var targetVersionText = new TextBlock();
            Bind(targetVersionText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.TargetVersionText), BindingMode.OneTime);

            var unsupportedBadge = new Border();
            // The same description feeds both the accessibility help text and the tooltip, so
            // screen readers and mouse users get identical wording.
            Bind(unsupportedBadge, AutomationProperties.HelpTextProperty, card, nameof(JavaInstallationCard.UpdateSupportDescription), BindingMode.OneTime);
            Bind(unsupportedBadge, ToolTipService.ToolTipProperty, card, nameof(JavaInstallationCard.UpdateSupportDescription), BindingMode.OneTime);
            Bind(unsupportedBadge, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.HasUnsupportedUpdates), BindingMode.OneWay, visibility);

            // Name, version, the two badges and the target version sit on one row in this order.
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(displayNameText);
            header.Children.Add(inlineVersionText);
            header.Children.Add(updatingBadge);
            header.Children.Add(unsupportedBadge);
            header.Children.Add(targetVersionText);

            var homePathText = new TextBlock();
            Bind(homePathText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.HomePath), BindingMode.OneTime);

            var homePathLink = new HyperlinkButton { Content = homePathText };
            // The path is placed in Tag as well as shown as text, which keeps the raw path on the
            // link itself.
            Bind(homePathLink, FrameworkElement.TagProperty, card, nameof(JavaInstallationCard.HomePath), BindingMode.OneTime);
            Bind(homePathLink, ToolTipService.ToolTipProperty, card, nameof(JavaInstallationCard.HomePath), BindingMode.OneTime);

            var licenseInfo = new InfoBar();
            Bind(licenseInfo, InfoBar.MessageProperty, card, nameof(JavaInstallationCard.LicenseNotice), BindingMode.OneTime);
            Bind(licenseInfo, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.HasLicenseWarning), BindingMode.OneWay, visibility);

            var progressBar = new ProgressBar();
            // Bound without a converter, so the card's value is handed to IsIndeterminate as it
            // is.
            Bind(progressBar, ProgressBar.IsIndeterminateProperty, card, nameof(JavaInstallationCard.IsIndeterminate), BindingMode.OneWay);
            Bind(progressBar, Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, card, nameof(JavaInstallationCard.ProgressValue), BindingMode.OneWay);

            var errorText = new TextBlock();
            Bind(errorText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.ErrorMessage), BindingMode.OneWay);

            var transferIcon = new FontIcon();
            Bind(transferIcon, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.HasTransferSize), BindingMode.OneWay, visibility);

            var receivedText = new TextBlock();
            Bind(receivedText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.TransferReceivedText), BindingMode.OneWay);

            var totalSeparatorText = new TextBlock();
            // The separator and the total text are both driven by HasTransferTotal, so they show
            // or hide together and no dangling separator appears without a total.
            Bind(totalSeparatorText, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.HasTransferTotal), BindingMode.OneWay, visibility);

            var totalText = new TextBlock();
            Bind(totalText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.TransferTotalText), BindingMode.OneWay);
            Bind(totalText, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.HasTransferTotal), BindingMode.OneWay, visibility);

            var statusText = new TextBlock();
            Bind(statusText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.StatusText), BindingMode.OneWay);

            var rateText = new TextBlock();
            Bind(rateText, TextBlock.TextProperty, card, nameof(JavaInstallationCard.TransferRateText), BindingMode.OneWay);

            var ratePanel = new StackPanel { Orientation = Orientation.Horizontal };
            ratePanel.Children.Add(rateText);
            // Hiding the panel rather than the text also removes any spacing the panel contributes
            // when no rate is known.
            Bind(ratePanel, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.HasTransferRate), BindingMode.OneWay, visibility);

            var transferPanel = new StackPanel { Orientation = Orientation.Horizontal };
            transferPanel.Children.Add(transferIcon);
            transferPanel.Children.Add(receivedText);
            transferPanel.Children.Add(totalSeparatorText);
            transferPanel.Children.Add(totalText);
            transferPanel.Children.Add(statusText);
            transferPanel.Children.Add(ratePanel);

            // Tag is assigned the card directly rather than bound, so it holds the card object
            // from construction onward.
            var updateButton = new Button { Tag = card };
            Bind(updateButton, AutomationProperties.NameProperty, card, nameof(JavaInstallationCard.UpdateAutomationName), BindingMode.OneTime);
            Bind(updateButton, ContentControl.ContentProperty, card, nameof(JavaInstallationCard.UpdateButtonText), BindingMode.OneTime);
            Bind(updateButton, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.CanUpdate), BindingMode.OneWay, visibility);

            var actionsFlyout = new MenuFlyout();
            // Creates exactly four menu items; each gets only a Tag bound to the card's HomePath,
            // and nothing else about the items is set here.
            for (int i = 0; i < 4; i++)
            {
                var item = new MenuFlyoutItem();
                Bind(item, FrameworkElement.TagProperty, card, nameof(JavaInstallationCard.HomePath), BindingMode.OneTime);
                actionsFlyout.Items.Add(item);
            }

            var actionsButton = new DropDownButton { Flyout = actionsFlyout };
            Bind(actionsButton, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.CanUseInstallationActions), BindingMode.OneWay, visibility);

            var cancelButton = new Button();
            // OneTime captures whatever Operation the card holds when the binding resolves; if the
            // card later switches to another operation, this Tag still holds the earlier one. The
            // two buttons below bind their Tag the same way.
            Bind(cancelButton, FrameworkElement.TagProperty, card, nameof(JavaInstallationCard.Operation), BindingMode.OneTime);
            Bind(cancelButton, UIElement.VisibilityProperty, card, nameof(JavaInstallationCard.CanCancel), BindingMode.OneWay, visibility);

            var firstOperationButton = new Button();
            Bind(firstOperationButton, FrameworkElement.TagProperty, card, nameof(JavaInstallationCard.Operation), BindingMode.OneTime);

            var secondOperationButton = new Button();
            Bind(secondOperationButton, FrameworkElement.TagProperty, card, nameof(JavaInstallationCard.Operation), BindingMode.OneTime);

            var actionsPanel = new StackPanel { Orientation = Orientation.Horizontal };
            actionsPanel.Children.Add(updateButton);
            actionsPanel.Children.Add(actionsButton);
            actionsPanel.Children.Add(cancelButton);
            actionsPanel.Children.Add(firstOperationButton);
            actionsPanel.Children.Add(secondOperationButton);

            // The root stacks its sections vertically, ending with the action buttons.
            var root = new StackPanel();
            root.Children.Add(header);
            root.Children.Add(vendorText);
            root.Children.Add(homePathLink);
            root.Children.Add(licenseInfo);
            root.Children.Add(progressBar);
            root.Children.Add(errorText);
            root.Children.Add(transferPanel);
            root.Children.Add(actionsPanel);
            return root;
        }
    }
}
