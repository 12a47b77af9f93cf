using System.Runtime.InteropServices;
using Windows.Security.Credentials;

namespace BrivoTor.Services;

/// <summary>
/// Keeps the GitHub token in the Windows credential locker (PasswordVault) under one fixed
/// resource and user. "Not found" means no token; any other vault failure surfaces as
/// GitHubTokenStoreException.
/// </summary>
public sealed class WindowsGitHubTokenStore : IGitHubTokenStore
{
    private const string Resource = "BrivoTor.GitHubToken";
    private const string UserName = "default";
    // HRESULT_FROM_WIN32(ERROR_NOT_FOUND), returned by the vault when no credential matches.
    private const int ElementNotFound = unchecked((int)0x80070490);

    public event EventHandler? TokenChanged;

    public bool HasToken
        => Run(vault => TryRetrieve(vault) is not null);

    public string? GetToken()
        => Run(vault =>
        {
            var credential = TryRetrieve(vault);
            if (credential is null)
            {
                return null;
            }

            credential.RetrievePassword();
            return credential.Password;
        });

    public void SetToken(string token)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(token);
        Run(vault =>
        {
            // The vault keeps one entry per resource and user, so the old entry is removed first.
            if (TryRetrieve(vault) is { } existing)
            {
                vault.Remove(existing);
            }

            vault.Add(new PasswordCredential(Resource, UserName, token.Trim()));
            return true;
        });
        TokenChanged?.Invoke(this, EventArgs.Empty);
    }

    public void RemoveToken()
    {
        Run(vault =>
        {
            if (TryRetrieve(vault) is { } existing)
            {
                vault.Remove(existing);
            }

            return true;
        });
        TokenChanged?.Invoke(this, EventArgs.Empty);
    }

    private static PasswordCredential? TryRetrieve(PasswordVault vault)
    {
        try
        {
            return vault.Retrieve(Resource, UserName);
        }
        catch (COMException exception) when (exception.HResult == ElementNotFound)
        {
            return null;
        }
    }

    private static T Run<T>(Func<PasswordVault, T> action)
    {
        try
        {
            return action(new PasswordVault());
        }
        catch (Exception exception) when (exception is not GitHubTokenStoreException and not ArgumentException)
        {
            throw new GitHubTokenStoreException("The Windows credential locker could not be used.", exception);
        }
    }
}
