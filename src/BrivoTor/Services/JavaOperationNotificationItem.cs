/*
 * Immutable record for one Java runtime operation in a batch, with optional previous version and
 * install path.
 */
using System;
using System.Runtime.Versioning;
using BrivoTor.Models;

namespace BrivoTor.Services;

public sealed record JavaOperationNotificationItem(
    Guid BatchId,
    JavaOperationKind Kind,
    string RuntimeName,
    string VersionText,
    string Architecture,
    string? PreviousVersionText,
    string? InstalledPath);
