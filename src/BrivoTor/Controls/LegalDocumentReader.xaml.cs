/*
 * Shows a legal document in a reader panel with its title, metadata and full text, and offers
 * close, copy-all, copy-link and open-in-browser actions. Copy and launch results are reported on
 * a single status line, coloured with the theme's success or critical brush. Closing is left to
 * whoever handles CloseRequested, and the host sizes the panel through SetSize.
 */
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace BrivoTor.Controls;

public sealed partial class LegalDocumentReader : UserControl
{
    private readonly string _documentText;
    private readonly Uri _onlineUri;

    public LegalDocumentReader(string title, string metadata, string documentText, Uri onlineUri)
    {
        this.InitializeComponent();
        _documentText = documentText;
        _onlineUri = onlineUri;
        DocumentTitleText.Text = title;
        DocumentMetadataText.Text = metadata;
        DocumentText.Text = documentText;
        // The accessible name puts a fixed label in front of the title, so screen readers identify
        // the surface.
        AutomationProperties.SetName(ReaderSurface, "法律文档 " + title);
    }

    public event EventHandler? CloseRequested;

    public void SetSize(double width, double height)
    {
        ReaderSurface.Width  = width;
        ReaderSurface.Height = height;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        // The control does not remove itself, so the host must handle this event and dismiss it.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void CopyAll_Click(object sender, RoutedEventArgs e)
    {
        CopyText(_documentText, "已复制全文");
    }

    private void CopyLink_Click(object sender, RoutedEventArgs e)
    {
        CopyText(_onlineUri.AbsoluteUri, "已复制网站链接");
    }

    /// <summary>
    /// async void is the event-handler form here, and failures are caught inside so they surface as
    /// status text rather than escaping the handler.
    /// </summary>
    private async void OpenOnline_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var opened = await Launcher.LaunchUriAsync(_onlineUri);
            // LaunchUriAsync returns false when nothing opens the link, and both that result and
            // an exception show the same message.
            if (!opened)
                ShowStatus("没有可用的浏览器打开网站文档", true);
        }
        catch (Exception)
        {
            ShowStatus("没有可用的浏览器打开网站文档", true);
        }
    }

    private void CopyText(string text, string successMessage)
    {
        try
        {
            var package = new DataPackage();
            package.SetText(text);
            Clipboard.SetContent(package);
            // Flush keeps the copied text on the clipboard after the app exits.
            Clipboard.Flush();
            ShowStatus(successMessage, false);
        }
        catch (Exception)
        {
            ShowStatus("剪贴板当前不可用", true);
        }
    }

    private void ShowStatus(string message, bool isError)
    {
        ReaderStatusText.Text = message;
        // The brushes come from theme resources, so the colour follows the current theme, and each
        // new message replaces the last one in the same text block.
        ReaderStatusText.Foreground = (Brush)Application.Current.Resources[
            isError ? "SystemFillColorCriticalBrush" : "SystemFillColorSuccessBrush"];
        // Once shown, the status stays visible, because nothing here hides it again.
        ReaderStatusText.Visibility = Visibility.Visible;
    }
}
