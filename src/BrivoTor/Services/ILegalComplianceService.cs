/*
 * Declares two immutable records: two device identity strings, and license, privacy and
 * receipt-presence flags.
 */
using System.Runtime.Versioning;

namespace BrivoTor.Services;

public sealed record DeviceIdentitySignals(string ProfileSid, string HardwareId);

public sealed record LegalAcceptanceState(bool LicenseAccepted, bool PrivacyAccepted, bool HasAnyReceipt);
