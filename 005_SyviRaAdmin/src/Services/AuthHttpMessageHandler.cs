/*
 * Attaches the current access token as a Bearer header to each outgoing request. When the server
 * answers 401 to a non-auth endpoint while a refresh token is held, it asks the token provider to
 * refresh once, then sends a copy of the request with the new token. The tokens live in the
 * provider, and this handler only reads them and triggers the refresh.
 */
using System.Net;

namespace SyviRa.Admin.Services;

public sealed class AuthHttpMessageHandler : DelegatingHandler
{
    private readonly ITokenProvider _tokenProvider;

    public AuthHttpMessageHandler(ITokenProvider tokenProvider) => _tokenProvider = tokenProvider;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        ApplyBearer(request);
        var response = await base.SendAsync(request, cancellationToken);

        // Requests under /api/auth/ are never retried, so a failed login or refresh call returns
        // its 401 as is instead of starting another refresh.
        var isAuthEndpoint = request.RequestUri?.AbsolutePath.Contains("/api/auth/", StringComparison.OrdinalIgnoreCase) == true;
        if (response.StatusCode != HttpStatusCode.Unauthorized || isAuthEndpoint || string.IsNullOrEmpty(_tokenProvider.RefreshToken))
        {
            return response;
        }

        var refreshed = await _tokenProvider.TryRefreshAsync(cancellationToken);
        if (!refreshed)
        {
            return response;
        }

        response.Dispose();

        // A sent request cannot be sent again, so a fresh copy is built with the body buffered and
        // the headers copied; the header is then set again to replace the old token.
        var retry = await CloneAsync(request);
        ApplyBearer(retry);
        return await base.SendAsync(retry, cancellationToken);
    }

    private void ApplyBearer(HttpRequestMessage request)
    {
        var token = _tokenProvider.Token;
        request.Headers.Authorization = string.IsNullOrEmpty(token) ? null : new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
    }

    private static async Task<HttpRequestMessage> CloneAsync(HttpRequestMessage request)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };

        if (request.Content is not null)
        {
            var bytes = await request.Content.ReadAsByteArrayAsync();
            clone.Content = new ByteArrayContent(bytes);
            foreach (var header in request.Content.Headers)
            {
                clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        foreach (var header in request.Headers)
        {
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        foreach (var option in request.Options)
        {
            ((IDictionary<string, object?>)clone.Options)[option.Key] = option.Value;
        }

        return clone;
    }
}
