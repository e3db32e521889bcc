/*
 * Serves admin-only listing, creation, update and deletion of the variables of one project, with
 * every route scoped by the project id in the URL. Each action works through the shared database
 * context and wraps results in ApiResponse with localized texts. IsReadOnly is never taken from
 * the client: create and update both set it from whether Expression is non-empty. Update can run
 * an optimistic concurrency check when the client sends the UpdatedAt it last saw, and answers 409
 * with the stored variable when the save is rejected as a conflict.
 */
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("api/projects/{projectId:guid}/variables")]
[Produces("application/json")]
[Authorize(Roles = "Admin")]
public class VariablesController : LocalizedControllerBase
{
    private readonly AppDbContext _db;
    private readonly ILogger<VariablesController> _logger;

    public VariablesController(AppDbContext db, ILogger<VariablesController> logger)
    {
        _db = db;
        _logger = logger;
    }

    /// <summary>
    /// Falls back to an empty string when the caller has no NameIdentifier claim; it is only used
    /// to name the user in log messages.
    /// </summary>
    private string UserId => User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;

    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse<List<VariableDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<VariableDto>>>> GetVariables(Guid projectId)
    {
        // Checks the project first so an unknown project id answers 404 instead of an empty list.
        if (!await _db.Projects.AnyAsync(p => p.Id == projectId))
            return NotFound(ApiResponse<List<VariableDto>>.ErrorResult(Text(ApiTexts.ProjectNotFound)));

        // Sorted by EvaluationOrder, then by Name to break ties: orders 1 "b", 1 "a" and 0 "z"
        // come back as z, a, b. No tracking is needed since the rows are only mapped to DTOs.
        var variables = await _db.Variables
            .Where(v => v.ProjectId == projectId)
            .OrderBy(v => v.EvaluationOrder)
            .ThenBy(v => v.Name)
            .AsNoTracking()
            .ToListAsync();

        return Ok(ApiResponse<List<VariableDto>>.SuccessResult(variables.Select(ToDto).ToList()));
    }

