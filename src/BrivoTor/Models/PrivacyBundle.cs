/*
 * Pairs the privacy document's descriptor metadata with its full text.
 */
namespace BrivoTor.Models;

public sealed record PrivacyBundle(
    PrivacyDescriptor Descriptor,
    string Text);
