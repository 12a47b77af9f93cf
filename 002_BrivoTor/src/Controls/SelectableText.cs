using Microsoft.UI.Input;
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

    public string Text
    {
        get => _textBlock.Text;
        set => _textBlock.Text = value;
    }
}
