/*
 * Contract that validates a proposed installation root path asynchronously.
 */
namespace BrivoTor.Services;

public interface IInstallationRootValidator
{
    Task<InstallationRootValidationResult> ValidateAsync(
        string path,
        CancellationToken cancellationToken = default);
}
