/*
 * Contract that loads the privacy bundle asynchronously.
 */
using BrivoTor.Models;
using Microsoft.Extensions.Logging;
using Velopack;

namespace BrivoTor.Services;

public interface IPrivacyBundleService
{
    Task<PrivacyBundle> LoadAsync(CancellationToken cancellationToken = default);
}
