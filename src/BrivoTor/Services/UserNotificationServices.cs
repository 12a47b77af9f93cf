/*
 * Builds the localized text for Java download/update completions and app-update notices, then
 * applies the user's per-trigger settings and shows the results as Windows toasts. Callers create
 * a UserNotification through the factory and pass it to the service, which checks settings before
 * sending. For Java completions, the service keeps a per-batch item list and asks the factory to
 * rebuild the whole batch summary on every new item. Other tagged notifications are fingerprinted
 * so that an identical repeat refreshes silently. Both service dictionaries are guarded by one
 * lock, and the sender turns each record into an AppNotification.
 */
using System.Collections.Concurrent;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// Builds notifications from completed product actions with already localized display text.
/// </summary>
public static class UserNotificationFactory
{
    /// <summary>
    /// Group shared by every Java completion notification, whether it covers a single item or a
    /// batch.
    /// </summary>
    private const string JavaOperationsGroup = "java-operations";

    /// <summary>
    /// Creates one notification per batch, replacing the item list when later operations arrive.
    /// </summary>
    public static UserNotification CreateJavaOperationCompletion(
        UserNotificationTrigger trigger,
        IReadOnlyList<JavaOperationNotificationItem> items,
        bool suppressDisplay)
    {
        // An empty list is rejected because every later step reads items[0].
        if (items.Count == 0)
        {
            throw new ArgumentException(Res.UserNotification_Error_BatchItemsEmpty, nameof(items));
        }

        // Only the two completion triggers map to an operation kind; any other trigger throws
        // here.
        var expectedKind = trigger switch
        {
            UserNotificationTrigger.JavaDownloadCompleted => JavaOperationKind.Download,
            UserNotificationTrigger.JavaUpdateCompleted => JavaOperationKind.Update,
            _ => throw new ArgumentOutOfRangeException(nameof(trigger))
        };

        // Every item must match the trigger's kind and the first item's BatchId, because one tag
        // and one summary stand for the whole batch.
        if (items.Any(item => item.Kind != expectedKind || item.BatchId != items[0].BatchId))
        {
            throw new ArgumentException(Res.UserNotification_Error_BatchItemsMixed, nameof(items));
        }

        // The tag depends only on the kind and the batch id, so each rebuilt summary for a growing
        // batch keeps the same tag.
        var tag = CreateBatchTag(expectedKind, items[0].BatchId);
        // A single item names its runtime and version and carries that item's InstalledPath as the
        // target.
        if (items.Count == 1)
        {
            var item = items[0];
            if (expectedKind == JavaOperationKind.Update)
            {
                return new UserNotification(
                    Res.UserNotification_Title_JavaUpgraded,
                    CreateSingleUpdateMessage(item),
                    NotificationActions.ShowHome,
                    item.InstalledPath,
                    TargetTabTag: null,
                    Tag: tag,
                    Group: JavaOperationsGroup,
                    suppressDisplay);
            }

            return new UserNotification(
                Res.UserNotification_Title_JavaDownloaded,
                $"{FormatIdentity(item)} {Res.UserNotification_Message_DownloadCompletionSuffix}",
                NotificationActions.ShowHome,
                item.InstalledPath,
                TargetTabTag: null,
                Tag: tag,
                Group: JavaOperationsGroup,
                suppressDisplay);
        }

        // With two or more items the title carries the count, and TargetPath is null because no
        // single install is targeted.
        var isDownload = expectedKind == JavaOperationKind.Download;
        var title = isDownload
            ? string.Format(Res.UserNotification_Title_JavaBatchDownloaded, items.Count)
            : string.Format(Res.UserNotification_Title_JavaBatchUpdated, items.Count);
        // For example, three downloads give the first two identities, the "other" text with 1, and
        // then the usage-decision message.
        return new UserNotification(
            title,
            FormatIdentityList(items) + " " + (isDownload
                ? Res.UserNotification_Message_NeedUsageDecision
                : Res.UserNotification_Message_ReviewBeforeRestart) + Res.UserNotification_Message_ListSuffix,
            NotificationActions.ShowHome,
            TargetPath: null,
            TargetTabTag: null,
            Tag: tag,
            Group: JavaOperationsGroup,
            suppressDisplay);
    }

