/*
 * Provides an admin-only HTTP API, nested under a project route, for recording captured models and
 * the items attached to them: dimensions, features, custom properties, drawings and file formats,
 * plus replacement models that belong directly to the project. Write actions follow a common path:
 * check the bound payload, confirm that the parent project or captured model belongs to the
 * route's projectId, reject duplicates with 409, then add, patch or remove an entity through the
 * shared AppDbContext. Results go through one of the private ToDto overloads and are wrapped in an
 * ApiResponse envelope. Child records are reached only through their CapturedModel navigation
 * filtered by projectId, so an id from another project yields 404. Creations stamp CreatedAt in
 * UTC and CreatedBy from the caller's name-identifier claim, and answer 201 pointing at the
 * matching list endpoint.
 */
#pragma warning disable SA1636

using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.DTOs.Captures;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Controllers;

/// <summary>
/// The Roles filter applies to every action below. Because of the guid constraint on projectId, a
/// non-guid path segment never reaches these actions.
/// </summary>
[ApiController]
[Route("api/projects/{projectId:guid}/captures")]
[Produces("application/json")]
[Authorize(Roles = "Admin")]
public class CapturesController : LocalizedControllerBase
{
    /// <summary>
    /// All actions share this one context. Read-only queries use AsNoTracking, while updates load
    /// tracked entities so that SaveChangesAsync writes only the properties changed on them.
    /// </summary>
    private readonly AppDbContext _db;
    /// <summary>
    /// Only CreateModel and CreateDimension write informational log entries.
    /// </summary>
    private readonly ILogger<CapturesController> _logger;

    public CapturesController(AppDbContext db, ILogger<CapturesController> logger)
    {
        _db = db;
        _logger = logger;
    }

    /// <summary>
    /// Falls back to an empty string when the principal has no NameIdentifier claim, so CreatedBy
    /// is never null but can be blank.
    /// </summary>
    private string UserId => User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;

    // ===== Modèles =====

