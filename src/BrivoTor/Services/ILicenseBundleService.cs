/*
 * Contract that loads the license bundle asynchronously.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using Velopack;

namespace BrivoTor.Services;

public interface ILicenseBundleService
{
    Task<LicenseBundle> LoadAsync(CancellationToken cancellationToken = default);
}
