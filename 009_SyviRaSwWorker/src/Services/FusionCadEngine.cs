using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SyviRa.Core.Cad;
using SyviRa.SwWorker.Configuration;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Drives Fusion through the FusionBridge add-in, which runs inside Fusion. The bridge is not part of
/// this project, which holds only where its connection descriptor lies and that it may refuse a
/// command as busy (FusionOptions); the protocol below is assumed, the least the callers need: the
/// descriptor names {"url", "token"}; GET status answers {ready, busy}; POST generate takes a
/// NativeCadGeneration and answers the files it wrote; POST catalog takes the claimed work and
/// answers a FusionCatalogReply. A busy refusal (409) is retried until BusyWaitSeconds have passed.
/// </summary>
public sealed class FusionCadEngine : ICadEngineAdapter
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly TimeSpan BusyRetryDelay = TimeSpan.FromSeconds(2);

    private readonly FusionOptions _options;
    private readonly IHttpClientFactory _http;
    private readonly ILogger<FusionCadEngine> _logger;

    public FusionCadEngine(IOptions<FusionOptions> options, IHttpClientFactory http, ILogger<FusionCadEngine> logger)
    {
        _options = options.Value;
        _http = http;
        _logger = logger;
    }

    public string Engine => CadEngines.Fusion;

    /// <summary>Fusion counts as busy while the bridge is absent or reports a command in progress.</summary>
    public async Task<bool> IsBusyAsync(CancellationToken cancellationToken) =>
        await StatusAsync(cancellationToken) is not { Ready: true, Busy: false };

    public async Task<bool> IsCatalogReadyAsync(CancellationToken cancellationToken) =>
        await StatusAsync(cancellationToken) is { Ready: true };

    public async Task<IReadOnlyList<CadOutputFile>> GenerateAsync(NativeCadGeneration generation, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(generation.OutputDirectory);
        var reply = await SendAsync<FusionGenerateReply>("generate", generation, cancellationToken);
        return reply.Files;
    }

    public Task<FusionCatalogReply> CatalogAsync(FusionCatalogWork work, CancellationToken cancellationToken) =>
        SendAsync<FusionCatalogReply>("catalog", work, cancellationToken);

    private async Task<FusionBridgeStatus?> StatusAsync(CancellationToken cancellationToken)
    {
        if (Connection() is not { } connection)
        {
            return null;
        }

        try
        {
            using var client = Client(connection, TimeSpan.FromSeconds(10));
            return await client.GetFromJsonAsync<FusionBridgeStatus>("status", Json, cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            _logger.LogDebug(ex, "FusionBridge does not answer at {Url}", connection.Url);
            return null;
        }
    }

    private async Task<T> SendAsync<T>(string command, object body, CancellationToken cancellationToken)
    {
        var connection = Connection()
            ?? throw new InvalidOperationException($"FusionBridge is not running: {_options.GetConnectionFilePath()} is missing.");
        using var client = Client(connection, TimeSpan.FromSeconds(_options.TimeoutSeconds));
        var busyUntil = DateTime.UtcNow.AddSeconds(_options.BusyWaitSeconds);
        while (true)
        {
            using var response = await client.PostAsJsonAsync(command, body, Json, cancellationToken);
            if (response.StatusCode == HttpStatusCode.Conflict && DateTime.UtcNow < busyUntil)
            {
                await Task.Delay(BusyRetryDelay, cancellationToken);
                continue;
            }

            if (!response.IsSuccessStatusCode)
            {
                var detail = await response.Content.ReadAsStringAsync(cancellationToken);
                throw new InvalidOperationException($"FusionBridge refused {command} ({(int)response.StatusCode}): {detail}");
            }

            return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken)
                ?? throw new InvalidOperationException($"FusionBridge sent no reply to {command}.");
        }
    }

    private FusionBridgeConnection? Connection()
    {
        var path = _options.GetConnectionFilePath();
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<FusionBridgeConnection>(File.ReadAllText(path), Json) : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            _logger.LogWarning(ex, "Cannot read the FusionBridge connection file {Path}", path);
            return null;
        }
    }

    private HttpClient Client(FusionBridgeConnection connection, TimeSpan timeout)
    {
        var client = _http.CreateClient(nameof(FusionCadEngine));
        client.BaseAddress = new Uri(connection.Url.TrimEnd('/') + "/");
        client.Timeout = timeout;
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", connection.Token);
        return client;
    }

    private sealed record FusionBridgeConnection(string Url, string Token);

    private sealed record FusionBridgeStatus(bool Ready, bool Busy);

    private sealed record FusionGenerateReply(List<CadOutputFile> Files);
}

/// <summary>What the bridge answers to a catalog command: the hub it read and the page it found.</summary>
public sealed record FusionCatalogReply(string HubId, string HubName, FusionCatalogResult Result);
