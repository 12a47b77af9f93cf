using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoTor.Controls;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Windows.Storage;

namespace BrivoTor.Pages
{
    public sealed partial class HomePage : Page
    {
        private sealed partial class DownloadPickerState
        {
            /// <summary>
            /// Any earlier metadata lookup is cancelled before a new one starts, so a slow response
            /// for a previously selected major cannot overwrite the release for the current one;
            /// the fresh token is what later UI writes are checked against.
            /// </summary>
            internal async void MajorSelectionChanged()
            {
                // An empty major list (no LTS majors for the vendor) leaves nothing to look up, so
                // the previous release state stays cleared rather than being refetched.
                if (!major.HasSelection)
                {
                    return;
                }
                metadataCancellation.Cancel();
                metadataCancellation.Dispose();
                metadataCancellation = new CancellationTokenSource();
                await updateSelectedRelease(metadataCancellation.Token);
            }

            internal async void VariantSelectionChanged()
            {
                // The variant only matters for the JetBrains Runtime, where the picker is visible;
                // while it is collapsed, selection changes come from repopulating and must not
                // start a lookup.
                if (variant.Visibility != Visibility.Visible || !major.HasSelection)
                {
                    return;
                }
                metadataCancellation.Cancel();
                metadataCancellation.Dispose();
                metadataCancellation = new CancellationTokenSource();
                await updateSelectedRelease(metadataCancellation.Token);
            }

            internal async void DownloadButton_Click(object? sender, ContentDialogButtonClickEventArgs args)
            {
                // The deferral keeps the dialog open while the handler runs; it is completed in
                // the finally block on every path, including failures, or the dialog would never
                // close or accept further clicks.
                ContentDialogButtonClickDeferral deferral = args.GetDeferral();
                try
                {
                    // The conflict check runs before enqueueing so an install that clashes with an
                    // existing target in the active root is refused, and cancelling the button
                    // click keeps the dialog open with the reason shown.
                    string? conflictMessage = page.GetInstallTargetConflictMessage(selectedRelease!, page._config.ActiveRootPath, null);
                    if (conflictMessage != null)
                    {
                        metadataError.Message = LocalizationCatalog.InstallTargetConflict + conflictMessage;
                        metadataError.IsOpen = true;
                        args.Cancel = true;
                        return;
                    }

                    // After a successful enqueue the list is refiltered so the pending download
                    // appears, and the page returns to its normal state, closing the picker.
                    page._operationManager.EnqueueDownload(selectedRelease!, page._config.ActiveRootPath);
                    page.ApplyFilterAndSort();
                    page.EnterNormalHomeState();
                }
                catch (Exception e)
                {
                    // Any failure keeps the dialog open so the user can retry or change the
                    // selection instead of losing it.
                    args.Cancel = true;
                    page.ShowMessage(e.Message, InfoBarSeverity.Error);
                }
                finally
                {
                    deferral.Complete();
                }
            }

            internal async void VendorSelectionChanged()
            {
                await RefreshMetadataCoreAsync();
            }

