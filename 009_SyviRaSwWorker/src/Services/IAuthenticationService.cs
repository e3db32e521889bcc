namespace SyviRa.SwWorker.Services;

/// <summary>
/// Obtains an API access token using the configured credentials and refreshes
/// it before the service layer attaches it to an authenticated request.
/// </summary>
public interface IAuthenticationService
{
    /// <summary>
    /// Returns a token to attach as Bearer; RefreshTokenAsync gets a new one, and InvalidateToken
    /// drops the cached token so the next call has to log in again.
    /// </summary>
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
    Task RefreshTokenAsync(CancellationToken cancellationToken = default);
    void InvalidateToken();
}
