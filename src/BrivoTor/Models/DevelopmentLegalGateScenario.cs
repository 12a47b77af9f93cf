namespace BrivoTor.Models;

/// <summary>
/// Describes a forced first-run legal review scenario used by development and UI tests.
/// </summary>
public sealed record DevelopmentLegalGateScenario(
    LegalGateEntryPoint EntryPoint,
    DevelopmentLegalDocuments Documents)
{
    private const string EntryPointPrefix = "--dev-legal-entry=";
    private const string DocumentsPrefix = "--dev-legal-documents=";

    /// <summary>
    /// Returns the command-line arguments used by the development restart.
    /// </summary>
    public string ToRestartArguments()
    {
        // Tokens are space-separated and every formatted value is a single word that the parse
        // methods accept, so TryParse reads the output back to the same scenario.
        return $"{EntryPointPrefix}{FormatEntryPoint(EntryPoint)} " +
               $"{DocumentsPrefix}{FormatDocuments(Documents)}";
    }

    /// <summary>
    /// Applies the scenario to an installation-state-derived review plan.
    /// </summary>
    public LegalGateDecision ApplyTo(LegalGateDecision decision)
    {
        ArgumentNullException.ThrowIfNull(decision);

        // Both document flags are overwritten from Documents whatever the installation state
        // required, and the entry point is replaced; all other fields of the decision are kept.
        return decision with
        {
            RequiresLicenseAcceptance = Documents is
                DevelopmentLegalDocuments.LicenseOnly or
                DevelopmentLegalDocuments.Both,
            RequiresPrivacyAcknowledgement = Documents is
                DevelopmentLegalDocuments.PrivacyOnly or
                DevelopmentLegalDocuments.Both,
            EntryPoint = EntryPoint
        };
    }

    /// <summary>
    /// App's use at start: in developer mode a scenario given on the command line is applied, but
    /// every document the real decision still requires stays required, so a scenario can add a
    /// review and never lift one. Outside developer mode the decision is returned unchanged.
    /// </summary>
    public static LegalGateDecision ApplyInDevelopmentMode(
        LegalGateDecision decision,
        bool isDevelopmentMode,
        IEnumerable<string> arguments)
    {
        if (!isDevelopmentMode || !TryParse(arguments, out var scenario))
            return decision;

        var forced = scenario!.ApplyTo(decision);
        return forced with
        {
            RequiresLicenseAcceptance = forced.RequiresLicenseAcceptance || decision.RequiresLicenseAcceptance,
            RequiresPrivacyAcknowledgement = forced.RequiresPrivacyAcknowledgement || decision.RequiresPrivacyAcknowledgement
        };
    }

    /// <summary>
    /// Tries to parse a development legal-review scenario from command-line arguments.
    /// </summary>
    public static bool TryParse(IEnumerable<string> arguments, out DevelopmentLegalGateScenario? scenario)
    {
        ArgumentNullException.ThrowIfNull(arguments);

        LegalGateEntryPoint? entryPoint = null;
        DevelopmentLegalDocuments? documents = null;

        // A later argument with the same prefix overwrites an earlier one. An unrecognised value
        // sets that part back to null. Prefixes and values are both matched case-insensitively.
        foreach (var argument in arguments)
        {
            if (argument.StartsWith(EntryPointPrefix, StringComparison.OrdinalIgnoreCase))
            {
                entryPoint = ParseEntryPoint(argument[EntryPointPrefix.Length..]);
                continue;
            }

            if (argument.StartsWith(DocumentsPrefix, StringComparison.OrdinalIgnoreCase))
            {
                documents = ParseDocuments(argument[DocumentsPrefix.Length..]);
            }
        }

        // A scenario needs both prefixes with recognised values; one alone returns false.
        if (entryPoint is { } parsedEntryPoint &&
            documents is { } parsedDocuments)
        {
            scenario = new DevelopmentLegalGateScenario(parsedEntryPoint, parsedDocuments);
            return true;
        }

        scenario = null;
        return false;
    }

    /// <summary>
    /// Values outside the defined enum members, such as a cast integer, throw rather than produce
    /// an argument TryParse would reject.
    /// </summary>
    private static string FormatEntryPoint(LegalGateEntryPoint entryPoint)
    {
        return entryPoint switch
        {
            LegalGateEntryPoint.NewInstallation => "first",
            LegalGateEntryPoint.DocumentUpdate => "update",
            _ => throw new ArgumentOutOfRangeException(nameof(entryPoint))
        };
    }

    private static string FormatDocuments(DevelopmentLegalDocuments documents)
    {
        return documents switch
        {
            DevelopmentLegalDocuments.PrivacyOnly => "privacy",
            DevelopmentLegalDocuments.LicenseOnly => "license",
            DevelopmentLegalDocuments.Both => "both",
            _ => throw new ArgumentOutOfRangeException(nameof(documents))
        };
    }

    private static LegalGateEntryPoint? ParseEntryPoint(string value)
    {
        return value.ToLowerInvariant() switch
        {
            "first" => LegalGateEntryPoint.NewInstallation,
            "update" => LegalGateEntryPoint.DocumentUpdate,
            _ => null
        };
    }

    private static DevelopmentLegalDocuments? ParseDocuments(string value)
    {
        return value.ToLowerInvariant() switch
        {
            "privacy" => DevelopmentLegalDocuments.PrivacyOnly,
            "license" => DevelopmentLegalDocuments.LicenseOnly,
            "both" => DevelopmentLegalDocuments.Both,
            _ => null
        };
    }
}