    [HttpGet("models/master")]
    [ProducesResponseType(typeof(ApiResponse<CapturedModelDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApiResponse<CapturedModelDto>>> GetMasterModel(
        Guid projectId,
        [FromQuery] string? documentType = null)
    {
        // GetMasterModel includes Dimensions, so the DimensionsCount in its response reflects the
        // stored dimensions.
        var query = _db.CapturedModels.Where(m => m.ProjectId == projectId && m.IsMaster);
        // An empty or null documentType leaves the filter off. The query then matches masters of
        // any document type and takes the first row returned.
        if (!string.IsNullOrEmpty(documentType))
            query = query.Where(m => m.DocumentType == documentType);

        var model = await query.Include(m => m.Dimensions).AsNoTracking().FirstOrDefaultAsync();
        // The 404 message names the requested type only when documentType was supplied. An empty
        // string is not null, so it gets the typed message with an empty type.
        if (model is null)
            return NotFound(ApiResponse<CapturedModelDto>.ErrorResult(
                documentType is null ? Text(ApiTexts.NoMasterModel) : Text(ApiTexts.NoMasterModelOfType, documentType)));

        // The entity is untracked because of AsNoTracking, so mapping it cannot cause any write.
        return Ok(ApiResponse<CapturedModelDto>.SuccessResult(ToDto(model)));
    }

    [HttpGet("models")]
    [ProducesResponseType(typeof(ApiResponse<List<CapturedModelDto>>), StatusCodes.Status200OK)]
    public async Task<ActionResult<ApiResponse<List<CapturedModelDto>>>> GetModels(Guid projectId)
    {
        // This existence check lets an unknown project answer 404 instead of an empty list. Most
        // other list endpoints here skip the check and simply return nothing.
        var exists = await _db.Projects.AnyAsync(p => p.Id == projectId);
        if (!exists)
            return NotFound(ApiResponse<List<CapturedModelDto>>.ErrorResult(Text(ApiTexts.ProjectNotFound)));

        var list = await _db.CapturedModels
            .Where(m => m.ProjectId == projectId)
            .Include(m => m.Dimensions)
            .AsNoTracking()
            .ToListAsync();

        // The mapping runs in memory after ToListAsync, so ToDto is never translated to SQL.
        var dtos = list.Select(ToDto).ToList();
        return Ok(ApiResponse<List<CapturedModelDto>>.SuccessResult(dtos));
    }

    [HttpPost("models")]
    [ProducesResponseType(typeof(ApiResponse<CapturedModelDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<ApiResponse<CapturedModelDto>>> CreateModel(
        Guid projectId, [FromBody] CreateCapturedModelDto dto)
    {
        // ModelState reflects the validation attributes on the DTO. Any failure returns a single
        // generic localized message rather than per-field errors.
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedModelDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        // Checked before the duplicate lookup, so a missing project always wins over a conflict.
        var projectExists = await _db.Projects.AnyAsync(p => p.Id == projectId);
        if (!projectExists)
            return NotFound(ApiResponse<CapturedModelDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));

        // Within a project, a model is identified by RelativePath plus Configuration. DocumentType
        // is not part of that identity.
        var existing = await _db.CapturedModels
            .FirstOrDefaultAsync(m =>
                m.ProjectId == projectId
                && m.RelativePath == dto.RelativePath
                && m.Configuration == dto.Configuration);

        // Re-sending a model that is already captured is allowed only as a promotion to master. A
        // plain repeat capture is rejected with 409.
        if (existing is not null)
        {
            if (!dto.IsMaster)
                return Conflict(ApiResponse<CapturedModelDto>.ErrorResult(Text(ApiTexts.ModelAlreadyCaptured)));

            // Excluding existing.Id avoids clearing the flag on the row that is about to be
            // promoted. Masters are grouped by the incoming dto.DocumentType.
            var priorMasters = await _db.CapturedModels
                .Where(m => m.ProjectId == projectId
                            && m.IsMaster
                            && m.DocumentType == dto.DocumentType
                            && m.Id != existing.Id)
                .ToListAsync();
            // These are tracked entities, so flipping the flag here is persisted by the single
            // SaveChangesAsync below, together with the promotion.
            foreach (var prior in priorMasters)
                prior.IsMaster = false;

            // Only IsMaster and DisplayName are overwritten on a re-capture. Path, configuration,
            // document type and creation stamps keep their stored values.
            existing.IsMaster = true;
            existing.DisplayName = dto.DisplayName;
            await _db.SaveChangesAsync();

            // The promotion path answers 200 with the existing id, while a fresh capture answers
            // 201.
            return Ok(ApiResponse<CapturedModelDto>.SuccessResult(ToDto(existing)));
        }

        // Marking a new model as master first demotes every current master of the same project and
        // DocumentType. For example, a new Part master demotes the old Part master but leaves an
        // Assembly master untouched.
        if (dto.IsMaster)
        {
            // Tracked on purpose: the demotions are saved in the same SaveChangesAsync call as the
            // insert below.
            var masters = await _db.CapturedModels
                .Where(m => m.ProjectId == projectId && m.IsMaster && m.DocumentType == dto.DocumentType)
                .ToListAsync();
            foreach (var m in masters)
                m.IsMaster = false;
        }

        var entity = new CapturedModel
        {
            Id = Guid.NewGuid(),
            ProjectId = projectId,
            RelativePath = dto.RelativePath,
            DisplayName = dto.DisplayName,
            Configuration = dto.Configuration,
            DocumentType = dto.DocumentType,
            IsMaster = dto.IsMaster,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        // Add and the earlier flag changes are flushed together, so a failure in SaveChangesAsync
        // leaves neither the new row nor the demotions stored.
        _db.CapturedModels.Add(entity);
        await _db.SaveChangesAsync();

        _logger.LogInformation(
            "Captured model {ModelId} for project {ProjectId} by {User}",
            entity.Id, projectId, UserId);

        // The Location header points at the list endpoint for the project, because there is no
        // single-model GET.
        return CreatedAtAction(
            nameof(GetModels),
            new { projectId },
            ApiResponse<CapturedModelDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("models/{modelId:guid}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteModel(Guid projectId, Guid modelId)
    {
        // Matching on both ids means a model id from another project returns 404 rather than
        // deleting across projects.
        var model = await _db.CapturedModels
            .FirstOrDefaultAsync(m => m.Id == modelId && m.ProjectId == projectId);
        if (model is null) return NotFound();

        _db.CapturedModels.Remove(model);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ===== Cotas =====

    [HttpGet("dimensions")]
    [ProducesResponseType(typeof(ApiResponse<List<CapturedDimensionDto>>), StatusCodes.Status200OK)]
    public async Task<ActionResult<ApiResponse<List<CapturedDimensionDto>>>> GetDimensions(
        Guid projectId, [FromQuery] Guid? modelId = null)
    {
        // Project scoping goes through the CapturedModel navigation, which EF turns into a join.
        // No Include is needed because the dimension DTO reads no model fields.
        var query = _db.CapturedDimensions
            .Where(d => d.CapturedModel.ProjectId == projectId);

        // The optional modelId narrows the list further. A modelId from another project simply
        // yields an empty list, because the project filter still applies.
        if (modelId.HasValue)
            query = query.Where(d => d.CapturedModelId == modelId.Value);

        // There is no project existence check here, so an unknown projectId returns 200 with an
        // empty list.
        var list = await query.AsNoTracking().ToListAsync();
        return Ok(ApiResponse<List<CapturedDimensionDto>>.SuccessResult(list.Select(ToDto).ToList()));
    }

    [HttpPost("dimensions")]
    [ProducesResponseType(typeof(ApiResponse<CapturedDimensionDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<ApiResponse<CapturedDimensionDto>>> CreateDimension(
        Guid projectId, [FromBody] CreateCapturedDimensionDto dto)
    {
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedDimensionDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        // The target model must exist and belong to the route's project. Otherwise 404, so
        // dimensions cannot be attached across projects.
        var model = await _db.CapturedModels
            .FirstOrDefaultAsync(m => m.Id == dto.CapturedModelId && m.ProjectId == projectId);
        if (model is null)
            return NotFound(ApiResponse<CapturedDimensionDto>.ErrorResult(Text(ApiTexts.CapturedModelNotInProject)));

        // Within one model, a dimension conflicts if either its SwName or its Alias is already
        // used. For example, a new alias on an existing SwName still returns 409.
        var duplicate = await _db.CapturedDimensions.AnyAsync(
            d => d.CapturedModelId == dto.CapturedModelId
                 && (d.SwName == dto.SwName || d.Alias == dto.Alias));
        if (duplicate)
            return Conflict(ApiResponse<CapturedDimensionDto>.ErrorResult(Text(ApiTexts.DimensionAlreadyCaptured)));

        // CapturedModel is not set on the new entity, which is fine because the dimension DTO
        // never reads the navigation.
        var entity = new CapturedDimension
        {
            Id = Guid.NewGuid(),
            CapturedModelId = dto.CapturedModelId,
            SwName = dto.SwName,
            Alias = dto.Alias,
            SketchName = dto.SketchName,
            FeatureName = dto.FeatureName,
            DefaultValue = dto.DefaultValue,
            Unit = dto.Unit,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        _db.CapturedDimensions.Add(entity);
        await _db.SaveChangesAsync();

        _logger.LogInformation(
            "Captured dimension {DimId} ({Alias}) in model {ModelId}",
            entity.Id, entity.Alias, entity.CapturedModelId);

        // Location points at the dimension list for the project. The modelId query filter is not
        // included in the route values.
        return CreatedAtAction(
            nameof(GetDimensions),
            new { projectId },
            ApiResponse<CapturedDimensionDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("dimensions/{dimensionId:guid}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteDimension(Guid projectId, Guid dimensionId)
    {
        // The Include loads the parent model alongside the dimension. The project check itself is
        // part of the Where clause.
        var dimension = await _db.CapturedDimensions
            .Include(d => d.CapturedModel)
            .FirstOrDefaultAsync(d => d.Id == dimensionId && d.CapturedModel.ProjectId == projectId);

        if (dimension is null) return NotFound();

        _db.CapturedDimensions.Remove(dimension);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpPatch("dimensions/{dimensionId:guid}")]
    [ProducesResponseType(typeof(ApiResponse<CapturedDimensionDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApiResponse<CapturedDimensionDto>>> UpdateDimensionDefault(
        Guid projectId, Guid dimensionId, [FromBody] UpdateDimensionDefaultRequest dto)
    {
        // Tracked load, so the single property change below is detected and saved.
        var entity = await _db.CapturedDimensions
            .Include(d => d.CapturedModel)
            .FirstOrDefaultAsync(d => d.Id == dimensionId && d.CapturedModel.ProjectId == projectId);
        if (entity is null)
            return NotFound(ApiResponse<CapturedDimensionDto>.ErrorResult(Text(ApiTexts.DimensionNotFound)));

        // Only DefaultValue is replaced. Whatever value the request carries, including null if the
        // DTO allows it, is written as-is.
        entity.DefaultValue = dto.DefaultValue;
        await _db.SaveChangesAsync();

        return Ok(ApiResponse<CapturedDimensionDto>.SuccessResult(ToDto(entity)));
    }

    // ===== Features =====

    [HttpGet("features")]
    public async Task<ActionResult<ApiResponse<List<CapturedFeatureDto>>>> GetFeatures(
        Guid projectId, [FromQuery] Guid? modelId = null)
    {
        // Unlike dimensions, the feature DTO reads DocumentType and IsMaster from the parent, so
        // the Include is required to avoid the "Part"/false fallbacks in ToDto.
        var query = _db.CapturedFeatures
            .Include(f => f.CapturedModel)
            .Where(f => f.CapturedModel.ProjectId == projectId);

        if (modelId.HasValue)
            query = query.Where(f => f.CapturedModelId == modelId.Value);

        var list = await query.AsNoTracking().ToListAsync();
        return Ok(ApiResponse<List<CapturedFeatureDto>>.SuccessResult(list.Select(ToDto).ToList()));
    }

    [HttpPost("features")]
    public async Task<ActionResult<ApiResponse<CapturedFeatureDto>>> CreateFeature(
        Guid projectId, [FromBody] CreateCapturedFeatureDto dto)
    {
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        var model = await _db.CapturedModels
            .FirstOrDefaultAsync(m => m.Id == dto.CapturedModelId && m.ProjectId == projectId);
        if (model is null)
            return NotFound(ApiResponse<CapturedFeatureDto>.ErrorResult(Text(ApiTexts.ModelNotFound)));

        var duplicate = await _db.CapturedFeatures.AnyAsync(
            f => f.CapturedModelId == dto.CapturedModelId
                 && (f.SwName == dto.SwName || f.Alias == dto.Alias));
        if (duplicate)
            return Conflict(ApiResponse<CapturedFeatureDto>.ErrorResult(Text(ApiTexts.FeatureAlreadyCaptured)));

        // Validation runs first, but its errors are reported only after the HoleWzd check. A
        // non-HoleWzd feature with options therefore always gets the HoleWzd message, even if the
        // options are also invalid.
        var opErrors = SyviRa.Core.Operations.OperationOptionsValidator.Validate(dto.OperationOptions);
        // Operation options are accepted only on features whose FeatureType is exactly "HoleWzd",
        // compared case-sensitively.
        if (dto.OperationOptions is not null && dto.FeatureType != "HoleWzd")
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(
                Text(ApiTexts.OperationOptionsRequireHoleWizard)));
        // Each validator message is passed through Translate, and the results are joined with
        // single spaces into one error string.
        if (opErrors.Count > 0)
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(string.Join(" ", opErrors.Select(Translate))));

        // A parameter alias may not equal the feature's own Alias or SwName, ignoring case. The
        // comparison with true is needed because the null-conditional yields null when no options
        // are sent, which must not count as a clash.
        if (dto.OperationOptions?.Parameters.Any(p =>
                string.Equals(p.Alias, dto.Alias, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.Alias, dto.SwName, StringComparison.OrdinalIgnoreCase)) == true)
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(Text(ApiTexts.OperationAliasesMustDiffer)));

        // Setting CapturedModel to the loaded model lets ToDto fill DocumentType and IsMaster from
        // the real parent. The options are stored as JSON produced by the validator's Serialize.
        var entity = new CapturedFeature
        {
            Id = Guid.NewGuid(),
            CapturedModelId = dto.CapturedModelId,
            CapturedModel = model,
            SwName = dto.SwName,
            Alias = dto.Alias,
            FeatureType = dto.FeatureType,
            DefaultSuppressed = dto.DefaultSuppressed,
            OperationOptionsJson = SyviRa.Core.Operations.OperationOptionsValidator.Serialize(dto.OperationOptions),
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        _db.CapturedFeatures.Add(entity);
        await _db.SaveChangesAsync();

        return CreatedAtAction(nameof(GetFeatures), new { projectId }, ApiResponse<CapturedFeatureDto>.SuccessResult(ToDto(entity)));
    }

    [HttpPatch("features/{featureId:guid}")]
    [ProducesResponseType(typeof(ApiResponse<CapturedFeatureDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApiResponse<CapturedFeatureDto>>> UpdateFeatureDefault(
        Guid projectId, Guid featureId, [FromBody] UpdateFeatureDefaultRequest dto)
    {
        var entity = await _db.CapturedFeatures
            .Include(f => f.CapturedModel)
            .FirstOrDefaultAsync(f => f.Id == featureId && f.CapturedModel.ProjectId == projectId);
        if (entity is null)
            return NotFound(ApiResponse<CapturedFeatureDto>.ErrorResult(Text(ApiTexts.FeatureNotFound)));

        // The same rule order as CreateFeature applies, but FeatureType, Alias and SwName now come
        // from the stored entity, since this request cannot change them.
        var opErrors = SyviRa.Core.Operations.OperationOptionsValidator.Validate(dto.OperationOptions);
        if (dto.OperationOptions is not null && entity.FeatureType != "HoleWzd")
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(
                Text(ApiTexts.OperationOptionsRequireHoleWizard)));
        if (opErrors.Count > 0)
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(string.Join(" ", opErrors.Select(Translate))));

        // The request's option parameters are checked against the stored feature's names. For
        // example, a parameter alias "depth" is rejected if the feature's Alias is "Depth".
        if (dto.OperationOptions?.Parameters.Any(p =>
                string.Equals(p.Alias, entity.Alias, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.Alias, entity.SwName, StringComparison.OrdinalIgnoreCase)) == true)
            return BadRequest(ApiResponse<CapturedFeatureDto>.ErrorResult(Text(ApiTexts.OperationAliasesMustDiffer)));

        // A null OperationOptions keeps the stored JSON as it is. There is no way here to clear
        // options once they are set.
        if (dto.OperationOptions is not null)
            entity.OperationOptionsJson = SyviRa.Core.Operations.OperationOptionsValidator.Serialize(dto.OperationOptions);
        // DefaultSuppressed, unlike the options, is overwritten on every call.
        entity.DefaultSuppressed = dto.DefaultSuppressed;
        await _db.SaveChangesAsync();

        return Ok(ApiResponse<CapturedFeatureDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("features/{featureId:guid}")]
    public async Task<IActionResult> DeleteFeature(Guid projectId, Guid featureId)
    {
        // The project filter goes through the parent model, and the Include loads that model along
        // with the feature.
        var entity = await _db.CapturedFeatures
            .Include(f => f.CapturedModel)
            .FirstOrDefaultAsync(f => f.Id == featureId && f.CapturedModel.ProjectId == projectId);
        if (entity is null) return NotFound();

        _db.CapturedFeatures.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ===== Custom Properties =====

    [HttpGet("custom-properties")]
    public async Task<ActionResult<ApiResponse<List<CapturedCustomPropertyDto>>>> GetCustomProperties(
        Guid projectId, [FromQuery] Guid? modelId = null)
    {
        // The Include feeds DocumentType and IsMaster in the DTO. The project filter alone would
        // not need it.
        var query = _db.CapturedCustomProperties
            .Include(cp => cp.CapturedModel)
            .Where(cp => cp.CapturedModel.ProjectId == projectId);

        if (modelId.HasValue)
            query = query.Where(cp => cp.CapturedModelId == modelId.Value);

        var list = await query.AsNoTracking().ToListAsync();
        return Ok(ApiResponse<List<CapturedCustomPropertyDto>>.SuccessResult(list.Select(ToDto).ToList()));
    }

    [HttpPost("custom-properties")]
    public async Task<ActionResult<ApiResponse<CapturedCustomPropertyDto>>> CreateCustomProperty(
        Guid projectId, [FromBody] CreateCapturedCustomPropertyDto dto)
    {
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedCustomPropertyDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        var model = await _db.CapturedModels
            .FirstOrDefaultAsync(m => m.Id == dto.CapturedModelId && m.ProjectId == projectId);
        if (model is null)
            return NotFound(ApiResponse<CapturedCustomPropertyDto>.ErrorResult(Text(ApiTexts.ModelNotFound)));

        // A property conflicts when the same SwName already exists for the same Configuration, or
        // when the Alias is used at all in the model. For example, SwName "Mass" can be captured
        // once per configuration, but one alias cannot be reused across configurations.
        var duplicate = await _db.CapturedCustomProperties.AnyAsync(
            cp => cp.CapturedModelId == dto.CapturedModelId
                  && ((cp.SwName == dto.SwName && cp.Configuration == dto.Configuration)
                      || cp.Alias == dto.Alias));
        if (duplicate)
            return Conflict(ApiResponse<CapturedCustomPropertyDto>.ErrorResult(Text(ApiTexts.AlreadyCaptured)));

        var entity = new CapturedCustomProperty
        {
            Id = Guid.NewGuid(),
            CapturedModelId = dto.CapturedModelId,
            CapturedModel = model,
            SwName = dto.SwName,
            Alias = dto.Alias,
            Configuration = dto.Configuration,
            PropertyType = dto.PropertyType,
            DefaultValue = dto.DefaultValue,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        _db.CapturedCustomProperties.Add(entity);
        await _db.SaveChangesAsync();

        return CreatedAtAction(nameof(GetCustomProperties), new { projectId }, ApiResponse<CapturedCustomPropertyDto>.SuccessResult(ToDto(entity)));
    }

    [HttpPatch("custom-properties/{propertyId:guid}")]
    [ProducesResponseType(typeof(ApiResponse<CapturedCustomPropertyDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApiResponse<CapturedCustomPropertyDto>>> UpdateCustomPropertyDefault(
        Guid projectId, Guid propertyId, [FromBody] UpdateCustomPropertyDefaultRequest dto)
    {
        var entity = await _db.CapturedCustomProperties
            .Include(cp => cp.CapturedModel)
            .FirstOrDefaultAsync(cp => cp.Id == propertyId && cp.CapturedModel.ProjectId == projectId);
        if (entity is null)
            return NotFound(ApiResponse<CapturedCustomPropertyDto>.ErrorResult(Text(ApiTexts.CustomPropertyNotFound)));

        // The entity comes from a tracked query, so this assignment is what SaveChangesAsync
        // persists. No other field is touched.
        entity.DefaultValue = dto.DefaultValue;
        await _db.SaveChangesAsync();

        return Ok(ApiResponse<CapturedCustomPropertyDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("custom-properties/{propertyId:guid}")]
    public async Task<IActionResult> DeleteCustomProperty(Guid projectId, Guid propertyId)
    {
        var entity = await _db.CapturedCustomProperties
            .Include(cp => cp.CapturedModel)
            .FirstOrDefaultAsync(cp => cp.Id == propertyId && cp.CapturedModel.ProjectId == projectId);
        if (entity is null) return NotFound();

        _db.CapturedCustomProperties.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ===== Drawings =====

    [HttpGet("drawings")]
    public async Task<ActionResult<ApiResponse<List<CapturedDrawingDto>>>> GetDrawings(
        Guid projectId, [FromQuery] Guid? modelId = null)
    {
        // Drawings are scoped through the model navigation, and no Include is needed because the
        // drawing DTO reads no model fields.
        var query = _db.CapturedDrawings
            .Where(d => d.CapturedModel.ProjectId == projectId);

        if (modelId.HasValue)
            query = query.Where(d => d.CapturedModelId == modelId.Value);

        var list = await query.AsNoTracking().ToListAsync();
        return Ok(ApiResponse<List<CapturedDrawingDto>>.SuccessResult(list.Select(ToDto).ToList()));
    }

    [HttpPost("drawings")]
    public async Task<ActionResult<ApiResponse<CapturedDrawingDto>>> CreateDrawing(
        Guid projectId, [FromBody] CreateCapturedDrawingDto dto)
    {
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedDrawingDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        // The model must belong to the route's project, otherwise 404.
        var model = await _db.CapturedModels
            .FirstOrDefaultAsync(m => m.Id == dto.CapturedModelId && m.ProjectId == projectId);
        if (model is null)
            return NotFound(ApiResponse<CapturedDrawingDto>.ErrorResult(Text(ApiTexts.ModelNotFound)));

        // Unlike the other child records, drawings are added without a duplicate lookup, so the
        // same path and sheet can be recorded again under a new id.
        var entity = new CapturedDrawing
        {
            Id = Guid.NewGuid(),
            CapturedModelId = dto.CapturedModelId,
            RelativePath = dto.RelativePath,
            DisplayName = dto.DisplayName,
            SheetName = dto.SheetName,
            ExportPdf = dto.ExportPdf,
            ExportDxf = dto.ExportDxf,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        _db.CapturedDrawings.Add(entity);
        await _db.SaveChangesAsync();

        return CreatedAtAction(nameof(GetDrawings), new { projectId }, ApiResponse<CapturedDrawingDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("drawings/{drawingId:guid}")]
    public async Task<IActionResult> DeleteDrawing(Guid projectId, Guid drawingId)
    {
        var entity = await _db.CapturedDrawings
            .Include(d => d.CapturedModel)
            .FirstOrDefaultAsync(d => d.Id == drawingId && d.CapturedModel.ProjectId == projectId);
        if (entity is null) return NotFound();

        _db.CapturedDrawings.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ===== Replacement Models =====

    [HttpGet("replacement-models")]
    public async Task<ActionResult<ApiResponse<List<CapturedReplacementModelDto>>>> GetReplacementModels(Guid projectId)
    {
        // Replacement models hang directly off the project rather than a captured model. There is
        // no existence check, so an unknown project returns an empty list.
        var list = await _db.CapturedReplacementModels
            .Where(r => r.ProjectId == projectId)
            .AsNoTracking()
            .ToListAsync();
        return Ok(ApiResponse<List<CapturedReplacementModelDto>>.SuccessResult(list.Select(ToDto).ToList()));
    }

    [HttpPost("replacement-models")]
    public async Task<ActionResult<ApiResponse<CapturedReplacementModelDto>>> CreateReplacementModel(
        Guid projectId, [FromBody] CreateCapturedReplacementModelDto dto)
    {
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedReplacementModelDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        var projectExists = await _db.Projects.AnyAsync(p => p.Id == projectId);
        if (!projectExists)
            return NotFound(ApiResponse<CapturedReplacementModelDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));

        // A Token is unique per project only. The same token can appear in different projects.
        var duplicate = await _db.CapturedReplacementModels.AnyAsync(
            r => r.ProjectId == projectId && r.Token == dto.Token);
        if (duplicate)
            return Conflict(ApiResponse<CapturedReplacementModelDto>.ErrorResult(Text(ApiTexts.TokenAlreadyUsed)));

        // The list of paths is stored as a JSON array string and rebuilt into a list by the
        // matching ToDto.
        var entity = new CapturedReplacementModel
        {
            Id = Guid.NewGuid(),
            ProjectId = projectId,
            Token = dto.Token,
            Description = dto.Description,
            PathsJson = JsonSerializer.Serialize(dto.Paths),
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        _db.CapturedReplacementModels.Add(entity);
        await _db.SaveChangesAsync();

        return CreatedAtAction(
            nameof(GetReplacementModels),
            new { projectId },
            ApiResponse<CapturedReplacementModelDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("replacement-models/{replacementId:guid}")]
    public async Task<IActionResult> DeleteReplacementModel(Guid projectId, Guid replacementId)
    {
        // Matching on both ids keeps deletion inside the route's project.
        var entity = await _db.CapturedReplacementModels
            .FirstOrDefaultAsync(r => r.Id == replacementId && r.ProjectId == projectId);
        if (entity is null) return NotFound();

        _db.CapturedReplacementModels.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ===== File Formats =====

    [HttpGet("file-formats")]
    public async Task<ActionResult<ApiResponse<List<CapturedFileFormatDto>>>> GetFileFormats(
        Guid projectId, [FromQuery] Guid? modelId = null)
    {
        // The Include supplies DocumentType and IsMaster for the DTO.
        var query = _db.CapturedFileFormats
            .Include(ff => ff.CapturedModel)
            .Where(ff => ff.CapturedModel.ProjectId == projectId);

        if (modelId.HasValue)
            query = query.Where(ff => ff.CapturedModelId == modelId.Value);

        var list = await query.AsNoTracking().ToListAsync();
        return Ok(ApiResponse<List<CapturedFileFormatDto>>.SuccessResult(list.Select(ToDto).ToList()));
    }

    [HttpPost("file-formats")]
    public async Task<ActionResult<ApiResponse<CapturedFileFormatDto>>> CreateFileFormat(
        Guid projectId, [FromBody] CreateCapturedFileFormatDto dto)
    {
        if (!ModelState.IsValid)
            return BadRequest(ApiResponse<CapturedFileFormatDto>.ErrorResult(Text(ApiTexts.InvalidPayload)));

        var model = await _db.CapturedModels
            .FirstOrDefaultAsync(m => m.Id == dto.CapturedModelId && m.ProjectId == projectId);
        if (model is null)
            return NotFound(ApiResponse<CapturedFileFormatDto>.ErrorResult(Text(ApiTexts.ModelNotFound)));

        // One row per Format per model. A second capture of the same format returns 409 regardless
        // of its options.
        var duplicate = await _db.CapturedFileFormats.AnyAsync(
            ff => ff.CapturedModelId == dto.CapturedModelId && ff.Format == dto.Format);
        if (duplicate)
            return Conflict(ApiResponse<CapturedFileFormatDto>.ErrorResult(Text(ApiTexts.FormatAlreadyCaptured)));

        // OptionsJson is stored exactly as sent here. Only UpdateFileFormat trims and parses it.
        var entity = new CapturedFileFormat
        {
            Id = Guid.NewGuid(),
            CapturedModelId = dto.CapturedModelId,
            CapturedModel = model,
            Format = dto.Format,
            Enabled = dto.Enabled,
            OptionsJson = dto.OptionsJson,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = UserId,
        };
        _db.CapturedFileFormats.Add(entity);
        await _db.SaveChangesAsync();

        return CreatedAtAction(nameof(GetFileFormats), new { projectId }, ApiResponse<CapturedFileFormatDto>.SuccessResult(ToDto(entity)));
    }

    [HttpPatch("file-formats/{formatId:guid}")]
    [ProducesResponseType(typeof(ApiResponse<CapturedFileFormatDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApiResponse<CapturedFileFormatDto>>> UpdateFileFormat(
        Guid projectId, Guid formatId, [FromBody] UpdateCapturedFileFormatRequest dto)
    {
        var entity = await _db.CapturedFileFormats
            .Include(ff => ff.CapturedModel)
            .FirstOrDefaultAsync(ff => ff.Id == formatId && ff.CapturedModel.ProjectId == projectId);
        if (entity is null)
            return NotFound(ApiResponse<CapturedFileFormatDto>.ErrorResult(Text(ApiTexts.FileFormatNotFound)));

        // Enabled is nullable in the request, so leaving it out keeps the current value.
        if (dto.Enabled.HasValue)
            entity.Enabled = dto.Enabled.Value;

        // A null OptionsJson leaves the stored options unchanged, while a present value replaces
        // them after normalization.
        if (dto.OptionsJson is not null)
        {
            // Whitespace is trimmed, and blank input becomes an empty object. For example, "   "
            // is stored as "{}", and " {\"dpi\":300} " is stored without the surrounding spaces.
            var trimmed = dto.OptionsJson.Trim();
            if (trimmed.Length == 0)
                trimmed = "{}";

            try
            {
                // Parsing serves only as a syntax check, and the using declaration disposes the
                // document at once. Any valid JSON passes, including arrays and bare values.
                using var _ = JsonDocument.Parse(trimmed);
            }
            catch (JsonException)
            {
                return BadRequest(ApiResponse<CapturedFileFormatDto>.ErrorResult(
                    Text(ApiTexts.OptionsJsonInvalid)));
            }

            // The trimmed text, not the parsed document, is what gets stored.
            entity.OptionsJson = trimmed;
        }

        // Runs even when neither field was supplied, in which case nothing is written.
        await _db.SaveChangesAsync();

        return Ok(ApiResponse<CapturedFileFormatDto>.SuccessResult(ToDto(entity)));
    }

    [HttpDelete("file-formats/{formatId:guid}")]
    public async Task<IActionResult> DeleteFileFormat(Guid projectId, Guid formatId)
    {
        // The project filter goes through the parent model, the same as the other child deletions.
        var entity = await _db.CapturedFileFormats
            .Include(ff => ff.CapturedModel)
            .FirstOrDefaultAsync(ff => ff.Id == formatId && ff.CapturedModel.ProjectId == projectId);
        if (entity is null) return NotFound();

        _db.CapturedFileFormats.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ===== Mappers =====

    private static CapturedModelDto ToDto(CapturedModel m) => new()
    {
        Id = m.Id,
        ProjectId = m.ProjectId,
        RelativePath = m.RelativePath,
        DisplayName = m.DisplayName,
        Configuration = m.Configuration,
        DocumentType = m.DocumentType,
        IsMaster = m.IsMaster,
        CreatedAt = m.CreatedAt,
        DimensionsCount = m.Dimensions.Count,
    };

    /// <summary>
    /// Straight field copy. Nothing from the parent model is read, so callers may pass entities
    /// loaded without Include.
    /// </summary>
    private static CapturedDimensionDto ToDto(CapturedDimension d) => new()
    {
        Id = d.Id,
        CapturedModelId = d.CapturedModelId,
        SwName = d.SwName,
        Alias = d.Alias,
        SketchName = d.SketchName,
        FeatureName = d.FeatureName,
        DefaultValue = d.DefaultValue,
        Unit = d.Unit,
        CreatedAt = d.CreatedAt,
    };

    /// <summary>
    /// Options are rebuilt from the stored JSON by the validator's Deserialize. When CapturedModel
    /// is not loaded, the DTO reports DocumentType "Part" and IsMaster false, so callers include or
    /// assign the parent to get real values.
    /// </summary>
    private static CapturedFeatureDto ToDto(CapturedFeature f) => new()
    {
        Id = f.Id,
        CapturedModelId = f.CapturedModelId,
        SwName = f.SwName,
        Alias = f.Alias,
        FeatureType = f.FeatureType,
        DefaultSuppressed = f.DefaultSuppressed,
        OperationOptions = SyviRa.Core.Operations.OperationOptionsValidator.Deserialize(f.OperationOptionsJson),
        DocumentType = f.CapturedModel?.DocumentType ?? "Part",
        IsMaster = f.CapturedModel?.IsMaster ?? false,
        CreatedAt = f.CreatedAt,
    };

    /// <summary>
    /// It uses the same parent fallbacks as features. GetCustomProperties includes the model and
    /// CreateCustomProperty assigns it, so both report the real document type.
    /// </summary>
    private static CapturedCustomPropertyDto ToDto(CapturedCustomProperty cp) => new()
    {
        Id = cp.Id,
        CapturedModelId = cp.CapturedModelId,
        SwName = cp.SwName,
        Alias = cp.Alias,
        Configuration = cp.Configuration,
        PropertyType = cp.PropertyType,
        DefaultValue = cp.DefaultValue,
        DocumentType = cp.CapturedModel?.DocumentType ?? "Part",
        IsMaster = cp.CapturedModel?.IsMaster ?? false,
        CreatedAt = cp.CreatedAt,
    };

    /// <summary>
    /// It reads no parent fields, which matches GetDrawings and CreateDrawing loading no model.
    /// </summary>
    private static CapturedDrawingDto ToDto(CapturedDrawing d) => new()
    {
        Id = d.Id,
        CapturedModelId = d.CapturedModelId,
        RelativePath = d.RelativePath,
        DisplayName = d.DisplayName,
        SheetName = d.SheetName,
        ExportPdf = d.ExportPdf,
        ExportDxf = d.ExportDxf,
        CreatedAt = d.CreatedAt,
    };

    /// <summary>
    /// Stored JSON "null" deserializes to null, and the coalesce then turns it into an empty list,
    /// so Paths is never null in responses.
    /// </summary>
    private static CapturedReplacementModelDto ToDto(CapturedReplacementModel r) => new()
    {
        Id = r.Id,
        ProjectId = r.ProjectId,
        Token = r.Token,
        Description = r.Description,
        Paths = JsonSerializer.Deserialize<List<string>>(r.PathsJson) ?? new(),
        CreatedAt = r.CreatedAt,
    };

    /// <summary>
    /// OptionsJson is returned as raw text, not parsed. The parent fallbacks match the feature and
    /// custom-property mappers.
    /// </summary>
    private static CapturedFileFormatDto ToDto(CapturedFileFormat ff) => new()
    {
        Id = ff.Id,
        CapturedModelId = ff.CapturedModelId,
        Format = ff.Format,
        Enabled = ff.Enabled,
        OptionsJson = ff.OptionsJson,
        DocumentType = ff.CapturedModel?.DocumentType ?? "Part",
        IsMaster = ff.CapturedModel?.IsMaster ?? false,
        CreatedAt = ff.CreatedAt,
    };
}
