/*
 * Lets the user build a list of installation root folders, saves them as the Java manager config,
 * and then moves the main window to its home view. A picked folder and the recommended folder both
 * go through ValidateFolderAsync before AddValidatedRoot adds them to the observable list bound to
 * RootList. UpdateRootLayout runs after every change to that list because it sets the list's
 * visibility, the margins and which buttons are enabled. A theme menu reads the saved theme at
 * startup, then writes the user's choice back and applies it to the main window.
 */
using System.Collections.ObjectModel;
using BrivoTor.Controls;
using BrivoTor.Models;
using BrivoTor.Properties;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace BrivoTor.Pages;

public sealed partial class OnboardingPage : Page
{
    /// <summary>
    /// Every check against this path ignores case, so "c:\java" already in the list counts as this
    /// folder.
    /// </summary>
    private const string RecommendedJavaPath = @"C:\Java";
	private const string SystemThemeSetting = "System";
	private const string SystemThemeDisplayName = "Use system setting";
    private readonly ISettingsService _settingsService;
    private readonly IAppConfigService _configService;
    private readonly IInstallationRootValidator _rootValidator;
    private readonly ObservableCollection<InstallationRoot> _roots = [];
	/// <summary>
	/// Stays true until the constructor has set the saved theme's check marks, so
	/// ThemeMenuItem_Click ignores anything raised before then.
	/// </summary>
	private bool _isInitializingTheme = true;

    public OnboardingPage()
    {
        InitializeComponent();

		var services = ((App)Application.Current).Services;
		_settingsService = services.GetRequiredService<ISettingsService>();
		_configService = services.GetRequiredService<IAppConfigService>();
		_rootValidator = services.GetRequiredService<IInstallationRootValidator>();
        RootList.ItemsSource = _roots;
		// With no saved theme, the "System" setting is selected.
		var theme = _settingsService.Get(SettingsKeys.Theme, SystemThemeSetting);
		SetThemeMenuSelection(theme);
		_isInitializingTheme = false;
        UpdateRootLayout();
    }

