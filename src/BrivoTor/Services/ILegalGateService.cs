/*
 * Contract for the legal gate; EvaluateAsync yields a decision, which is then passed back to
 * AcceptAsync.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

public interface ILegalGateService
{
    Task<LegalGateDecision> EvaluateAsync(CancellationToken cancellationToken = default);

    Task AcceptAsync(
        LegalGateDecision decision,
        CancellationToken cancellationToken = default);
}
