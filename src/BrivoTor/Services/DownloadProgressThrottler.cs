/*
 * Limits download progress updates using a caller-supplied elapsed time. Each call works out which
 * fields are due, the progress bar or the transfer text, and sends one report flagged with only
 * those. Calls where neither field is due are dropped.
 */
using System;
using BrivoTor.Models;

namespace BrivoTor.Services;

/// <summary>
/// Throttles download progress reports, with separate intervals for the progress bar and the transfer text.
/// </summary>
internal sealed class DownloadProgressThrottler
{
    private readonly IProgress<InstallationProgress>? _progress;
    private readonly long? _totalBytes;
    /// <summary>
    /// Until the first report both intervals are ignored, so the first call always sends both
    /// fields.
    /// </summary>
    private bool _hasReported;
    private TimeSpan _lastProgressBarTime;
    private TimeSpan _lastTransferTextTime;

    internal static readonly TimeSpan ProgressBarInterval = TimeSpan.FromMilliseconds(125);
    internal static readonly TimeSpan TransferTextInterval = TimeSpan.FromMilliseconds(500);

    public DownloadProgressThrottler(IProgress<InstallationProgress>? progress, long? totalBytes)
    {
        _progress = progress;
        _totalBytes = totalBytes;
    }

    public void Report(long bytesReceived, TimeSpan elapsed, bool force = false)
    {
        var fields = TransferProgressFields.None;
        // Example: with both fields last sent at 0 ms, a call at 130 ms sets ProgressBar (130 ≥
        // 125) but not TransferText (130 < 500). At 500 ms both fields are set.
        if (!_hasReported || force || elapsed - _lastProgressBarTime >= ProgressBarInterval)
        {
            fields |= TransferProgressFields.ProgressBar;
            _lastProgressBarTime = elapsed;
        }
        if (!_hasReported || force || elapsed - _lastTransferTextTime >= TransferTextInterval)
        {
            fields |= TransferProgressFields.TransferText;
            _lastTransferTextTime = elapsed;
        }

        _hasReported = true;
        // A null total marks the progress as indeterminate.
        if (fields != TransferProgressFields.None)
            _progress?.Report(new InstallationProgress(
                InstallationStage.Downloading,
                bytesReceived,
                _totalBytes,
                isIndeterminate: _totalBytes is null,
                updatedFields: fields));
    }
}
