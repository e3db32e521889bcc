/*
 * Exposes HTTP endpoints that carry model instances of a published project through their life:
 * creation as a Draft, recalculation of computed values through the rule engine, submission or
 * retry that queues a generation job, and reading back the instance, its generated documents and
 * its drawing PDF. Actions on an existing instance load it first. The read and change actions then
 * let admins act on any instance, and other users only on instances whose CreatedBy equals their
 * name-identifier claim. Submit, retry and recalculate all use EvaluateRulesAsync, which writes
 * computed values onto the instance before any job snapshot is taken. Most actions wrap results in
 * ApiResponse with localized texts, and they log unexpected exceptions and answer 500.
 */
using SyviRa.Api.Authorization;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.DTOs.ModelInstances;
using SyviRa.Api.Licensing;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Identity;
using SyviRa.Rules;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Text.Json;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Every action needs an authenticated user because of [Authorize] on the class, and
/// DeleteModelInstance narrows that to the Admin role. Text and Translate, used for the user-facing
/// messages, come from LocalizedControllerBase.
/// </summary>
[ApiController]
[Route("api/model-instances")]
[Produces("application/json")]
[Authorize]
public class ModelInstancesController : LocalizedControllerBase
{
    private readonly IModelInstanceRepository _modelInstanceRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IVariableRepository _variableRepository;
    private readonly IGeneratedDocumentRepository _documentRepository;
    private readonly IGenerationJobRepository _generationJobRepository;
    /// <summary>
    /// Used only inside EvaluateRulesAsync, so every rule evaluation in this controller goes
    /// through that helper.
    /// </summary>
    private readonly IRuleEngine _ruleEngine;
    /// <summary>
    /// Resolves users by id, for display names in the list and for the customer metadata that
    /// drives lot numbering at creation.
    /// </summary>
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILogger<ModelInstancesController> _logger;
    /// <summary>
    /// Checked only in CreateModelInstance, before the submitter is looked up or any code is
    /// produced.
    /// </summary>
    private readonly IPublishedConfiguratorLicenseService _publishedLicenses;

    public ModelInstancesController(
        IModelInstanceRepository modelInstanceRepository,
        IProjectRepository projectRepository,
        IVariableRepository variableRepository,
        IGeneratedDocumentRepository documentRepository,
        IGenerationJobRepository generationJobRepository,
        IRuleEngine ruleEngine,
        UserManager<ApplicationUser> userManager,
        ILogger<ModelInstancesController> logger,
        IPublishedConfiguratorLicenseService publishedLicenses)
    {
        _modelInstanceRepository = modelInstanceRepository;
        _projectRepository = projectRepository;
        _variableRepository = variableRepository;
        _documentRepository = documentRepository;
        _generationJobRepository = generationJobRepository;
        _ruleEngine = ruleEngine;
        _userManager = userManager;
        _logger = logger;
        _publishedLicenses = publishedLicenses;
    }

