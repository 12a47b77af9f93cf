/*
 * Builds one card element in code for a Java installation operation, with every visible value and
 * visibility state coming from data bindings rather than being set directly. The binding paths are
 * resolved against whatever DataContext the returned Border inherits, and nameof keeps those paths
 * tied to the JavaInstallationCard property names. Bind and BindVisibility wrap all bindings;
 * BindVisibility routes every boolean-to-visibility binding through one shared converter instance.
 */
using BrivoTor.Controls;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// One stateless converter instance is reused by every visibility binding on every card this
    /// page creates.
    /// </summary>
    private static readonly IValueConverter SharedBoolToVisibility = new BoolToVisibilityValueConverter();

    /// <summary>
    /// Builds the elements inside out and then stacks them vertically in this order: progress bar,
    /// error text, transfer line, action buttons, title. Each call returns a new tree, so cards
    /// never share element instances.
    /// </summary>
    private static Border CreateOperationCard()
    {
        var progressBar = new ProgressBar();
        Bind(progressBar, ProgressBar.IsIndeterminateProperty, nameof(JavaInstallationCard.IsIndeterminate));
        Bind(progressBar, RangeBase.ValueProperty, nameof(JavaInstallationCard.ProgressValue));
        BindVisibility(progressBar, nameof(JavaInstallationCard.ShowOperationProgress));

        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Bind(errorText, TextBlock.TextProperty, nameof(JavaInstallationCard.ErrorMessage));
        BindVisibility(errorText, nameof(JavaInstallationCard.IsFailed));

        var receivedText = new TextBlock();
        Bind(receivedText, TextBlock.TextProperty, nameof(JavaInstallationCard.TransferReceivedText));

        // The separator and the total share the HasTransferTotal flag. Without a total, the line
        // shows only the received amount instead of "received / total".
        var totalSeparatorText = new TextBlock { Text = "/" };
        BindVisibility(totalSeparatorText, nameof(JavaInstallationCard.HasTransferTotal));

        var totalText = new TextBlock();
        Bind(totalText, TextBlock.TextProperty, nameof(JavaInstallationCard.TransferTotalText));
        BindVisibility(totalText, nameof(JavaInstallationCard.HasTransferTotal));

        var statusText = new TextBlock();
        Bind(statusText, TextBlock.TextProperty, nameof(JavaInstallationCard.StatusText));

        var rateText = new TextBlock();
        Bind(rateText, TextBlock.TextProperty, nameof(JavaInstallationCard.TransferRateText));

        var ratePanel = new StackPanel { Orientation = Orientation.Horizontal };
        ratePanel.Children.Add(rateText);
        BindVisibility(ratePanel, nameof(JavaInstallationCard.HasTransferRate));

        var transferPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        transferPanel.Children.Add(receivedText);
        transferPanel.Children.Add(totalSeparatorText);
        transferPanel.Children.Add(totalText);
        transferPanel.Children.Add(statusText);
        transferPanel.Children.Add(ratePanel);
        // The whole transfer line uses the same ShowOperationProgress flag as the progress bar, so
        // the two appear and disappear together.
        BindVisibility(transferPanel, nameof(JavaInstallationCard.ShowOperationProgress));

        var cancelButton = new Button();
        // OneTime reads Operation into Tag when the binding first resolves and ignores later
        // changes to it. The two failure buttons below do the same.
        Bind(cancelButton, FrameworkElement.TagProperty, nameof(JavaInstallationCard.Operation), BindingMode.OneTime);
        BindVisibility(cancelButton, nameof(JavaInstallationCard.CanCancel));

        var firstFailureButton = new Button();
        Bind(firstFailureButton, FrameworkElement.TagProperty, nameof(JavaInstallationCard.Operation), BindingMode.OneTime);
        BindVisibility(firstFailureButton, nameof(JavaInstallationCard.IsFailed));

        var secondFailureButton = new Button();
        Bind(secondFailureButton, FrameworkElement.TagProperty, nameof(JavaInstallationCard.Operation), BindingMode.OneTime);
        BindVisibility(secondFailureButton, nameof(JavaInstallationCard.IsFailed));

        var actionsPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        actionsPanel.Children.Add(cancelButton);
        actionsPanel.Children.Add(firstFailureButton);
        actionsPanel.Children.Add(secondFailureButton);

        var displayNameText = new TextBlock();
        Bind(displayNameText, TextBlock.TextProperty, nameof(JavaInstallationCard.DisplayName), BindingMode.OneTime);

        var versionText = new TextBlock();
        Bind(versionText, TextBlock.TextProperty, nameof(JavaInstallationCard.InlineVersionText), BindingMode.OneTime);

        var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        titlePanel.Children.Add(displayNameText);
        titlePanel.Children.Add(versionText);
        // The title's tooltip holds HomePath, also read once.
        Bind(titlePanel, ToolTipService.ToolTipProperty, nameof(JavaInstallationCard.HomePath), BindingMode.OneTime);

        var content = new StackPanel { Spacing = 4 };
        content.Children.Add(progressBar);
        content.Children.Add(errorText);
        content.Children.Add(transferPanel);
        content.Children.Add(actionsPanel);
        content.Children.Add(titlePanel);

        return new Border { Child = content };
    }

    /// <summary>
    /// Defaults to OneWay, so the target updates whenever the source reports a change. A null
    /// converter passes the value through unchanged.
    /// </summary>
    private static void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay, IValueConverter? converter = null)
    {
        BindingOperations.SetBinding(target, property, new Binding
        {
            Path = new PropertyPath(path),
            Mode = mode,
            Converter = converter
        });
    }

    private static void BindVisibility(UIElement target, string path)
    {
        // Every visibility binding is OneWay, so the converter's ConvertBack is never reached
        // through these bindings.
        Bind(target, UIElement.VisibilityProperty, path, BindingMode.OneWay, SharedBoolToVisibility);
    }

    private sealed partial class BoolToVisibilityValueConverter : IValueConverter
    {
        /// <summary>
        /// A pattern match turns null, non-bool values and false into false before the call, so
        /// only a boxed true counts as true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language) =>
            BoolToVisibility(value is true);

        /// <summary>
        /// Only Visibility.Visible maps back to true; any other value gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language) =>
            value is Visibility.Visible;
    }
}
