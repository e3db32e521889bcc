/*
 * Exposes HTTP endpoints for generation jobs. Admins list, summarize and queue jobs for a model
 * instance, and workers fetch pending jobs and drive each one through start, heartbeat, complete
 * or fail. Owners or admins can read a single job or an instance's jobs. Worker state changes go
 * to the job repository keyed by job id, the caller's NameIdentifier claim and the X-Execution-Id
 * header, and a null or false answer becomes a 409 Conflict. After a start or finish the job is
 * read back with its ModelInstance so MapToDto can fill the instance fields. Every action except
 * Heartbeat catches exceptions, logs them and returns a 500 with a localized text.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.DTOs.Jobs;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Identity;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;

namespace SyviRa.Api.Controllers;

/// <summary>
/// The class-level [Authorize] requires an authenticated user for every action, and actions with
/// Roles add a role check on top of that.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class JobsController : LocalizedControllerBase
{
    /// <summary>
    /// The two repositories are the only way this controller reads or changes jobs and instances.
    /// </summary>
    private readonly IGenerationJobRepository _jobRepository;
    private readonly IModelInstanceRepository _modelInstanceRepository;
    /// <summary>
    /// Document generation and the record writer are called only from CompleteJob, after the finish
    /// has been stored.
    /// </summary>
    private readonly IDocumentGenerationService _documentGeneration;
    private readonly IGenerationRecordWriter _records;
    /// <summary>
    /// The user manager is used only by ResolveRequesterNamesAsync, to turn creator ids into
    /// display names.
    /// </summary>
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILogger<JobsController> _logger;

    public JobsController(
        IGenerationJobRepository jobRepository,
        IModelInstanceRepository modelInstanceRepository,
        IDocumentGenerationService documentGeneration,
        IGenerationRecordWriter records,
        UserManager<ApplicationUser> userManager,
        ILogger<JobsController> logger)
    {
        _jobRepository = jobRepository;
        _modelInstanceRepository = modelInstanceRepository;
        _documentGeneration = documentGeneration;
        _records = records;
        _userManager = userManager;
        _logger = logger;
    }

    /// <summary>
    /// This is an admin-only paged list filtered by status and project. pageNumber and pageSize are
    /// passed to the repository and echoed back as given, with no check here.
    /// </summary>
    [HttpGet]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<GenerationJobDto>>), 200)]
    public async Task<ActionResult<ApiResponse<PagedResult<GenerationJobDto>>>> GetJobs(
        [FromQuery] int pageNumber = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] SyviRa.Core.Entities.JobStatus? status = null,
        [FromQuery] Guid? projectId = null)
    {
        try
        {
            var (jobs, totalCount) = await _jobRepository.GetPagedAsync(
                pageNumber,
                pageSize,
                status,
                projectId);

            // Names are resolved once for the whole page, so each DTO's RequestedBy shows a
            // readable name instead of the stored user id.
            var names = await ResolveRequesterNamesAsync(jobs);
            var result = new PagedResult<GenerationJobDto>
            {
                Items = jobs.Select(j => MapToDto(j, names)).ToList(),
                TotalCount = totalCount,
                PageNumber = pageNumber,
                PageSize = pageSize
            };

            return Ok(ApiResponse<PagedResult<GenerationJobDto>>.SuccessResult(result));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting jobs");
            return StatusCode(500, ApiResponse<PagedResult<GenerationJobDto>>.ErrorResult(
                Text(ApiTexts.JobsLoadFailed)));
        }
    }

    /// <summary>
    /// Under [ApiController], a limit outside 1 to 100 fails model validation and returns 400
    /// before this body runs.
    /// </summary>
    [HttpGet("pending")]
    [Authorize(Roles = "Worker")]
    public async Task<ActionResult<ApiResponse<List<GenerationJobDto>>>> GetPendingJobs(
        [FromQuery][Range(1, 100)] int limit = 5)
    {
        try
        {
            var jobs = await _jobRepository.GetPendingJobsAsync(limit);
            // No names dictionary is passed here, so RequestedBy stays the raw CreatedBy value.
            var dtos = jobs.Select(j => MapToDto(j)).ToList();

            return Ok(ApiResponse<List<GenerationJobDto>>.SuccessResult(dtos));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting pending jobs");
            return StatusCode(500, ApiResponse<List<GenerationJobDto>>.ErrorResult(
                Text(ApiTexts.PendingJobsLoadFailed)));
        }
    }

    /// <summary>
    /// This action has no role restriction, so access is decided below by ownership.
    /// </summary>
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<ApiResponse<GenerationJobDto>>> GetJob(Guid id)
    {
        try
        {
            var job = await _jobRepository.GetByIdAsync(id);

            if (job == null)
            {
                return NotFound(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.JobNotFound)));
            }

            // A non-admin sees a job only when its CreatedBy equals the caller's NameIdentifier
            // claim, and otherwise gets 403.
            if (!User.IsInRole("Admin")
                && job.CreatedBy != User.FindFirstValue(ClaimTypes.NameIdentifier))
            {
                return Forbid();
            }

            // If the repository did not include the instance, it is loaded separately so
            // ProjectId, InstanceCode, InstanceName and InstanceStatus can be filled. The ! only
            // silences nullability: a missing instance stays null, and MapToDto's ?. guards handle
            // that.
            job.ModelInstance ??= (await _modelInstanceRepository.GetByIdAsync(job.ModelInstanceId))!;
            var dto = MapToDto(job);
            return Ok(ApiResponse<GenerationJobDto>.SuccessResult(dto));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting job {JobId}", id);
            return StatusCode(500, ApiResponse<GenerationJobDto>.ErrorResult(
                Text(ApiTexts.JobLoadFailed)));
        }
    }

    [HttpPost]
    [Authorize(Roles = "Admin")]
    public async Task<ActionResult<ApiResponse<GenerationJobDto>>> CreateJob([FromBody] CreateJobRequest request)
    {
        try
        {
            // The project must be loaded with the instance, because its Code, CadEngine and
            // Variables are read below.
            var instance = await _modelInstanceRepository.GetWithProjectAsync(request.ModelInstanceId);
            if (instance == null)
            {
                return NotFound(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.ModelInstanceNotFound)));
            }

            // The input variables are serialized once, and the same JSON feeds both the snapshot
            // and InputVariablesJson.
            var inputsJson = System.Text.Json.JsonSerializer.Serialize(request.InputVariables);
            // CreateSnapshot can throw CadConfigurationException, which the catch below turns into
            // a 400. A null snapshot leaves CadConfigurationJson null.
            var snapshot = CadConfigurationValidator.CreateSnapshot(instance.Project, instance.Project.Variables.ToList(), inputsJson, "{}");
            // CalculatedVariablesJson starts as "{}" and GeneratedFilesJson as "[]", so MapToDto
            // returns empty collections until a worker finishes the job. CreatedBy falls back to
            // "system" when there is no NameIdentifier claim.
            var job = new GenerationJob
            {
                Id = Guid.NewGuid(),
                ModelInstanceId = request.ModelInstanceId,
                ProjectCode = instance.Project.Code,
                CadEngine = instance.Project.CadEngine,
                CadConfigurationJson = snapshot is null ? null : CadConfigurationValidator.SerializeSnapshot(snapshot),
                Status = SyviRa.Core.Entities.JobStatus.Pending,
                InputVariablesJson = inputsJson,
                CalculatedVariablesJson = "{}",
                GeneratedFilesJson = "[]",
                CreatedBy = User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "system"
            };

            // Relationship ↔ Job: one Pending/Running job at a time, checked atomically.
            if (instance.Status != ModelInstanceStatus.Draft
                && instance.Status != ModelInstanceStatus.Failed)
            {
                // Only Draft or Failed instances pass this check. Any other status returns 409
                // before the repository is touched.
                return Conflict(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.InstanceCannotBeQueued)));
            }

            // The status read above is passed along with the job. A false result maps to
            // InstanceAlreadyQueued, a text distinct from the InstanceCannotBeQueued text above.
            var enqueued = await _jobRepository.TryEnqueueAsync(job, instance.Status);
            if (!enqueued)
            {
                return Conflict(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.InstanceAlreadyQueued)));
            }

            // The already-loaded instance is attached so the response DTO carries project and
            // instance fields without another query.
            job.ModelInstance = instance;

            _logger.LogInformation(
                "Created job {JobId} for model instance {ModelInstanceId}",
                job.Id, instance.Id);

            // This returns 201 with a Location header pointing at GetJob for the new id.
            return CreatedAtAction(
                nameof(GetJob),
                new { id = job.Id },
                ApiResponse<GenerationJobDto>.SuccessResult(MapToDto(job)));
        }
        catch (CadConfigurationException ex)
        {
            // Snapshot validation errors return 400 with the exception message passed through
            // Translate, and they are not logged.
            return BadRequest(ApiResponse<GenerationJobDto>.ErrorResult(Translate(ex.Message)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating job");
            return StatusCode(500, ApiResponse<GenerationJobDto>.ErrorResult(
                Text(ApiTexts.JobCreateFailed)));
        }
    }

    /// <summary>
    /// Only a Worker can start a job, and the X-Execution-Id header it sends here is sent again on
    /// its heartbeat, complete and fail calls for the same job.
    /// </summary>
    [HttpPost("{id:guid}/start")]
    [Authorize(Roles = "Worker")]
    public async Task<ActionResult<ApiResponse<GenerationJobDto>>> StartJob(
        Guid id,
        [FromHeader(Name = "X-Execution-Id")] Guid executionId)
    {
        try
        {
            // Guid.Empty is rejected with a 400 that carries only the localized text, not an
            // ApiResponse.
            if (executionId == Guid.Empty)
            {
                return BadRequest(Text(ApiTexts.ExecutionIdRequired));
            }

            // Atomic Pending → Running for the owning worker; null also when
            // the job was already taken or cancelled by an admin.
            var job = await _jobRepository.TryStartAsync(
                id,
                User.FindFirstValue(ClaimTypes.NameIdentifier),
                executionId);

            if (job == null)
            {
                return Conflict(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.JobNotPending)));
            }

            _logger.LogInformation("Job {JobId} started", id);
            // The start holds only the columns it changed; the worker goes on from the whole job and its instance.
            job = await _jobRepository.GetByIdAsync(id) ?? job;
            // This fills ModelInstance only when the read-back did not include it, as in GetJob.
            job.ModelInstance ??= (await _modelInstanceRepository.GetByIdAsync(job.ModelInstanceId))!;
            return Ok(ApiResponse<GenerationJobDto>.SuccessResult(MapToDto(job)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting job {JobId}", id);
            return StatusCode(500, ApiResponse<GenerationJobDto>.ErrorResult(
                Text(ApiTexts.JobStartFailed)));
        }
    }

    /// <summary>
    /// CompleteJob first records success for the job through the repository. It then tries document
    /// generation and record writing, and neither of those can undo the recorded finish.
    /// </summary>
    [HttpPost("{id:guid}/complete")]
    [Authorize(Roles = "Worker")]
    public async Task<ActionResult<ApiResponse<GenerationJobDto>>> CompleteJob(
        Guid id,
        [FromBody] JobCompletionRequest request,
        [FromHeader(Name = "X-Execution-Id")] Guid executionId)
    {
        try
        {
            if (executionId == Guid.Empty)
            {
                return BadRequest(Text(ApiTexts.ExecutionIdRequired));
            }

            // The worker's calculated variables and file list are stored as JSON. A null result
            // gives 409 JobNotOwned, before any document work starts.
            var job = await _jobRepository.TryFinishAsync(
                id,
                User.FindFirstValue(ClaimTypes.NameIdentifier),
                executionId,
                success: true,
                calculatedVariablesJson: System.Text.Json.JsonSerializer.Serialize(request.CalculatedVariables),
                generatedFilesJson: System.Text.Json.JsonSerializer.Serialize(request.GeneratedFiles));

            if (job == null)
            {
                return Conflict(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.JobNotOwned)));
            }
            // The finish holds only the columns it changed; read back the whole job and its instance.
            job = await _jobRepository.GetByIdAsync(id) ?? job;
            job.ModelInstance ??= (await _modelInstanceRepository.GetByIdAsync(job.ModelInstanceId))!;

            // The file count comes from the request body, not from the stored job.
            _logger.LogInformation(
                "Job {JobId} completed with {FileCount} files",
                id, request.GeneratedFiles.Count);

            // Generar/actualizar los documentos de la instancia. La carpeta de salida es
            // la de los archivos que el worker acaba de entregar.
            var outputFolder = request.GeneratedFiles
                .Select(f => Path.GetDirectoryName(f.FilePath))
                .FirstOrDefault(d => !string.IsNullOrWhiteSpace(d));

            // outputFolder is the directory of the first generated file whose path has a non-blank
            // directory. For example, files out/a.dwg and out/a.pdf give "out". An empty file list
            // leaves it null, and it is still passed on.
            try
            {
                // The job's creator, not the calling worker, is passed as the user for document
                // generation, along with every file path the worker reported.
                await _documentGeneration.GenerateForInstanceAsync(
                    job.ModelInstanceId,
                    job.CreatedBy,
                    outputFolder,
                    request.GeneratedFiles.Select(f => f.FilePath).ToList(),
                    default);
            }
            catch (Exception ex)
            {
                // Si falla un documento, el modelo NO se pierde.
                _logger.LogError(ex,
                    "Fallo generando los documentos de {ModelInstanceId}", job.ModelInstanceId);
            }

            // Registro relacional del archivo generado. Nunca debe romper el
            // flujo de la entrega ya hecha.
            try
            {
                // This runs with the read-back job, after document generation whether or not that
                // succeeded. An exception here is logged and the 200 is still returned.
                await _records.WriteAsync(job, outputFolder, default);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fallo registrando {JobId} en SQL", job.Id);
            }

            // The success response reflects the stored job, even when document generation or
            // record writing failed above.
            return Ok(ApiResponse<GenerationJobDto>.SuccessResult(MapToDto(job)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error completing job {JobId}", id);
            return StatusCode(500, ApiResponse<GenerationJobDto>.ErrorResult(
                Text(ApiTexts.JobCompleteFailed)));
        }
    }

    [HttpPost("{id:guid}/fail")]
    [Authorize(Roles = "Worker")]
    public async Task<ActionResult<ApiResponse<GenerationJobDto>>> FailJob(
        Guid id,
        [FromBody] JobFailureRequest request,
        [FromHeader(Name = "X-Execution-Id")] Guid executionId)
    {
        try
        {
            if (executionId == Guid.Empty)
            {
                return BadRequest(Text(ApiTexts.ExecutionIdRequired));
            }

            // The failure is stored with empty variables and files plus the worker's error message
            // and stack trace. A null result means the same 409 JobNotOwned as completion.
            var job = await _jobRepository.TryFinishAsync(
                id,
                User.FindFirstValue(ClaimTypes.NameIdentifier),
                executionId,
                success: false,
                calculatedVariablesJson: "{}",
                generatedFilesJson: "[]",
                errorMessage: request.ErrorMessage,
                stackTrace: request.StackTrace);

            if (job == null)
            {
                return Conflict(ApiResponse<GenerationJobDto>.ErrorResult(
                    Text(ApiTexts.JobNotOwned)));
            }
            // The finish holds only the columns it changed; read back the whole job and its instance.
            job = await _jobRepository.GetByIdAsync(id) ?? job;
            job.ModelInstance ??= (await _modelInstanceRepository.GetByIdAsync(job.ModelInstanceId))!;

            // This is logged at warning level with the worker-supplied message. The instance
            // itself is changed only through the repository call above.
            _logger.LogWarning("Job {JobId} failed: {Error}", id, request.ErrorMessage);
            return Ok(ApiResponse<GenerationJobDto>.SuccessResult(MapToDto(job)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking job {JobId} as failed", id);
            return StatusCode(500, ApiResponse<GenerationJobDto>.ErrorResult(
                Text(ApiTexts.JobUpdateFailed)));
        }
    }

    [HttpGet("summary")]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<JobSummaryDto>), 200)]
    public async Task<ActionResult<ApiResponse<JobSummaryDto>>> GetSummary()
    {
        try
        {
            // Deconstruction is positional, so this order must match the tuple order
            // GetSummaryAsync returns. The DTO below assigns fields by name, so its order does not
            // matter.
            var (pending, running, completed, needsAttention, total) =
                await _jobRepository.GetSummaryAsync();

            var dto = new JobSummaryDto
            {
                Pending = pending,
                Running = running,
                NeedsAttention = needsAttention,
                Completed = completed,
                Total = total
            };
            return Ok(ApiResponse<JobSummaryDto>.SuccessResult(dto));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting jobs summary");
            return StatusCode(500, ApiResponse<JobSummaryDto>.ErrorResult(
                Text(ApiTexts.JobSummaryFailed)));
        }
    }

    /// <summary>
    /// Heartbeat has no try/catch, so a repository exception goes to the framework's error handling
    /// instead of becoming an ApiResponse 500.
    /// </summary>
    [HttpPost("{id:guid}/heartbeat")]
    [Authorize(Roles = "Worker")]
    public async Task<IActionResult> Heartbeat(
        Guid id,
        [FromHeader(Name = "X-Execution-Id")] Guid executionId)
    {
        // A missing or empty execution id returns a bodiless 400.
        if (executionId == Guid.Empty)
        {
            return BadRequest();
        }

        var ok = await _jobRepository.HeartbeatAsync(
            id,
            User.FindFirstValue(ClaimTypes.NameIdentifier),
            executionId);

        // The response is 204 when the repository accepts the heartbeat and 409 otherwise, with no
        // body in either case.
        return ok ? NoContent() : Conflict();
    }

    /// <summary>
    /// Both workers and admins may trigger recovery. The timeout range of 1 to 1440 minutes allows
    /// at most one day, with 30 minutes as the default.
    /// </summary>
    [HttpPost("recover-stuck")]
    [Authorize(Roles = "Worker,Admin")]
    public async Task<ActionResult<ApiResponse<int>>> RecoverStuckJobs(
        [FromQuery][Range(1, 1440)] int timeoutMinutes = 30)
    {
        try
        {
            // The returned count is whatever the repository reports for jobs it recovered, and
            // zero is a normal success.
            var count = await _jobRepository.RecoverStuckRunningJobsAsync(timeoutMinutes);
            _logger.LogInformation("Recovered {Count} stuck Running jobs (timeout={Min}min)", count, timeoutMinutes);
            return Ok(ApiResponse<int>.SuccessResult(count));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recovering stuck jobs");
            return StatusCode(500, ApiResponse<int>.ErrorResult(
                Text(ApiTexts.StuckJobsRecoveryFailed)));
        }
    }

    /// <summary>
    /// Like GetJob, this has no role restriction and checks ownership below.
    /// </summary>
    [HttpGet("model-instance/{modelInstanceId:guid}")]
    public async Task<ActionResult<ApiResponse<List<GenerationJobDto>>>> GetJobsByModelInstance(
        Guid modelInstanceId)
    {
        try
        {
            var instance = await _modelInstanceRepository.GetByIdAsync(modelInstanceId);
            if (instance == null)
            {
                // An unknown instance returns a bodiless 404 rather than an ApiResponse.
                return NotFound();
            }

            // Ownership is checked against the instance's creator, not each job's, so a non-owner
            // sees none of that instance's jobs.
            if (!User.IsInRole("Admin")
                && instance.CreatedBy != User.FindFirstValue(ClaimTypes.NameIdentifier))
            {
                return Forbid();
            }

            var jobs = await _jobRepository.GetJobsByModelInstanceAsync(modelInstanceId);
            // The repository's jobs are mapped without requester names, so RequestedBy holds raw
            // ids.
            var dtos = jobs.Select(j => MapToDto(j)).ToList();

            return Ok(ApiResponse<List<GenerationJobDto>>.SuccessResult(dtos));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Error getting jobs for model instance {ModelInstanceId}",
                modelInstanceId);

            return StatusCode(500, ApiResponse<List<GenerationJobDto>>.ErrorResult(
                Text(ApiTexts.JobsLoadFailed)));
        }
    }

    /// <summary>
    /// Resuelve desde Identity (no está en la tabla GenerationJobs) el nombre legible del
    /// solicitante para el Historial.
    /// </summary>
    private async Task<Dictionary<string, string>> ResolveRequesterNamesAsync(
        IEnumerable<GenerationJob> jobs)
    {
        // Keys are creator ids as stored, compared case-sensitively by the default string
        // comparer, which matches the TryGetValue lookup in MapToDto.
        var names = new Dictionary<string, string>();
        // Blank creators are skipped and duplicates removed, so each user is looked up once. For
        // example, a page of 20 jobs from 2 users costs two FindByIdAsync calls, run one after
        // another.
        foreach (var id in jobs.Select(j => j.CreatedBy)
                               .Where(s => !string.IsNullOrWhiteSpace(s))
                               .Distinct())
        {
            var user = await _userManager.FindByIdAsync(id);
            // The name is FullName when it is not blank, else Email, else the id itself. An id
            // with no matching user, such as "system", maps to itself.
            names[id] = user == null ? id : string.IsNullOrWhiteSpace(user.FullName) ? user.Email ?? id : user.FullName;
        }

        return names;
    }

    /// <summary>
    /// MapToDto is static and does no I/O beyond parsing the job's own JSON columns, so callers
    /// must load ModelInstance first for the instance fields.
    /// </summary>
    private static GenerationJobDto MapToDto(
        GenerationJob job,
        IReadOnlyDictionary<string, string>? requesterNames = null)
    {
        // ProjectId falls back to Guid.Empty without an instance, and FinishedAt is exposed as
        // CompletedAt. A blank JSON column or one that deserializes to null becomes an empty
        // collection. Malformed JSON throws, which each calling action's catch turns into a 500.
        // Values in the variable dictionaries come back as JsonElement, not native types.
        return new GenerationJobDto
        {
            Id = job.Id,
            ModelInstanceId = job.ModelInstanceId,
            ProjectId = job.ModelInstance?.ProjectId ?? Guid.Empty,
            ProjectCode = job.ProjectCode,
            CadEngine = job.CadEngine,
            CadConfiguration = CadConfigurationValidator.DeserializeSnapshot(job.CadConfigurationJson),
            InstanceCode = job.ModelInstance?.Code,
            InstanceName = job.ModelInstance?.Name,
            InstanceStatus = job.ModelInstance == null ? null : (int)job.ModelInstance.Status,
            RequestedBy = requesterNames != null
                          && requesterNames.TryGetValue(job.CreatedBy, out var name) ? name : job.CreatedBy,
            Status = job.Status,
            CreatedAt = job.CreatedAt,
            StartedAt = job.StartedAt,
            CompletedAt = job.FinishedAt,
            ErrorMessage = job.ErrorMessage,
            InputVariables = string.IsNullOrWhiteSpace(job.InputVariablesJson)
                ? new Dictionary<string, object>()
                : System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(job.InputVariablesJson)
                ?? new Dictionary<string, object>(),
            CalculatedVariables = string.IsNullOrWhiteSpace(job.CalculatedVariablesJson)
                ? new Dictionary<string, object>()
                : System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(job.CalculatedVariablesJson)
                ?? new Dictionary<string, object>(),
            GeneratedFiles = string.IsNullOrWhiteSpace(job.GeneratedFilesJson)
                ? new List<GeneratedFileDto>()
                : System.Text.Json.JsonSerializer.Deserialize<List<GeneratedFileDto>>(job.GeneratedFilesJson)
                ?? new List<GeneratedFileDto>()
        };
    }
}
