/*
 * Builds the About panel: version text, external links, feedback, the app's license and
 * third-party acknowledgements. The constructor reads AppMetadata and disables any link whose URL
 * does not parse as absolute, giving it an explanatory tooltip and help text instead. The legal
 * buttons share one click handler that picks a dialog by the button's Tag. The third-party dialog
 * opens at once with loading content, and a background loader then replaces that content in place.
 * Closing the dialog cancels a shared token, which stops the loader.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Linq;
using System.Threading;
using Windows.System;
using System.IO;
using BrivoTor.Models;
using BrivoTor.Services;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace BrivoTor.Controls;

public sealed partial class AboutPanel : UserControl
{
    /// <summary>
    /// Resolved against the application's base directory by GetThirdPartyLicensesPath, so the JSON
    /// file must ship next to the app binaries.
    /// </summary>
    private const string ThirdPartyLicensesFileName = "THIRD-PARTY-LICENSES.json";
    /// <summary>
    /// Null when the release notes URL is not an absolute URI, because a failed TryCreate writes
    /// null here; the click handler relies on that.
    /// </summary>
    private Uri? _releaseNotesUri;

    public AboutPanel()
    {
        InitializeComponent();

        // For example, Version "1.2" and Build "45" display as "1.2 (45)".
        VersionBuildText.Text = AppMetadata.Version + " (" + AppMetadata.Build + ")";
        ConfigureExternalResource(WebsiteLink, AppMetadata.WebsiteUrl, "This build does not include a project website URL.");
        ConfigureExternalResource(PrivacyPolicyLink, AppMetadata.PrivacyPolicyUrl, "This build does not include a privacy policy URL.");
        ConfigureReleaseNotes();
    }

    /// <summary>
    /// The Tag is compared exactly against two strings; any other Tag, or a sender that is not a
    /// FrameworkElement, does nothing.
    /// </summary>
    private async void LegalAction_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is string action)
        {
            if (action == "SoftwareLicense")
            {
                await ShowSoftwareLicenseAsync();
            }
            else if (action == "ThirdPartyAcknowledgements")
            {
                await ShowThirdPartyAcknowledgementsAsync();
            }
        }
    }

    /// <summary>
    /// Shared by the website and privacy policy links. Empty or relative URLs fail TryCreate, so
    /// the button is disabled and has no NavigateUri, and the tooltip shows the reason instead of
    /// an address.
    /// </summary>
    private static void ConfigureExternalResource(HyperlinkButton button, string url, string unavailableMessage)
    {
        var available = Uri.TryCreate(url, UriKind.Absolute, out var uri);
        button.IsEnabled = available;
        button.NavigateUri = available ? uri : null;
        AutomationProperties.SetHelpText(button, available ? "Opens in your default browser." : unavailableMessage);
        // The null-forgiving operator holds because uri is only read when TryCreate succeeded.
        ToolTipService.SetToolTip(button, available ? uri!.ToString() : unavailableMessage);
    }

    private void ConfigureReleaseNotes()
    {
        // Writes the parsed URI straight into the field, so enabling the button and launching it
        // use the same value.
        var available = Uri.TryCreate(AppMetadata.ReleaseNotesUrl, UriKind.Absolute, out _releaseNotesUri);
        ReleaseNotesButton.IsEnabled = available;
        AutomationProperties.SetHelpText(ReleaseNotesButton, available ? "Opens in your default browser." : "This build does not include a release notes URL.");
        ToolTipService.SetToolTip(ReleaseNotesButton, available ? _releaseNotesUri!.ToString() : "This build does not include a release notes URL.");
    }

    private async void ReleaseNotesButton_Click(object sender, RoutedEventArgs e)
    {
        if (_releaseNotesUri is not null)
        {
            await Launcher.LaunchUriAsync(_releaseNotesUri);
        }
    }

    private async void SendFeedbackButton_Click(object sender, RoutedEventArgs e)
    {
        // The version is escaped as one query value. "1.2" becomes
        // "BrivoTor%2F1.2-win-x64-native". ApiEndpoint is expected to end with "/", because
        // "feedback" is appended directly. A result that is not absolute makes the Uri constructor
        // throw.
        var feedbackUri = new Uri(AppMetadata.ApiEndpoint + "feedback?source=app&version=" +
            Uri.EscapeDataString("BrivoTor/" + AppMetadata.Version + "-win-x64-native"));
        // Asks the system whether any handler can launch the URI. If none can, the primary button
        // is disabled and copying becomes the default action.
        var feedbackAvailable = await Launcher.QueryUriSupportAsync(feedbackUri, LaunchQuerySupportType.Uri)
            == LaunchQuerySupportStatus.Available;

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
            Title = "Send feedback",
            PrimaryButtonText = "Open support site",
            SecondaryButtonText = "Copy feedback endpoint",
            CloseButtonText = "Cancel",
            DefaultButton = feedbackAvailable ? ContentDialogButton.Primary : ContentDialogButton.Secondary,
            IsPrimaryButtonEnabled = feedbackAvailable,
            Content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock
                    {
                        Text = "Feedback is submitted through the support-managed API. This build does not submit app or device details unless a future feedback form asks you to enter them explicitly.",
                        TextWrapping = TextWrapping.Wrap
                    },
                    new TextBlock
                    {
                        Text = AppMetadata.ApiEndpoint + "feedback",
                        IsTextSelectionEnabled = true
                    }
                }
            }
        };

        var result = await dialog.ShowAsync();
        // Cancel, or dismissing the dialog, returns None, which leaves both branches untouched.
        if (result == ContentDialogResult.Primary)
        {
            await Launcher.LaunchUriAsync(feedbackUri);
        }
        else if (result == ContentDialogResult.Secondary)
        {
            // The copied text is the bare endpoint without the query string, matching the
            // selectable text shown in the dialog.
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(AppMetadata.ApiEndpoint + "feedback");
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }
    }

    private async Task ShowSoftwareLicenseAsync()
    {
        var bundle = await ReadSoftwareLicenseAsync();
        // The license version is appended to the title only when the bundle loaded.
        var title = bundle is null ? "Software license" : "Software license " + bundle.Descriptor.LicenseVersion;
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
            Title = title,
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close,
            Content = CreateTextDialogContent(bundle?.Text ?? "The bundled JavaMaster Pro license file could not be loaded.")
        };

        await dialog.ShowAsync();
    }

    /// <summary>
    /// Any failure, from resolving the service or from loading, becomes null. The dialog then shows
    /// fallback text instead of the exception reaching the async void click handler.
    /// </summary>
    private static async Task<LicenseBundle?> ReadSoftwareLicenseAsync()
    {
        try
        {
            // GetRequiredService throws if the service is not registered; the catch below turns
            // that into null.
            var service = ((App)Application.Current).Services.GetRequiredService<ILicenseBundleService>();
            return await service.LoadAsync();
        }
        catch
        {
            return null;
        }
    }

    private async Task ShowThirdPartyAcknowledgementsAsync()
    {
        using var cancellation = new CancellationTokenSource();
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
            Title = "Third-party acknowledgements",
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close,
            Content = CreateLoadingContent("Loading runtime license records.")
        };
        // Cancelling on close stops the loader from writing Content into a dialog that is no
        // longer shown.
        dialog.Closed += (_, _) => cancellation.Cancel();
        // Not awaited, so the dialog appears immediately. The loader catches its own exceptions,
        // so the discarded task does not fault.
        _ = LoadThirdPartyAcknowledgementsAsync(dialog, cancellation.Token);
        await dialog.ShowAsync();
    }

    private async Task LoadThirdPartyAcknowledgementsAsync(ContentDialog dialog, CancellationToken cancellationToken)
    {
        try
        {
            var readTask = ReadThirdPartyLicensesAsync(cancellationToken);
            var delayTask = Task.Delay(TimeSpan.FromSeconds(1.2), cancellationToken);
            // Races the read against a 1.2 second delay. A read that finishes first keeps the
            // first loading message until the result replaces it; a slower read swaps in the
            // second message.
            var completed = await Task.WhenAny(readTask, delayTask);
            // If the token was cancelled, the cancelled delay also completes WhenAny. The check
            // below then throws, and that exit is swallowed silently.
            if (completed == delayTask && !readTask.IsCompleted)
            {
                cancellationToken.ThrowIfCancellationRequested();
                dialog.Content = CreateLoadingContent("Reading the bundled license records.");
            }

            // Awaiting rethrows read failures, such as a missing file or malformed JSON, into the
            // general catch.
            var entries = await readTask;
            // Checked again because the dialog may have closed while the read was still running.
            cancellationToken.ThrowIfCancellationRequested();
            // An empty result shows the same error as a failed read. That covers a JSON null, an
            // empty array, or entries that all lack a PackageId.
            dialog.Content = entries.Length == 0
                ? CreateErrorContent("The bundled runtime license records could not be loaded.")
                : new ThirdPartyAcknowledgementsDialogContent(entries);
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            // Cancellation, caught above, ends quietly because the dialog is already closed; every
            // other exception shows this error.
            dialog.Content = CreateErrorContent("The bundled runtime license records could not be loaded.");
        }
    }

    private static async Task<ThirdPartyLicenseEntry[]> ReadThirdPartyLicensesAsync(CancellationToken cancellationToken)
    {
        // File.OpenRead throws when the file is absent; the caller turns that into error content.
        await using var stream = File.OpenRead(GetThirdPartyLicensesPath());
        // Uses the source-generated metadata in ThirdPartyLicenseJsonContext and passes the token,
        // so closing the dialog can abort parsing.
        var entries = await JsonSerializer.DeserializeAsync(
            stream,
            ThirdPartyLicenseJsonContext.Default.ThirdPartyLicenseEntryArray,
            cancellationToken);
        // Drops entries whose PackageId is null, empty or whitespace. For example, three records,
        // one with PackageId " ", yield two; a null document yields an empty array.
        return entries?.Where(entry => !string.IsNullOrWhiteSpace(entry.PackageId)).ToArray() ?? [];
    }

    private static string GetThirdPartyLicensesPath()
    {
        return Path.Combine(AppContext.BaseDirectory, ThirdPartyLicensesFileName);
    }

    /// <summary>
    /// Used both for the initial message and for the message shown once the read exceeds the delay.
    /// </summary>
    private static FrameworkElement CreateLoadingContent(string message)
    {
        var panel = new StackPanel
        {
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        panel.Children.Add(new ProgressRing
        {
            IsActive = true,
            Width = 32,
            Height = 32,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        panel.Children.Add(new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        return panel;
    }

    /// <summary>
    /// The title is fixed, so an empty file and a failed read look the same to the user.
    /// </summary>
    private static FrameworkElement CreateErrorContent(string message)
    {
        return new InfoBar
        {
            IsOpen = true,
            Severity = InfoBarSeverity.Error,
            Title = "Third-party acknowledgements unavailable",
            Message = message
        };
    }

    /// <summary>
    /// MaxWidth is set on both the viewer and the text so long lines wrap at 520 instead of
    /// scrolling sideways. Text taller than 560 scrolls vertically and stays selectable for
    /// copying.
    /// </summary>
    private static FrameworkElement CreateTextDialogContent(string text)
    {
        return new ScrollViewer
        {
            MaxWidth = 520,
            MaxHeight = 560,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new TextBlock
            {
                MaxWidth = 520,
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true
            }
        };
    }
}