    /// <summary>
    /// Lista ModelInstances paginada.
    /// Admin: todas las instancias. User: solo las propias.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<ModelInstanceListItemDto>>), 200)]
    public async Task<ActionResult<ApiResponse<PagedResult<ModelInstanceListItemDto>>>> GetModelInstances(
        [FromQuery] int pageNumber = 1,
        [FromQuery] int pageSize = 10,
        [FromQuery] Guid? projectId = null,
        [FromQuery] ModelInstanceStatus? status = null)
    {
        try
        {
            // The id comes from the first claim present among the standard name identifier, then
            // "sub", then "nameid". The other actions in this controller read only the standard
            // claim, so their ownership checks compare against that claim alone.
            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value
                        ?? User.FindFirst("sub")?.Value
                        ?? User.FindFirst("nameid")?.Value;
            var isAdmin = User.IsInRole("Admin");

            // Logs the resolved id, the admin flag and every claim of the caller as Type=Value
            // pairs.
            _logger.LogInformation(
                "GetModelInstances — userId={UserId} isAdmin={IsAdmin} allClaims=[{Claims}]",
                userId ?? "<null>",
                isAdmin,
                string.Join(", ", User.Claims.Select(c => $"{c.Type}={c.Value}")));

            // A non-admin with no resolvable id gets an empty page rather than an error.
            // PageNumber and PageSize are left at the PagedResult defaults in that result.
            if (!isAdmin && string.IsNullOrEmpty(userId))
            {
                return Ok(ApiResponse<PagedResult<ModelInstanceListItemDto>>.SuccessResult(
                    new PagedResult<ModelInstanceListItemDto> { Items = new List<ModelInstanceListItemDto>(), TotalCount = 0 }));
            }

            // A null owner filter lets admins see instances of all creators, while other users
            // pass their own id. The tuple's count is copied into TotalCount as returned.
            var (instances, totalCount) = await _modelInstanceRepository.GetPagedAsync(
                pageNumber, pageSize, projectId, status, isAdmin ? null : userId);

            // Resolver los nombres completos de los usuarios que crearon las instancias
            var createdByIds = instances.Select(m => m.CreatedBy).Distinct().ToList();
            // One FindByIdAsync runs per distinct creator on the page, so a page of ten instances
            // made by two users costs two lookups.
            var userNames = new Dictionary<string, string>();
            foreach (var uid in createdByIds)
            {
                var user = await _userManager.FindByIdAsync(uid);
                // Display-name fallback: a user who is not found shows the raw id; a blank
                // FullName shows the email, or the id if the email is null; otherwise FullName is
                // used. Example: a user with FullName "" and an email set is shown by that email.
                userNames[uid] = user == null ? uid : string.IsNullOrWhiteSpace(user.FullName) ? user.Email ?? uid : user.FullName;
            }

            // Replaces each creator id with the display name resolved above, keeping the raw id
            // when no entry exists.
            var items = instances.Select(m => new ModelInstanceListItemDto
            {
                Id = m.Id,
                Code = m.Code,
                Name = m.Name,
                Status = m.Status,
                CreatedBy = userNames.TryGetValue(m.CreatedBy, out var cb) ? cb : m.CreatedBy,
                CreatedAt = m.CreatedAt,
                CompletedAt = m.CompletedAt
            }).ToList();

            // The request's pageNumber and pageSize are echoed as given, without clamping.
            var result = new PagedResult<ModelInstanceListItemDto>
            {
                Items = items,
                TotalCount = totalCount,
                PageNumber = pageNumber,
                PageSize = pageSize
            };

            return Ok(ApiResponse<PagedResult<ModelInstanceListItemDto>>.SuccessResult(result));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting model instances list");
            // Any failure, including a user lookup, becomes a generic localized 500 message, and
            // the details stay in the log.
            return StatusCode(500, ApiResponse<PagedResult<ModelInstanceListItemDto>>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Obtiene una ModelInstance por ID con sus valores calculados.
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ApiResponse<ModelInstanceDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ModelInstanceDto>>> GetModelInstance(Guid id)
    {
        try
        {
            var instance = await _modelInstanceRepository.GetByIdAsync(id);

            if (instance == null)
            {
                return NotFound(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
            }

            // Check ownership
            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            var isAdmin = User.IsInRole("Admin");

            // The existence check comes first, so an unknown id gets 404 for every caller and an
            // existing instance owned by someone else gets 403 through Forbid.
            if (!isAdmin && instance.CreatedBy != userId)
            {
                return Forbid();
            }

            // The group is loaded with the project because the workspace fallback below reads
            // Group.WorkspacePath. A missing project leaves both WorkspacePath and ModelsPath null
            // in the DTO.
            var project = await _projectRepository.GetWithGroupAsync(instance.ProjectId);

            // Carpeta de trabajo: la de salida del proyecto o, si no hay, la del grupo más el código del proyecto.
            string? workspacePath = null;
            // Example: with OutputPath empty, a group workspace W and project code P1,
            // Path.Combine gives W joined to P1 with the platform's directory separator.
            if (!string.IsNullOrWhiteSpace(project?.OutputPath))
                workspacePath = project.OutputPath;
            else if (project?.Group?.WorkspacePath is { } parentWorkspace && !string.IsNullOrWhiteSpace(parentWorkspace))
                workspacePath = Path.Combine(parentWorkspace, project.Code);

            // Stored JSON objects are deserialized into Dictionary<string, object>, whose values
            // come back as JsonElement. An empty string or a JSON null gives an empty map, while
            // malformed JSON throws and ends in the 500 branch.
            var dto = new ModelInstanceDto
            {
                Id = instance.Id,
                ProjectId = instance.ProjectId,
                Code = instance.Code,
                Name = instance.Name,
                Status = instance.Status,
                InputValues = string.IsNullOrEmpty(instance.InputValuesJson)
                    ? new Dictionary<string, object>()
                    : JsonSerializer.Deserialize<Dictionary<string, object>>(instance.InputValuesJson) ?? new Dictionary<string, object>(),
                ComputedValues = string.IsNullOrEmpty(instance.ComputedValuesJson)
                    ? new Dictionary<string, object>()
                    : JsonSerializer.Deserialize<Dictionary<string, object>>(instance.ComputedValuesJson) ?? new Dictionary<string, object>(),
                ErrorMessage = instance.ErrorMessage,
                CreatedBy = instance.CreatedBy,
                CreatedAt = instance.CreatedAt,
                SubmittedAt = instance.SubmittedAt,
                GenerationStartedAt = instance.GenerationStartedAt,
                CompletedAt = instance.CompletedAt,
                WorkspacePath = workspacePath,
                ModelsPath = project?.ModelsPath
            };

            return Ok(ApiResponse<ModelInstanceDto>.SuccessResult(dto));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting model instance {ModelInstanceId}", id);
            return StatusCode(500, ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Crea una nueva ModelInstance (instancia de solicitud en Draft).
    /// </summary>
    [HttpPost]
    [RequiresEntitlement]
    [ProducesResponseType(typeof(ApiResponse<ModelInstanceDto>), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ApiResponse<ModelInstanceDto>>> CreateModelInstance(
        [FromBody] CreateModelInstanceRequest request)
    {
        try
        {
            // Validate project exists
            var project = await _projectRepository.GetByIdAsync(request.ProjectId);
            if (project == null)
            {
                // The project id comes from the request body, so a missing project is reported as
                // 400 rather than 404.
                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            // An instance is submitted against a published definition — there are no
            // instances while the project still is what's being designed.
            if (project.Status != ProjectStatus.Published)
            {
                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.InstancesRequirePublished)));
            }

            // Sin una licencia válida del configurador publicado no se crea ninguna instancia (402).
            if (!_publishedLicenses.HasValidGrant(project))
            {
                // The message is a fixed machine-readable code rather than a localized Text
                // lookup.
                return StatusCode(402, ApiResponse<ModelInstanceDto>.ErrorResult("published_configurator_not_authorized"));
            }

            // Without a name-identifier claim, the instance is attributed to the literal
            // "unknown", and that same id is passed to FindByIdAsync below.
            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? "unknown";

            // El número de cliente sale de los metadatos del usuario. Sin él no hay partida; con él
            // se acepta la partida enviada o, si no la hay, la numera el servidor.
            var submitter = await _userManager.FindByIdAsync(userId);
            // A null customer number means no lot at all, whatever the client sent in __lot.
            var accountNumber = GenerationRecordWriter.CustomerNumber(submitter?.MetadataJson);
            // Local time is used for lot numbering, while CreatedAt below is set in UTC.
            var when = DateTime.Now;
            // SentLot reads __lot here, before the key is removed two lines down; swapping those
            // steps would always hand null to AcceptedLot. A null from AcceptedLot falls back to a
            // server-generated LotNumber for the same customer number and moment.
            var lot = accountNumber == null
                ? null
                : GenerationRecordWriter.AcceptedLot(SentLot(request.InputValues), accountNumber, when)
                    ?? GenerationRecordWriter.LotNumber(accountNumber, when);

            // La partida no se guarda como entrada.
            request.InputValues.Remove("__lot");

            // Con el proyecto pidiendo el nombre a la referencia, el código se forma con la
            // referencia de las entradas y la partida.
            string code;
            // The reference is taken from the inputs after __lot has been removed.
            // ReferenceLotNaming.Code reports problems through its out parameter instead of
            // throwing, and a non-null key is translated into a 400.
            if (project.NameByReferenceAndLot)
            {
                code = ReferenceLotNaming.Code(
                    ReferenceLotNaming.Reference(request.InputValues), lot, out var naming);
                if (naming is not null)
                {
                    return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Translate(naming)));
                }

                // Dos instancias con el mismo código no pueden coexistir.
                if (await _modelInstanceRepository.GetByCodeAsync(code) is not null)
                {
                    // A duplicate code is answered with 409, and the clashing code is placed in
                    // the message.
                    return Conflict(ApiResponse<ModelInstanceDto>.ErrorResult(
                        Text(ApiTexts.SpecificationExists, code)));
                }
            }
            else
            {
                // Without reference naming, the repository produces the code from the project id,
                // and no duplicate check is done in this controller.
                code = await _modelInstanceRepository.GenerateUniqueCodeAsync(request.ProjectId);
            }

            // The lot is stored only in LotNumber, since __lot was removed before InputValuesJson
            // is serialized. ComputedValuesJson starts as an empty JSON object until recalculation
            // or submission fills it. Example: with no Name and code X, the name becomes "Model
            // X".
            var modelInstance = new ModelInstance
            {
                Id = Guid.NewGuid(),
                ProjectId = request.ProjectId,
                Code = code,
                LotNumber = lot,
                Name = request.Name ?? $"Model {code}",
                Status = ModelInstanceStatus.Draft,
                InputValuesJson = JsonSerializer.Serialize(request.InputValues),
                ComputedValuesJson = "{}",
                CreatedBy = userId,
                CreatedAt = DateTime.UtcNow
            };

            await _modelInstanceRepository.AddAsync(modelInstance);

            // The response echoes the request inputs without __lot and an empty computed map. The
            // lot number is not part of this DTO.
            var dto = new ModelInstanceDto
            {
                Id = modelInstance.Id,
                ProjectId = modelInstance.ProjectId,
                Code = modelInstance.Code,
                Name = modelInstance.Name,
                Status = modelInstance.Status,
                InputValues = request.InputValues,
                ComputedValues = new Dictionary<string, object>(),
                CreatedBy = modelInstance.CreatedBy,
                CreatedAt = modelInstance.CreatedAt
            };

            _logger.LogInformation("Model instance {Code} created for project {ProjectId} by user {UserId}",
                code, request.ProjectId, userId);

            // Answers 201 with a Location pointing at GetModelInstance for the new id.
            return CreatedAtAction(nameof(GetModelInstance), new { id = modelInstance.Id },
                ApiResponse<ModelInstanceDto>.SuccessResult(dto, Text(ApiTexts.InstanceCreated)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating model instance");
            return StatusCode(500, ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// La partida que envía el cliente, sin espacios en los extremos. null si no la manda o no es texto.
    /// </summary>
    private static System.Text.Json.Nodes.JsonNode? SentLot(Dictionary<string, object> inputs)
    {
        // Only the "__lot" key is read. A number or any other JSON kind gives null and so counts
        // as no lot sent.
        if (!inputs.TryGetValue("__lot", out var value))
            return null;

        // Values bound from a request body by System.Text.Json arrive as JsonElement, while a
        // dictionary built in code may hold plain strings, and both forms are handled. Example: "
        // L1 " becomes a JsonValue holding "L1".
        var text = value is System.Text.Json.JsonElement el && el.ValueKind == System.Text.Json.JsonValueKind.String
            ? el.GetString()
            : value as string;

        return text is null
            ? null
            : System.Text.Json.Nodes.JsonValue.Create(text.Trim());
    }

    /// <summary>
    /// Reads instance.Project.Variables, and its callers obtain the instance through
    /// GetWithProjectAsync. Only variables with a non-empty Expression are sent, keyed by Name, so
    /// two such variables with the same name make ToDictionary throw.
    /// </summary>
    private async Task<RuleEvaluationResult> EvaluateRulesAsync(ModelInstance instance)
    {
        var expressions = instance.Project.Variables
            .Where(v => !string.IsNullOrEmpty(v.Expression))
            .OrderBy(v => v.EvaluationOrder)
            .ToDictionary(v => v.Name, v => v.Expression!);

        // The stored inputs are evaluated rather than any request body, so
        // RecalculateModelInstance writes InputValuesJson before calling this.
        var inputValues = string.IsNullOrEmpty(instance.InputValuesJson)
            ? new Dictionary<string, object>()
            : JsonSerializer.Deserialize<Dictionary<string, object>>(instance.InputValuesJson) ?? new Dictionary<string, object>();

        // The engine receives a new dictionary holding the same keys and values as the
        // deserialized inputs.
        var variables = inputValues.ToDictionary(kv => kv.Key, kv => kv.Value);
        var result = await _ruleEngine.EvaluateAsync(expressions, variables);

        // Computed values are replaced only on success, and on failure the previous
        // ComputedValuesJson stays. Nothing is saved here, so persisting is left to the caller.
        if (result.IsSuccess)
        {
            instance.ComputedValuesJson = JsonSerializer.Serialize(result.Results);
        }

        return result;
    }

    /// <summary>
    /// Envía una ModelInstance para generación y bloqueo.
    /// La instancia pasa a Submitted y se crea un GenerationJob.
    /// </summary>
    [HttpPost("{id}/submit")]
    [RequiresEntitlement]
    [ProducesResponseType(typeof(ApiResponse<ModelInstanceDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ApiResponse<ModelInstanceDto>>> SubmitModelInstance(Guid id)
    {
        try
        {
            // Loads the project with the instance because both rule evaluation and the CAD
            // snapshot read instance.Project and its variables.
            var instance = await _modelInstanceRepository.GetWithProjectAsync(id);
            if (instance == null)
            {
                return NotFound(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
            }

            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            var isAdmin = User.IsInRole("Admin");

            if (!isAdmin && instance.CreatedBy != userId)
            {
                return Forbid();
            }

            // Only a Draft can be submitted. Failed instances go through the retry endpoint
            // instead.
            if (instance.Status != ModelInstanceStatus.Draft)
            {
                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.InstanceMustBeDraft)));
            }

            var evaluationResult = await EvaluateRulesAsync(instance);

            // On rule failure the instance stays Draft, and the joined messages are stored with a
            // prefix and saved before a 400 is returned. Example: errors A and B give "Rule
            // evaluation error: A; B".
            if (!evaluationResult.IsSuccess)
            {
                var errors = string.Join("; ", evaluationResult.Errors.Select(e => e.Message));
                instance.ErrorMessage = $"Rule evaluation error: {errors}";
                await _modelInstanceRepository.UpdateAsync(instance);

                _logger.LogWarning("Model instance {ModelInstanceId} not submitted: rule evaluation failed. {Errors}",
                    id, errors);

                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.RuleEvaluationFailed, errors)));
            }

            // The status, submission time and cleared error are set in memory before the snapshot
            // and the job are built.
            instance.Status = ModelInstanceStatus.Submitted;
            instance.SubmittedAt = DateTime.UtcNow;
            instance.ErrorMessage = null;

            // Create GenerationJob
            var project = await _projectRepository.GetByIdAsync(instance.ProjectId);
            // The snapshot uses the values just computed. A CadConfigurationException raised while
            // building the job is turned into a 400 by the catch below, with its message passed
            // through Translate.
            var snapshot = CadConfigurationValidator.CreateSnapshot(instance.Project, instance.Project.Variables.ToList(), instance.InputValuesJson, instance.ComputedValuesJson);
            // ProjectCode falls back to the project id as text when the separate project lookup
            // returns null. A null snapshot leaves CadConfigurationJson null, and the job carries
            // the input and computed JSON as they stand after evaluation.
            var job = new GenerationJob
            {
                Id = Guid.NewGuid(),
                ModelInstanceId = instance.Id,
                ProjectCode = project?.Code ?? instance.ProjectId.ToString(),
                CadEngine = instance.Project.CadEngine,
                CadConfigurationJson = snapshot is null ? null : CadConfigurationValidator.SerializeSnapshot(snapshot),
                Status = JobStatus.Pending,
                CreatedAt = DateTime.UtcNow,
                InputVariablesJson = instance.InputValuesJson,
                CalculatedVariablesJson = instance.ComputedValuesJson,
                CreatedBy = instance.CreatedBy
            };

            // The second argument is the status this path required of the instance. A false result
            // is answered with 409, and no success response is sent.
            var enqueued = await _generationJobRepository.TryEnqueueAsync(job, ModelInstanceStatus.Draft);
            if (!enqueued)
            {
                return Conflict(ApiResponse<ModelInstanceDto>.ErrorResult(
                    Text(ApiTexts.InstanceAlreadyQueued)));
            }

            _logger.LogInformation("GenerationJob {JobId} created for model instance {ModelInstanceId}",
                job.Id, id);

            // Built from the in-memory instance, so the response already shows Submitted and the
            // new SubmittedAt.
            var dto = new ModelInstanceDto
            {
                Id = instance.Id,
                ProjectId = instance.ProjectId,
                Code = instance.Code,
                Name = instance.Name,
                Status = instance.Status,
                InputValues = string.IsNullOrEmpty(instance.InputValuesJson)
                    ? new Dictionary<string, object>()
                    : JsonSerializer.Deserialize<Dictionary<string, object>>(instance.InputValuesJson) ?? new Dictionary<string, object>(),
                ComputedValues = string.IsNullOrEmpty(instance.ComputedValuesJson)
                    ? new Dictionary<string, object>()
                    : JsonSerializer.Deserialize<Dictionary<string, object>>(instance.ComputedValuesJson) ?? new Dictionary<string, object>(),
                CreatedBy = instance.CreatedBy,
                CreatedAt = instance.CreatedAt,
                SubmittedAt = instance.SubmittedAt
            };

            _logger.LogInformation("Model instance {ModelInstanceId} submitted for generation", id);

            return Ok(ApiResponse<ModelInstanceDto>.SuccessResult(dto, Text(ApiTexts.InstanceSubmitted)));
        }
        catch (CadConfigurationException cde)
        {
            // Configuration error - return 400
            return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Translate(cde.Message)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error submitting model instance {ModelInstanceId}", id);
            return StatusCode(500, ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Reintenta la generación de una instancia fallida.
    /// Re-evalúa reglas y crea un nuevo GenerationJob.
    /// </summary>
    [HttpPost("{id}/retry")]
    [ProducesResponseType(typeof(ApiResponse<ModelInstanceDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ApiResponse<ModelInstanceDto>>> RetryModelInstance(Guid id)
    {
        try
        {
            var instance = await _modelInstanceRepository.GetWithProjectAsync(id);
            if (instance == null)
            {
                return NotFound(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
            }

            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            var isAdmin = User.IsInRole("Admin");

            if (!isAdmin && instance.CreatedBy != userId)
            {
                return Forbid();
            }

            // Only Failed instances may be retried. The same evaluation and job construction as in
            // submit follow.
            if (instance.Status != ModelInstanceStatus.Failed)
            {
                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.OnlyFailedRetry)));
            }

            // Rules are evaluated again against the project's current variable expressions and the
            // stored inputs.
            var evaluationResult = await EvaluateRulesAsync(instance);

            if (!evaluationResult.IsSuccess)
            {
                var errors = string.Join("; ", evaluationResult.Errors.Select(e => e.Message));
                instance.ErrorMessage = $"Rule evaluation error: {errors}";
                await _modelInstanceRepository.UpdateAsync(instance);
                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.RuleEvaluationFailed, errors)));
            }

            // Besides the fields that submit resets, a retry also clears GenerationStartedAt and
            // CompletedAt from the failed run.
            instance.Status = ModelInstanceStatus.Submitted;
            instance.SubmittedAt = DateTime.UtcNow;
            instance.ErrorMessage = null;
            instance.GenerationStartedAt = null;
            instance.CompletedAt = null;

            // Create new GenerationJob
            var project = await _projectRepository.GetByIdAsync(instance.ProjectId);
            var snapshot = CadConfigurationValidator.CreateSnapshot(instance.Project, instance.Project.Variables.ToList(), instance.InputValuesJson, instance.ComputedValuesJson);
            var job = new GenerationJob
            {
                Id = Guid.NewGuid(),
                ModelInstanceId = instance.Id,
                ProjectCode = project?.Code ?? instance.ProjectId.ToString(),
                CadEngine = instance.Project.CadEngine,
                CadConfigurationJson = snapshot is null ? null : CadConfigurationValidator.SerializeSnapshot(snapshot),
                Status = JobStatus.Pending,
                CreatedAt = DateTime.UtcNow,
                InputVariablesJson = instance.InputValuesJson,
                CalculatedVariablesJson = instance.ComputedValuesJson,
                CreatedBy = instance.CreatedBy
            };

            // Enqueue is attempted with Failed as the expected status, matching the check above,
            // and a false result gives 409.
            var enqueued = await _generationJobRepository.TryEnqueueAsync(job, ModelInstanceStatus.Failed);
            if (!enqueued)
            {
                return Conflict(ApiResponse<ModelInstanceDto>.ErrorResult(
                    Text(ApiTexts.InstanceAlreadyQueued)));
            }

            _logger.LogInformation("Model instance {ModelInstanceId} retried, new job {JobId}", id, job.Id);

            // Unlike submit, this response leaves ComputedValues empty, while the values just
            // computed travel in the job.
            var dto = new ModelInstanceDto
            {
                Id = instance.Id,
                ProjectId = instance.ProjectId,
                Code = instance.Code,
                Name = instance.Name,
                Status = instance.Status,
                InputValues = string.IsNullOrEmpty(instance.InputValuesJson)
                    ? new Dictionary<string, object>()
                    : JsonSerializer.Deserialize<Dictionary<string, object>>(instance.InputValuesJson) ?? new Dictionary<string, object>(),
                ComputedValues = new Dictionary<string, object>(),
                CreatedBy = instance.CreatedBy,
                CreatedAt = instance.CreatedAt,
                SubmittedAt = instance.SubmittedAt
            };

            return Ok(ApiResponse<ModelInstanceDto>.SuccessResult(dto, Text(ApiTexts.InstanceQueuedForRetry)));
        }
        catch (CadConfigurationException cde)
        {
            return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Translate(cde.Message)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrying model instance {ModelInstanceId}", id);
            return StatusCode(500, ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Recalcula valores de una ModelInstance (NO genera documentos).
    /// Útil para validar inputs antes de generar.
    /// </summary>
    [HttpPost("{id}/recalculate")]
    [ProducesResponseType(typeof(ApiResponse<ModelInstanceDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ModelInstanceDto>>> RecalculateModelInstance(
        Guid id,
        [FromBody] RecalculateRequest request)
    {
        try
        {
            var instance = await _modelInstanceRepository.GetWithProjectAsync(id);

            if (instance == null)
            {
                return NotFound(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
            }

            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            var isAdmin = User.IsInRole("Admin");

            if (!isAdmin && instance.CreatedBy != userId)
            {
                return Forbid();
            }

            // Draft and Failed instances may be recalculated, and any other status gets the
            // must-be-Draft message.
            if (instance.Status != ModelInstanceStatus.Draft && instance.Status != ModelInstanceStatus.Failed)
            {
                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.InstanceMustBeDraft)));
            }

            // The inner try turns exceptions from serialization, evaluation or the save into a
            // Failed instance and a 400. Only an exception from that catch's own save reaches the
            // outer 500.
            try
            {
                // Actualizar valores de entrada
                instance.InputValuesJson = JsonSerializer.Serialize(request.InputValues);

                // Llamar al motor de reglas con los nuevos valores
                var evaluationResult = await EvaluateRulesAsync(instance);

                // Success moves a Failed instance back to Draft, so it can be submitted again, and
                // a failed evaluation marks it Failed. Both outcomes are saved and answered with
                // 200, and the client tells them apart by Status and ErrorMessage.
                if (evaluationResult.IsSuccess)
                {
                    instance.ErrorMessage = null;
                    // Mantener Draft status si recalcula exitosamente
                    instance.Status = ModelInstanceStatus.Draft;
                }
                else
                {
                    instance.ErrorMessage = string.Join("; ", evaluationResult.Errors.Select(e => e.Message));
                    instance.Status = ModelInstanceStatus.Failed;
                }

                // Guardar cambios
                await _modelInstanceRepository.UpdateAsync(instance);

                // Retornar instancia actualizada
                var dto = new ModelInstanceDto
                {
                    Id = instance.Id,
                    ProjectId = instance.ProjectId,
                    Code = instance.Code,
                    Name = instance.Name,
                    Status = instance.Status,
                    InputValues = request.InputValues, // Mantiene valores del request
                    ComputedValues = evaluationResult.Results.ToDictionary(kv => kv.Key, kv => kv.Value), // Nuevos valores calculados
                    ErrorMessage = instance.ErrorMessage,
                    CreatedBy = instance.CreatedBy,
                    CreatedAt = instance.CreatedAt,
                    SubmittedAt = instance.SubmittedAt,
                    GenerationStartedAt = instance.GenerationStartedAt,
                    CompletedAt = instance.CompletedAt
                };

                _logger.LogInformation("Model instance {ModelInstanceId} recalculated successfully", id);

                return Ok(ApiResponse<ModelInstanceDto>.SuccessResult(dto, Text(ApiTexts.InstanceRecalculated)));
            }
            catch (Exception ruleEx)
            {
                // An exception is recorded like a rule failure, but it is answered with 400,
                // unlike the 200 given for an ordinary failed evaluation.
                instance.ErrorMessage = $"Rule evaluation error: {ruleEx.Message}";
                instance.Status = ModelInstanceStatus.Failed;
                await _modelInstanceRepository.UpdateAsync(instance);

                _logger.LogError(ruleEx, "Error evaluating rules for model instance {ModelInstanceId}", id);

                return BadRequest(ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.RuleEvaluationFailed, ruleEx.Message)));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recalculating model instance {ModelInstanceId}", id);
            return StatusCode(500, ApiResponse<ModelInstanceDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Obtiene documentos generados de una ModelInstance.
    /// </summary>
    [HttpGet("{id}/documents")]
    [ProducesResponseType(typeof(ApiResponse<IEnumerable<GeneratedDocumentDto>>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<IEnumerable<GeneratedDocumentDto>>>> GetModelInstanceDocuments(Guid id)
    {
        try
        {
            // The instance is loaded only to confirm it exists and to check its owner before its
            // documents are listed.
            var instance = await _modelInstanceRepository.GetByIdAsync(id);
            if (instance == null)
            {
                return NotFound(ApiResponse<IEnumerable<GeneratedDocumentDto>>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
            }

            var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            var isAdmin = User.IsInRole("Admin");

            if (!isAdmin && instance.CreatedBy != userId)
            {
                return Forbid();
            }

            var documents = await _documentRepository.GetByModelInstanceIdAsync(id);

            // TemplateName falls back to "Unknown" when a document has no Template.
            var dtos = documents.Select(d => new GeneratedDocumentDto
            {
                Id = d.Id,
                ModelInstanceId = d.ModelInstanceId,
                TemplateId = d.TemplateId,
                TemplateName = d.Template?.Name ?? "Unknown",
                Format = d.Format,
                FilePath = d.FilePath,
                CreatedAt = d.CreatedAt
            }).ToList();

            return Ok(ApiResponse<IEnumerable<GeneratedDocumentDto>>.SuccessResult(dtos));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting documents for model instance {ModelInstanceId}", id);
            return StatusCode(500, ApiResponse<IEnumerable<GeneratedDocumentDto>>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Devuelve el plano generado, para enseñarlo al final de la configuración.
    /// </summary>
    [HttpGet("{id}/drawing-pdf")]
    [ProducesResponseType(200), ProducesResponseType(404)]
    public async Task<IActionResult> GetDrawingPdf(Guid id)
    {
        // This action has no try/catch, so exceptions reach the ASP.NET Core pipeline instead of
        // the ApiResponse 500 used elsewhere.
        var instance = await _modelInstanceRepository.GetByIdAsync(id);
        if (instance == null)
        {
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
        }

        // La configuración de cada uno; solo el administrador ve las de los demás.
        var userId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
        if (!User.IsInRole("Admin") && instance.CreatedBy != userId)
        {
            return Forbid();
        }

        // El primer trabajo completado de la instancia.
        var jobs = await _generationJobRepository.GetJobsByModelInstanceAsync(id);
        // The job is the first completed one in the order the repository returns. Without one,
        // drawing stays null and the answer is a 404 with NoDrawingPdf.
        var generationJob = jobs.FirstOrDefault(j => j.Status == JobStatus.Completed);

        // FindDrawingPdf reads the job's recorded files, and its result is still checked for
        // existence below.
        var drawing = generationJob is null ? null : GeneratedDrawings.FindDrawingPdf(generationJob.GeneratedFilesJson);

        // Si el trabajo no registra el plano, se busca entre los documentos de plano generados
        // desde que empezó el trabajo y cuyo archivo existe.
        if (drawing == null && generationJob is not null)
        {
            // StartedAt falls back to CreatedAt when the job has no start time. Drawing documents
            // created before that moment are ignored, and so are documents whose Template is not
            // loaded.
            var generationStart = generationJob.StartedAt ?? generationJob.CreatedAt;
            drawing = (await _documentRepository.GetByModelInstanceIdAsync(id))
                .Where(d => d.Template is { Type: DocumentType.Drawing } && d.CreatedAt >= generationStart)
                .Select(d => d.FilePath)
                .FirstOrDefault(System.IO.File.Exists);
        }

        if (drawing == null)
        {
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.NoDrawingPdf)));
        }
        // Only a path taken from the job record can fail here, because the fallback already kept
        // existing files only.
        if (!System.IO.File.Exists(drawing))
        {
            // El registro del documento apunta a un archivo que ya no está.
            _logger.LogWarning("The drawing PDF of {ModelInstanceId} points to {Path}, which is gone",
                id, drawing);
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.DrawingPdfMissing)));
        }

        // Streams the file from disk, using its own file name as the download name.
        return PhysicalFile(drawing, "application/pdf", Path.GetFileName(drawing));
    }

    /// <summary>
    /// Elimina una ModelInstance junto con sus documentos y trabajos asociados. Solo administradores.
    /// </summary>
    [HttpDelete("{id}")]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> DeleteModelInstance(Guid id)
    {
        // Admin-only through the method attribute, so there is no ownership check. Documents and
        // jobs are deleted one call at a time, and a failure partway leaves the earlier deletions
        // in place and answers 500.
        try
        {
            var instance = await _modelInstanceRepository.GetByIdAsync(id);
            if (instance == null)
            {
                return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
            }

            var documents = await _documentRepository.GetByModelInstanceIdAsync(id);
            foreach (var doc in documents)
            {
                await _documentRepository.DeleteAsync(doc);
            }

            var jobs = await _generationJobRepository.GetJobsByModelInstanceAsync(id);
            foreach (var job in jobs)
            {
                await _generationJobRepository.DeleteAsync(job);
            }

            // The instance is removed last, after the documents and jobs that reference it by
            // ModelInstanceId.
            await _modelInstanceRepository.DeleteAsync(instance);

            // instance.Code is still read from the object held in memory after DeleteAsync.
            _logger.LogInformation("Model instance {ModelInstanceId} ({Code}) deleted", id, instance.Code);
            return NoContent();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting model instance {ModelInstanceId}", id);
            return StatusCode(500, ApiResponse<object>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }
}
