/*
 * Contract for persisting legal acceptance: reading the acceptance state for a bundle, recording
 * receipts against it, and clearing every record.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace BrivoTor.Services;

public interface ILegalAcceptanceStore
{
    Task<LegalAcceptanceState> GetAcceptanceStateAsync(
        LegalBundle bundle,
        CancellationToken cancellationToken = default);

    Task RecordAsync(
        LegalBundle bundle,
        IReadOnlyCollection<LegalAcceptanceReceipt> receipts,
        CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}
