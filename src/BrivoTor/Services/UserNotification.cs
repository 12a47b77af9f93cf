/*
 * Immutable notification record; title, message and action are required, while the other fields
 * default to null or false.
 */
using System.Runtime.Versioning;

namespace BrivoTor.Services;

public sealed record UserNotification(
    string Title,
    string Message,
    string Action,
    string? TargetPath = null,
    string? TargetTabTag = null,
    string? Tag = null,
    string? Group = null,
    bool SuppressDisplay = false,
    string? Detail = null);
