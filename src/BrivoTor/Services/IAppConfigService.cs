/*
 * Contract for loading a typed value from a named config file, falling back to a given default,
 * and for saving one back.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

public interface IAppConfigService
{
    Task<T> LoadAsync<T>(string fileName, T defaultValue, CancellationToken cancellationToken = default);

    Task SaveAsync<T>(string fileName, T value, CancellationToken cancellationToken = default);
}
