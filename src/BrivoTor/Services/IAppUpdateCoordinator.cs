/*
 * Contract for the app update workflow seen by the UI: a current state with a StateChanged event,
 * a check flagged as user-initiated or not, a download, apply with restart, and deferring the
 * restart.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Text.Json;
using Velopack;
using Velopack.Sources;

namespace BrivoTor.Services;

public interface IAppUpdateCoordinator
{
    AppUpdateState State { get; }

    event EventHandler<AppUpdateStateChangedEventArgs>? StateChanged;

    Task<AppUpdateState> CheckForUpdatesAsync(bool userInitiated, CancellationToken cancellationToken = default);

    Task<AppUpdateState> DownloadUpdateAsync(CancellationToken cancellationToken = default);

    void ApplyUpdateAndRestart();

    void DeferRestart();
}
