/*
 * Contract for a queue of Java download and update jobs exposed as an observable collection. Jobs
 * can be enqueued, cancelled, retried and dismissed. Downloads and updates have separate
 * concurrency limits, and an event is raised when a job completes.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace BrivoTor.Services;

public interface IJavaOperationManager
{
    event EventHandler<JavaOperationCompletedEventArgs>? OperationCompleted;

    ReadOnlyObservableCollection<JavaOperation> Operations { get; }

    bool HasPendingOperations { get; }

    JavaOperation EnqueueDownload(JavaRelease release, string rootPath);

    JavaOperation EnqueueUpdate(
        JavaInstallation installation,
        JavaRelease release,
        string rootPath,
        bool? deleteOldFolderAfterMigration = null);

    void Cancel(JavaOperation operation);

    void Retry(JavaOperation operation);

    void Dismiss(JavaOperation operation);

    void UpdateLimits(int downloadLimit, int updateLimit);

    /// <summary>
    /// Cancels every queued and running job; unlike ShutdownAsync, new jobs may be queued after.
    /// </summary>
    void CancelAll();

    Task ShutdownAsync();
}
