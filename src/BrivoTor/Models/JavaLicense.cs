/*
 * Immutable record describing a Java license: name, link, summary and three flags.
 */
namespace BrivoTor.Models;

public sealed record JavaLicense(
    string Name,
    Uri Uri,
    string Summary,
    bool IsRestricted = false,
    bool RequiresAttention = false,
    bool RequiresRelicense = false);