    public static UserNotification CreateJavaUpdatesFound(string title, string message)
        => new(
            title,
            message,
            NotificationActions.ShowHome,
            TargetPath: null,
            TargetTabTag: null,
            Tag: "java-updates-found",
            Group: "updates",
            SuppressDisplay: false);

    public static UserNotification CreateAppUpdateAvailable(string message)
        => new(
            Res.UserNotification_Title_AppUpdateAvailable,
            message,
            NotificationActions.ShowSettings,
            TargetPath: null,
            TargetTabTag: null,
            Tag: "app-update",
            Group: "updates",
            SuppressDisplay: false);

    public static UserNotification CreateAppUpdateReadyToRestart(string version)
        => new(
            Res.UserNotification_Title_AppUpdatePrepared,
            string.IsNullOrWhiteSpace(version)
                ? Res.UserNotification_Message_AppUpdatePrepared
                : string.Format(Res.UserNotification_Message_AppUpdatePreparedWithVersion, version),
            NotificationActions.ShowAppUpdateRestart,
            TargetPath: null,
            TargetTabTag: null,
            Tag: "app-update",
            Group: "updates",
            SuppressDisplay: false);

    /// <summary>
    /// When the previous version is known the message reads "name old → new"; otherwise it falls
    /// back to name, version and the generic completion suffix.
    /// </summary>
    private static string CreateSingleUpdateMessage(JavaOperationNotificationItem item)
        => string.IsNullOrWhiteSpace(item.PreviousVersionText)
            ? $"{FormatIdentity(item)} {Res.UserNotification_Message_UpdateCompletionSuffix}"
            : $"{item.RuntimeName} {item.PreviousVersionText} → {item.VersionText} {Res.UserNotification_Message_UpdateSuffix}";

    private static string FormatIdentity(JavaOperationNotificationItem item)
        => $"{item.RuntimeName} {item.VersionText}";

    /// <summary>
    /// This is reached only with two or more items. Exactly two are joined with the pair separator.
    /// With five items, the first two are joined and followed by the "other" text with 3.
    /// </summary>
    private static string FormatIdentityList(IReadOnlyList<JavaOperationNotificationItem> items)
    {
        var listedItems = items.Take(2).Select(FormatIdentity).ToArray();
        return items.Count switch
        {
            2 => $"{listedItems[0]}{Res.UserNotification_Message_ListPairSeparator}{listedItems[1]}",
            _ => $"{listedItems[0]}{Res.UserNotification_Message_ListSeparator}{listedItems[1]}{Res.UserNotification_Message_ListOther}{items.Count - 2}{Res.UserNotification_Message_ListItemSuffix}"
        };
    }

    /// <summary>
    /// The tag is 'd' or 'u' followed by the Guid's 32 hex digits in N format, cut to 16
    /// characters, which gives the kind letter plus the first 15 hex digits.
    /// </summary>
    private static string CreateBatchTag(JavaOperationKind kind, Guid batchId)
    {
        var kindCode = kind == JavaOperationKind.Download ? 'd' : 'u';
        return $"{kindCode}{batchId:N}"[..16];
    }
}

/// <summary>Application-owned notification policy: settings, mute and grouping/deduplication.</summary>
public sealed class UserNotificationService : IUserNotificationService
{
    /// <summary>
    /// Upper bound on remembered batches; reaching it evicts the least recently updated batch
    /// before a new one is added.
    /// </summary>
    private const int MaximumTrackedOperationBatches = 128;
    private readonly ISettingsService _settings;
    private readonly IAppNotificationSender _sender;
    /// <summary>
    /// Guards both _operationBatches and _lastFingerprints, which can be touched from concurrent
    /// callers.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Maps a batch id to the items shown so far; entries live for the session unless pruned or
    /// rolled back.
    /// </summary>
    private readonly Dictionary<Guid, OperationBatchState> _operationBatches = new();
    /// <summary>
    /// Maps "group␟tag" to the title/message/detail of the last notification successfully shown in
    /// that scope.
    /// </summary>
    private readonly Dictionary<string, string> _lastFingerprints = new(StringComparer.Ordinal);

    public UserNotificationService(ISettingsService settingsService, IAppNotificationSender sender)
    {
        _settings = settingsService;
        _sender = sender;
    }

