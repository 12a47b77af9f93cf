/*
 * Contract for a log of update-related requests; Begin opens an entry for an operation and an
 * endpoint, with GET as the default method.
 */
namespace BrivoTor.Services;

public interface IAppUpdateDiagnostics
{
    event EventHandler? Changed;

    IReadOnlyList<AppUpdateDiagnosticEntry> Entries { get; }

    AppUpdateDiagnosticOperation Begin(string operation, string endpoint, string method = "GET");

    void Clear();
}
