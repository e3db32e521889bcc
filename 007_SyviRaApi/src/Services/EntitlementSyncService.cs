using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SyviRa.Api.Configuration;
using SyviRa.Api.Licensing;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Services;

/// <summary>
/// Phone-home with the control-plane: first pass sends /activate (persisting the
/// token via <see cref="SyviRa.Api.Licensing.ILicenseGate"/>), subsequent passes
/// send /heartbeat. Runs on a periodic timer of at least one minute; failures are
/// logged and retried on the next tick.
/// </summary>
public sealed class EntitlementSyncService : BackgroundService
{
    private readonly LicenseActivationService _activation;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IMachineFingerprintProvider _fingerprint;
    private readonly ILicenseGate _gate;
    private readonly ActivationOptions _options;
    private readonly ILogger<EntitlementSyncService> _logger;

    public EntitlementSyncService(
        LicenseActivationService activation,
        IServiceScopeFactory scopeFactory,
        IMachineFingerprintProvider fingerprint,
        ILicenseGate gate,
        IOptions<ActivationOptions> options,
        ILogger<EntitlementSyncService> logger)
    {
        _activation = activation;
        _scopeFactory = scopeFactory;
        _fingerprint = fingerprint;
        _gate = gate;
        _options = options.Value;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!_options.EnforceActivation)
        {
            _logger.LogInformation("Activation disabled (EnforceActivation=false) — no phone-home.");
            return;
        }
        if (string.IsNullOrWhiteSpace(_options.ControlPlaneUrl))
        {
            _logger.LogWarning("No control-plane URL configured; installation reporting disabled.");
            return;
        }

        var first = true;
        // Clamps the interval to at least one minute: 0 or -5 gives 1 minute, 15 stays 15.
        var period = TimeSpan.FromMinutes(Math.Max(1, _options.HeartbeatIntervalMinutes));
        using var timer = new PeriodicTimer(period);

        // A do/while runs the first cycle at startup; only later cycles wait for a timer tick.
        do
        {
            // Serialize onto the shared key lock so a cycle does not overlap with
            // other key-related work.
            await _activation.SyncLock.WaitAsync(stoppingToken);
            // The try begins only after the lock is acquired. A cancelled WaitAsync throws before
            // this point, so it never releases a lock it does not hold.
            try
            {
                // SafeAsync swallows every failure, so one bad cycle never stops the loop.
                await SafeAsync(async () =>
                {
                    var fp = _fingerprint.GetFingerprint();

                    if (string.IsNullOrWhiteSpace(_options.LicenseKey))
                    {
                        // No key: report this evaluation install to the control-plane.
                        using var scope = _scopeFactory.CreateScope();
                        var cp = scope.ServiceProvider.GetRequiredService<IControlPlaneClient>();
                        await cp.ReportEvaluationAsync(fp, stoppingToken);
                    }
                    else if (first)
                    {
                        await ActivateAsync(fp, stoppingToken);
                    }
                    else
                    {
                        await HeartbeatAsync(fp, stoppingToken);
                    }
                });

                // This is cleared even when activation failed or was unreachable, or when no key
                // is set. Later ticks send heartbeats, and activation is retried only when a
                // heartbeat reports NotFound.
                first = false;
            }
            finally
            {
                _activation.SyncLock.Release();
            }
        } while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    private async Task SafeAsync(Func<Task> action)
    {
        // Cancellation is swallowed here too. Shutdown then ends the loop through
        // WaitForNextTickAsync or the lock wait.
        try { await action(); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Entitlement sync cycle failed — will retry next tick.");
        }
    }

    private async Task ActivateAsync(string fp, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var client = scope.ServiceProvider.GetRequiredService<IControlPlaneClient>();

        var result = await client.ActivateAsync(_options.LicenseKey!, fp, ct);
        // Null means unreachable. No token is applied and no reconciliation runs.
        if (result is null)
        {
            _logger.LogWarning("Activation: control-plane unreachable — relying on offline grace.");
            return;
        }
        if (!result.Success)
        {
            _logger.LogCritical("Activation rejected by control-plane: {Reason}", result.Reason);
            return;
        }

        // Persist the token via the gate.
        if (result.Token is not null) _gate.ApplyToken(result.Token);

        // Uses this scope's provider, so the AppDbContext lives only as long as this activation.
        await SyncConfiguratorStatusAsync(scope.ServiceProvider, client, fp, ct);
        _logger.LogInformation("Activated against control-plane.");
    }

