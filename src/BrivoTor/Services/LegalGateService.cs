/*
 * Loads the current license and privacy bundles, asks the acceptance store what has already been
 * accepted for that pair, and turns the answer into a decision about which documents still need
 * consent and whether the user is installing fresh or facing a document update. AcceptAsync works
 * from such a decision, writing receipts only for the documents it flagged, so it reflects the
 * bundle state seen at evaluation time.
 */
using BrivoTor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoTor.Services;

public sealed class LegalGateService : ILegalGateService
{
    private readonly ILicenseBundleService _licenseBundleService;
    private readonly IPrivacyBundleService _privacyBundleService;
    private readonly ILegalAcceptanceStore _acceptanceStore;

    public LegalGateService(
        ILicenseBundleService licenseBundleService,
        IPrivacyBundleService privacyBundleService,
        ILegalAcceptanceStore acceptanceStore)
    {
        _licenseBundleService = licenseBundleService;
        _privacyBundleService = privacyBundleService;
        _acceptanceStore = acceptanceStore;
    }

    public async Task<LegalGateDecision> EvaluateAsync(CancellationToken cancellationToken = default)
    {
        // The loads run one after another, and a throw from either ends evaluation before the
        // acceptance store is consulted.
        var license = await _licenseBundleService.LoadAsync(cancellationToken);
        var privacy = await _privacyBundleService.LoadAsync(cancellationToken);
        var bundle = new LegalBundle(license, privacy);
        var acceptanceState = await _acceptanceStore.GetAcceptanceStateAsync(
            bundle,
            cancellationToken);

        // The entry point depends only on whether any receipt exists, not on which documents still
        // need acceptance: no receipt at all gives NewInstallation, otherwise DocumentUpdate.
        return new LegalGateDecision(
            bundle,
            requiresLicenseAcceptance: !acceptanceState.LicenseAccepted,
            requiresPrivacyAcknowledgement: !acceptanceState.PrivacyAccepted,
            entryPoint: acceptanceState.HasAnyReceipt
                ? LegalGateEntryPoint.DocumentUpdate
                : LegalGateEntryPoint.NewInstallation);
    }

    public Task AcceptAsync(
        LegalGateDecision decision,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(decision);

        // One timestamp is taken so that both receipts written in the same call carry the same
        // acceptance moment.
        var acceptedAtUtc = DateTimeOffset.UtcNow;
        var receipts = new System.Collections.Generic.List<LegalAcceptanceReceipt>();

        // Documents already accepted get no new receipt; when neither flag is set the store still
        // receives an empty list.
        if (decision.RequiresLicenseAcceptance)
        {
            receipts.Add(new LegalAcceptanceReceipt
            {
                Kind = LegalDocumentKind.License,
                AcceptanceId = decision.Bundle.License.Descriptor.AcceptanceId,
                DocumentRevision = decision.Bundle.License.Descriptor.DocumentRevision,
                Sha256 = decision.Bundle.License.Descriptor.Sha256,
                AcceptedAtUtc = acceptedAtUtc,
                ApplicationVersion = AppMetadata.Version
            });
        }

        if (decision.RequiresPrivacyAcknowledgement)
        {
            // The privacy receipt reuses the AcceptanceId field to hold the descriptor's
            // AcknowledgementId.
            receipts.Add(new LegalAcceptanceReceipt
            {
                Kind = LegalDocumentKind.Privacy,
                AcceptanceId = decision.Bundle.Privacy.Descriptor.AcknowledgementId,
                DocumentRevision = decision.Bundle.Privacy.Descriptor.DocumentRevision,
                Sha256 = decision.Bundle.Privacy.Descriptor.Sha256,
                AcceptedAtUtc = acceptedAtUtc,
                ApplicationVersion = AppMetadata.Version
            });
        }

        return _acceptanceStore.RecordAsync(decision.Bundle, receipts, cancellationToken);
    }
}
