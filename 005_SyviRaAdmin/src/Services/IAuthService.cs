namespace SyviRa.Admin.Services;

/// <summary>
/// Signs the user in against the API and keeps who is signed in.
/// </summary>
public interface IAuthService
{
    string? Username { get; }

    /// <summary>
    /// False for bad credentials and for network or server errors alike.
    /// </summary>
    Task<bool> LoginAsync(string username, string password);
}
