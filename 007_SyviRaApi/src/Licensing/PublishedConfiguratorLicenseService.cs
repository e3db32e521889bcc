/*
 * Links published configurators to control-plane grants. ReserveAsync asks the control plane for a
 * reservation and accepts it only if the returned grant verifies, ReleaseAsync frees it,
 * TryApplyGrant stores a verified grant on the project, and HasValidGrant later re-checks those
 * stored fields. The signed payload includes this machine's fingerprint. When EnforceActivation is
 * off, reserve, release and HasValidGrant report success without contacting the control plane.
 */
using SyviRa.Api.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using SyviRa.Api.DTOs.Projects;
using SyviRa.Core.Entities;
using SyviRa.Core.Licensing;
using System.Net;

namespace SyviRa.Api.Licensing;

public sealed class PublishedConfiguratorLicenseService : IPublishedConfiguratorLicenseService
{
    private readonly IControlPlaneClient _client;
    private readonly IMachineFingerprintProvider _fingerprint;
    private readonly ActivationOptions _options;
    private readonly ILicenseService _signatures;
    private readonly IHttpContextAccessor? _httpContext;

    public PublishedConfiguratorLicenseService(
        IControlPlaneClient client,
        IMachineFingerprintProvider fingerprint,
        IOptions<ActivationOptions> options,
        IHttpContextAccessor? httpContext = null)
    {
        _client = client;
        _fingerprint = fingerprint;
        _options = options.Value;
        _httpContext = httpContext;
        // One verifier is built here from the key EmbeddedLicensingKey resolves against the
        // configured key, and is reused for every check.
        _signatures = new LicenseService(EmbeddedLicensingKey.Resolve(_options.PublicKeyBase64));
    }

    public async Task<ConfiguratorReservationResult> ReserveAsync(
        Project project, string? customerName, string? domain, CancellationToken ct = default)
    {
        // Local/engineering mode for setups without a control-plane
        // licence (development, or hosting a grant issued elsewhere).
        if (!_options.EnforceActivation)
            return new ConfiguratorReservationResult(true, 200, null, null);
        var result = await _client.ReserveConfiguratorAsync(
            _options.LicenseKey, _fingerprint.GetFingerprint(), project.Id, project.Name,
            customerName, domain, ct);

        // A null client result is read as an unreachable control plane and mapped to 503.
        if (result is null)
            return new ConfiguratorReservationResult(false, 503, "control_plane_unreachable", null);
        // Failed reservations are returned unchanged, keeping the control plane's status and
        // reason.
        if (!result.Success)
            return result;
        // A success that carries no grant is treated as a bad upstream reply (502).
        if (result.Grant is null)
            return new ConfiguratorReservationResult(false, 502, "missing_configurator_grant", null);

        // Even a successful reservation is rejected unless its grant is unexpired and its
        // signature matches this machine's payload.
        return Verify(result.Grant)
            ? result
            : new ConfiguratorReservationResult(false, 502, "invalid_configurator_grant", null);
    }

    public async Task<ConfiguratorReleaseResult> ReleaseAsync(Project project, CancellationToken ct = default)
    {
        if (!_options.EnforceActivation)
            return new ConfiguratorReleaseResult(true, 200, null);
        var result = await _client.ReleaseConfiguratorAsync(
            _options.LicenseKey, _fingerprint.GetFingerprint(), project.Id, ct);
        // As with reserving, a null release result becomes a 503.
        return result ?? new ConfiguratorReleaseResult(false, 503, "control_plane_unreachable");
    }

    public bool HasValidGrant(Project project)
    {
        if (!_options.EnforceActivation)
            return true;

        // Local/engineering mode for projects that carry no grant at all.
        // Requires a direct loopback connection and is scoped to explicitly
        // listed project ids so it cannot become a global bypass.
        var remote = _httpContext?.HttpContext?.Connection.RemoteIpAddress;
        if (_options.LocalTestProjectIds.Contains(project.Id) &&
            remote is not null &&
            IPAddress.IsLoopback(remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4() : remote) &&
            project.PublishedReservationId is null &&
            project.PublishedGrantAccountId is null &&
            project.PublishedGrantInstallationId is null &&
            project.PublishedGrantValidUntil is null &&
            string.IsNullOrEmpty(project.PublishedGrantSignature) &&
            string.IsNullOrEmpty(project.PublishedCustomerName) &&
            string.IsNullOrEmpty(project.PublishedDomain))
        {
            return true;
        }

        // Any missing id, validity date or signature means there is no grant to verify.
        if (project.PublishedReservationId is not { } reservationId ||
            project.PublishedGrantAccountId is not { } accountId ||
            project.PublishedGrantInstallationId is not { } installationId ||
            project.PublishedGrantValidUntil is not { } validUntil ||
            string.IsNullOrWhiteSpace(project.PublishedGrantSignature))
        {
            return false;
        }

        // An Unspecified date is taken as UTC. Otherwise ToUniversalTime would treat it as local
        // time and shift it: 12:00 on a UTC+2 host would become 10:00.
        if (validUntil.Kind == DateTimeKind.Unspecified)
            validUntil = DateTime.SpecifyKind(validUntil, DateTimeKind.Utc);
        if (validUntil.ToUniversalTime() < DateTime.UtcNow)
            return false;

        // The payload is rebuilt from the stored fields and the current fingerprint, so any
        // changed field makes the signature check fail.
        var payload = ConfiguratorGrantPayload.Build(
            accountId, installationId, _fingerprint.GetFingerprint(),
            project.Id, reservationId, validUntil);
        return _signatures.VerifyPayload(payload, project.PublishedGrantSignature);
    }

    public bool TryApplyGrant(Project project, ConfiguratorGrantDto grant)
    {
        // A grant for another project is refused before its signature is checked, and on false the
        // project is left unchanged.
        if (grant.ProjectId != project.Id || !Verify(grant))
            return false;

        // Only the grant fields are copied; customer name and domain are not set here.
        project.PublishedReservationId = grant.ReservationId;
        project.PublishedGrantAccountId = grant.AccountId;
        project.PublishedGrantInstallationId = grant.InstallationId;
        project.PublishedGrantValidUntil = grant.ValidUntilUtc;
        project.PublishedGrantSignature = grant.Signature;
        return true;
    }

    private bool Verify(ConfiguratorGrantDto grant)
    {
        // An expired grant is refused before any signature work.
        if (grant.ValidUntilUtc.ToUniversalTime() < DateTime.UtcNow)
            return false;

        var payload = ConfiguratorGrantPayload.Build(
            grant.AccountId,
            grant.InstallationId,
            _fingerprint.GetFingerprint(),
            grant.ProjectId,
            grant.ReservationId,
            grant.ValidUntilUtc);

        return _signatures.VerifyPayload(payload, grant.Signature);
    }
}
