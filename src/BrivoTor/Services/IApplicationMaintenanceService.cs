/*
 * Contract for opening the logs folder, reporting success, and for resetting the application.
 */
using Microsoft.Extensions.Logging;

namespace BrivoTor.Services;

public interface IApplicationMaintenanceService
{
    Task<bool> OpenLogsFolderAsync();

    Task ResetAsync();
}
