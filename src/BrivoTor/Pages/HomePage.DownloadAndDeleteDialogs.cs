/*
 * Drives two modal dialogs on the home page, plus two small timed UI helpers. The add dialog
 * builds its controls in code and chains the choices in order: distribution first, then LTS major,
 * then variant. Each step looks up a release under one shared cancellation source, shows the
 * licence for that release, and enables Install only after consent; Install then queues a download
 * under the active root. The delete dialog opens while a reference analysis runs beside it and
 * enables Delete once that analysis exists. After deletion it removes the path from the config's
 * managed and ignored lists, saves, and reloads the list.
 */
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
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
    /// Call this after a fade-out has started. It waits one transition duration, then collapses the
    /// update-check panel and restores the check-updates button. It does so only if the version
    /// passed in still matches the field and the panel is still fully transparent, so a transition
    /// started during the wait keeps its own state.
    /// </summary>
    private async Task CollapseUpdateCheckStatusPanelAsync(int transitionVersion)
    {
        await Task.Delay(StateTransitionDurationMilliseconds);
        if (transitionVersion == _updateCheckStatusTransitionVersion && UpdateCheckStatusPanel.Opacity == 0)
        {
            UpdateCheckStatusPanel.Visibility = Visibility.Collapsed;
            ShowCheckUpdatesButton();
        }
    }


    /// <summary>
    /// The dialog refuses to open without an active root path, because the download is later queued
    /// against that root with a null-forgiving read.
    /// </summary>
    private async void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_config.ActiveRootPath))
        {
            ShowMessage(Strings.HomeActivation_ConfigureRootFirst, InfoBarSeverity.Warning);
            return;
        }

        // Items are distribution and name pairs; the Value is the text shown, while release
        // lookups use the Key.
        MenuFlyoutSelection<KeyValuePair<JavaDistribution, string>> vendor = new(
            Strings.AddDialog_Distribution_Title,
            "Dialog.Distribution",
            320,
            item => item.Value);
        vendor.SetItems(SupportedDistributions);

        // The variant picker starts hidden; RefreshMetadataCoreAsync makes it visible only for the
        // JetBrains Runtime.
        MenuFlyoutSelection<string> variant = new(
            Strings.AddDialog_Variant_Title,
            "Dialog.Variant",
            320,
            item => item);
        variant.SetItems(JbrVariants);
        variant.Visibility = Visibility.Collapsed;

        // Major stays disabled until the LTS majors for the chosen distribution have loaded.
        MenuFlyoutSelection<int> major = new(
            Strings.AddDialog_Major_Title,
            "Dialog.Major",
            320,
            item => item.ToString());
        major.IsEnabled = false;

        // The status line is shown only in development mode, or after a lookup has failed.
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
            Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"]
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
        // Starts collapsed and fully transparent, so the opacity transition fades it in when
        // refreshActions reveals a loaded release.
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

        // Both children sit in the same Grid cell, so the loading row and the licence section
        // overlap and cross-fade rather than stack; MinHeight keeps the dialog from shrinking
        // between them.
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

        // Install starts disabled; only updateLicenseConsent turns it on.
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

        // Every lookup closure captures these locals, so replacing the source or the release is
        // seen by all of them. selectedRelease is what Install will queue.
        CancellationTokenSource metadataCancellation = new();
        JavaRelease? selectedRelease = null;
        bool showMetadataStatus = ((App)Application.Current).IsDevelopmentMode;

        // Hides the licence section while a lookup runs, so consent cannot be given against the
        // licence of the previous selection.
        void showMetadataProgress(string text)
        {
            detailsHost.Visibility = Visibility.Visible;
            detailsLoadingText.Text = text;
            detailsLoadingSection.Opacity = 1;
            licenseSection.Visibility = Visibility.Collapsed;
            licenseSection.Opacity = 0;

            if (showMetadataStatus)
            {
                metadataStatus.Text = Strings.AddDialog_LoadingMetadataStatus;
                metadataStatus.Visibility = Visibility.Visible;
            }
        }

        // Install needs both a loaded release and an explicit tick of the licence consent.
        void updateLicenseConsent()
        {
            dialog.IsPrimaryButtonEnabled = selectedRelease is not null && licenseConsent.IsChecked == true;
        }

        // When no release is loaded this leaves the sections as they are; hiding them is left to
        // showMetadataProgress and disableDownloadButton. It always recomputes the Install state.
        void refreshActions()
        {
            if (selectedRelease is not null)
            {
                detailsLoadingSection.Opacity = 0;
                licenseSection.Visibility = Visibility.Visible;
                licenseSection.Opacity = 1;
            }

            updateLicenseConsent();
        }

        // Collapses the whole details host, so neither the spinner nor a stale licence stays
        // visible after a failed or empty lookup.
        void disableDownloadButton()
        {
            selectedRelease = null;
            detailsHost.Visibility = Visibility.Collapsed;
            dialog.IsPrimaryButtonEnabled = false;
        }

        // Clears the release first, so Install is disabled for as long as the lookup runs. It
        // returns silently until both a distribution and a major are chosen.
        async Task updateSelectedRelease(CancellationToken cancellationToken)
        {
            selectedRelease = null;
            refreshActions();
            if (!vendor.HasSelection)
            {
                return;
            }
            if (!major.HasSelection)
            {
                return;
            }
            KeyValuePair<JavaDistribution, string> currentDistribution = vendor.SelectedItem;
            int currentMajor = major.SelectedItem;
            showMetadataProgress(LocalizationCatalog.MetadataLoadingRelease);
            metadataError.IsOpen = false;
            try
            {
                // The variant's current item is passed for every distribution, not only the one
                // whose picker is visible.
                JavaRelease? release = await _releaseService.GetLatestAsync(currentDistribution.Key, currentMajor, variant.SelectedItem!, cancellationToken);
                // Drops a result that arrives after its token was cancelled, so a superseded
                // lookup cannot write selectedRelease or the licence text.
                cancellationToken.ThrowIfCancellationRequested();
                selectedRelease = release;
                // A null release means nothing is published for this major and variant; the
                // details are hidden and an error is shown in their place.
                if (release == null)
                {
                    disableDownloadButton();
                    metadataError.Message = LocalizationCatalog.VersionUnavailable;
                    metadataError.IsOpen = true;
                    metadataStatus.Text = LocalizationCatalog.VersionUnavailable;
                    metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    metadataStatus.Visibility = Visibility.Collapsed;
                    if (showMetadataStatus)
                    {
                        metadataStatus.Text = string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.AddDialog_MetadataReadyFormat,
                            release.Major,
                            release.Variant);
                        metadataStatus.Visibility = Visibility.Visible;
                    }
                    // When the release carries no licence, the catalog entry for its distribution
                    // and version is used instead.
                    JavaLicense currentLicense = release.License ?? JavaLicenseCatalog.Get(release.Distribution, release.Version);
                    licenseSummary.Text = currentLicense.Summary;
                    // Rebuilds the consent text as leading words, then a hyperlink named after the
                    // licence, then trailing words.
                    licenseAgreementText.Inlines.Clear();
                    licenseAgreementText.Inlines.Add(new Run { Text = LocalizationCatalog.LicenseAgreementLeading });
                    Hyperlink licenseLink = new() { NavigateUri = currentLicense.Uri };
                    AutomationProperties.SetAutomationId(licenseLink, LocalizationCatalog.AutomationLicenseAgreementHyperlink);
                    licenseLink.Inlines.Add(new Run { Text = currentLicense.Name });
                    licenseAgreementText.Inlines.Add(licenseLink);
                    licenseAgreementText.Inlines.Add(new Run { Text = LocalizationCatalog.LicenseAgreementTrailing });
                    // IsRestricted picks the wording, while RequiresAttention alone decides
                    // whether the warning opens at all.
                    licenseWarning.Title = currentLicense.IsRestricted
                        ? LocalizationCatalog.LicenseWarningRestrictedTitle
                        : LocalizationCatalog.LicenseWarningAttentionTitle;
                    licenseWarning.Message = currentLicense.IsRestricted
                        ? LocalizationCatalog.LicenseWarningRestrictedMessage
                        : LocalizationCatalog.LicenseWarningAttentionMessage;
                    licenseWarning.IsOpen = currentLicense.RequiresAttention;
                    // Consent is reset for each newly loaded release, so a tick given for one
                    // release never carries over to another.
                    licenseConsent.IsChecked = false;
                    updateLicenseConsent();
                }
                refreshActions();
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // Only cancellation of this lookup's own token is swallowed above; every other
                // failure lands here. From this point on, the status line stays visible for the
                // rest of the dialog.
                showMetadataStatus = true;
                disableDownloadButton();
                metadataError.Message = ex.Message;
                metadataError.IsOpen = true;
                metadataStatus.Text = LocalizationCatalog.VersionUnavailable;
                metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // Runs when the distribution changes. It cancels anything in flight, empties the major
        // list, loads the LTS majors, and then looks up the release for the first one.
        async Task RefreshMetadataCoreAsync()
        {
            if (!vendor.HasSelection)
            {
                return;
            }
            KeyValuePair<JavaDistribution, string> currentVendor = vendor.SelectedItem;
            // The old source is cancelled before it is disposed, so pending awaits on its token
            // still observe the cancellation.
            metadataCancellation.Cancel();
            metadataCancellation.Dispose();
            metadataCancellation = new CancellationTokenSource();
            CancellationToken cancellationToken = metadataCancellation.Token;
            selectedRelease = null;
            // Distribution changed — version and variant inapplicable.
            major.IsEnabled = false;
            major.SetItems(Array.Empty<int>(), 0);
            showMetadataProgress(LocalizationCatalog.MetadataLoadingMajors);
            metadataError.IsOpen = false;
            refreshActions();
            variant.Visibility = currentVendor.Key == JavaDistribution.JetBrainsRuntime ? Visibility.Visible : Visibility.Collapsed;
            try
            {
                IReadOnlyList<int> ltsMajors = await _releaseService.GetLtsMajorsAsync(currentVendor.Key, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // Setting items at index 0 selects the first major without raising the major
                // selection handler, so the explicit lookup below is the only one.
                major.SetItems(ltsMajors, 0);
                // For example, an empty list leaves major disabled, no release, and the
                // version-unavailable error open.
                major.IsEnabled = ltsMajors.Count > 0;
                if (ltsMajors.Count == 0)
                {
                    disableDownloadButton();
                    metadataStatus.Text = LocalizationCatalog.MetadataUnavailable;
                    metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
                    metadataError.Message = LocalizationCatalog.VersionUnavailable;
                    metadataError.IsOpen = true;
                }
                else
                {
                    metadataStatus.Visibility = Visibility.Collapsed;
                    // The same token is passed on, so a later distribution or major change also
                    // cancels this nested lookup.
                    await updateSelectedRelease(cancellationToken);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                showMetadataStatus = true;
                disableDownloadButton();
                metadataStatus.Text = LocalizationCatalog.MetadataRefreshFailed;
                metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
                metadataError.Message = ex.Message;
                metadataError.IsOpen = true;
            }
        }

        // Any earlier metadata lookup is cancelled before a new one starts, so a slow response
        // for a previously selected major cannot overwrite the release for the current one.
        async void MajorSelectionChanged()
        {
            // An empty major list (no LTS majors for the vendor) leaves nothing to look up.
            if (!major.HasSelection)
            {
                return;
            }
            // Cancelling here also stops a distribution refresh that is still awaiting its nested
            // release lookup, because that refresh holds a token from the source being replaced.
            metadataCancellation.Cancel();
            metadataCancellation.Dispose();
            metadataCancellation = new CancellationTokenSource();
            await updateSelectedRelease(metadataCancellation.Token);
        }

        // Follows the same cancel-and-replace sequence as the major handler, reusing the major
        // already selected.
        async void VariantSelectionChanged()
        {
            // The variant only matters for the JetBrains Runtime, where the picker is visible.
            if (variant.Visibility != Visibility.Visible || !major.HasSelection)
            {
                return;
            }
            metadataCancellation.Cancel();
            metadataCancellation.Dispose();
            metadataCancellation = new CancellationTokenSource();
            await updateSelectedRelease(metadataCancellation.Token);
        }

        // Also called once before the dialog shows; if no distribution is selected by then, the
        // refresh returns at once.
        async void VendorSelectionChanged()
        {
            await RefreshMetadataCoreAsync();
        }

        // Re-checks the release and the consent, because either may have changed since Install was
        // enabled. Setting Cancel keeps the dialog open.
        void DownloadButton_Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral keeps the dialog open while the handler runs; it is completed in
            // the finally block on every path.
            ContentDialogButtonClickDeferral deferral = args.GetDeferral();
            try
            {
                if (selectedRelease is null || licenseConsent.IsChecked != true)
                {
                    ShowMessage(Strings.AddDialog_NoEffectiveConsent, InfoBarSeverity.Warning);
                    args.Cancel = true;
                    return;
                }

                // A non-null result is the path of a conflicting target; it is appended to the
                // conflict message and the dialog stays open so another choice can be made.
                string? conflictingTarget = GetConflictingInstallTarget(selectedRelease, _config.ActiveRootPath!, null);
                if (conflictingTarget != null)
                {
                    metadataError.Message = LocalizationCatalog.InstallTargetConflict + conflictingTarget;
                    metadataError.IsOpen = true;
                    args.Cancel = true;
                    return;
                }

                // On success Cancel is never set, so the dialog closes once the download is
                // queued, the list is re-filtered, and the page returns to its normal state.
                _operationManager.EnqueueDownload(selectedRelease, _config.ActiveRootPath!);
                ApplyFilterAndSort();
                EnterNormalHomeState();
            }
            catch (Exception ex)
            {
                // Any failure while queuing keeps the dialog open and reports the message on the
                // page.
                args.Cancel = true;
                ShowMessage(ex.Message, InfoBarSeverity.Error);
            }
            finally
            {
                deferral.Complete();
            }
        }

        // Handlers are attached only after every closure they call has been defined. Ticking and
        // unticking consent both recompute whether Install is enabled.
        vendor.SelectionChanged += (_, _) => VendorSelectionChanged();
        major.SelectionChanged += (_, _) => MajorSelectionChanged();
        variant.SelectionChanged += (_, _) => VariantSelectionChanged();
        licenseConsent.Checked += (_, _) => updateLicenseConsent();
        licenseConsent.Unchecked += (_, _) => updateLicenseConsent();
        dialog.PrimaryButtonClick += DownloadButton_Click;

        // Not awaited, since the handler is async void, so the dialog appears while the first
        // lookup is still running.
        VendorSelectionChanged();
        await dialog.ShowAsync();
        // Runs however the dialog closed, stopping any lookup still running and releasing the last
        // source.
        metadataCancellation.Cancel();
        metadataCancellation.Dispose();
    }


    /// <summary>
    /// Installations that are not direct children of the configured root get the protected-root
    /// dialog instead of a delete dialog.
    /// </summary>
    private async void DeleteInstallation_Click(object sender, RoutedEventArgs e)
    {
        if (!TryGetInstallation(sender, out JavaInstallation installation))
        {
            return;
        }

        if (!IsDirectChildOfConfiguredRoot(installation))
        {
            await ShowProtectedRootDialogAsync(installation.HomePath);
            return;
        }

        JavaDeletionDialogContent content = new(installation.HomePath);
        // Close is the default button, so pressing Enter cancels; Delete stays disabled until an
        // analysis exists.
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Style = Application.Current.Resources["DangerContentDialogStyle"] as Style,
            Title = $"{Strings.RemoveDialog_Title_Prefix} {installation.DisplayName}{Strings.RemoveDialog_Title_Suffix}",
            Content = content,
            PrimaryButtonText = Strings.RemoveDialog_Delete,
            CloseButtonText = Strings.General_Cancel,
            DefaultButton = ContentDialogButton.Close,
            IsPrimaryButtonEnabled = false
        };
        AutomationProperties.SetAutomationId(dialog, "RemoveDialog");

        using CancellationTokenSource scanCancellation = new();

        // analysis stays null until a scan succeeds. scanVersion goes up by one for each scan, so
        // results from an older scan can be recognised and dropped.
        JavaDeletionAnalysis? analysis = default;
        bool scanFailed = false;
        int scanVersion = 0;

        void RefreshSelectionState()
        {
            // Delete is enabled once the analysis has finished, whichever references are selected
            // for cleanup; without an analysis it stays disabled.
            dialog.IsPrimaryButtonEnabled = analysis is not null;
        }

        // Each call clears the previous analysis and takes a new version number. For example, the
        // first scan is version 1 and a retry makes it 2; if scan 1 finishes afterwards, 1 does
        // not equal 2, so its result or error is ignored.
        async Task ScanCoreAsync()
        {
            scanFailed = false;
            int currentScanVersion = ++scanVersion;
            dialog.IsPrimaryButtonEnabled = false;
            analysis = default;
            content.ShowScanning();
            JavaDeletionAnalysis scanned;
            try
            {
                scanned = await _deletionService.AnalyzeAsync(installation.HomePath, scanCancellation.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation comes from the dialog closing, so nothing in the dialog is updated.
                return;
            }
            catch (Exception ex)
            {
                if (currentScanVersion != scanVersion)
                {
                    return;
                }

                // analysis remains null after a failed scan, so Delete stays disabled until a
                // retried scan succeeds.
                scanFailed = true;
                content.ShowScanError($"{Strings.RemoveDialog_ScanError} {ex.Message}");
                dialog.IsPrimaryButtonEnabled = false;
                return;
            }

            if (currentScanVersion != scanVersion)
            {
                return;
            }

            analysis = scanned;
            content.ShowReferences(analysis.EnvironmentReferences);
            RefreshSelectionState();
        }

        content.SelectionChanged += (_, _) => RefreshSelectionState();
        // A retry runs without being awaited; the version check in ScanCoreAsync keeps overlapping
        // scans apart.
        content.RetryRequested += (_, _) => _ = ScanCoreAsync();
        dialog.Closed += (_, _) => scanCancellation.Cancel();

        // The dialog is shown before the scan starts and awaited only afterwards, so the scanning
        // state is visible while the analysis runs.
        IAsyncOperation<ContentDialogResult> showOperation = dialog.ShowAsync();
        await ScanCoreAsync();
        ContentDialogResult result = await showOperation;
        if (result != ContentDialogResult.Primary)
        {
            return;
        }

        EnvironmentReference[] selected = content.SelectedReferences.ToArray();
        // Skipped references are those found minus those selected, never below zero. For example,
        // three found and one selected gives two, which uses the plural wording.
        int skippedCount = Math.Max(0, (analysis?.EnvironmentReferences.Count ?? 0) - selected.Length);

        try
        {
            // The status text depends on whether any references are being cleaned up along with
            // the installation.
            await AwaitWithDelayedStatusAsync(
                selected.Length > 0 ? Strings.RemoveDialog_DeletingWithReferences : Strings.RemoveDialog_Deleting,
                _deletionService.DeleteAsync(installation, selected));

            // The deleted path is removed from both the managed and the ignored lists using
            // PathsEqual, and only then is the config saved and the list reloaded.
            _config.ManagedInstallations.RemoveAll(item => PathsEqual(item, installation.HomePath));
            _config.IgnoredInstallations.RemoveAll(item => PathsEqual(item, installation.HomePath));
            await _configService.SaveAsync(AppConfigFiles.JavaManager, _config);
            await RefreshAsync(showLoadingState: true);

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
                // A deletion with nothing skipped closes any message left on the page.
                PageInfoBar.IsOpen = false;
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled deletion is reported as information rather than as an error.
            ShowMessage(Strings.RemoveDialog_OperationCancelled, InfoBarSeverity.Informational);
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message, InfoBarSeverity.Error);
        }
    }


    /// <summary>
    /// Highlights the card for about 1400 milliseconds; the finally block clears the highlight on
    /// every path out of the wait.
    /// </summary>
    private static async Task HighlightCreatedRowAsync(JavaInstallationCard card)
    {
        card.SetHighlighted(true);
        try
        {
            await Task.Delay(1400);
        }
        finally
        {
            card.SetHighlighted(false);
        }
    }
}
