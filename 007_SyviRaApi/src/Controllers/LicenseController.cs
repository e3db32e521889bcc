using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.Licensing;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Runtime licences. An administrator reads the verdict (an inactive licence is a
/// 200 with a clear <c>Status</c>, since "not licensed" is a state to show, not an
/// error) and activates a key.
/// </summary>
[ApiController]
[Route("api/license")]
[Authorize(Roles = "Admin")]
public sealed class LicenseController : ControllerBase
{
    private readonly LicenseActivationService _activation;
    private readonly IControlPlaneClient _client;
    private readonly ILicenseGate _gate;

    public LicenseController(
        LicenseActivationService activation, IControlPlaneClient client, ILicenseGate gate)
    {
        _activation = activation;
        _client = client;
        _gate = gate;
    }

    [HttpGet]
    public IActionResult Status() => Ok(_gate.GetVerdict());

    [HttpPost("activate")]
    public async Task<IActionResult> Activate(ActivateLicenseRequest request, CancellationToken ct)
    {
        // The key length is already capped at 16 KiB by the request record's validation before
        // this runs; the activation result is returned as-is with 200.
        var result = await _activation.ActivateAsync(request.LicenseKey, _client, ct);
        return Ok(result);
    }
}

/// <summary>Activate body — the licence key, bounded.</summary>
public sealed record ActivateLicenseRequest([Required][StringLength(16 * 1024)] string LicenseKey);