    [HttpPost]
    [ProducesResponseType(typeof(ApiResponse<VariableDto>), 201)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ApiResponse<VariableDto>>> CreateVariable(Guid projectId, [FromBody] CreateVariableRequest request)
    {
        if (!await _db.Projects.AnyAsync(p => p.Id == projectId))
            return NotFound(ApiResponse<VariableDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));

        // A name already used in the same project gives 409; the same name in another project
        // passes, since the query also filters on ProjectId.
        if (await _db.Variables.AnyAsync(v => v.ProjectId == projectId && v.Name == request.Name))
            return Conflict(ApiResponse<VariableDto>.ErrorResult(Text(ApiTexts.VariableExists, request.Name)));

        // The id and both timestamps are set on the server; IsReadOnly is true only for a
        // non-null, non-empty Expression, so an Expression of "" or null gives an editable
        // variable.
        var variable = new Variable
        {
            Id = Guid.NewGuid(),
            ProjectId = projectId,
            Name = request.Name,
            Label = request.Label,
            Description = request.Description,
            Type = request.Type,
            DefaultValue = request.DefaultValue,
            Expression = request.Expression,
            IsReadOnly = !string.IsNullOrEmpty(request.Expression),
            IsRequired = request.IsRequired,
            EvaluationOrder = request.EvaluationOrder,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        _db.Variables.Add(variable);
        await _db.SaveChangesAsync();

        _logger.LogInformation("Variable '{Name}' created in project {ProjectId} by {User}",
            variable.Name, projectId, UserId);

        // The Location header points at the project's variable list, as the route values carry
        // only projectId.
        return CreatedAtAction(nameof(GetVariables), new { projectId }, ApiResponse<VariableDto>.SuccessResult(ToDto(variable)));
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(typeof(ApiResponse<VariableDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<VariableDto>>> UpdateVariable(Guid projectId, Guid id, [FromBody] UpdateVariableRequest request)
    {
        // Matching on both id and projectId makes a variable of another project answer 404 as if
        // it did not exist.
        var variable = await _db.Variables.FirstOrDefaultAsync(v => v.Id == id && v.ProjectId == projectId);
        if (variable is null)
            return NotFound(ApiResponse<VariableDto>.ErrorResult(Text(ApiTexts.VariableNotFound)));

        // Control optimista: el UpdatedAt que conoce el cliente se toma como valor original;
        // si la variable cambió desde entonces, SaveChanges dispara DbUpdateConcurrencyException.
        if (request.ExpectedUpdatedAt.HasValue)
            _db.Entry(variable).Property(v => v.UpdatedAt).OriginalValue = request.ExpectedUpdatedAt.Value;

        // Name is not assigned because the update request has no Name; a variable keeps the name
        // it was created with.
        variable.Label = request.Label;
        variable.Description = request.Description;
        variable.Type = request.Type;
        variable.DefaultValue = request.DefaultValue;
        variable.Expression = request.Expression;
        variable.IsReadOnly = !string.IsNullOrEmpty(request.Expression);
        variable.IsRequired = request.IsRequired;
        variable.EvaluationOrder = request.EvaluationOrder;
        // This fresh timestamp is what a client must send back as ExpectedUpdatedAt on its next
        // edit.
        variable.UpdatedAt = DateTime.UtcNow;

        try
        {
            await _db.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            // Alguien modificó la variable mientras este formulario estaba abierto. Se
            // devuelve la versión actual para que el cliente pueda ofrecer recargar o conciliar.
            await _db.Entry(variable).ReloadAsync();
            _logger.LogWarning("Conflicto de edición: variable '{Name}' del proyecto {ProjectId} cambió mientras {User} la guardaba",
                variable.Name, projectId, UserId);
            // Built by hand rather than with ErrorResult so the response can carry the reloaded
            // variable in Data alongside the failure message.
            return Conflict(new ApiResponse<VariableDto>
            {
                Success = false,
                Message = Text(ApiTexts.VariableChanged),
                Data = ToDto(variable)
            });
        }

        _logger.LogInformation("Variable '{Name}' updated in project {ProjectId} by {User}",
            variable.Name, projectId, UserId);

        return Ok(ApiResponse<VariableDto>.SuccessResult(ToDto(variable)));
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteVariable(Guid projectId, Guid id)
    {
        // Same project-scoped lookup as update; here a miss returns a bare 404 with no ApiResponse
        // body.
        var variable = await _db.Variables.FirstOrDefaultAsync(v => v.Id == id && v.ProjectId == projectId);
        if (variable is null)
            return NotFound();

        _db.Variables.Remove(variable);
        await _db.SaveChangesAsync();

        _logger.LogInformation("Variable '{Name}' deleted from project {ProjectId} by {User}",
            variable.Name, projectId, UserId);

        return NoContent();
    }

    /// <summary>
    /// Copies every entity field one to one and adds TypeName from the enum's ToString, which gives
    /// the member name, or the number when the value has no named member.
    /// </summary>
    private static VariableDto ToDto(Variable v) => new()
    {
        Id = v.Id,
        ProjectId = v.ProjectId,
        Name = v.Name,
        Label = v.Label,
        Description = v.Description,
        Type = v.Type,
        TypeName = v.Type.ToString(),
        DefaultValue = v.DefaultValue,
        Expression = v.Expression,
        IsReadOnly = v.IsReadOnly,
        IsRequired = v.IsRequired,
        EvaluationOrder = v.EvaluationOrder,
        CreatedAt = v.CreatedAt,
        UpdatedAt = v.UpdatedAt
    };
}

public class VariableDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public VariableType Type { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsRequired { get; set; }
    public int EvaluationOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// Carries no IsReadOnly, Id or timestamps; the controller sets those itself.
/// </summary>
public class CreateVariableRequest
{
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public VariableType Type { get; set; }
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsRequired { get; set; }
    public int EvaluationOrder { get; set; }
}

/// <summary>
/// Has no Name, so names cannot change through update; ExpectedUpdatedAt is optional and, when
/// null, no original value is overridden.
/// </summary>
public class UpdateVariableRequest
{
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public VariableType Type { get; set; }
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsRequired { get; set; }
    public int EvaluationOrder { get; set; }
    /// <summary>
    /// Última actualización conocida por el cliente; permite detectar ediciones
    /// concurrentes sin releer antes de guardar.
    /// </summary>
    public DateTime? ExpectedUpdatedAt { get; set; }
}
