/*
 * Talks to a licensing control plane over HTTP for activation, heartbeats, evaluation reports, and
 * configurator reserve, release and status calls. Each call posts a JSON payload built from the
 * license key or machine fingerprint plus the app and OS version strings. Responses are read as an
 * envelope with Success, Data and Message. Every call except the evaluation report catches all
 * exceptions, logs a warning and returns null. Callers can therefore tell an unreachable server
 * (null) from a server answer (a result object that may be unsuccessful).
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using SyviRa.Api.Configuration;

namespace SyviRa.Api.Licensing;

public sealed class ControlPlaneClient : IControlPlaneClient
{
    private readonly HttpClient _http;
    private readonly ILogger<ControlPlaneClient> _logger;
    private readonly string _appVersion;

    /// <summary>
    /// BaseAddress is replaced only when a URL is configured; otherwise the injected client keeps
    /// its own base address, which the relative request paths below need in order to resolve.
    /// </summary>
    public ControlPlaneClient(HttpClient http, IOptions<ActivationOptions> options, ILogger<ControlPlaneClient> logger)
    {
        _http = http;
        _logger = logger;
        if (!string.IsNullOrWhiteSpace(options.Value.ControlPlaneUrl))
            _http.BaseAddress = new Uri(options.Value.ControlPlaneUrl);
        // Falls back to "0.0.0" when the assembly carries no version, so payloads always include a
        // non-null version string.
        _appVersion = typeof(ControlPlaneClient).Assembly.GetName().Version?.ToString() ?? "0.0.0";
    }

    /// <summary>
    /// Unlike the other calls there is no try/catch here: network errors and non-2xx responses
    /// (through EnsureSuccessStatusCode) reach the caller as exceptions.
    /// </summary>
    public async Task ReportEvaluationAsync(string fingerprint, CancellationToken ct = default)
    {
        using var resp = await _http.PostAsJsonAsync("/api/activation/evaluation",
            new { machineFingerprint = fingerprint, appVersion = _appVersion, osVersion = Environment.OSVersion.VersionString }, ct);
        resp.EnsureSuccessStatusCode();
    }

    public async Task<ActivateResult?> ActivateAsync(string licenseKey, string fingerprint, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.PostAsJsonAsync("/api/activation/activate",
                new ActivatePayload(licenseKey, fingerprint, _appVersion, Environment.OSVersion.VersionString), ct);
            // The body is parsed before the status is checked, so an error response carrying an
            // envelope still supplies its Message; a body that is not valid JSON throws and ends
            // in the catch, returning null as if unreachable.
            var body = await resp.Content.ReadFromJsonAsync<Envelope<ActivateData>>(ct);
            if (resp.IsSuccessStatusCode && body is { Success: true, Data: not null })
                return new ActivateResult(true, null, body.Data.Token);
            // Without an envelope message the reason is built from the status, for example
            // "http_403" for a 403 response.
            return new ActivateResult(false, body?.Message ?? $"http_{(int)resp.StatusCode}", null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Activation call to control-plane failed (unreachable).");
            return null;
        }
    }

    public async Task<HeartbeatResult?> HeartbeatAsync(string licenseKey, string fingerprint, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.PostAsJsonAsync("/api/activation/heartbeat",
                new ActivatePayload(licenseKey, fingerprint, _appVersion, Environment.OSVersion.VersionString), ct);
            var body = await resp.Content.ReadFromJsonAsync<Envelope<HeartbeatData>>(ct);
            // Any envelope with Data is accepted, whatever the HTTP status or Success flag, and
            // the status string is passed on exactly as the server sent it.
            if (body?.Data is not null)
                return new HeartbeatResult(body.Data.Status, body.Data.Reason, body.Data.Token);
            // "Unknown" marks a reply that arrived but had no Data, which differs from the null
            // returned when the call itself failed.
            return new HeartbeatResult("Unknown", body?.Message, null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Heartbeat call to control-plane failed (unreachable).");
            return null;
        }
    }

    public async Task<ConfiguratorReservationResult?> ReserveConfiguratorAsync(string licenseKey, string fingerprint, Guid projectId, string projectName, string? customerName = null, string? domain = null, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.PostAsJsonAsync("/api/configurators/reserve",
                new ReserveConfiguratorPayload(licenseKey, fingerprint, projectId, projectName, customerName, domain), ct);
            var body = await resp.Content.ReadFromJsonAsync<Envelope<ConfiguratorGrantDto>>(ct);
            // Success requires both a 2xx status and an envelope with Success and Data; the status
            // code and message are returned either way so callers can act on a refusal.
            return new ConfiguratorReservationResult(resp.IsSuccessStatusCode && body is { Success: true, Data: not null }, (int)resp.StatusCode, body?.Message, body?.Data);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Configurator reservation call to control-plane failed.");
            return null;
        }
    }

    public async Task<ConfiguratorReleaseResult?> ReleaseConfiguratorAsync(string licenseKey, string fingerprint, Guid projectId, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.PostAsJsonAsync("/api/configurators/release",
                new ReleaseConfiguratorPayload(licenseKey, fingerprint, projectId), ct);
            // Only Success and Message are read, so the Data type is left as object.
            var body = await resp.Content.ReadFromJsonAsync<Envelope<object>>(ct);
            return new ConfiguratorReleaseResult(resp.IsSuccessStatusCode && body is { Success: true }, (int)resp.StatusCode, body?.Message);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Configurator release call to control-plane failed.");
            return null;
        }
    }

    public async Task<ConfiguratorStatusResult?> GetConfiguratorStatusAsync(string licenseKey, string fingerprint, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.PostAsJsonAsync("/api/configurators/status",
                new ConfiguratorStatusPayload(licenseKey, fingerprint), ct);
            var body = await resp.Content.ReadFromJsonAsync<Envelope<ConfiguratorStatusData>>(ct);
            // Grants defaults to an empty list when absent, so callers never see null grants;
            // Limit, Used and Remaining stay null if the server omits them.
            return new ConfiguratorStatusResult(resp.IsSuccessStatusCode && body is { Success: true, Data: { Grants: not null } }, (int)resp.StatusCode, body?.Message, body?.Data?.Grants ?? [])
            {
                Limit = body?.Data?.Limit,
                Used = body?.Data?.Used,
                Remaining = body?.Data?.Remaining
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Configurator status call to control-plane failed.");
            return null;
        }
    }

    /// <summary>
    /// PostAsJsonAsync uses web serializer defaults, so these records go out with camelCase
    /// property names, matching the anonymous object in the evaluation report.
    /// </summary>
    private sealed record ActivatePayload(string LicenseKey, string MachineFingerprint, string AppVersion, string OsVersion);
    private sealed record ReserveConfiguratorPayload(string LicenseKey, string MachineFingerprint, Guid ProjectId, string ProjectName, string? CustomerName, string? Domain);
    private sealed record ReleaseConfiguratorPayload(string LicenseKey, string MachineFingerprint, Guid ProjectId);
    private sealed record ConfiguratorStatusPayload(string LicenseKey, string MachineFingerprint);
    private sealed record ConfiguratorStatusData(List<ConfiguratorGrantDto> Grants, int? Limit, int? Used, int? Remaining);
    private sealed record Envelope<T>(bool Success, T? Data, string? Message);
    private sealed record ActivateData(Guid InstallationId, string AccountName, DateTime ValidUntil, EntitlementTokenDto Token);
    /// <summary>
    /// Token is nullable here but required in ActivateData, so a heartbeat result may carry a
    /// status with no new token.
    /// </summary>
    private sealed record HeartbeatData(string Status, string? Reason, EntitlementTokenDto? Token);
}
