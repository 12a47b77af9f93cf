using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace BrivoTor.Controls;

/// <summary>
/// Read-only selectable text with the native TextBlock rendering path.
/// </summary>
public sealed class SelectableText : ContentControl
{
    private readonly TextBlock _textBlock = new()
    {
        IsTextSelectionEnabled = true
    };

    public SelectableText()
    {
        Content           = _textBlock;
        // The wrapper takes no tab stop of its own.
        IsTabStop         = false;
        // The I-beam cursor covers the whole control, showing that its text is selectable.
        ProtectedCursor   = InputSystemCursor.Create(InputSystemCursorShape.IBeam);
    }

    /// <summary>
    /// A dependency property so the text can be bound; each change is copied into the inner
    /// TextBlock.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(SelectableText),
        new PropertyMetadata(string.Empty, (element, args) =>
            ((SelectableText)element)._textBlock.Text = args.NewValue as string ?? string.Empty));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
