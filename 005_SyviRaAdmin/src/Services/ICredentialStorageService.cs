namespace SyviRa.Admin.Services;

/// <summary>
/// Keeps the sign-in credentials of the "remember me" option for the current Windows user.
/// </summary>
public interface ICredentialStorageService
{
    Task SaveCredentialsAsync(string username, string password, bool rememberMe);
    Task<(string? username, string? password, bool rememberMe)> LoadCredentialsAsync();
}
