/*
 * Runs the home page's update check and location menus, and wires the page to its services and
 * operation events when it is built. A click on the check button goes through
 * StartUpdateCheckAsync, which refreshes release data, calls CheckUpdateStatusesAsync and then
 * re-filters the list. LoadUpdatesAsync asks the lookup service for releases and sends each
 * progress report to the provider icon stack. It adds its results to counters that
 * BeginUpdateCheckStatusAsync resets, and on announcement it records telemetry and opens a result
 * tip. Panel fades are kept in order by a version counter that every show, cancel and hide
 * increments, so stale collapses can be told apart.
 */
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BrivoTor.Pages;

/// <summary>
/// Presents detected Java installations and the operations available for each one.
/// </summary>
public sealed partial class HomePage : Page
{
    // ObservableCollection is bound once in the constructor, so the UI's ItemsControl binding is never re-established
    // after construction.
    private readonly ObservableCollection<JavaInstallationCard> _items = [];
    /// <summary>
    /// Keys compare case-insensitively, matching the OrdinalIgnoreCase Id comparisons used
    /// elsewhere on this page.
    /// </summary>
    private readonly Dictionary<string, JavaOperationCompletedEventArgs> _pendingCompletionReveals = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, int> _pendingUpdatePositions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starts as a default instance, not null, so members that read roots or the active path before
    /// the first load need no null check.
    /// </summary>
    private JavaManagerConfig _config = new();
    /// <summary>
    /// Always replaced with a new array and never mutated in place; PreserveUpdateMetadata and
    /// UpdateInstallation read the current array to build the next one.
    /// </summary>
    private IReadOnlyList<JavaInstallation> _allInstallations = [];
    /// <summary>
    /// Holds the provider order last drawn, so RenderUpdateCheckProviderStack can skip a rebuild
    /// when a progress report repeats it; ResetUpdateCheckStatus empties it so the next report
    /// redraws.
    /// </summary>
    private IReadOnlyList<JavaUpdateProvider> _activeUpdateProviders = [];
    // Starts true so the page begins in its loading state.
    private bool _isLoading = true;

    /// <summary>
    /// Initialises the page and resolves the services it depends on.
    /// </summary>
    /// <remarks>
    /// Services are resolved from the application service provider rather than injected.
    /// </remarks>
    public HomePage()
    {
        // Must run first, because every named control used below (InstallationList, the location
        // buttons, the status panel) exists only after the XAML is loaded.
        InitializeComponent();

        // The cast throws if Application.Current is not App, and GetRequiredService throws when a
        // service is not registered, so a missing registration fails here at construction.
        var services = ((App)Application.Current).Services;
        _configService = services.GetRequiredService<IAppConfigService>();
        _environmentService = services.GetRequiredService<IEnvironmentService>();
        _deletionService = services.GetRequiredService<IJavaDeletionService>();
        _installationService = services.GetRequiredService<IJavaInstallationService>();
        _installerService = services.GetRequiredService<IJavaInstallerService>();
        _operationManager = services.GetRequiredService<IJavaOperationManager>();
        _releaseService = services.GetRequiredService<IJavaReleaseService>();
        _updateLookupService = services.GetRequiredService<IJavaUpdateLookupService>();
        _settingsService = services.GetRequiredService<ISettingsService>();
        _userNotificationService = services.GetRequiredService<IUserNotificationService>();
        _telemetry = services.GetRequiredService<IDesktopTelemetry>();

        // Assigned once; later changes reach the list only through edits to _items, never through
        // a new source.
        InstallationList.ItemsSource = _items;
        ((INotifyCollectionChanged)_operationManager.Operations).CollectionChanged += Operations_CollectionChanged;
        // Both operation subscriptions stay attached for the page's lifetime, because Unloaded
        // only cancels work and does not detach them.
        _operationManager.OperationCompleted += OperationManager_OperationCompleted;
        BuildSortMenu();

        // The stage text and loading state are set before Loaded, so the first frame already shows
        // scanning rather than an empty list.
        SetLoadingStage(AppText.HomeLoadingScanning, AppText.HomeLoadingScanningDetail);
        SetLoadingState(true);
        UpdateInstallationActionAvailability();

        Loaded += HomePage_Loaded;
        Unloaded += HomePage_Unloaded;
    }