            private async Task RefreshMetadataCoreAsync()
            {
                if (!vendor.HasSelection)
                {
                    return;
                }
                // The vendor is captured before the await so later code uses the vendor this
                // refresh was started for, even if the selection moves on meanwhile.
                KeyValuePair<JavaDistribution, string> currentVendor = vendor.SelectedItem;
                metadataCancellation.Cancel();
                metadataCancellation.Dispose();
                metadataCancellation = new CancellationTokenSource();
                CancellationToken cancellationToken = metadataCancellation.Token;
                // Clearing the release and emptying the major list up front keeps the download
                // action disabled until metadata for the new vendor has arrived.
                selectedRelease = null;
                // Distribution changed — version and variant inapplicable.
                major.IsEnabled = false;
                major.SetItems(Array.Empty<int>(), 0);
                showMetadataProgress(LocalizationCatalog.MetadataLoadingMajors);
                metadataError.IsOpen = false;
                refreshActions();
                // The variant picker is shown only for the JetBrains Runtime; for every other
                // vendor it is collapsed and ignored by the variant handler.
                variant.Visibility = currentVendor.Key == JavaDistribution.JetBrainsRuntime ? Visibility.Visible : Visibility.Collapsed;
                try
                {
                    IReadOnlyList<int> releases = await page._releaseService.GetLtsMajorsAsync(currentVendor.Key, cancellationToken);
                    // A lookup that finished after a newer one began is dropped here, so stale
                    // majors never replace the current vendor's list.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Setting items at index 0 selects the first major, which may raise the major
                    // selection handler; that handler cancels this token, so the explicit lookup
                    // below and the handler's own do not both update the UI.
                    major.SetItems(releases, 0);
                    major.IsEnabled = releases.Count > 0;
                    // An empty list means the vendor offers no LTS majors; the picker is disabled
                    // and both the status text and the error bar explain why.
                    if (releases.Count == 0)
                    {
                        disableDownloadButton();
                        metadataStatus.Text = LocalizationCatalog.MetadataUnavailable;
                        // The status line only appears when showMetadataStatus allows it, while
                        // the error bar opens regardless.
                        metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
                        metadataError.Message = LocalizationCatalog.VersionUnavailable;
                        metadataError.IsOpen = true;
                    }
                    else
                    {
                        metadataStatus.Visibility = Visibility.Collapsed;
                        await updateSelectedRelease(cancellationToken);
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                }
                catch (Exception e)
                {
                    disableDownloadButton();
                    metadataStatus.Text = LocalizationCatalog.MetadataRefreshFailed;
                    metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
                    metadataError.Message = e.Message;
                    metadataError.IsOpen = true;
                }
            }

            private async Task updateSelectedRelease(CancellationToken cancellationToken)
            {
                // The release is cleared and actions refreshed before any await, so the download
                // button cannot act on the previous selection while the new one loads.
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
                    JavaRelease? release = await page._releaseService.GetLatestAsync(currentDistribution.Key, currentMajor, variant.SelectedItem, cancellationToken);
                    // Results arriving after the selection changed are discarded before they touch
                    // selectedRelease.
                    cancellationToken.ThrowIfCancellationRequested();
                    selectedRelease = release;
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
                        // A licence carried by the release wins; otherwise it is looked up from
                        // the catalogue by distribution and version.
                        JavaLicense currentLicense = release.License ?? JavaLicenseCatalog.Get(release.Distribution, release.Version);
                        licenseSummary.Text = currentLicense.Summary;
                        // The agreement text is rebuilt from scratch each time, so the links of
                        // earlier releases do not accumulate.
                        licenseAgreementText.Inlines.Clear();
                        licenseAgreementText.Inlines.Add(new Run { Text = LocalizationCatalog.LicenseAgreementLeading });
                        Hyperlink licenseLink = new() { NavigateUri = currentLicense.Uri };
                        AutomationProperties.SetAutomationId(licenseLink, LocalizationCatalog.AutomationLicenseAgreementHyperlink);
                        licenseLink.Inlines.Add(new Run { Text = currentLicense.Name });
                        licenseAgreementText.Inlines.Add(licenseLink);
                        licenseAgreementText.Inlines.Add(new Run { Text = LocalizationCatalog.LicenseAgreementTrailing });
                        licenseWarning.Title = currentLicense.IsRestricted
                            ? LocalizationCatalog.LicenseWarningRestrictedTitle
                            : LocalizationCatalog.LicenseWarningAttentionTitle;
                        licenseWarning.Message = currentLicense.IsRestricted
                            ? LocalizationCatalog.LicenseWarningRestrictedMessage
                            : LocalizationCatalog.LicenseWarningAttentionMessage;
                        // Restricted licences get the stronger title and message, but the warning
                        // bar only opens when the licence requires attention.
                        licenseWarning.IsOpen = currentLicense.RequiresAttention;
                        // Consent is reset for every newly selected release, so acceptance of one
                        // licence never carries over to another.
                        licenseConsent.IsChecked = false;
                        updateLicenseConsent();
                    }
                    refreshActions();
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                }
                catch (Exception e)
                {
                    disableDownloadButton();
                    metadataError.Message = e.Message;
                    metadataError.IsOpen = true;
                    metadataStatus.Text = LocalizationCatalog.VersionUnavailable;
                    metadataStatus.Visibility = showMetadataStatus ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private sealed class InstallationRootFilter
        {
            public string rootPath;

            internal bool Matches(InstallationRoot root)
            {
                return string.Equals(root.Path, rootPath, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class LatestReleaseApplier
        {
            public Dictionary<string, JavaRelease> releases;

            internal JavaInstallation Apply(JavaInstallation item)
            {
                if (!releases.TryGetValue(item.Id, out JavaRelease? release))
                {
                    return item;
                }
                return item with { LatestRelease = release };
            }
        }

        private sealed class UpdateCheckProgressReporter
        {
            public CancellationToken cancellationToken;
            public HomePage page;

            internal void Report(JavaUpdateLookupProgress value)
            {
                // Progress from a check that has been cancelled or superseded is ignored; only the
                // check whose token matches the page's current source may update the progress
                // display.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                CancellationTokenSource? current = page._updateCheckCancellation;
                if (current != null && current.Token == cancellationToken)
                {
                    page.UpdateUpdateCheckProgress(value);
                }
            }
        }

        private sealed class ActiveRootRefresh
        {
            public string activeRootPath;
            public Dictionary<string, JavaRelease> refreshedReleases;

            internal bool IsInActiveRoot(JavaInstallation item)
            {
                // A blank active root matches every installation, so nothing is filtered out until
                // a root is chosen.
                return string.IsNullOrWhiteSpace(activeRootPath) || string.Equals(item.RootPath, activeRootPath, StringComparison.OrdinalIgnoreCase);
            }

            internal JavaInstallation ApplyRelease(JavaInstallation installation)
            {
                if (!refreshedReleases.TryGetValue(installation.Id, out JavaRelease? release))
                {
                    return installation;
                }
                return installation with { LatestRelease = release };
            }
        }

        private sealed class UpdateCheckStatusFade
        {
            public int transitionVersion;
            public HomePage page;

            internal void Restore()
            {
                // The opacity is restored only when no newer status transition has started since
                // this fade began; otherwise the newer transition controls the panel.
                if (transitionVersion == page._updateCheckStatusTransitionVersion)
                {
                    page.UpdateCheckStatusPanel.Opacity = 1d;
                }
            }
        }

        private sealed class InstallationReplacement
        {
            public JavaInstallation updated;

            internal JavaInstallation Replace(JavaInstallation item)
            {
                return item.Id == updated.Id ? updated : item;
            }
        }

        private sealed class ToolTipPointerTracker
        {
            public bool isPointerOver;
            public ToolTip toolTip;
            public FrameworkElement target;

            internal void OnPointerEntered(object sender, PointerRoutedEventArgs e)
            {
                isPointerOver = true;
                toolTip.IsOpen = true;
            }

            internal void OnPointerExited(object sender, PointerRoutedEventArgs e)
            {
                isPointerOver = false;
                toolTip.IsOpen = false;
            }

            internal void HideToolTip(object sender, RoutedEventArgs e)
            {
                isPointerOver = false;
                toolTip.IsOpen = false;
            }

            internal void ReopenToolTip(object sender, RoutedEventArgs e)
            {
                // Reopening only makes sense while the pointer is still over a target that is in
                // the visual tree.
                if (!isPointerOver || target.XamlRoot == null)
                {
                    return;
                }
                // The reopen is deferred to the dispatcher and the conditions rechecked there,
                // because the pointer may have left or the element may have been unloaded in
                // between.
                target.DispatcherQueue.TryEnqueue(() =>
                {
                    if (isPointerOver && target.XamlRoot != null)
                    {
                        toolTip.IsOpen = true;
                    }
                });
            }
        }

        private sealed class FolderRootFilter
        {
            public StorageFolder folder;

            internal bool Matches(InstallationRoot root)
            {
                return string.Equals(root.Path, folder.Path, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class ActiveRootCardBuilder
        {
            public HomePage page;
            public Dictionary<string, JavaOperation> updates;

            internal bool IsInActiveRoot(JavaInstallation item)
            {
                return string.Equals(item.RootPath, page._config.ActiveRootPath, StringComparison.OrdinalIgnoreCase);
            }

            internal bool IsOperationInActiveRoot(JavaOperation operation)
            {
                return string.Equals(operation.RootPath, page._config.ActiveRootPath, StringComparison.OrdinalIgnoreCase);
            }

            internal JavaInstallationCard CreateCard(JavaInstallation item)
            {
                return new JavaInstallationCard(item, updates.GetValueOrDefault(item.Id));
            }
        }

        private sealed class HomePathFilter
        {
            public string path;

            internal bool Matches(JavaInstallationCard item)
            {
                return string.Equals(item.HomePath, path, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class CardIdFilter
        {
            public JavaInstallationCard desiredItem;

            internal bool Matches(JavaInstallationCard item)
            {
                return item.Id == desiredItem.Id;
            }
        }

        private sealed class ElementFadeRestore
        {
            public int transitionVersion;
            public HomePage page;
            public FrameworkElement element;

            internal void Restore()
            {
                // As with the status fade, a stale restore is skipped when a newer state
                // transition has begun.
                if (transitionVersion == page._stateTransitionVersion)
                {
                    element.Opacity = 1d;
                }
            }
        }

        private sealed class PathCleanupRefresh
        {
            public MenuFlyoutSelection<JavaEnvironmentRow> picker;
            public HomePage page;
            public ScopeControls scope;
            public PathCleanupControls cleanup;

            internal void Refresh()
            {
                // With no row selected there is no Java home to clean up against, so no refresh
                // happens.
                string? javaHomePath = picker.SelectedItem?.JavaHomePath;
                if (javaHomePath != null)
                {
                    page.RefreshPathCleanupCandidates(scope.SelectedScope, javaHomePath, cleanup);
                }
            }

            internal void OnSelectionChanged(object? sender, EventArgs e)
            {
                Refresh();
            }

            internal void OnScopeChecked(object sender, RoutedEventArgs e)
            {
                Refresh();
            }

            internal void OnScopeUnchecked(object sender, RoutedEventArgs e)
            {
                Refresh();
            }
        }

        private sealed class InstallationReveal
        {
            public HomePage page;
            public string homePath;

            internal async void Reveal()
            {
                // If the installation is not in the visible list it lives under another root; that
                // root (the parent of the home folder) becomes the active one and is saved before
                // the list is rebuilt, so the card can be found below.
                if (!page._items.Any(item => string.Equals(item.HomePath, homePath, StringComparison.OrdinalIgnoreCase)))
                {
                    page._config.ActiveRootPath = Directory.GetParent(homePath)?.FullName;
                    await page._configService.SaveAsync<JavaManagerConfig>(ConfigFileName, page._config, default);
                    page.BuildLocationMenu();
                    page.ApplyFilterAndSort();
                }
                // The card is looked up again because switching roots rebuilt the list; if it
                // still is not there, nothing is scrolled.
                JavaInstallationCard? card = page._items.FirstOrDefault(item => string.Equals(item.HomePath, homePath, StringComparison.OrdinalIgnoreCase));
                if (card != null)
                {
                    page.InstallationList.ScrollIntoView(card, ScrollIntoViewAlignment.Leading);
                }
            }
        }
    }
}
