using BrivoTor.Controls;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Windows.Foundation;

namespace BrivoTor.Pages;

public sealed partial class HomePage : Page
{
    /// <summary>
    /// Runs after the fade-out has had time to finish. It collapses the panel only if no newer
    /// transition has started and the panel is still fully transparent, so a panel shown again
    /// during the delay stays visible.
    /// </summary>
    private async Task CollapseUpdateCheckStatusPanelAsync(int transitionVersion)
    {
        await Task.Delay(StateTransitionDurationMilliseconds);
        if (transitionVersion == _updateCheckStatusTransitionVersion && UpdateCheckStatusPanel.Opacity == 0)
        {
            UpdateCheckStatusPanel.Visibility = Visibility.Collapsed;
        }
    }


    private async void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_config.ActiveRootPath))
        {
            ShowMessage(Strings.HomeActivation_ConfigureRootFirst, InfoBarSeverity.Warning);
            return;
        }

        MenuFlyoutSelection<KeyValuePair<JavaDistribution, string>>? vendor = new(
            Strings.AddDialog_Distribution_Title,
            Strings.AddDialog_Distribution_Placeholder,
            minDropdownWidth: 320,
            descriptionSelector: item => item.Value);
        vendor.SetItems(SupportedDistributions);

        MenuFlyoutSelection<string>? variant = new(
            Strings.AddDialog_Variant_Title,
            Strings.AddDialog_Variant_Placeholder,
            minDropdownWidth: 320,
            descriptionSelector: item => item);
        variant.SetItems(JbrVariants);
        variant.Visibility = Visibility.Collapsed;

        MenuFlyoutSelection<int>? major = new(
            Strings.AddDialog_Major_Title,
            Strings.AddDialog_Major_Placeholder,
            minDropdownWidth: 320,
            descriptionSelector: item => item.ToString());
        major.IsEnabled = false;

        TextBlock metadataStatus = new() { Visibility = Visibility.Collapsed };
        InfoBar metadataError = new()
        {
            IsClosable = false,
            Severity = InfoBarSeverity.Error,
            IsOpen = false
        };
        TextBlock licenseHeading = new()
        {
            Text = Strings.AddDialog_License_Heading,
            Style = (Style)Application.Current.Resources[StyleTokens.BodyStrongTextBlockStyle]
        };
        TextBlock licenseSummary = new()
        {
            TextWrapping = TextWrapping.Wrap
        };
        TextBlock licenseAgreementText = new()
        {
            TextWrapping = TextWrapping.Wrap
        };
        CheckBox licenseConsent = new()
        {
            Content = licenseAgreementText,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        InfoBar licenseWarning = new()
        {
            IsClosable = false,
            Severity = InfoBarSeverity.Warning,
            Title = Strings.AddDialog_License_WarningTitle
        };
        StackPanel licenseSection = new()
        {
            Visibility = Visibility.Collapsed,
            Spacing = 8,
            Opacity = 0,
            OpacityTransition = new ScalarTransition
            {
                Duration = TimeSpan.FromMilliseconds(180)
            }
        };
        licenseSection.Children.Add(licenseHeading);
        licenseSection.Children.Add(licenseSummary);
        licenseSection.Children.Add(licenseWarning);
        licenseSection.Children.Add(licenseConsent);

        ProgressRing detailsProgress = new()
        {
            Width = 20,
            Height = 20,
            IsActive = true,
            VerticalAlignment = VerticalAlignment.Center
        };
        TextBlock detailsLoadingText = new()
        {
            Text = Strings.AddDialog_LoadingDetails,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        // A polite live region lets screen readers announce the loading text without interrupting.
        AutomationProperties.SetLiveSetting(detailsLoadingText, AutomationLiveSetting.Polite);
        StackPanel detailsLoadingSection = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            VerticalAlignment = VerticalAlignment.Center,
            OpacityTransition = new ScalarTransition
            {
                Duration = TimeSpan.FromMilliseconds(180)
            }
        };
        detailsLoadingSection.Children.Add(detailsProgress);
        detailsLoadingSection.Children.Add(detailsLoadingText);

        Grid detailsHost = new()
        {
            MinHeight = 96,
            Visibility = Visibility.Collapsed
        };
        detailsHost.Children.Add(detailsLoadingSection);
        detailsHost.Children.Add(licenseSection);

        StackPanel content = new()
        {
            Spacing = 12,
            MinWidth = 432,
            MaxWidth = 520,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ChildrenTransitions = [new RepositionThemeTransition()]
        };
        content.Children.Add(vendor.Root);
        content.Children.Add(variant.Root);
        content.Children.Add(major.Root);
        content.Children.Add(metadataStatus);
        content.Children.Add(metadataError);
        content.Children.Add(detailsHost);

        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = Strings.AddDialog_Title,
            Content = content,
            PrimaryButtonText = Strings.AddDialog_Install,
            CloseButtonText = Strings.General_Cancel,
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false
        };
        AutomationProperties.SetName(detailsProgress, Strings.AddDialog_LoadingDetailsAutomation);
        AutomationProperties.SetAutomationId(licenseConsent, "Dialog.LicenseConsent");
        AutomationProperties.SetName(licenseConsent, Strings.AddDialog_License_ConsentAutomation);

        CancellationTokenSource metadataCancellation = new();
        JbrRelease? selectedRelease = null;
        // The status line is shown only in development mode, but an unexpected exception turns it
        // on for the rest of this dialog.
        bool showMetadataStatus = ((App)Application.Current).IsDevelopmentMode;

        void ApplyVendorSelection()
        {
            JavaDistribution distribution = vendor.SelectedItem.Key;
            variant.Visibility = Visibility.Collapsed;
            string? selectedVariant = default;
            if (distribution == JavaDistribution.Jbr)
            {
                variant.Visibility = Visibility.Visible;
                // Only the Jbr distribution has variants. For every other vendor the variant stays
                // null and its selector stays hidden.
                selectedVariant = variant.SelectedItem;
            }

            IReadOnlyList<int> versions = _metadataService.GetSupportedFeatureVersions(distribution);
            major.SetItems(versions, selectedIndex: 0);
            major.IsEnabled = true;
            AutomationProperties.SetAutomationId(major.Control, $"Dialog.Major.{distribution}");

            // Assumes the service returns at least one version for every distribution. Index 0 is
            // both the preselected item and the one requested here.
            LoadMetadataAsync(distribution, selectedVariant, versions[0], isInitialSelection: true);
        }

        int metadataVersion = 0;
        vendor.SelectionChanged += (_, _) => ApplyVendorSelection();

        async void LoadMetadataAsync(
            JavaDistribution distribution,
            string? variant,
            int requestedVersion,
            bool isInitialSelection = false)
        {
            // Each load takes a new number. Results, errors and final UI updates from an older
            // request are dropped once a newer request has started.
            int currentVersion = ++metadataVersion;

            if (isInitialSelection)
            {
                AnimateDetailsLoadingVisibility(visible: true);
                licenseSection.Visibility = Visibility.Collapsed;
                licenseSection.Opacity = 0;
            }
            else
            {
                AnimateDetailsLoadingVisibility(visible: false);
            }

            // A panel not yet shown is kept faded out while the new data loads.
            if (licenseSection.Visibility != Visibility.Visible)
            {
                AnimateLicenseFading(visible: false);
            }

            metadataError.IsOpen = false;
            dialog.IsPrimaryButtonEnabled = false;

            if (showMetadataStatus)
            {
                metadataStatus.Text = Strings.AddDialog_LoadingMetadataStatus;
                metadataStatus.Visibility = Visibility.Visible;
            }

            selectedRelease = null;
            // Consent belongs to a specific release, so it is cleared before every load. A tick
            // given for the previous release must not carry over.
            licenseConsent.IsChecked = false;

            try
            {
                TaskResult<IReadOnlyList<JbrRelease>> metadataResult = await AwaitWithDelayedStatusAsync(
                    showLoading: isInitialSelection,
                    loadTask: _metadataService.GetReleasesAsync(distribution, variant, metadataCancellation.Token));

                // A newer selection started while this one was loading, so this result is stale
                // and must not touch the dialog.
                if (currentVersion != metadataVersion)
                {
                    return;
                }

                if (!metadataResult.IsSuccess)
                {
                    // On the first load a failure may close the whole dialog and report on the
                    // page instead. Later failures keep the dialog open and show the inline error.
                    if (isInitialSelection && AddDialogInvariant.ShouldCloseStartupFailureDialog(metadataStatus.Visibility == Visibility.Visible))
                    {
                        metadataError.IsOpen = false;
                        dialog.Hide();
                        ShowMessage(Strings.AddDialog_LoadingMetadata, InfoBarSeverity.Error);
                        return;
                    }

                    metadataError.Message = $"{Strings.AddDialog_LoadingMetadata}\n{metadataResult.ErrorMessage}";
                    metadataError.IsOpen = true;
                    return;
                }

                JbrRelease[] releases = [.. metadataResult.Value!];

                // The major list is rebuilt from the releases actually returned. For example,
                // releases for 17, 17 and 21 give the choices 17 and 21.
                int[] versions = releases
                    .Select(item => item.FeatureVersion)
                    .Distinct()
                    .ToArray();
                major.SetItems(versions);

                // First throws if no release matches the requested version. The general catch
                // below then reports it as a load error.
                JbrRelease? release = releases.First(item => item.FeatureVersion == requestedVersion);

                selectedRelease = release;
                licenseSummary.Inlines.Clear();
                licenseSummary.Text = release.LicenseSummary;
                licenseAgreementText.Inlines.Clear();
                licenseAgreementText.Text = release.LicenseAgreementText;
                licenseConsent.IsChecked = false;
                bool shouldRevealLicenseSection = !AddDialogInvariant.ShouldHideLicensePanelAfterMetadataLoad(
                    isInitialSelection,
                    licenseSection.Visibility == Visibility.Visible);
                if (AddDialogInvariant.ShouldKeepInitialLicensePanelCollapsed(
                        isInitialSelection,
                        licenseSection.Visibility == Visibility.Visible))
                {
                    licenseSection.Opacity = 0;
                }
                else if (shouldRevealLicenseSection)
                {
                    AnimateLicenseVisibility(isInitialSelection && licenseSection.Visibility == Visibility.Visible);
                    AnimateLicenseFading(visible: true);
                }

                if (showMetadataStatus)
                {
                    metadataStatus.Text = string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.AddDialog_MetadataReadyFormat,
                        release.FeatureVersion,
                        release.Variant.Name);
                    metadataStatus.Visibility = Visibility.Visible;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Forces the status line on for later loads so the failure context stays visible.
                showMetadataStatus = true;
                metadataError.Message = string.Format(
                    CultureInfo.CurrentCulture,
                    Strings.AddDialog_LoadingMetadataWithException,
                    ex.Message);
                metadataError.IsOpen = true;
            }
            finally
            {
                // Only the latest request restores the loading and licence state. Otherwise a
                // stale request could re-enable Install for a release that is no longer selected.
                if (currentVersion == metadataVersion)
                {
                    AnimateLicenseVisibility(licenseSection.Visibility == Visibility.Visible);
                    AnimateDetailsLoadingVisibility(visible: false);
                    // Install needs both a loaded release and an explicit tick. The tick was
                    // cleared above, so after a fresh load this normally leaves Install disabled.
                    dialog.IsPrimaryButtonEnabled = selectedRelease is not null && licenseConsent.IsChecked == true;
                }
            }
        }

        major.SelectionChanged += (_, _) =>
        {
            if (major.SelectedItem == default)
            {
                selectedRelease = null;
                // Bumping the counter makes any in-flight load discard its result. Clearing the
                // selection cannot then be overwritten by a late response.
                ++metadataVersion;
                dialog.IsPrimaryButtonEnabled = false;
                return;
            }

            JavaDistribution distribution = vendor.SelectedItem.Key;
            string? selectedVariant = variant.Visibility == Visibility.Visible
                ? variant.SelectedItem
                : default;
            LoadMetadataAsync(distribution, selectedVariant, major.SelectedItem);
        };

        variant.SelectionChanged += (_, _) =>
        {
            JavaDistribution distribution = vendor.SelectedItem.Key;
            if (variant.Visibility != Visibility.Visible || variant.SelectedItem is null)
            {
                return;
            }

            LoadMetadataAsync(distribution, variant.SelectedItem, major.SelectedItem);
        };

        licenseConsent.Checked += (_, _) => dialog.IsPrimaryButtonEnabled = selectedRelease is not null;
        licenseConsent.Unchecked += (_, _) => dialog.IsPrimaryButtonEnabled = false;

        dialog.PrimaryButtonClick += (_, args) =>
        {
            if (AddDialogInvariant.TryPrepareInstall(
                    selectedRelease,
                    licenseConsent.IsChecked,
                    out JavaDistribution distributionToInstall,
                    out Version versionToInstall,
                    out JbrVariant variantToInstall,
                    out string archivePath))
            {
                JavaDistribution distribution = distributionToInstall;
                Version version = versionToInstall;
                JbrVariant jbrVariant = variantToInstall;
                // The sentinel means no archive path was given, and the install call receives null
                // in that case.
                string? archivePathToInstall = archivePath == AddDialogInvariant.ManagedArchivePathSentinel ? null : archivePath;
                CancellationToken cancellationToken = CancellationToken.None;
                // Not awaited, so the dialog can close while installation continues. A
                // CancellationToken of None means it cannot be cancelled from here.
                _ = InstallAndActivateAsync(distribution, version, jbrVariant, archivePathToInstall, cancellationToken);
                return;
            }

            ShowMessage(Strings.AddDialog_NoEffectiveConsent, InfoBarSeverity.Warning);
            args.Cancel = true;
        };

        ApplyVendorSelection();
        await dialog.ShowAsync();
        // Closing the dialog cancels any pending metadata request. The load handler ignores the
        // resulting OperationCanceledException.
        metadataCancellation.Cancel();
        metadataCancellation.Dispose();
    }


    private async void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        if (!TryGetInstallation(sender, out JavaInstallationCard? installation))
        {
            return;
        }

        // Only installations that sit directly under the configured root may be deleted. Anything
        // else gets the protected-root dialog instead.
        if (!IsDirectChildOfConfiguredRoot(installation))
        {
            await ShowProtectedRootDialogAsync(installation.HomePath);
            return;
        }

        JavaDeletionDialogContent content = new(installation.HomePath);
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Style = Application.Current.Resources[StyleTokens.DangerContentDialogStyle] as Style,
            Title = $"{Strings.RemoveDialog_Title_Prefix} {installation.DisplayName}{Strings.RemoveDialog_Title_Suffix}",
            Content = content,
            PrimaryButtonText = Strings.RemoveDialog_Delete,
            CloseButtonText = Strings.General_Cancel,
            DefaultButton = ContentDialogButton.Close,
            IsPrimaryButtonEnabled = false
        };
        AutomationProperties.SetAutomationId(dialog, XamlAutomationProperties.RemoveDialog);

        using CancellationTokenSource scanCancellation = new();

        JavaDeletionAnalysis? analysis = default;
        bool scanFailed = false;
        int scanVersion = 0;

        void RefreshSelectionState()
        {
            IReadOnlyList<EnvironmentReference> selectedReferences = content.SelectedReferences;
            // Delete is enabled when at least one found reference is left unselected, or when the
            // analysis reports an error-severity problem. With no analysis the count is 0, so the
            // first condition is false.
            dialog.IsPrimaryButtonEnabled = selectedReferences.Count < (analysis?.EnvironmentReferences.Count ?? 0) ||
                analysis?.Problems.Any(item => item.Severity == JavaDeletionProblemSeverity.Error) == true;
        }

        async Task ScanCoreAsync()
        {
            scanFailed = false;
            // As with metadata loading, a retry started mid-scan makes the earlier scan's result
            // be ignored.
            int currentScanVersion = ++scanVersion;
            dialog.IsPrimaryButtonEnabled = false;
            // Keeps the user's ticks across a rescan. It is null on the first scan, when there is
            // no previous analysis.
            IReadOnlyList<EnvironmentReference>? selectedBeforeScan = analysis is null
                ? default
                : content.SelectedReferences.ToArray();
            // Cleared so selection checks made during the scan cannot use the previous analysis.
            analysis = default;
            TaskResult<JavaDeletionAnalysis> analysisResult = await AwaitWithDelayedStatusAsync(
                content.ShowLoading,
                _deletionService.AnalyzeAsync(installation, scanCancellation.Token));
            if (currentScanVersion != scanVersion)
            {
                return;
            }

            if (!analysisResult.IsSuccess)
            {
                scanFailed = true;
                content.ShowError(
                    Strings.RemoveDialog_ScanError,
                    analysisResult.ErrorMessage,
                    selectedBeforeScan);
                dialog.IsPrimaryButtonEnabled = false;
                return;
            }

            analysis = analysisResult.Value;
            content.ShowResult(analysis, selectedBeforeScan);
            RefreshSelectionState();
        }

        content.SelectionChanged += (_, _) => RefreshSelectionState();
        content.RetryRequested += (_, _) => _ = ScanCoreAsync();
        // Closing the dialog by any button cancels a scan still running.
        dialog.Closed += (_, _) => scanCancellation.Cancel();

        // The dialog is shown first, so the scan runs while it is on screen and can display its
        // loading state there. Only after the scan is the user's choice awaited.
        IAsyncOperation<ContentDialogResult> showOperation = dialog.ShowAsync();
        await ScanCoreAsync();
        ContentDialogResult result = await showOperation;
        if (result != ContentDialogResult.Primary)
        {
            return;
        }

        EnvironmentReference[] selected = content.SelectedReferences.ToArray();
        // References found but not selected are reported as skipped. For example, 5 found with 3
        // selected gives 2. Max keeps it at 0 when there is no analysis.
        int skippedCount = Math.Max(0, (analysis?.EnvironmentReferences.Count ?? 0) - selected.Length);

        try
        {
            await AwaitWithDelayedStatusAsync(
                selected.Length > 0 ? Strings.RemoveDialog_DeletingWithReferences : Strings.RemoveDialog_Deleting,
                _deletionService.DeleteAsync(installation, selected));

            // The configuration entries are removed and saved before the refresh, so the refreshed
            // list no longer shows the deleted path as managed or ignored.
            _config.ManagedInstallations.RemoveAll(item => IsSamePath(item, installation.HomePath));
            _config.IgnoredInstallations.RemoveAll(item => IsSamePath(item, installation.HomePath));
            await _configService.SaveAsync(Constants.ConfigFileName, _config);
            await RefreshAsync(silent: false);

            // A failed scan means the skipped count is unknown, so a general warning replaces the
            // count.
            if (scanFailed)
            {
                ShowMessage(Strings.RemoveDialog_ScanErrorAfterDeletion, InfoBarSeverity.Warning);
            }
            else if (skippedCount > 0)
            {
                ShowMessage(
                    $"{Strings.RemoveDialog_Deleted_Prefix}{skippedCount}{Strings.RemoveDialog_Deleted_Skipped} {(skippedCount == 1 ? Strings.RemoveDialog_Deleted_Item_Singular : Strings.RemoveDialog_Deleted_Item_Plural)}{Strings.RemoveDialog_Deleted_Suffix}",
                    InfoBarSeverity.Warning);
            }
            else
            {
                // A clean deletion closes any earlier message rather than showing a success
                // notice.
                PageInfoBar.IsOpen = false;
            }
        }
        catch (OperationCanceledException)
        {
            ShowMessage(Strings.RemoveDialog_OperationCancelled, InfoBarSeverity.Informational);
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message, InfoBarSeverity.Error);
        }
    }


    private static async Task HighlightCreatedRowAsync(JavaInstallationCard card)
    {
        card.SetHighlighted(true);
        try
        {
            // Highlight length in milliseconds. The finally block clears the highlight even if the
            // wait ends early.
            await Task.Delay(1400);
        }
        finally
        {
            card.SetHighlighted(false);
        }
    }
}
