using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SyviRa.SwWorker.Configuration;
using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Signs in to the API with the configured worker account (POST /api/auth/login) and keeps the
/// access token until shortly before it expires.
/// </summary>
public sealed class AuthenticationService : IAuthenticationService
{
    // A token this close to its expiry is renewed rather than sent.
    private static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes(1);

    private readonly ISyviRaApiClient _api;
    private readonly SyviRaApiOptions _options;
    private readonly ILogger<AuthenticationService> _logger;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private string? _token;
    private DateTime _expiresAtUtc;

    public AuthenticationService(ISyviRaApiClient api, IOptions<SyviRaApiOptions> options, ILogger<AuthenticationService> logger)
    {
        _api = api;
        _options = options.Value;
        _logger = logger;
    }

    public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
    {
        if (Current() is { } token)
        {
            return token;
        }

        await _lock.WaitAsync(cancellationToken);
        try
        {
            // Another caller may have signed in while this one waited.
            if (Current() is { } fresh)
            {
                return fresh;
            }

            await LoginAsync();
            return _token!;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task RefreshTokenAsync(CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            await LoginAsync();
        }
        finally
        {
            _lock.Release();
        }
    }

    public void InvalidateToken() => _token = null;

    private string? Current() => _token is not null && DateTime.UtcNow < _expiresAtUtc - RenewBefore ? _token : null;

    private async Task LoginAsync()
    {
        if (string.IsNullOrWhiteSpace(_options.Username) || string.IsNullOrWhiteSpace(_options.Password))
        {
            throw new InvalidOperationException(
                $"Set {SyviRaApiOptions.SectionName}:Username and {SyviRaApiOptions.SectionName}:Password to a Worker account.");
        }

        var response = await _api.LoginAsync(new LoginRequest(_options.Username, _options.Password));
        if (!response.Success || string.IsNullOrEmpty(response.Data?.AccessToken))
        {
            throw new InvalidOperationException($"Sign-in to {_options.BaseUrl} as {_options.Username} failed: {response.Message}");
        }

        _token = response.Data.AccessToken;
        _expiresAtUtc = response.Data.ExpiresAt.Kind == DateTimeKind.Local
            ? response.Data.ExpiresAt.ToUniversalTime()
            : DateTime.SpecifyKind(response.Data.ExpiresAt, DateTimeKind.Utc);
        _logger.LogInformation("Signed in to {BaseUrl} as {Username}", _options.BaseUrl, _options.Username);
    }
}