    private void HomePage_Unloaded(object sender, RoutedEventArgs e)
    {
        // Each token source may still be null if its work never started, hence the
        // null-conditional calls.
        _refreshCancellation?.Cancel();
        _updateCheckCancellation?.Cancel();
    }

    /// <summary>
    /// Switches the active installation root and reloads installations under the new location.
    /// </summary>
    /// <param name="rootPath">The root path to make active; must be one of the configured roots.</param>
    /// <returns>True when the root switch and the follow-up reload both completed without the operation being superseded.</returns>
    public async Task<bool> OpenLocationAsync(string rootPath)
    {
        // Cancellation from any step, including SetActiveRootAsync, is turned into a false result
        // instead of an exception for the caller.
        try
        {
            // This switch is a deliberate configuration action, so running operations are cancelled rather than left
            // working under a new discovery root.
            _operationManager.CancelAll();
            // The running update check is cancelled too, so its results cannot be applied to
            // installations from the old root.
            _updateCheckCancellation?.Cancel();
            return await SetActiveRootAsync(rootPath);
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }

    private IReadOnlyList<JavaInstallation> PreserveUpdateMetadata(IReadOnlyList<JavaInstallation> discovered)
    {
        // Maps each known Id to its LatestRelease using the default, exact string comparer.
        // Example: if the old list has Id "a" with release R and discovery returns "a" without
        // one, the result carries R; a discovered Id with no old entry is kept unchanged.
        var releases = _allInstallations.ToDictionary(item => item.Id, item => item.LatestRelease);
        return discovered
            .Select(installation => releases.TryGetValue(installation.Id, out var release)
                ? installation with { LatestRelease = release }
                : installation)
            .ToArray();
    }

    private async Task StartUpdateCheckAsync(
        bool announceCompletion,
        CancellationToken parentCancellationToken = default)
    {
        try
        {
            // Rebuilds the array through PreserveUpdateMetadata before the check, so the check
            // starts from a new array and not the shared one.
            _allInstallations = PreserveUpdateMetadata(_allInstallations);

            await CheckUpdateStatusesAsync(parentCancellationToken, announceCompletion);
            // Re-applies the filter and sort so the cards show release data that the check
            // changed.
            ApplyFilterAndSort();
        }
        catch (OperationCanceledException)
        {
            // Cancellation restores the idle button and hides the panel; the exception is not
            // rethrown, so the async void click handler never sees it.
            ResetUpdateCheckStatus();
        }
    }

    private async Task LoadUpdatesAsync(CancellationToken cancellationToken, bool announceCompletion)
    {
        var fetchStopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Progress<T> captures the synchronization context at construction, so the icon stack is
        // redrawn on the thread that built it, here the UI thread.
        var progress = new Progress<JavaUpdateLookupProgress>(UpdateUpdateCheckProgress);
        var updateResult = await _updateLookupService.LookupAsync(_allInstallations, progress, cancellationToken);
        // Stops before any state changes if cancellation arrived while the lookup was returning,
        // so partial results are not merged.
        cancellationToken.ThrowIfCancellationRequested();

        _allInstallations = _allInstallations.Select(item => ApplyRefreshedRelease(item, updateResult.SuccessfulReleases)).ToArray();
        // The counters add up and are reset only by BeginUpdateCheckStatusAsync, so several calls
        // in between sum. Example: one call with 3 checked and 1 failed, then one with 2 checked
        // and 0 failed, gives started 6, succeeded 5, failed 1.
        _updateCheckStartedCount += updateResult.CheckedGroupCount + updateResult.FailedGroupCount;
        _updateCheckSuccessfulCount += updateResult.CheckedGroupCount;
        _updateCheckFailedCount += updateResult.FailedGroupCount;
        // Failures from earlier calls are kept and this call's are appended, building a new array
        // each time.
        _updateCheckCompletedFailures = [.. _updateCheckCompletedFailures, .. updateResult.Failures];
        fetchStopwatch.Stop();

        if (announceCompletion)
        {
            // The overall stopwatch started in BeginUpdateCheckStatusAsync is stopped only on the
            // announcing call, so duration_ms covers the whole check, or is 0 if it never began.
            _updateCheckStopwatch?.Stop();

            _telemetry.Capture(UpdateCheckTelemetryEvent, new Dictionary<string, object?>
            {
                ["scope"] = _updateCheckIncludesSecondaryUpdateCheck ? "all" : "primary",
                ["started"] = _updateCheckStartedCount,
                ["succeeded"] = _updateCheckSuccessfulCount,
                ["skipped"] = _updateCheckSkippedCount,
                ["failed"] = _updateCheckFailedCount,
                ["updates"] = _allInstallations.Count(item => item.IsUpdateAvailable),
                ["duration_ms"] = _updateCheckStopwatch?.ElapsedMilliseconds ?? 0
            });

            // The failure count passed is always the running total, but the failure list is the
            // combined list only when the secondary check is enabled; otherwise it holds just this
            // call's failures.
            ShowUpdateCheckResult(
                _allInstallations.Count(item => item.IsUpdateAvailable),
                _updateCheckFailedCount,
                _updateCheckIncludesSecondaryUpdateCheck ? _updateCheckCompletedFailures : updateResult.Failures);
        }
    }

    private async Task BeginUpdateCheckStatusAsync(CancellationToken cancellationToken)
    {
        // Read once per check, so changing the setting mid-check does not change the telemetry
        // scope or which failures are reported.
        _updateCheckIncludesSecondaryUpdateCheck = _settingsService.Get(SettingsKeys.AllowSecondaryUpdateCheck, false);
        _updateCheckCompletedFailures = [];
        _updateCheckStartedCount = 0;
        _updateCheckSuccessfulCount = 0;
        _updateCheckSkippedCount = 0;
        _updateCheckFailedCount = 0;
        _updateCheckStopwatch = System.Diagnostics.Stopwatch.StartNew();
        await PrepareUpdateCheckStatusPanelAsync(cancellationToken);
    }

    private void UpdateUpdateCheckProgress(JavaUpdateLookupProgress value)
        => RenderUpdateCheckProviderStack(value.ActiveProviders);

    /// <summary>
    /// Redraws the overlapping provider icons only when the ordered set of active providers
    /// changes; repeated progress reports with the same providers return early without touching the
    /// canvas.
    /// </summary>
    private void RenderUpdateCheckProviderStack(IReadOnlyList<JavaUpdateProvider> providers)
    {
        var orderedProviders = GetProviderDisplayOrder(providers);
        if (_activeUpdateProviders.SequenceEqual(orderedProviders))
        {
            return;
        }

        _activeUpdateProviders = orderedProviders;
        UpdateCheckProviderStack.Children.Clear();

        // The stride is smaller than the 26 to 30 px icons, so icons overlap, and it tightens for
        // three or more. Example: GitHub then Foojay at stride 18 sit at 0 and 18, giving a width
        // of max(26, 48) = 48.
        var stride = orderedProviders.Length >= 3 ? 16d : 18d;
        UpdateCheckProviderStack.Width = GetProviderStackWidth(orderedProviders, orderedProviders.Length, stride);

        for (var index = 0; index < orderedProviders.Length; index++)
        {
            var provider = orderedProviders[index];
            var iconSize = GetProviderIconSize(provider);
            var icon = new Image
            {
                Width = iconSize,
                Height = iconSize,
                Source = GetProviderIconSource(provider),
                Stretch = Stretch.Uniform
            };
            Canvas.SetLeft(icon, GetProviderIconLeft(orderedProviders, index, stride));
            // Centres each icon vertically, since icon heights differ (26 for GitHub, 30 for the
            // others).
            Canvas.SetTop(icon, (UpdateCheckProviderStackHeight - iconSize) / 2d);
            // Later icons get a higher ZIndex, so each one draws over the icon to its left.
            Canvas.SetZIndex(icon, index);
            // Icons are hidden from the automation tree; screen readers use the panel's automation
            // name instead.
            AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
            ToolTipService.SetToolTip(icon, GetProviderTooltip(provider));
            UpdateCheckProviderStack.Children.Add(icon);
        }
    }

    /// <summary>
    /// Returns the largest right edge among the first visibleCount icons. Example: GitHub, Foojay,
    /// Sdkman at stride 16 give lefts 0, 16 and 32 + SdkmanAfterFoojayPadding, so the width is 62 +
    /// SdkmanAfterFoojayPadding.
    /// </summary>
    private static double GetProviderStackWidth(
        IReadOnlyList<JavaUpdateProvider> providers,
        int visibleCount,
        double stride)
    {
        var width = 0d;
        for (var index = 0; index < visibleCount; index++)
        {
            width = Math.Max(width, GetProviderIconLeft(providers, index, stride) + GetProviderIconSize(providers[index]));
        }

        return width;
    }

    private static double GetProviderIconLeft(
        IReadOnlyList<JavaUpdateProvider> providers,
        int index,
        double stride)
    {
        // Extra spacing applies only when Sdkman directly follows Foojay; every other pair uses
        // the plain stride.
        if (index > 0
            && providers[index - 1] == JavaUpdateProvider.Foojay
            && providers[index] == JavaUpdateProvider.Sdkman)
        {
            return (index * stride) + SdkmanAfterFoojayPadding;
        }

        return index * stride;
    }

    /// <summary>
    /// Orders GitHub first, then the secondary provider, then whichever of Foojay or Sdkman is not
    /// secondary, then any other active provider in reported order. Only active providers appear,
    /// each once. Example: with Sdkman secondary and all three active, the order is GitHub, Sdkman,
    /// Foojay.
    /// </summary>
    private JavaUpdateProvider[] GetProviderDisplayOrder(IReadOnlyList<JavaUpdateProvider> providers)
    {
        var ordered = new List<JavaUpdateProvider>();

        AddProviderIfActive(ordered, providers, JavaUpdateProvider.GitHub);
        AddProviderIfActive(ordered, providers, _secondaryUpdateProvider);
        AddProviderIfActive(
            ordered,
            providers,
            _secondaryUpdateProvider == JavaUpdateProvider.Foojay
                ? JavaUpdateProvider.Sdkman
                : JavaUpdateProvider.Foojay);

        // Appends any active provider not placed by the fixed steps above, so none is dropped from
        // the stack.
        foreach (var provider in providers)
        {
            AddProviderIfActive(ordered, providers, provider);
        }

        return ordered.ToArray();
    }

    private static void AddProviderIfActive(
        ICollection<JavaUpdateProvider> orderedProviders,
        IReadOnlyList<JavaUpdateProvider> activeProviders,
        JavaUpdateProvider provider)
    {
        // Skips providers that are inactive or already placed, which keeps the result free of
        // duplicates however often a provider is offered.
        if (!activeProviders.Contains(provider) || orderedProviders.Contains(provider))
        {
            return;
        }
        orderedProviders.Add(provider);
    }

    /// <summary>
    /// Any provider without an entry throws here during rendering, so a new provider needs entries
    /// in the size, icon and tooltip switches alike.
    /// </summary>
    private static double GetProviderIconSize(JavaUpdateProvider provider)
        => provider switch
        {
            JavaUpdateProvider.Foojay => 30d,
            JavaUpdateProvider.Sdkman => 30d,
            JavaUpdateProvider.GitHub => 26d,
            _ => throw new ArgumentOutOfRangeException(nameof(provider), provider, null)
        };

    /// <summary>
    /// The GitHub asset is chosen from ActualTheme at the time the icon is built, so the mark
    /// contrasts with the current theme.
    /// </summary>
    private string GetProviderIconUri(JavaUpdateProvider provider)
        => provider switch
        {
            JavaUpdateProvider.Foojay => "ms-appx:///Assets/Foojay.png",
            JavaUpdateProvider.Sdkman => "ms-appx:///Assets/sdkman-icon-24x24.png",
            JavaUpdateProvider.GitHub => ActualTheme == ElementTheme.Dark
                ? "ms-appx:///Assets/github-mark-white.svg"
                : "ms-appx:///Assets/github-mark.svg",
            _ => throw new ArgumentOutOfRangeException(nameof(provider), provider, null)
        };

    private static string GetProviderTooltip(JavaUpdateProvider provider)
        => provider switch
        {
            JavaUpdateProvider.Foojay => "Checking Foojay",
            JavaUpdateProvider.Sdkman => "Checking SDKMAN",
            JavaUpdateProvider.GitHub => "Checking GitHub",
            _ => throw new ArgumentOutOfRangeException(nameof(provider), provider, null)
        };

    private ImageSource GetProviderIconSource(JavaUpdateProvider provider)
    {
        // The Uri constructor parses the ms-appx path returned by GetProviderIconUri.
        var iconUri = new Uri(GetProviderIconUri(provider));
        // The Foojay and Sdkman assets are PNGs, so they are decoded as bitmaps at 60 px, twice
        // their 30 px display size. GitHub uses an SVG source.
        return provider is JavaUpdateProvider.Foojay or JavaUpdateProvider.Sdkman
            ? new BitmapImage { UriSource = iconUri, DecodePixelWidth = 60 }
            : new SvgImageSource { UriSource = iconUri };
    }

    /// <summary>
    /// Returns the status area to idle: the cleared stack has zero width, the panel fades out, the
    /// button comes back, and the panel's automation name is restored.
    /// </summary>
    private void ResetUpdateCheckStatus()
    {
        _activeUpdateProviders = [];
        UpdateCheckProviderStack.Children.Clear();
        UpdateCheckProviderStack.Width = 0;
        HideUpdateCheckStatusPanel();
        ShowCheckUpdatesButton();
        AutomationProperties.SetName(UpdateCheckStatusPanel, "Checking installations for updates");
    }

    private void ShowCheckUpdatesButton()
    {
        // Visibility, hit testing and opacity are all set, so the button is visible and clickable
        // again.
        CheckUpdatesButton.Visibility = Visibility.Visible;
        CheckUpdatesButton.IsHitTestVisible = true;
        CheckUpdatesButton.Opacity = 1d;
    }

    private async Task ShowUpdateCheckStatusPanelAsync(CancellationToken cancellationToken)
    {
        // Bumping the version first means a panel still visible from the last check is kept and
        // faded back in instead of being collapsed.
        CancelUpdateCheckStatusTransitions();
        var transitionVersion = _updateCheckStatusTransitionVersion;
        if (UpdateCheckStatusPanel.Visibility == Visibility.Visible)
        {
            return;
        }

        // The button is collapsed before the transition awaits, so it cannot be clicked while the
        // panel appears.
        CheckUpdatesButton.Visibility = Visibility.Collapsed;
        await BeginUpdateCheckStatusTransitionAsync(cancellationToken);
        // A changed version after the await means another show or hide ran meanwhile and now owns
        // the panel.
        if (cancellationToken.IsCancellationRequested
            || transitionVersion != _updateCheckStatusTransitionVersion)
        {
            return;
        }
    }

    /// <summary>
    /// Drops a fade-out still waiting to collapse the panel, and fades a panel that is still
    /// visible back in, so a check started right after the last one ended keeps its panel.
    /// </summary>
    private void CancelUpdateCheckStatusTransitions()
    {
        // Incrementing makes every version captured by earlier show and hide calls stale.
        ++_updateCheckStatusTransitionVersion;
        if (UpdateCheckStatusPanel.Visibility == Visibility.Visible)
        {
            UpdateCheckStatusPanel.IsHitTestVisible = true;
            UpdateCheckStatusPanel.Opacity = 1;
        }
    }

    private void HideUpdateCheckStatusPanel()
    {
        // The panel stops taking input and fades at once; the collapse runs without being awaited
        // and gets this version so later transitions can be told apart from it.
        var transitionVersion = ++_updateCheckStatusTransitionVersion;

        UpdateCheckStatusPanel.IsHitTestVisible = false;
        UpdateCheckStatusPanel.Opacity = 0;
        _ = CollapseUpdateCheckStatusPanelAsync(transitionVersion);
    }

    private async void CheckUpdates_Click(object sender, RoutedEventArgs e)
    {
        _telemetry.Capture(UpdateCheckClickTelemetryEvent);
        // No token is passed, so the check uses the default token as its parent.
        await StartUpdateCheckAsync(announceCompletion: true);
    }

    private void UpdateInstallation(JavaInstallation updated)
    {
        // Only LatestRelease is copied, onto the item whose Id matches case-insensitively; the
        // other fields stay as they are, and an Id with no match leaves the list unchanged.
        _allInstallations = _allInstallations
            .Select(item => string.Equals(item.Id, updated.Id, StringComparison.OrdinalIgnoreCase)
                ? item with { LatestRelease = updated.LatestRelease }
                : item)
            .ToArray();
        ApplyFilterAndSort();
    }

    private void ShowUpdateCheckResult(
        int updateCount,
        int failureCount,
        IReadOnlyList<JavaUpdateLookupFailure> failures)
    {
        // Only the first GitHub failure decides the subtitle and the settings link.
        var gitHubFailure = failures.FirstOrDefault(failure => failure.Provider == JavaUpdateProvider.GitHub);
        var tip = UpdateCheckTeachingTip;
        // Failures take precedence over the update count. Example: no failures and updateCount 1
        // gives "1 update found"; 3 gives "3 updates found".
        tip.Title = failureCount > 0
            ? "Update check finished with problems"
            : updateCount == 0 ? "Java is up to date" : $"{updateCount} update{(updateCount == 1 ? string.Empty : "s")} found";
        tip.Subtitle = failureCount > 0
            ? gitHubFailure is null
                ? $"Updates completed for some installations. {failureCount} update{(failureCount == 1 ? string.Empty : "s")} could not be checked; other results remain available."
                : GetGitHubFailureMessage(gitHubFailure)
            : updateCount == 0 ? "All recognized installations already use the latest release available." : "Open a Java installation to install an update.";
        // The settings link is added only for a GitHub failure; otherwise old content is cleared
        // to null.
        tip.Content = gitHubFailure is null ? null : BuildGitHubSettingsContent();
        UpdateCheckTeachingTip.IsOpen = true;

        // No system notification is sent when no update was found, even if the check had failures.
        if (updateCount == 0)
        {
            return;
        }

        // The notification goes out only when the main window is not in the foreground, and it
        // reuses the tip's title and subtitle so both say the same thing.
        if (!((App)Application.Current).MainWindow.IsForegroundWindow)
        {
            _userNotificationService.TryShow(
                UserNotificationTrigger.JavaUpdatesFound,
                UserNotificationFactory.CreateJavaUpdatesFound(UpdateCheckTeachingTip.Title, UpdateCheckTeachingTip.Subtitle));
        }
    }

    /// <summary>
    /// The guarded RateLimitedPrimary arm must come before the unguarded one; otherwise
    /// authenticated users would get the guest message.
    /// </summary>
    private static string GetGitHubFailureMessage(JavaUpdateLookupFailure failure)
        => failure.Kind switch
        {
            JavaUpdateFailureKind.RateLimitedPrimary when failure.WasAuthenticated
                => "The GitHub release lookup limit is reached. Try again after the remaining quota resets.",
            JavaUpdateFailureKind.RateLimitedPrimary
                => "The guest GitHub release lookup limit is reached. Saving a token can increase the quota.",
            JavaUpdateFailureKind.RateLimitedSecondary
                => "GitHub temporarily slowed release lookups. Try again later.",
            JavaUpdateFailureKind.AuthenticationFailed
                => "GitHub rejected the saved token. Replace it to restore authenticated release lookups.",
            JavaUpdateFailureKind.PermissionDenied
                => "GitHub rejected the release lookup. Check token permissions if you use authentication.",
            JavaUpdateFailureKind.SecureStorageUnavailable
                => "The saved GitHub token needs repair before authenticated release lookups can resume.",
            JavaUpdateFailureKind.Network
                => "GitHub release lookup could not be completed because the network request failed.",
            _ => "GitHub release lookup returned an unexpected response. The response shape changed or access was temporarily blocked."
        };

    private StackPanel BuildGitHubSettingsContent()
    {
        // A new panel and button are built on each call, so each opening of the tip has its own
        // handler attachment.
        var content = new StackPanel { Spacing = 4 };
        content.Children.Add(new TextBlock
        {
            Text = "Add or replace a token in Settings. Use only read-only public repository access for release lookups.",
            TextWrapping = TextWrapping.Wrap
        });
        var button = new HyperlinkButton
        {
            Content = "Open GitHub lookup settings",
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(0)
        };
        AutomationProperties.SetAutomationId(button, "TeachingTipSettingsLink");
        AutomationProperties.SetName(button, "Open GitHub lookup settings");
        // The link is wired to ConfigureGitHubToken_Click.
        button.Click += ConfigureGitHubToken_Click;
        content.Children.Add(button);
        return content;
    }

    private async void OpenGitHubTokenSettings_Click(object sender, RoutedEventArgs e)
    {
        // The tip is closed before awaiting the settings dialog, so it does not stay open behind
        // it.
        UpdateCheckTeachingTip.IsOpen = false;
        await ((App)Application.Current).MainWindow.ShowGitHubTokenSettingsAsync();
    }

    private void BuildLocationMenu()
    {
        // Each button gets its own flyout instance built from the same configuration.
        LocationButton.Flyout = CreateLocationFlyout();
        EmptyStateLocationButton.Flyout = CreateLocationFlyout();
        // A null activeRoot, when the active path matches no configured root, leaves the text
        // empty, the title reading "this location" and the tooltips null.
        var activeRoot = _config.InstallationRoots
            .FirstOrDefault(root => string.Equals(root.Path, _config.ActiveRootPath, StringComparison.OrdinalIgnoreCase));
        // Comparing with true handles a null root as well as false.
        var locationText = activeRoot?.RequiresElevationForWrites == true
            ? $"{activeRoot.CompactPath} (Elevation required)"
            : activeRoot?.CompactPath ?? string.Empty;
        LocationButtonText.Text = locationText;
        EmptyStateLocationButtonText.Text = locationText;
        EmptyStateTitle.Text = $"No installed Java runtimes were found under {activeRoot?.DisplayName ?? "this location"}";
        ToolTipService.SetToolTip(LocationButton, activeRoot?.Path);
        ToolTipService.SetToolTip(EmptyStateLocationButton, activeRoot?.Path);
        AutomationProperties.SetName(LocationButton, $"Java installation location. Current directory: {activeRoot?.Path}");
        AutomationProperties.SetName(EmptyStateLocationButton, $"Java installation location. Current directory: {activeRoot?.Path}");
    }

    private MenuFlyout CreateLocationFlyout()
    {
        var flyout = new MenuFlyout { Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft };

        foreach (var root in _config.InstallationRoots)
        {
            // Root paths compare case-insensitively, as in BuildLocationMenu, so only the active
            // root gets the check icon.
            var selected = string.Equals(root.Path, _config.ActiveRootPath, StringComparison.OrdinalIgnoreCase);
            var item = new MenuFlyoutItem
            {
                Text = root.RequiresElevationForWrites ? $"{root.CompactPath} (Elevation required)" : root.CompactPath,
                Tag = root.Path,
                Icon = selected ? new SymbolIcon(Symbol.Accept) : null
            };
            AutomationProperties.SetName(item, $"Java installation location. Current directory: {root.Path}");
            AddPersistentPathToolTip(item, root.Path);
            item.Click += Location_Click;
            flyout.Items.Add(item);
        }

        // The separator and the add item are always appended, even when no roots are configured.
        flyout.Items.Add(new MenuFlyoutSeparator());
        var addItem = new MenuFlyoutItem
        {
            Text = "Add Java Installation Location...",
            Icon = new FontIcon
            {
                Glyph = "\uE710",
                FontSize = 16
            }
        };
        addItem.Click += AddLocation_Click;
        flyout.Items.Add(addItem);
        return flyout;
    }
}