    private async Task HeartbeatAsync(string fp, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var client = scope.ServiceProvider.GetRequiredService<IControlPlaneClient>();

        var result = await client.HeartbeatAsync(_options.LicenseKey!, fp, ct);
        if (result is null) return; // offline this tick

        // The token is applied before the status checks, so it is applied even on a NotFound
        // heartbeat.
        if (result.Token is not null) _gate.ApplyToken(result.Token);

        // Configurator publication reconciliation rides on the entitlement
        // heartbeat: pull the full grant manifest, apply grants whose server
        // valid-until moved and unpublish projects whose grant is gone.
        if (result.Status == "Active")
        {
            await SyncConfiguratorStatusAsync(scope.ServiceProvider, client, fp, ct);
        }

        // If the control-plane no longer knows this install, re-activate.
        if (result.Status == "NotFound")
        {
            _logger.LogWarning("Heartbeat: not activated on control-plane — re-activating.");
            // Re-activation opens its own scope, separate from this heartbeat's.
            await ActivateAsync(fp, ct);
        }
    }

    /// <summary>
    /// Reconciles this install's published configurators against the control-plane
    /// grant manifest. A published project is unpublished when its grant is no
    /// longer in the manifest; a grant present in the manifest is pushed through
    /// TryApplyGrant, which may renew its expiry or restore a project in grace.
    /// Best-effort: an unsuccessful or missing response leaves local state untouched.
    /// </summary>
    internal async Task SyncConfiguratorStatusAsync(
        IServiceProvider services,
        IControlPlaneClient client,
        string fingerprint,
        CancellationToken ct)
    {
        var status = await client.GetConfiguratorStatusAsync(_options.LicenseKey!, fingerprint, ct);
        if (status is null || !status.Success) return;

        // A duplicate ProjectId throws here. SafeAsync catches it, so nothing is saved this cycle.
        var grants = status.Grants.ToDictionary(g => g.ProjectId);
        var db = services.GetRequiredService<AppDbContext>();
        // Grace projects are loaded only if their publish details survive, because only those can
        // be restored.
        var published = await db.Projects
            .Where(p => (p.Status == ProjectStatus.Published && p.PublishedReservationId != null)
                     || (p.Status == ProjectStatus.Grace
                         && p.PublishedAt != null
                         && p.PublishedCustomerName != null
                         && p.PublishedDomain != null))
            .ToListAsync(ct);

        var configurators = services.GetRequiredService<IPublishedConfiguratorLicenseService>();
        var revoked = 0;
        var renewed = 0;
        var restored = 0;
        foreach (var project in published)
        {
            if (!grants.TryGetValue(project.Id, out var grant))
            {
                // A Grace project with no grant is already unpublished and is left as it is.
                if (project.Status == ProjectStatus.Published)
                {
                    project.Status = ProjectStatus.Grace;
                    project.UpdatedAt = DateTime.UtcNow;
                    // Clears every stored grant field, so nothing from the revoked grant stays on
                    // the project.
                    project.PublishedReservationId = null;
                    project.PublishedGrantAccountId = null;
                    project.PublishedGrantInstallationId = null;
                    project.PublishedGrantValidUntil = null;
                    project.PublishedGrantSignature = null;
                    revoked++;
                }
                continue;
            }

            // Captured before TryApplyGrant because that call may overwrite the valid-until.
            var priorValidUntil = project.PublishedGrantValidUntil;
            var applied = configurators.TryApplyGrant(project, grant);
            if (applied)
            {
                // A restored project counts only as restored, never also as renewed.
                if (project.Status == ProjectStatus.Grace)
                {
                    project.Status = ProjectStatus.Published;
                    project.UpdatedAt = DateTime.UtcNow;
                    restored++;
                }
                else if (project.PublishedGrantValidUntil != priorValidUntil)
                {
                    renewed++;
                }
            }
        }

        // Saves only when a counter moved; with nothing counted, no SaveChangesAsync call is made.
        if (revoked > 0 || renewed > 0 || restored > 0)
        {
            await db.SaveChangesAsync(ct);
        }
        if (revoked > 0)
        {
            _logger.LogWarning("Unpublished {Count} centrally revoked configurator(s).", revoked);
        }
        if (renewed > 0)
        {
            _logger.LogInformation("Renewed {Count} configurator grant(s).", renewed);
        }
        if (restored > 0)
        {
            _logger.LogInformation("Restored {Count} publication(s) with valid central grants.", restored);
        }
    }
}