    /// <summary>
    /// A missing setting falls back to the trigger's default from GetDefaultValue.
    /// </summary>
    public bool IsEnabled(UserNotificationTrigger trigger)
        => _settings.Get(GetSettingsKey(trigger), GetDefaultValue(trigger));

    /// <summary>
    /// Generic path: the settings check comes first, then tag-based deduplication in Send.
    /// </summary>
    public bool TryShow(UserNotificationTrigger trigger, UserNotification notification)
    {
        if (!IsEnabled(trigger))
        {
            return false;
        }

        return Send(notification, deduplicate: true);
    }

    public bool TryShowJavaOperationCompletion(UserNotificationTrigger trigger, JavaOperationNotificationItem item)
    {
        if (!IsEnabled(trigger))
        {
            return false;
        }

        lock (_gate)
        {
            // Completions may occur a few minutes apart (for example, a serial download queue). Keep the
            // batch alive for the current app session rather than resetting it after a short quiet period,
            // so every later Java operation updates the same grouped summary. If the cap is reached, prune
            // the least recently updated batch without affecting desktop notifications still displayed.
            if (!_operationBatches.TryGetValue(item.BatchId, out var state))
            {
                PruneOperationBatchesIfNeeded();
                state = new OperationBatchState(item.Kind);
                _operationBatches[item.BatchId] = state;
            }
            else if (state.Kind != item.Kind)
            {
                return false;
            }

            // A second report for the same install path within the batch, compared
            // case-insensitively, is ignored so the summary does not list it twice.
            if (state.Items.Any(existing => string.Equals(existing.InstalledPath, item.InstalledPath, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // The candidate list is built without mutating the state so that a failed send leaves
            // the batch unchanged. SuppressDisplay becomes true from the second item on, so only
            // the first completion pops up and later ones update the entry quietly.
            JavaOperationNotificationItem[] nextItems = [.. state.Items, item];
            var notification = UserNotificationFactory.CreateJavaOperationCompletion(trigger, nextItems, nextItems.Length > 1);
            if (!_sender.TryShow(notification))
            {
                // A batch created by this call with no items yet is removed, so a failed first
                // send leaves no empty entry behind.
                if (state.Items.Count == 0)
                {
                    _operationBatches.Remove(item.BatchId);
                }

                return false;
            }

            // The item is committed only after a successful show, and the timestamp then feeds the
            // pruning order.
            state.Items.Add(item);
            state.LastUpdated = DateTimeOffset.UtcNow;
            return true;
        }
    }

    /// <summary>
    /// Previews bypass settings and deduplication. Clearing Tag and Group keeps them apart from the
    /// real tagged notifications, and they are always displayed.
    /// </summary>
    public bool TryShowPreview(UserNotification notification)
        => _sender.TryShow(notification with { Tag = null, Group = null, SuppressDisplay = false });

    /// <summary>
    /// Untagged notifications, or calls with deduplicate false, go straight to the sender without
    /// fingerprinting.
    /// </summary>
    private bool Send(UserNotification notification, bool deduplicate)
    {
        if (!deduplicate || string.IsNullOrWhiteSpace(notification.Tag))
        {
            return _sender.TryShow(notification);
        }

        // U+001F separates the fields so that, for example, group "a" with tag "bc" and group "ab"
        // with tag "c" produce different keys.
        var scope = $"{notification.Group}\u001f{notification.Tag}";
        var fingerprint = $"{notification.Title}\u001f{notification.Message}\u001f{notification.Detail}";
        lock (_gate)
        {
            var adjustedNotification = notification;
            if (_lastFingerprints.TryGetValue(scope, out var previousFingerprint) &&
                string.Equals(previousFingerprint, fingerprint, StringComparison.Ordinal))
            {
                // Toast Tag/Group is not enough by itself on every Windows configuration. Keep the app-side
                // toast invisible for identical repeats and refresh the existing Notification Center entry.
                adjustedNotification = notification with { SuppressDisplay = true };
            }

            // The fingerprint is stored only after a successful show, so a failed send is tried as
            // a normal display next time.
            if (!_sender.TryShow(adjustedNotification))
            {
                return false;
            }

            _lastFingerprints[scope] = fingerprint;
            return true;
        }
    }

    /// <summary>
    /// Called only when a new batch is about to be added; it removes at most one entry, which keeps
    /// the count at or below the cap.
    /// </summary>
    private void PruneOperationBatchesIfNeeded()
    {
        if (_operationBatches.Count < MaximumTrackedOperationBatches)
        {
            return;
        }

        // The dictionary is not empty here because its count is at least the cap, so MinBy returns
        // a real pair.
        var oldestKey = _operationBatches
            .MinBy(pair => pair.Value.LastUpdated)
            .Key;
        _operationBatches.Remove(oldestKey);
    }

    /// <summary>
    /// Per-batch record: the kind is fixed at creation and later items of another kind are refused.
    /// </summary>
    private sealed class OperationBatchState
    {
        public OperationBatchState(JavaOperationKind kind)
        {
            Kind = kind;
            Items = [];
            LastUpdated = DateTimeOffset.UtcNow;
        }

        public JavaOperationKind Kind { get; }
        public List<JavaOperationNotificationItem> Items { get; }
        public DateTimeOffset LastUpdated { get; set; }
    }

    /// <summary>
    /// Both app-update triggers read the same setting, so one toggle controls both.
    /// </summary>
    private static string GetSettingsKey(UserNotificationTrigger trigger) => trigger switch
    {
        UserNotificationTrigger.JavaDownloadCompleted => SettingsKeys.NotifyWhenJavaDownloadCompletes,
        UserNotificationTrigger.JavaUpdateCompleted => SettingsKeys.NotifyWhenJavaUpdateCompletes,
        UserNotificationTrigger.JavaUpdatesFound => SettingsKeys.NotifyWhenJavaUpdatesFound,
        UserNotificationTrigger.AppUpdateAvailable => SettingsKeys.NotifyWhenAppUpdateAvailable,
        UserNotificationTrigger.AppUpdateReadyToRestart => SettingsKeys.NotifyWhenAppUpdateAvailable,
        _ => throw new ArgumentOutOfRangeException(nameof(trigger))
    };

    /// <summary>
    /// Java completion notifications default to on; update discovery and both app-update notices
    /// default to off.
    /// </summary>
    private static bool GetDefaultValue(UserNotificationTrigger trigger) => trigger switch
    {
        UserNotificationTrigger.JavaUpdatesFound or UserNotificationTrigger.AppUpdateAvailable or UserNotificationTrigger.AppUpdateReadyToRestart => false,
        _ => true
    };
}

/// <summary>Windows App SDK implementation. Activation is reported back through the action argument.</summary>
public sealed class WindowsAppNotificationSender : IAppNotificationSender
{
    /// <summary>
    /// Any exception from building or showing is caught and reported as false, which the service
    /// uses to skip or roll back its state.
    /// </summary>
    public bool TryShow(UserNotification notification)
    {
        try
        {
            // The action and target path travel as activation arguments; a null path is sent as an
            // empty string.
            var builder = new AppNotificationBuilder()
                .AddArgument(NotificationActions.Argument, notification.Action)
                .AddArgument(NotificationActions.TargetPathArgument, notification.TargetPath ?? string.Empty)
                .AddText(notification.Title)
                .AddText(notification.Message);
            // The logo override is applied only when the image file exists next to the
            // application.
            var logoUri = TryCreateLogoUri(AppContext.BaseDirectory);
            if (logoUri is not null)
            {
                builder.SetAppLogoOverride(logoUri);
            }

            if (!string.IsNullOrWhiteSpace(notification.Detail))
            {
                builder.AddText(notification.Detail);
            }

            var appNotification = builder.BuildNotification();
            // Tag and Group are assigned only when non-blank, so previews and untagged
            // notifications show without them.
            if (!string.IsNullOrWhiteSpace(notification.Tag))
            {
                appNotification.Tag = notification.Tag;
            }

            if (!string.IsNullOrWhiteSpace(notification.Group))
            {
                appNotification.Group = notification.Group;
            }

            appNotification.SuppressDisplay = notification.SuppressDisplay;

            AppNotificationManager.Default.Show(appNotification);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Looks for Assets/AppLogo.png under the given directory and returns an absolute file Uri, or
    /// null if the file is absent.
    /// </summary>
    internal static Uri? TryCreateLogoUri(string applicationDirectory)
    {
        var logoPath = Path.Combine(applicationDirectory, "Assets", "AppLogo.png");
        if (!File.Exists(logoPath))
        {
            return null;
        }

        return new Uri(Path.GetFullPath(logoPath));
    }
}
