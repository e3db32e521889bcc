/*
 * Logs in through the API and keeps the returned access token, user email and roles in memory,
 * mirroring the access and refresh tokens into the shared token provider. After login or logout it
 * sets or clears the Bearer header on the client the factory creates for the name "SyviRaApi".
 * IsAuthenticated depends only on the token being non-empty.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using SyviRa.Admin.Models;

namespace SyviRa.Admin.Services;

public sealed class AuthService : IAuthService
{
    private readonly ISyviRaApi _api;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ITokenProvider _tokenProvider;
    public string? Token { get; private set; }
    public string? Username { get; private set; }
    public string[]? Roles { get; private set; }
    public bool IsAuthenticated => !string.IsNullOrEmpty(Token);

    public AuthService(ISyviRaApi api, IHttpClientFactory httpClientFactory, ITokenProvider tokenProvider)
    {
        _api = api;
        _httpClientFactory = httpClientFactory;
        _tokenProvider = tokenProvider;
    }

    public async Task<bool> LoginAsync(string username, string password)
    {
        try
        {
            var request = new LoginRequest(username, password);
            var response = await _api.LoginAsync(request);

            // A rejected login returns before any assignment, so the previous token and user state
            // stay as they were.
            if (!response.Success || response.Data is null)
                return false;

            Token = response.Data.AccessToken;
            Username = response.Data.User.Email;
            Roles = response.Data.User.Roles;
            _tokenProvider.Token = Token;
            _tokenProvider.RefreshToken = response.Data.RefreshToken;

            UpdateHttpClientAuthorization();
            return true;
        }
        catch
        {
            // Exceptions from the call are reported the same way as wrong credentials: false.
            return false;
        }
    }

    public void Logout()
    {
        Token = null;
        Username = null;
        Roles = null;
        _tokenProvider.Token = null;
        _tokenProvider.RefreshToken = null;
        // Clearing the header keeps later requests on that client from carrying the old token.
        UpdateHttpClientAuthorization();
    }

    private void UpdateHttpClientAuthorization()
    {
        var client = _httpClientFactory.CreateClient("SyviRaApi");
        if (!string.IsNullOrEmpty(Token))
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        }
        else
        {
            client.DefaultRequestHeaders.Authorization = null;
        }
    }
}
