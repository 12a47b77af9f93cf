using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace BrivoTor.Pages;

/// <summary>
/// Shows the folder picker owned by the main window, as a desktop WinUI 3 picker requires.
/// Null means the user cancelled.
/// </summary>
internal static class FolderPickerHelper
{
    public static async Task<StorageFolder?> PickAsync(Page page)
    {
        var picker = new FolderPicker();
        picker.FileTypeFilter.Add("*");
        InitializeWithWindow.Initialize(
            picker,
            WindowNative.GetWindowHandle(((App)Application.Current).MainWindow));
        return await picker.PickSingleFolderAsync();
    }
}
