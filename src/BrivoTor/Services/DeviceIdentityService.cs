/*
 * Contracts for reading device identity signals, and for a telemetry identity that is fetched or
 * created on demand and can be cleared.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace BrivoTor.Services;

public interface IDeviceIdentitySource
{
    DeviceIdentitySignals Read();
}

public interface ITelemetryIdentityStore
{
    Task<TelemetryIdentity> GetOrCreateAsync(CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}
