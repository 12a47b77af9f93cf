/*
 * Runs the settings page's GitHub token workflow and the helpers used when adding or removing
 * installation paths. Loading the configuration completes the page-loaded signal, and
 * FocusGitHubTokenAsync waits on that signal before it touches any controls. The save handler
 * checks a token typed into the password box before storing it. The test handler checks the token
 * already in the store. Both handlers disable buttons while the check runs, map the result onto an
 * icon state plus a localized status message, and restore the buttons in finally blocks so that a
 * failed check cannot leave the buttons stuck off.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;

namespace BrivoTor.Pages;

public sealed partial class SettingsPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Icon states for the token field: None when no token exists, Valid, Invalid, and Unknown
    /// while a check is pending or its outcome could not be determined.
    /// </summary>
    private enum GitHubTokenValidationVisual
    {
        None = 0,
        Valid = 1,
        Invalid = 2,
        Unknown = 3,
    }

    /// <summary>
    /// Opens the token section and moves keyboard focus to the password box.
    /// </summary>
    public async Task FocusGitHubTokenAsync()
    {
        // Waits until LoadLocationsAsync has finished, including when it failed, so the named
        // controls exist and the config has been applied.
        await _pageLoaded.Task;
        GitHubTokenExpander.IsExpanded = true;

        // RunContinuationsAsynchronously stops the rest of this method from running inline inside
        // the dispatcher callback that completes the task.
        var queued = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(() =>
            {
                UpdateLayout();
                queued.TrySetResult(true);
            }))
        {
            // If the dispatcher refuses the work item, the method gives up quietly and never sets
            // focus.
            return;
        }

        await queued.Task;
        // Gives the expander about 260 ms to finish opening before focus is requested.
        await Task.Delay(260);
        GitHubTokenPasswordBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// This is async void, so any exception it throws is not observed by a caller; the finally
    /// block still releases anyone waiting on _pageLoaded.
    /// </summary>
    private async void LoadLocationsAsync()
    {
        try
        {
            _config = await _configService.LoadAsync(AppConfigFiles.JavaManager, new JavaManagerConfig());
            // EnsureActiveRoot reports a change, and only then is the corrected config written
            // back.
            if (_config.EnsureActiveRoot())
            {
                await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            }

            RebuildLocationRows();
            UpdateGitHubTokenIcon();
        }
        finally
        {
            _pageLoaded.TrySetResult();
        }
    }

    /// <summary>
    /// Validates a newly entered token against the service first, and stores it only when the
    /// service confirms it.
    /// </summary>
    private async void SaveGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        // Surrounding whitespace is removed first, so input made only of spaces gets the
        // empty-input warning and no network call is made.
        string token = GitHubTokenPasswordBox.Password.Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            SetGitHubTokenStatus("/settings/validationEmpty".Loc(), InfoBarSeverity.Warning);
            return;
        }

        // All three buttons are locked during the check so a second save, test or remove cannot
        // overlap it.
        SaveGitHubTokenButton.IsEnabled = false;
        GitHubTokenTestButton.IsEnabled = false;
        GitHubTokenRemoveButton.IsEnabled = false;
        SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
        SetGitHubTokenStatus("/settings/validationChecking".Loc(), InfoBarSeverity.Informational);

        try
        {
            GitHubTokenValidationResult result = await _githubTokenValidationService.ValidateTokenAsync(token);
            switch (result.Status)
            {
                case GitHubTokenValidationStatus.Valid:
                    _githubTokenStore.SetToken(token);
                    GitHubTokenPasswordBox.Password = string.Empty;
                    ApplyGitHubTokenPresence(true);
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Valid);
                    SetGitHubTokenStatus("/settings/validationValidReady".Loc(), InfoBarSeverity.Success);
                    break;
                case GitHubTokenValidationStatus.RateLimited:
                    // A rate-limited reply still counts as success when the service reports that
                    // it accepted the token, so the token is stored with a warning. Without that
                    // flag, the token is discarded and nothing is saved.
                    if (result.TokenWasAccepted)
                    {
                        _githubTokenStore.SetToken(token);
                        GitHubTokenPasswordBox.Password = string.Empty;
                        ApplyGitHubTokenPresence(true);
                        SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Valid);
                        SetGitHubTokenStatus("/settings/validationRateLimitedReady".Loc(), InfoBarSeverity.Warning);
                    }
                    else
                    {
                        SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
                        SetGitHubTokenStatus("/settings/validationRateLimited".Loc(), InfoBarSeverity.Warning);
                    }

                    break;
                case GitHubTokenValidationStatus.Invalid:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Invalid);
                    SetGitHubTokenStatus("/settings/validationInvalid".Loc(), InfoBarSeverity.Error);
                    break;
                case GitHubTokenValidationStatus.Forbidden:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Invalid);
                    SetGitHubTokenStatus("/settings/validationForbidden".Loc(), InfoBarSeverity.Error);
                    break;
                // Any other status, such as a network failure, leaves the token unsaved and the
                // state Unknown.
                default:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
                    SetGitHubTokenStatus("/settings/validationUnavailable".Loc(), InfoBarSeverity.Error);
                    break;
            }
        }
        catch (GitHubTokenStoreException)
        {
            SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
            SetGitHubTokenStatus("/settings/validationSaveFailed".Loc(), InfoBarSeverity.Error);
        }
        catch (OperationCanceledException)
        {
            SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
            SetGitHubTokenStatus("/settings/validationUnavailable".Loc(), InfoBarSeverity.Warning);
        }
        finally
        {
            // The save button is always turned back on. The test and remove buttons are left to
            // RefreshGitHubTokenButtons, which bases them on the stored token.
            SaveGitHubTokenButton.IsEnabled = true;
            RefreshGitHubTokenButtons();
        }
    }

    /// <summary>
    /// Rechecks the stored token, not the text in the password box.
    /// </summary>
    private async void TestGitHubToken_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Reading HasToken can itself throw. In that case, and when no token is stored, the
            // current status is simply refreshed, and the method returns before any button is
            // disabled.
            if (!_githubTokenStore.HasToken)
            {
                RefreshGitHubTokenStatus();
                return;
            }
        }
        catch (GitHubTokenStoreException)
        {
            RefreshGitHubTokenStatus();
            return;
        }

        GitHubTokenTestButton.IsEnabled = false;
        GitHubTokenRemoveButton.IsEnabled = false;
        SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
        SetGitHubTokenStatus("/settings/validationChecking".Loc(), InfoBarSeverity.Informational);

        // The test is capped at 20 seconds; when that expires it ends as a cancellation and is
        // shown as unavailable.
        using var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        try
        {
            // Uses the token already in the store, and passes the 20-second limit through as a
            // cancellation token.
            GitHubTokenValidationResult result = await _githubTokenValidationService.ValidateAsync(cancellationSource.Token);
            switch (result.Status)
            {
                case GitHubTokenValidationStatus.Valid:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Valid);
                    SetGitHubTokenStatus("/settings/validationValid".Loc(), InfoBarSeverity.Success);
                    break;
                case GitHubTokenValidationStatus.RateLimited:
                    // For a token that is already stored, rate limiting is treated as proof the
                    // token works, so the icon shows Valid even though the message is a warning.
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Valid);
                    SetGitHubTokenStatus("/settings/validationRateLimited".Loc(), InfoBarSeverity.Warning);
                    break;
                case GitHubTokenValidationStatus.Invalid:
                case GitHubTokenValidationStatus.Forbidden:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Invalid);
                    SetGitHubTokenStatus(result.Status == GitHubTokenValidationStatus.Invalid
                        ? "/settings/validationStoredInvalid".Loc()
                        : "/settings/validationForbidden".Loc(), InfoBarSeverity.Error);
                    break;
                case GitHubTokenValidationStatus.SecureStorageUnavailable:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
                    SetGitHubTokenStatus("/settings/validationSaveFailed".Loc(), InfoBarSeverity.Error);
                    break;
                // The token can vanish between the HasToken check and validation, and the service
                // reports this as Missing, which clears the icon.
                case GitHubTokenValidationStatus.Missing:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.None);
                    SetGitHubTokenStatus("/settings/validationNoTokenSaved".Loc(), InfoBarSeverity.Informational);
                    break;
                default:
                    SetGitHubTokenValidationVisual(GitHubTokenValidationVisual.Unknown);
                    SetGitHubTokenStatus("/settings/validationUnavailable".Loc(), InfoBarSeverity.Error);
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            // On a timeout only the message changes; the icon keeps the Unknown state set before
            // the call.
            SetGitHubTokenStatus("/settings/validationUnavailable".Loc(), InfoBarSeverity.Warning);
        }
        finally
        {
            RefreshGitHubTokenButtons();
        }
    }

    /// <summary>
    /// ContentDialog needs this page's XamlRoot to be shown. The title and body come straight from
    /// the validator's result.
    /// </summary>
    private async Task ShowIneligiblePathDialogAsync(InstallationRootValidationResult validation)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = validation.Title,
            Content = validation.Message,
            CloseButtonText = "/common/ok".Loc(),
            DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Close
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Validates a candidate path while keeping the add button disabled. The progress ring appears
    /// only if validation takes longer than 300 ms.
    /// </summary>
    private async Task<InstallationRootValidationResult> GetAddPathValidation(string path)
    {
        AddLocationButton.IsEnabled = false;
        Task<InstallationRootValidationResult> validationTask = _rootValidator.ValidateAsync(path);
        Task delayTask = Task.Delay(300);
        // WhenAny returns whichever task finishes first. For example, a 100 ms validation shows no
        // ring, while a 2 s validation shows the ring from 300 ms until it completes.
        if (await Task.WhenAny(validationTask, delayTask) == delayTask)
        {
            AddLocationProgressRing.Visibility = Visibility.Visible;
            AddLocationProgressRing.IsActive = true;
        }

        // Exceptions from the validator still propagate to the caller, but the finally block first
        // hides the ring and re-enables the button.
        try
        {
            return await validationTask;
        }
        finally
        {
            AddLocationProgressRing.IsActive = false;
            AddLocationProgressRing.Visibility = Visibility.Collapsed;
            AddLocationButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// A fixed dialog, used when the user tries to remove a path that the app still requires.
    /// </summary>
    private async Task ShowRemoveLastPathDialog() => await new ContentDialog
    {
        XamlRoot = XamlRoot,
        Title = "/settings/ManagementPathRequired".Loc(),
        Content = "/settings/ManagementPathRequiredDesc".Loc(),
        CloseButtonText = "/common/ok".Loc(),
        DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Close
    }.ShowAsync();
}
