/*
 * Contract for storing a single GitHub token, with get, set and remove operations, a presence flag
 * and a change event.
 */
using Windows.Security.Credentials;

namespace BrivoTor.Services;

public interface IGitHubTokenStore
{
    event EventHandler TokenChanged;

    bool HasToken { get; }

    string? GetToken();

    void SetToken(string token);

    void RemoveToken();
}
