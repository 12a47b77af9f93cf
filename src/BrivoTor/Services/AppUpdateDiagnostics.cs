/*
 * Keeps a thread-safe log of the 20 most recent update-related requests, each stored as an
 * immutable record. Begin appends an entry and returns a handle; the handle later records a
 * response, an exception, or "Cancelled" on Dispose, and only its first outcome is recorded.
 * Updates replace the record with a modified copy under the lock. Changed fires after the lock is
 * released, and handler exceptions are swallowed.
 */
using System;
using System.Collections.Generic;

namespace BrivoTor.Services;

public sealed partial record AppUpdateDiagnosticEntry(
    int Id,
    string Operation,
    string Method,
    string Endpoint,
    DateTimeOffset StartedAt,
    DateTimeOffset? CompletedAt = null,
    string? Response = null,
    string? Error = null)
{
    /// <summary>
    /// A pending entry measures against the caller's now, so starting at 10:00:00 and asking at
    /// 10:00:05 gives 5 seconds.
    /// </summary>
    public TimeSpan GetElapsed(DateTimeOffset now)
    {
        return CompletedAt.GetValueOrDefault(now) - StartedAt;
    }
}

public sealed class AppUpdateDiagnostics : IAppUpdateDiagnostics
{
    private const int MaxEntries = 20;

    private readonly object _syncRoot = new();
    private readonly List<AppUpdateDiagnosticEntry> _entries = [];
    private int _nextId;

    public IReadOnlyList<AppUpdateDiagnosticEntry> Entries
    {
        get
        {
            lock (_syncRoot)
            {
                // A copy lets callers enumerate while other threads keep adding or updating
                // entries.
                return _entries.ToArray();
            }
        }
    }

    public event EventHandler? Changed;

    public AppUpdateDiagnosticOperation Begin(string operation, string endpoint, string method = "GET")
    {
        AppUpdateDiagnosticEntry entry;
        lock (_syncRoot)
        {
            // Ids start at 1 and keep counting after Clear, so a stale handle cannot match a newer
            // entry.
            entry = new AppUpdateDiagnosticEntry(++_nextId, operation, method, endpoint, DateTimeOffset.UtcNow);
            _entries.Add(entry);
            TrimEntries();
        }

        // Raised outside the lock, so handlers run without holding it.
        RaiseChanged();
        return new AppUpdateDiagnosticOperation(this, entry.Id);
    }

    public void Clear()
    {
        lock (_syncRoot)
        {
            _entries.Clear();
        }

        RaiseChanged();
    }

    internal void Complete(int id, string response)
    {
        UpdateEntry(id, entry => entry with
        {
            CompletedAt = DateTimeOffset.UtcNow,
            Response = response
        });
    }

    internal void Fail(int id, Exception exception)
    {
        UpdateEntry(id, entry => entry with
        {
            CompletedAt = DateTimeOffset.UtcNow,
            Response = exception.GetType().Name,
            Error = exception.Message
        });
    }

    private void UpdateEntry(int id, Func<AppUpdateDiagnosticEntry, AppUpdateDiagnosticEntry> update)
    {
        lock (_syncRoot)
        {
            var index = _entries.FindIndex(entry => entry.Id == id);
            // The entry may already be trimmed or cleared; then the outcome is dropped and no
            // event fires.
            if (index < 0)
            {
                return;
            }

            _entries[index] = update(_entries[index]);
        }

        RaiseChanged();
    }

    private void TrimEntries()
    {
        if (_entries.Count > MaxEntries)
        {
            // Removes the oldest entries first; with 21 entries, only the one at index 0 goes.
            _entries.RemoveRange(0, _entries.Count - MaxEntries);
        }
    }

    private void RaiseChanged()
    {
        try
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch
        {
            // 诊断面板不能反向影响更新流程。
        }
    }
}

public sealed class AppUpdateDiagnosticOperation : IDisposable
{
    private readonly AppUpdateDiagnostics _diagnostics;
    private readonly int _id;
    /// <summary>
    /// Set by the first Complete, Fail or Dispose, so later calls do nothing.
    /// </summary>
    private bool _isCompleted;

    internal AppUpdateDiagnosticOperation(AppUpdateDiagnostics diagnostics, int id)
    {
        _diagnostics = diagnostics;
        _id = id;
    }

    public void Complete(string response)
    {
        if (_isCompleted)
        {
            return;
        }

        _isCompleted = true;
        _diagnostics.Complete(_id, response);
    }

    public void Fail(Exception exception)
    {
        if (_isCompleted)
        {
            return;
        }

        _isCompleted = true;
        _diagnostics.Fail(_id, exception);
    }

    public void Dispose()
    {
        // After Complete or Fail this has no effect; otherwise the entry records "Cancelled".
        Complete("Cancelled");
    }
}
