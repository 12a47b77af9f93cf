namespace BrivoTor.Models;

/// <summary>
/// The licence and privacy notice shipped with this build, shown and accepted together.
/// </summary>
public sealed record LegalBundle(LicenseBundle License, PrivacyBundle Privacy)
{
    /// <summary>
    /// Names the accepted document revisions, e.g. for telemetry activation.
    /// </summary>
    public string RevisionKey => $"{License.Descriptor.DocumentRevision}|{Privacy.Descriptor.DocumentRevision}";
}

/// <summary>
/// Which legal documents still need the user's consent, and why the gate is shown.
/// </summary>
public sealed record LegalGateDecision
{
    public LegalGateDecision(
        LegalBundle bundle,
        bool requiresLicenseAcceptance,
        bool requiresPrivacyAcknowledgement,
        LegalGateEntryPoint entryPoint)
    {
        Bundle = bundle;
        RequiresLicenseAcceptance = requiresLicenseAcceptance;
        RequiresPrivacyAcknowledgement = requiresPrivacyAcknowledgement;
        EntryPoint = entryPoint;
    }

    public LegalBundle Bundle { get; init; }
    public bool RequiresLicenseAcceptance { get; init; }
    public bool RequiresPrivacyAcknowledgement { get; init; }
    public LegalGateEntryPoint EntryPoint { get; init; }
    public bool RequiresAnyAcknowledgement => RequiresLicenseAcceptance || RequiresPrivacyAcknowledgement;
}
