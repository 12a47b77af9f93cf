/*
 * Builds the body of a dialog that confirms removing a Java home path and lists the environment
 * variables that point to it. The caller moves it between states by calling ShowScanning,
 * ShowReferences or ShowScanError; each of these clears the checkbox list and the result panel
 * before rebuilding them. SelectedReferences reads back whichever reference checkboxes are ticked.
 * SelectionChanged fires after each result is shown and on every checkbox toggle, and
 * RetryRequested fires from the error state's retry button. The status text is also a polite live
 * region, so screen readers hear each state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace BrivoTor.Controls
{
    public sealed class JavaDeletionDialogContent : StackPanel
    {
        private readonly StackPanel _scanPanel;
        private readonly StackPanel _resultPanel;
        private readonly ProgressRing _progressRing;
        private readonly TextBlock _statusText;
        /// <summary>
        /// Holds one checkbox per reference, in list order, with the EnvironmentReference stored in
        /// Tag. Every Show method clears it, so SelectedReferences never returns entries from an
        /// earlier scan.
        /// </summary>
        private readonly List<CheckBox> _referenceCheckBoxes = new();

        /// <summary>
        /// The control starts in the scanning state: the ring is active, the status text says
        /// scanning, and the result panel is collapsed and transparent.
        /// </summary>
        public JavaDeletionDialogContent(string javaHome)
        {
            Spacing = 16;
            MinWidth = 360;
            MaxWidth = 520;
            ChildrenTransitions = new TransitionCollection
            {
                new RepositionThemeTransition()
            };

            Children.Add(new TextBlock
            {
                Text = AppLocalization.Instance.Get("java.deletion.removeConfirmation"),
                TextWrapping = TextWrapping.Wrap
            });

            var pathPanel = new StackPanel { Spacing = 4 };
            pathPanel.Children.Add(new TextBlock
            {
                Text = AppLocalization.Instance.Get("controls.selectedPath"),
                Style = Application.Current.Resources[Tokens.CaptionTextStyle] as Style,
                Foreground = Application.Current.Resources[Tokens.TextSecondaryBrush] as Brush
            });

            var pathText = new TextBlock
            {
                Text = javaHome,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true
            };
            // The tooltip repeats the full path, because a long path wraps over several lines.
            ToolTipService.SetToolTip(pathText, javaHome);
            pathPanel.Children.Add(pathText);
            Children.Add(pathPanel);

            _progressRing = new ProgressRing
            {
                Width = 20,
                Height = 20,
                IsActive = true,
                VerticalAlignment = VerticalAlignment.Center
            };
            AutomationProperties.SetAutomationId(_progressRing, "delete-java-references-progress-ring");
            AutomationProperties.SetName(_progressRing, AppLocalization.Instance.Get("controls.scanningReferences"));

            _statusText = new TextBlock
            {
                Text = AppLocalization.Instance.Get("java.deletion.scanning"),
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            // A polite live setting lets screen readers read the status text without interrupting.
            // Announce raises the event that makes them read it.
            AutomationProperties.SetLiveSetting(_statusText, AutomationLiveSetting.Polite);

            _scanPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10
            };
            _scanPanel.Children.Add(_progressRing);
            _scanPanel.Children.Add(_statusText);

            // The panel starts collapsed and transparent. ShowResult makes it visible and sets
            // Opacity to 1, and the 180 ms OpacityTransition turns that change into a fade-in.
            _resultPanel = new StackPanel
            {
                Spacing = 12,
                Visibility = Visibility.Collapsed,
                Opacity = 0,
                OpacityTransition = new ScalarTransition
                {
                    Duration = TimeSpan.FromMilliseconds(180)
                }
            };

            // Both panels sit in this host so that the RepositionThemeTransition animates the
            // layout shift when the result panel appears or collapses.
            var stateHost = new StackPanel { Spacing = 8 };
            stateHost.ChildrenTransitions = new TransitionCollection
            {
                new RepositionThemeTransition()
            };
            stateHost.Children.Add(_scanPanel);
            stateHost.Children.Add(_resultPanel);
            Children.Add(stateHost);
        }

        public event EventHandler? SelectionChanged;
        public event EventHandler? RetryRequested;

        /// <summary>
        /// The list is rebuilt on every read. An unchecked or indeterminate (null) box counts as
        /// not selected. The cast relies on each Tag being set to its EnvironmentReference in
        /// ShowReferences.
        /// </summary>
        public IReadOnlyList<EnvironmentReference> SelectedReferences => _referenceCheckBoxes
            .Where(checkBox => checkBox.IsChecked.GetValueOrDefault())
            .Select(checkBox => (EnvironmentReference)checkBox.Tag)
            .ToArray();

        /// <summary>
        /// Puts the control back into the scanning state and empties the selection. It does not
        /// raise SelectionChanged.
        /// </summary>
        public void ShowScanning()
        {
            _referenceCheckBoxes.Clear();
            _resultPanel.Children.Clear();
            _resultPanel.Opacity = 0;
            _resultPanel.Visibility = Visibility.Collapsed;
            _scanPanel.Visibility = Visibility.Visible;
            _progressRing.Visibility = Visibility.Visible;
            _progressRing.IsActive = true;

            Announce(AppLocalization.Instance.Get("java.deletion.scanning"));
        }

        public void ShowReferences(IReadOnlyList<EnvironmentReference> references)
        {
            _referenceCheckBoxes.Clear();
            _resultPanel.Children.Clear();

            // With no references the result panel has no children, so ShowResult keeps it
            // collapsed and only the status text shows the no-references message.
            if (references.Count == 0)
            {
                ShowResult(AppLocalization.Instance.Get("controls.deletionHasNoReferences"));
                return;
            }

            var referenceList = new StackPanel { Spacing = 4 };
            for (var index = 0; index < references.Count; index++)
            {
                var reference = references[index];
                var content = new StackPanel { Spacing = 2 };
                content.Children.Add(new TextBlock
                {
                    Text = FormatScope(reference.Scope) + AppLocalization.Instance.Get("common.separator") + reference.Variable,
                    FontWeight = FontWeights.SemiBold
                });
                content.Children.Add(new TextBlock
                {
                    Text = reference.Value,
                    TextWrapping = TextWrapping.Wrap,
                    Style = Application.Current.Resources[Tokens.CaptionTextStyle] as Style,
                    Foreground = Application.Current.Resources[Tokens.TextSecondaryBrush] as Brush
                });

                // Each box starts checked, so by default every reference that was found is
                // selected.
                var checkBox = new CheckBox
                {
                    IsChecked = true,
                    Content = content,
                    Tag = reference,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                AutomationProperties.SetName(
                    checkBox, $"{AppLocalization.Instance.Get("java.deletion.updateReference")} {FormatScope(reference.Scope)} {reference.Variable} {reference.Value}");
                // The index in the automation id is the reference's position in the input list,
                // for example delete-java-reference-0 for the first.
                AutomationProperties.SetAutomationId(checkBox, $"delete-java-reference-{index}");
                // Both directions of a toggle notify listeners, so they can re-read
                // SelectedReferences.
                checkBox.Checked += ReferenceSelectionChanged;
                checkBox.Unchecked += ReferenceSelectionChanged;
                _referenceCheckBoxes.Add(checkBox);
                referenceList.Children.Add(checkBox);
            }

            // MaxHeight caps the list at 240, and longer lists scroll instead of growing the
            // dialog.
            _resultPanel.Children.Add(new ScrollViewer
            {
                MaxHeight = 240,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = referenceList
            });

            // For example, 3 references give "3 environment variables point to …".
            string resultSummary = references.Count == 1
                ? AppLocalization.Instance.Get("java.deletion.summary.single")
                : AppLocalization.Instance.Format("java.deletion.summary.multiple", references.Count);
            ShowResult(resultSummary);
        }

        /// <summary>
        /// Shows the error state, which has an InfoBar and a retry button but no checkboxes, so
        /// SelectedReferences is empty afterwards.
        /// </summary>
        public void ShowScanError(string message)
        {
            _referenceCheckBoxes.Clear();
            _resultPanel.Children.Clear();
            _resultPanel.Children.Add(new InfoBar
            {
                IsOpen = true,
                IsClosable = false,
                Severity = InfoBarSeverity.Error,
                Title = AppLocalization.Instance.Get("java.deletion.scanError"),
                Message = message + AppLocalization.Instance.Get("java.deletion.scanErrorSuffix")
            });

            var retryButton = new Button
            {
                Content = AppLocalization.Instance.Get("common.retry"),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            AutomationProperties.SetAutomationId(retryButton, "delete-java-scan-retry-button");
            // The button does not restart the scan itself; it only raises RetryRequested for the
            // owner to handle.
            retryButton.Click += (_, _) => RetryRequested?.Invoke(this, EventArgs.Empty);
            _resultPanel.Children.Add(retryButton);

            ShowResult(AppLocalization.Instance.Get("java.deletion.scanFailed"));
        }

        /// <summary>
        /// This is the final step shared by every result state. It stops and hides the ring but
        /// leaves the status text visible with the announcement. It then raises SelectionChanged,
        /// because the checkbox list has just been replaced.
        /// </summary>
        private void ShowResult(string announcement)
        {
            _progressRing.IsActive = false;
            _progressRing.Visibility = Visibility.Collapsed;

            // This is false only in the case of an empty reference list, where nothing was added
            // to the panel.
            bool hasResult = _resultPanel.Children.Count > 0;
            _resultPanel.Visibility = hasResult ? Visibility.Visible : Visibility.Collapsed;
            _resultPanel.Opacity = hasResult ? 1 : 0;

            Announce(announcement);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ReferenceSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the status text and raises LiveRegionChanged on its automation peer. The peer is
        /// fetched if one already exists, otherwise created. If neither works, only the text
        /// changes.
        /// </summary>
        private void Announce(string text)
        {
            _statusText.Text = text;
            AutomationPeer? peer = FrameworkElementAutomationPeer.FromElement(_statusText)
                ?? FrameworkElementAutomationPeer.CreatePeerForElement(_statusText);
            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }

        /// <summary>
        /// Any scope other than User is shown with the system label.
        /// </summary>
        private static string FormatScope(EnvironmentScope scope)
        {
            return scope == EnvironmentScope.User
                ? AppLocalization.Instance.Get("environment.scopeUser")
                : AppLocalization.Instance.Get("environment.scopeSystem");
        }
    }
}
