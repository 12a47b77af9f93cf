/*
 * Contracts for toast notifications: a sender that tries to show one notification, and a service
 * that checks whether a trigger is enabled and tries to show a notification, a Java operation
 * completion or a preview. Each attempt reports success as a bool.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Velopack;
using Velopack.Locators;

namespace BrivoTor.Services;

public interface IAppNotificationSender
{
    bool TryShow(UserNotification notification);
}

public interface IUserNotificationService
{
    bool IsEnabled(UserNotificationTrigger trigger);

    bool TryShow(UserNotificationTrigger trigger, UserNotification notification);

    bool TryShowJavaOperationCompletion(
        UserNotificationTrigger trigger,
        JavaOperationNotificationItem item);

    bool TryShowPreview(UserNotification notification);
}
