/*
 * Exposes the injected licence gate's verdict through one anonymous GET endpoint; the controller
 * adds no checks of its own and always answers with status 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.Licensing;
using SyviRa.Core.Entitlement;

namespace SyviRa.Api.Controllers;

/// <summary>Returns the licence gate verdict to the web client.</summary>
[ApiController]
[Route("api/entitlement")]
[AllowAnonymous]
public class EntitlementGateController : ControllerBase
{
    private readonly ILicenseGate _gate;
    public EntitlementGateController(ILicenseGate gate) => _gate = gate;

    [HttpGet("gate")]
    public ActionResult<GateVerdict> Gate() => Ok(_gate.GetVerdict());
}
