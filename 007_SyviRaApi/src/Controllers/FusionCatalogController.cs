/*
 * Relays Fusion catalog requests between administrators and workers through a shared broker.
 * Administrators create, read and cancel requests under a project, and each of these calls first
 * confirms that the project exists. Workers claim work and post their results back. For a
 * Parameters operation, Create resolves the master design before calling the broker. It prefers a
 * configured Design document for the target and otherwise uses a master file path made absolute.
 * Broker and configuration exceptions become error responses with translated messages, and error
 * text inside returned statuses is translated too.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Services;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;

namespace SyviRa.Api.Controllers;

[ApiController]
[Authorize]
public sealed class FusionCatalogController : Localization.LocalizedControllerBase
{
    private readonly FusionCatalogBroker broker;
    private readonly IProjectRepository projects;

    public FusionCatalogController(FusionCatalogBroker broker, IProjectRepository projects)
    { this.broker = broker; this.projects = projects; }

    /// <summary>
    /// The caller's name-identifier claim is passed to every broker call. When the claim is
    /// missing, an empty string is sent rather than null.
    /// </summary>
    private string Subject => User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;

    /// <summary>
    /// A status without an error is returned as is. Otherwise the with-expression builds a copy
    /// whose Error is translated, leaving the broker's object untouched.
    /// </summary>
    private FusionCatalogStatus Localized(FusionCatalogStatus status) =>
        status.Error is null ? status : status with { Error = Translate(status.Error) };

    /// <summary>
    /// Bodies above 16 KB are rejected here. Claims allow 4 KB and completions 1 MB.
    /// </summary>
    [HttpPost("/api/projects/{projectId:guid}/fusion-catalog")]
    [Authorize(Roles = "Admin")]
    [RequestSizeLimit(16 * 1024)]
    public async Task<ActionResult<ApiResponse<FusionCatalogStatus>>> Create(
        Guid projectId, CreateFusionCatalogRequest request, CancellationToken cancellationToken)
    {
        // The project lookup runs before any broker work, so a missing project gives 404 with a
        // localized message.
        var project = await projects.GetByIdAsync(projectId, cancellationToken);
        if (project is null)
            return NotFound(ApiResponse<FusionCatalogStatus>.ErrorResult(Text(Api.Localization.ApiTexts.ProjectNotFound)));
        try
        {
            // Both values stay null for operations other than Parameters, so the broker then
            // receives neither a path nor a document.
            string? masterPath = null;
            FusionDocumentReference? masterDocument = null;
            if (request.Operation == "Parameters")
            {
                // The exception messages thrown in this block are translated in the
                // FusionCatalogException catch below.
                if (project.CadEngine != "Fusion")
                    throw new FusionCatalogException(400, Api.Localization.ApiTexts.FusionEngineRequired.Original());
                // Capture can throw CadConfigurationException, which the first catch turns into
                // 400.
                var engine = Core.Cad.CadEngineConfigurations.Capture(project);
                // Having no set for the target gives null and falls through to the file path. Two
                // sets with the same target make SingleOrDefault throw InvalidOperationException,
                // which neither catch handles.
                masterDocument = engine.FusionDocumentSets.SingleOrDefault(s => s.Target == request.Target)?.Design;
                // A Design document supersedes the path.
                if (masterDocument is null)
                {
                    // A target of "Assembly" selects AssemblyMasterPath, and any other target uses
                    // MasterPath.
                    masterPath = request.Target == "Assembly" ? engine.AssemblyMasterPath : engine.MasterPath;
                    if (string.IsNullOrWhiteSpace(masterPath))
                        throw new FusionCatalogException(400, Api.Localization.ApiTexts.FusionMasterRequired.Original());
                    // A relative master is resolved against ModelsPath, which must itself be
                    // rooted. For example, ModelsPath C:\models with master parts\bracket becomes
                    // C:\models\parts\bracket, and GetFullPath also collapses ".." segments.
                    if (!Path.IsPathRooted(masterPath))
                    {
                        if (string.IsNullOrWhiteSpace(project.ModelsPath) || !Path.IsPathRooted(project.ModelsPath))
                            throw new FusionCatalogException(400, Api.Localization.ApiTexts.FusionMastersPathRequired.Original());
                        masterPath = Path.GetFullPath(Path.Combine(project.ModelsPath, masterPath));
                    }
                }
            }
            // At most one of masterPath and masterDocument is non-null when the broker is called.
            return Ok(ApiResponse<FusionCatalogStatus>.SuccessResult(
                Localized(broker.Create(projectId, Subject, request, masterPath, masterDocument))));
        }
        catch (CadConfigurationException exception)
        { return BadRequest(ApiResponse<FusionCatalogStatus>.ErrorResult(Translate(exception.Message))); }
        catch (FusionCatalogException exception)
        { return StatusCode(exception.StatusCode, ApiResponse<FusionCatalogStatus>.ErrorResult(Translate(exception.Message))); }
    }

    [HttpGet("/api/projects/{projectId:guid}/fusion-catalog/{requestId:guid}")]
    [Authorize(Roles = "Admin")]
    public async Task<ActionResult<ApiResponse<FusionCatalogStatus>>> Read(
        Guid projectId, Guid requestId, CancellationToken cancellationToken)
    {
        var project = await projects.GetByIdAsync(projectId, cancellationToken);
        if (project is null)
            return NotFound(ApiResponse<FusionCatalogStatus>.ErrorResult(Text(Api.Localization.ApiTexts.ProjectNotFound)));
        // A null status from the broker becomes 404 with the query-unavailable message.
        var status = broker.Read(projectId, Subject, requestId);
        return status is null
            ? NotFound(ApiResponse<FusionCatalogStatus>.ErrorResult(Text(Api.Localization.ApiTexts.FusionQueryUnavailable)))
            : Ok(ApiResponse<FusionCatalogStatus>.SuccessResult(Localized(status)));
    }

    [HttpDelete("/api/projects/{projectId:guid}/fusion-catalog/{requestId:guid}")]
    [Authorize(Roles = "Admin")]
    public async Task<ActionResult<ApiResponse<FusionCatalogStatus>>> Cancel(
        Guid projectId, Guid requestId, CancellationToken cancellationToken)
    {
        var project = await projects.GetByIdAsync(projectId, cancellationToken);
        if (project is null)
            return NotFound(ApiResponse<FusionCatalogStatus>.ErrorResult(Text(Api.Localization.ApiTexts.ProjectNotFound)));
        // A null result here becomes 404 with the request-not-found message, which differs from
        // the message Read uses.
        var status = broker.Cancel(projectId, Subject, requestId);
        return status is null
            ? NotFound(ApiResponse<FusionCatalogStatus>.ErrorResult(Text(Api.Localization.ApiTexts.FusionRequestNotFound)))
            : Ok(ApiResponse<FusionCatalogStatus>.SuccessResult(Localized(status)));
    }

    [HttpPost("/api/fusion-catalog/claim")]
    [Authorize(Roles = "Worker")]
    [RequestSizeLimit(4 * 1024)]
    public ActionResult<ApiResponse<FusionCatalogWork>> Claim(ClaimFusionCatalogRequest request)
    {
        // Claims involve no project lookup. The returned work is passed through without Localized,
        // and broker exceptions keep their own status codes.
        try { return Ok(ApiResponse<FusionCatalogWork>.SuccessResult(broker.Claim(Subject, request))); }
        catch (FusionCatalogException exception)
        { return StatusCode(exception.StatusCode, ApiResponse<FusionCatalogWork>.ErrorResult(Translate(exception.Message))); }
    }

    [HttpPost("/api/fusion-catalog/{requestId:guid}/complete")]
    [Authorize(Roles = "Worker")]
    [RequestSizeLimit(1024 * 1024)]
    public ActionResult<ApiResponse<bool>> Complete(Guid requestId, CompleteFusionCatalogRequest request)
    {
        try
        {
            // A false result means the completion was refused and is reported as 409 Conflict with
            // the lease-lost message. Exceptions still map to their own status codes.
            return broker.Complete(requestId, Subject, request)
                ? Ok(ApiResponse<bool>.SuccessResult(true))
                : Conflict(ApiResponse<bool>.ErrorResult(Text(Api.Localization.ApiTexts.FusionLeaseLost)));
        }
        catch (FusionCatalogException exception)
        { return StatusCode(exception.StatusCode, ApiResponse<bool>.ErrorResult(Translate(exception.Message))); }
    }
}
