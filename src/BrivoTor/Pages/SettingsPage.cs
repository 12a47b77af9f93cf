/*
 * Lets the user pick a folder through a picker tied to the main window, skips cancelled or
 * already-listed choices, and rejects paths that fail validation. An accepted folder becomes an
 * installation root, is saved to the config file, and then both this page's rows and the main
 * window are refreshed.
 */
using BrivoTor.Helpers;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Pickers;

namespace BrivoTor.Pages
{
    public sealed partial class SettingsPage : Page, INotifyPropertyChanged
    {
        private async void AddLocationButton_Click(object sender, RoutedEventArgs e)
        {
            var picker = new FolderPicker();
            picker.FileTypeFilter.Add(JMP_Strings.folderPickerFilter);
            // The picker must be given the main window's handle before it can be shown from a
            // desktop app.
            WinRT.Interop.InitializeWithWindow.Initialize(
                picker,
                WinRT.Interop.WindowNative.GetWindowHandle(((App)Application.Current).MainWindow));
            var folder = await picker.PickSingleFolderAsync();
            // Cancelling gives null. A path already in the list, compared ignoring case, is
            // skipped with no message.
            if (folder is null || _locations.Any(root => string.Equals(root.Path, folder.Path, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            var validation = await GetAddPathValidation(folder.Path);
            if (!validation.IsEligible)
            {
                await ShowIneligiblePathDialogAsync(validation);
                return;
            }

            await AddValidatedLocationAsync(folder.Path, validation);
        }

        private async Task AddValidatedLocationAsync(string path, InstallationRootValidationResult validation)
        {
            var root = new InstallationRoot(
                path,
                Path.GetFileName(path) is { Length: > 0 } folderName ? folderName : path,
                validation.RequiresElevationForWrites);
            _config.InstallationRoots.Add(root);
            // This sets an active root only when none is set yet, so the first added location
            // becomes active.
            _config.ActiveRootPath ??= root.Path;

            // The rows and the main window are refreshed only after the save completes. A failing
            // save throws before they update.
            await _configService.SaveAsync(JMP_Strings.configFile, _config, CancellationToken.None);
            RebuildLocationRows();
            ((App)Application.Current).MainWindow.NotifyJavaLocationsChanged();
        }
    }
}
