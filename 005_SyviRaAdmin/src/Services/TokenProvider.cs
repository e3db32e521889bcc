/*
 * Holds the access and refresh tokens used by the app's HTTP calls. It trades the refresh token
 * for a new pair by posting it to /api/auth/refresh through a separate named client. A one-slot
 * semaphore lets only one refresh run at a time.
 */
using System.Net.Http.Json;

namespace SyviRa.Admin.Services;

public sealed class TokenProvider : ITokenProvider
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly SemaphoreSlim _refreshGate = new(1, 1);

    public TokenProvider(IHttpClientFactory httpClientFactory) => _httpClientFactory = httpClientFactory;

    public string? Token { get; set; }

    public string? RefreshToken { get; set; }

    public async Task<bool> TryRefreshAsync(CancellationToken cancellationToken = default)
    {
        var rt = RefreshToken;
        if (string.IsNullOrEmpty(rt))
        {
            return false;
        }

        await _refreshGate.WaitAsync(cancellationToken);
        try
        {
            // If another caller swapped the refresh token while this one waited, no second request
            // is made; success then depends on whether an access token is now held.
            if (!string.Equals(rt, RefreshToken, StringComparison.Ordinal))
            {
                return !string.IsNullOrEmpty(Token);
            }

            using var http = _httpClientFactory.CreateClient("SyviRaApiRefresh");
            using var response = await http.PostAsJsonAsync("/api/auth/refresh", new { refreshToken = rt }, cancellationToken);
            // A rejected refresh clears both tokens, so AuthHttpMessageHandler stops attempting
            // refreshes after later 401s.
            if (!response.IsSuccessStatusCode)
            {
                Token = null;
                RefreshToken = null;
                return false;
            }

            var envelope = await response.Content.ReadFromJsonAsync<Models.SyviRaApiResponse<Models.LoginResponse>>(cancellationToken);
            if (envelope is not null && envelope.Success && envelope.Data is not null)
            {
                Token = envelope.Data.AccessToken;
                RefreshToken = envelope.Data.RefreshToken;
                return true;
            }

            Token = null;
            RefreshToken = null;
            return false;
        }
        catch
        {
            return false;
        }
        finally
        {
            _refreshGate.Release();
        }
    }
}
