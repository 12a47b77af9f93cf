namespace BrivoTor.Models;

/// <summary>
/// Invariant formats of the bundled legal document descriptors.
/// </summary>
public static class LegalBundleDefinition
{
    /// <summary>
    /// EffectiveDate in the license and privacy descriptors, e.g. "2024-01-31"; the bundle
    /// services accept no other form.
    /// </summary>
    public const string EffectiveDateFormat = "yyyy-MM-dd";
}
