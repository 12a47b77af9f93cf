/*
 * Pairs a license's descriptor metadata with the full license text.
 */
namespace BrivoTor.Models;

public sealed record LicenseBundle(
    LicenseDescriptor Descriptor,
    string Text);
