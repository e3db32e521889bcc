using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyviRa.Api.Configuration;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Licensing;
using SyviRa.Api.Localization;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Controllers;

/// <summary>The configurator's public-change quota, as the server knows it right now.</summary>
/// <param name="Limit">The licence's monthly allowance, or <see langword="null"/> when unlimited.</param>
/// <param name="Used">How many projects count as published.</param>
/// <param name="Remaining"><see langword="null"/> when unlimited.</param>
/// <param name="AlreadyReserved">Whether the requested project's next publication is covered by a grant
/// already held. Always <see langword="false"/> without a project.</param>
/// <param name="RequestMoreUrl">A ready-to-open <c>mailto:</c> to the vendor, prefilled with the limit, the
/// used count and the remaining count.</param>
public sealed record PublicationQuota(
    int? Limit,
    int Used,
    int? Remaining,
    bool AlreadyReserved,
    string RequestMoreUrl);

/// <summary>Read-only view of how much change the configurator may still publish this month.</summary>
[ApiController]
[Route("api/publication-quota")]
[Authorize(Roles = "Admin")]
public sealed class PublicationQuotaController : LocalizedControllerBase
{
    private readonly IControlPlaneClient _client;
    private readonly IMachineFingerprintProvider _fingerprint;
    private readonly IOptions<ActivationOptions> _options;
    private readonly AppDbContext _db;

    public PublicationQuotaController(
        IControlPlaneClient client,
        IMachineFingerprintProvider fingerprint,
        IOptions<ActivationOptions> options,
        AppDbContext db)
    {
        _client = client;
        _fingerprint = fingerprint;
        _options = options;
        _db = db;
    }

    [HttpGet]
    public async Task<IActionResult> Get(
        CancellationToken ct,
        [FromQuery] Guid? projectId = null)
    {
        int? limit;
        int used;
        int? remaining;
        var alreadyReserved = false;

        // When activation is off, no control plane call is made and alreadyReserved always stays
        // false.
        if (!_options.Value.EnforceActivation)
        {
            // Activation is not enforced: there is no allowance to report, but the published count is
            // still taken from the local projects.
            used = await _db.Projects.CountAsync(p => p.Status == ProjectStatus.Published, ct);
            limit = null;
            remaining = null;
        }
        else
        {
            // The licence key and this machine's fingerprint identify the configurator to the
            // control plane.
            var status = await _client.GetConfiguratorStatusAsync(
                _options.Value.LicenseKey, _fingerprint.GetFingerprint(), ct);

            // A control plane that cannot be reached must not be reported as a zero used and a full
            // remaining; report it as unavailable instead.
            if (status is null || !status.Success || status.Used is null)
                return StatusCode(status?.StatusCode >= 400 ? status.StatusCode : 503,
                    ApiResponse<object>.ErrorResult(
                        status?.Reason is not null ? Translate(status.Reason) : Text(ApiTexts.QuotaUnavailable), null));

            limit = status.Limit;
            used = status.Used.Value;
            remaining = status.Remaining;
            // A grant for this project means its next publication is already paid for; without a
            // projectId this stays false.
            alreadyReserved = projectId.HasValue && status.Grants.Any(g => g.ProjectId == projectId);
        }

        // Unlimited values are shown as localized text in the mail body rather than left blank.
        var prefilled = Text(ApiTexts.QuotaRequestBody,
            limit?.ToString() ?? Text(ApiTexts.QuotaUnlimited),
            used,
            remaining?.ToString() ?? Text(ApiTexts.QuotaUnlimited));
        // Subject and body are percent-escaped so line breaks, spaces and ampersands in the
        // localized text survive inside the mailto URL.
        var mailto = "mailto:info@vendor.example?subject=" + Uri.EscapeDataString(Text(ApiTexts.QuotaRequestSubject)) +
                     "&body=" + Uri.EscapeDataString(prefilled);

        return Ok(ApiResponse<PublicationQuota>.SuccessResult(new PublicationQuota(
            limit, used, remaining, alreadyReserved, mailto)));
    }
}