    private async void AddFolder_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FolderPicker();
        picker.FileTypeFilter.Add("*");
        InitializeWithWindow.Initialize(
            picker,
            WindowNative.GetWindowHandle(((App)Application.Current).MainWindow!));
        var folder = await picker.PickSingleFolderAsync();
        // A cancelled picker gives null; a folder already listed under any casing is skipped
        // without a message.
        if (folder is null || _roots.Any(root =>
                string.Equals(root.Path, folder.Path,
                    StringComparison.OrdinalIgnoreCase))) return;
        InstallationRootValidationResult validation;
        try
        {
            validation = await ValidateFolderAsync(folder.Path);
        }
        catch (Exception ex)
        {
            // A check that throws is reported like the recommended folder's, not left to crash.
            await ShowFolderErrorAsync(new InstallationRootValidationResult(
                false, false, AppStrings.Validation_InvalidInstallation_Title, ex.Message));
            return;
        }
        // An ineligible folder shows the validator's own title and message and is not added.
        if (!validation.IsEligible)
        {
            await new ContentDialog { XamlRoot = XamlRoot, Title = validation.Title, Content = validation.Message, CloseButtonText = Strings.OK, DefaultButton = ContentDialogButton.Close }.ShowAsync();
            return;
        }
        AddValidatedRoot(folder.Path, validation);
    }

    private async void UseRecommendedFolder_Click(object sender, RoutedEventArgs e)
    {
        if (_roots.Any(root =>
                string.Equals(root.Path, RecommendedJavaPath,
                    StringComparison.OrdinalIgnoreCase)))
            return;

        try
        {
            // Runs off the UI thread; if the folder already exists, the call leaves it as it is.
            await Task.Run(() => Directory.CreateDirectory(RecommendedJavaPath));
            var validation = await ValidateFolderAsync(RecommendedJavaPath);
            if (!validation.IsEligible)
                await ShowFolderErrorAsync(validation);
            else
                AddValidatedRoot(RecommendedJavaPath, validation);
        }
        catch (Exception ex)
        {
            await ShowFolderErrorAsync(new InstallationRootValidationResult(
                false, false, Strings.CouldNotUseRecommendedFolder, ex.Message));
        }
    }

    private void AddValidatedRoot(string path, InstallationRootValidationResult validation)
    {
        // The display name is the last path segment, so "C:\Java" becomes "Java".
        _roots.Add(new InstallationRoot(path, Path.GetFileName(path),
            validation.RequiresElevationForWrites));
        UpdateRootLayout();
    }

    private async Task<InstallationRootValidationResult> ValidateFolderAsync(string path)
    {
        AddFolderButton.IsEnabled = false;
        RecommendedFolderButton.IsEnabled = false;
        // The validation is started before the timer, so the two run side by side.
        var validation = _rootValidator.ValidateAsync(path);
        var delay = Task.Delay(300);
        // The ring appears only when the check takes longer than 300 ms, so quick checks never
        // make it flash.
        if (await Task.WhenAny(validation, delay) == delay)
        {
            AddFolderProgressRing.Visibility = Visibility.Visible;
            AddFolderProgressRing.IsActive = true;
        }

        try
        {
            // If the validator throws, the finally block still restores the buttons before the
            // exception reaches the caller's catch.
            return await validation;
        }
        finally
        {
            AddFolderProgressRing.IsActive = false;
            AddFolderProgressRing.Visibility = Visibility.Collapsed;
            AddFolderButton.IsEnabled = true;
            // Uses the same rule as UpdateRootLayout, so the recommended button stays off once
            // that folder is listed.
            RecommendedFolderButton.IsEnabled = !ContainsRecommendedRoot();
        }
    }

    private async Task ShowFolderErrorAsync(InstallationRootValidationResult validation)
    {
        await new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = validation.Title,
            Content = validation.Message,
            CloseButtonText = Strings.OK,
            DefaultButton = ContentDialogButton.Close
        }.ShowAsync();
    }

    private void RemoveRoot_Click(object sender, RoutedEventArgs e)
    {
        // Each remove button's Tag holds its root's path; the match here is exact and
        // case-sensitive.
        if ((sender as Button)?.Tag is string path)
        {
            if (_roots.FirstOrDefault(item => item.Path == path) is { } root)
                _roots.Remove(root);
            UpdateRootLayout();
        }
    }

    /// <summary>
    /// With no roots, the list is hidden, the content drops 56 pixels, the actions sit 20 pixels
    /// lower instead of 12, and Continue is disabled.
    /// </summary>
    private void UpdateRootLayout()
    {
        var hasRoots = _roots.Count > 0;
        RootList.Visibility = hasRoots ? Visibility.Visible : Visibility.Collapsed;
        MainContent.Margin = hasRoots
            ? new Thickness(0)
            : new Thickness(0, 56, 0, 0);
        FolderActions.Margin = new Thickness(0, hasRoots ? 12 : 20, 0, 0);
        RecommendedFolderButton.IsEnabled = !ContainsRecommendedRoot();
        ContinueButton.IsEnabled = hasRoots;
    }

    private bool ContainsRecommendedRoot() =>
        _roots.Any(root => string.Equals(root.Path, RecommendedJavaPath,
            StringComparison.OrdinalIgnoreCase));

    public static Visibility BoolToVisibility(bool value) => value
        ? Visibility.Visible
        : Visibility.Collapsed;


	private void ThemeMenuItem_Click(object sender, RoutedEventArgs e)
	{
		// Each menu item's Tag holds the theme value; an item without a string Tag does nothing.
		if (_isInitializingTheme || sender is not RadioMenuFlyoutItem { Tag: string theme })
			return;

		SetThemeMenuSelection(theme);
		_settingsService.Set(SettingsKeys.Theme, theme);
		((App)Application.Current).MainWindow!.ApplyTheme(theme);
	}

	private void ThemeMenuButton_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		// Keeps the flyout as wide as the button whenever the button is resized.
		if (sender is DropDownButton button && button.Flyout is MenuFlyout flyout)
			MenuFlyoutLayout.MatchTargetWidth(flyout, button);
	}

	private void SetThemeMenuSelection(string? theme)
	{
		SystemThemeMenuItem.IsChecked = theme == SystemThemeSetting;
		LightThemeMenuItem.IsChecked = theme == AppTheme.Light;
		DarkThemeMenuItem.IsChecked = theme == AppTheme.Dark;
		// Light and Dark show their own values; any other value, including null or "System", shows
		// the system display name.
		ThemeMenuButton.Content = theme switch
		{
			AppTheme.Light => AppTheme.Light,
			AppTheme.Dark => AppTheme.Dark,
			_ => SystemThemeDisplayName
		};
	}

    private async void Continue_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The first listed root becomes the active one; Continue is enabled only when the list
            // has at least one root, so index 0 exists.
            var config = new JavaManagerConfig
            {
                InstallationRoots = _roots.ToList(),
                ActiveRootPath = _roots[0].Path
            };
            await _configService.SaveAsync(AppConfigFiles.JavaManager, config);
            ((App)Application.Current).MainWindow!.ShowHome();
        }
        catch (Exception ex)
        {
            // If saving or navigation fails, the page stays open and shows the exception text in
            // the info bar.
            ErrorInfoBar.Message = ex.Message;
            ErrorInfoBar.IsOpen = true;
        }
    }
}
