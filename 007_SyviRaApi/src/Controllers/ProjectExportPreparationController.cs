/*
 * Lets admins list pending project export preparation requests and submit the result for one of
 * them by id, answering 204 when it is accepted and 404 otherwise.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.Services;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("api/project-export-preparation")]
[Authorize(Roles = "Admin")]
public sealed class ProjectExportPreparationController(
    ProjectExportPreparation preparation) : ControllerBase
{
    [HttpGet]
    public ActionResult<ProjectExportPreparation.Request[]> Pending() =>
        preparation.ReadPending();

    [HttpPost("{id:guid}")]
    public IActionResult Complete(
        Guid id, ProjectExportPreparation.Result result) =>
        preparation.Complete(id, result) ? NoContent() : NotFound();
}
