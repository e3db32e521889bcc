/*
 * Serves the HTTP API for configurator projects. It lists, reads, creates, edits, publishes,
 * unpublishes and deletes projects, and it takes uploads of native CAD masters, the compiled
 * bundle zip and the icon, plus per-project document template choices. Reads and writes go through
 * the project and variable repositories, and the shared database context is used directly for
 * group access, cascaded deletes, template assignments and copying entity values. Create and
 * update both build a working Project, validate it, then run ArchiveProfilesAsync, which rewrites
 * the per-engine CAD profiles and the models path before anything is saved. Publication state
 * depends on reservations and grants from the published-licence service, and publish, unpublish
 * and delete push a ProjectsChanged message to every hub client.
 */
namespace SyviRa.Api.Controllers;

using SyviRa.Api.Hubs;
using SyviRa.Api.DTOs.Projects;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Api.Licensing;
using SyviRa.Core.Cad;
using SyviRa.Core.Configuration;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.IO.Compression;
using System.Security.Claims;

/// <summary>
/// Controlador para gestión de proyectos
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Produces("application/json")]
[Authorize]
public class ProjectsController : LocalizedControllerBase
{
    private readonly IProjectRepository _projectRepository;
    private readonly IVariableRepository _variableRepository;
    /// <summary>
    /// Used only to broadcast a parameterless ProjectsChanged message after publish, unpublish and
    /// delete succeed.
    /// </summary>
    private readonly IHubContext<ProjectsHub> _hubContext;
    private readonly ILogger<ProjectsController> _logger;
    /// <summary>
    /// Used directly for queries the repositories here do not wrap: group membership, groups,
    /// instances and templates. It also provides Entry value copies, which let the update routes
    /// edit a detached copy and then write it back in one step.
    /// </summary>
    private readonly AppDbContext _context;
    /// <summary>
    /// Decides whether a published project counts as active through HasValidGrant. It also handles
    /// reservation, grant application and release during publish and unpublish.
    /// </summary>
    private readonly IPublishedConfiguratorLicenseService _publishedLicenses;

    public ProjectsController(
        IProjectRepository projectRepository,
        IVariableRepository variableRepository,
        IHubContext<ProjectsHub> hubContext,
        ILogger<ProjectsController> logger,
        AppDbContext context,
        IPublishedConfiguratorLicenseService publishedLicenses)
    {
        _projectRepository = projectRepository;
        _variableRepository = variableRepository;
        _hubContext = hubContext;
        _logger = logger;
        _context = context;
        _publishedLicenses = publishedLicenses;
    }

    /// <summary>
    /// Obtiene la lista paginada de proyectos
    /// </summary>
    /// <param name="pageNumber">Número de página (default: 1)</param>
    /// <param name="pageSize">Tamaño de página (default: 10)</param>
    /// <param name="status">Filtro por estado (opcional)</param>
    /// <param name="search">Búsqueda por nombre o código (opcional)</param>
    /// <returns>Lista paginada de proyectos</returns>
    [HttpGet]
    [Authorize]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<ProjectListItemDto>>), 200)]
    public async Task<ActionResult<ApiResponse<PagedResult<ProjectListItemDto>>>> GetProjects(
        [FromQuery] int pageNumber = 1,
        [FromQuery] int pageSize = 10,
        [FromQuery] ProjectStatus? status = null,
        [FromQuery] string? search = null,
        [FromQuery] Guid? groupId = null)
    {
        try
        {
            // Filter by user group access unless the user is Admin; the repository applies it
            // before paging, so the page and the total count hold only the allowed projects.
            List<Guid>? allowedProjectIds = null;
            // Admins skip the group lookup and pass null, which means no access filter. Any other
            // user gets a list. That list is empty when they belong to no group with project
            // access, and the empty list is passed on as-is rather than turned into null.
            if (!User.IsInRole("Admin"))
            {
                var userId = User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
                // Joins the user's group memberships to each group's project grants and keeps
                // distinct project IDs, so a project reachable through two groups appears once.
                // The user ID comes from the name-identifier claim.
                allowedProjectIds = await _context.UserGroupMembers
                    .Where(m => m.UserId == userId)
                    .Join(_context.UserGroupProjectAccesses,
                        m => m.UserGroupId,
                        a => a.UserGroupId,
                        (m, a) => a.ProjectId)
                    .Distinct()
                    .ToListAsync();
            }

            var (projects, totalCount) = await _projectRepository.GetPagedAsync(
                pageNumber, pageSize, status, search, groupId, allowedProjectIds);

            // PublicationActive is true only when the status is Published and the licence service
            // reports a valid grant, so a Published project without a valid grant is listed as
            // inactive. ModelInstancesCount counts the entity's ModelInstances collection as the
            // repository returned it.
            var projectDtos = projects.Select(p => new ProjectListItemDto
            {
                Id = p.Id,
                Code = p.Code,
                Name = p.Name,
                Description = p.Description,
                Status = p.Status,
                PublicationActive = p.Status == ProjectStatus.Published &&
                    _publishedLicenses.HasValidGrant(p),
                IconUrl = p.IconUrl,
                Version = p.Version,
                CreatedAt = p.CreatedAt,
                PublishedAt = p.PublishedAt,
                PublishedCustomerName = p.PublishedCustomerName,
                PublishedDomain = p.PublishedDomain,
                UpdatedAt = p.UpdatedAt,
                ModelInstancesCount = p.ModelInstances.Count
            }).ToList();

            // Echoes the requested page number and size unchanged. TotalCount is the repository's
            // count after filtering, so with 23 matches and a page size of 10 the client can work
            // out three pages.
            var result = new PagedResult<ProjectListItemDto>
            {
                Items = projectDtos,
                TotalCount = totalCount,
                PageNumber = pageNumber,
                PageSize = pageSize
            };

            return Ok(ApiResponse<PagedResult<ProjectListItemDto>>.SuccessResult(result));
        }
        catch (Exception ex)
        {
            // Any failure becomes a 500 with a generic localized message; the exception details go
            // only to the log.
            _logger.LogError(ex, "Error getting projects list");
            return StatusCode(500, ApiResponse<PagedResult<ProjectListItemDto>>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Obtiene un proyecto por ID
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <returns>Detalle completo del proyecto</returns>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ApiResponse<ProjectDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ProjectDto>>> GetProject(Guid id)
    {
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);

            // An unknown ID gives a 404 with the localized not-found text.
            if (project == null)
            {
                return NotFound(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            // Fusion document sets and parameter bindings are stored as JSON strings and
            // deserialized for the DTO. The full per-engine CAD configuration map is included only
            // for callers in the Admin role and is null for everyone else.
            var projectDto = new ProjectDto
            {
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description,
                Status = project.Status,
                PublicationActive = project.Status == ProjectStatus.Published &&
                    _publishedLicenses.HasValidGrant(project),
                IconUrl = project.IconUrl,
                BundleUrl = project.BundleUrl,
                ModelsPath = project.ModelsPath,
                CadEngine = project.CadEngine,
                CadMasterPath = project.CadMasterPath,
                CadAssemblyMasterPath = project.CadAssemblyMasterPath,
                CadFusionDocumentSets = FusionDocumentSets.Deserialize(
                    project.CadFusionDocumentSetsJson),
                CadParameterBindings = CadConfigurationValidator.DeserializeBindings(
                    project.CadParameterBindingsJson),
                CadConfigurations = User.IsInRole(Roles.Admin)
                    ? CadEngineConfigurations.Read(project)
                    : null,
                OutputPath = project.OutputPath,
                GeneratePart = project.GeneratePart,
                GenerateAssembly = project.GenerateAssembly,
                GenerateDrawing = project.GenerateDrawing,
                OutputFormats = project.OutputFormats,
                NameByReferenceAndLot = project.NameByReferenceAndLot,
                Version = project.Version,
                CreatedBy = project.CreatedBy,
                CreatedAt = project.CreatedAt,
                PublishedAt = project.PublishedAt,
                PublishedCustomerName = project.PublishedCustomerName,
                PublishedDomain = project.PublishedDomain,
                UpdatedAt = project.UpdatedAt,
                VariablesCount = project.Variables.Count,
                ModelInstancesCount = project.ModelInstances.Count
            };

            return Ok(ApiResponse<ProjectDto>.SuccessResult(projectDto));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting project {ProjectId}", id);
            return StatusCode(500, ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Obtiene los proyectos publicados (activos) disponibles para empresas.
    /// Endpoint publico: no requiere autenticacion.
    /// </summary>
    /// <param name="search">Texto de busqueda (opcional)</param>
    /// <param name="category">Filtro por codigo (opcional)</param>
    /// <returns>Lista de proyectos publicados</returns>
    [HttpGet("published")]
    [AllowAnonymous]
    [ProducesResponseType(typeof(ApiResponse<List<PublishedProjectDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<PublishedProjectDto>>>> GetPublishedProjects(
        [FromQuery] string? search = null,
        [FromQuery] string? category = null)
    {
        try
        {
            // Traer todos los proyectos activos con paginacion amplia (publico)
            var (projects, _) = await _projectRepository.GetPagedAsync(
                pageNumber: 1, pageSize: 100,
                status: ProjectStatus.Published, searchTerm: search);

            // The repository returns at most 100 Published rows from page one, and the grant and
            // category filters then run in memory. So the response can hold fewer than 100 items
            // even when more published projects exist. Category is a case-insensitive substring
            // match on Code: category "ab" keeps the codes "AB-1" and "XAB".
            var publishedProjects = projects
                .Where(_publishedLicenses.HasValidGrant)
                .Where(p => string.IsNullOrEmpty(category) ||
                            p.Code.Contains(category, StringComparison.OrdinalIgnoreCase))
                .Select(p => new PublishedProjectDto
                {
                    Id = p.Id,
                    Code = p.Code,
                    Name = p.Name,
                    Description = p.Description,
                    IconUrl = p.IconUrl,
                    BundleUrl = p.BundleUrl,
                    CadEngine = p.CadEngine,
                    HasFusionDrawingMasters = p.CadEngine == "Fusion" &&
                        FusionDocumentSets.Deserialize(p.CadFusionDocumentSetsJson).Count > 0,
                    Version = p.Version,
                    PublishedAt = p.PublishedAt
                })
                .ToList();

            return Ok(ApiResponse<List<PublishedProjectDto>>.SuccessResult(publishedProjects));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting published projects");
            return StatusCode(500, ApiResponse<List<PublishedProjectDto>>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Obtiene el detalle de un proyecto publicado por ID.
    /// Endpoint publico: no requiere autenticacion. Solo devuelve proyectos activos.
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <returns>Detalle del proyecto publicado</returns>
    [HttpGet("published/{id}")]
    [AllowAnonymous]
    [ProducesResponseType(typeof(ApiResponse<PublishedProjectDetailDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<PublishedProjectDetailDto>>> GetPublishedProject(Guid id)
    {
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);

            // Missing, unpublished and unlicensed projects all get the same 404, so an anonymous
            // caller cannot tell which case applies.
            if (project == null || project.Status != ProjectStatus.Published ||
                !_publishedLicenses.HasValidGrant(project))
            {
                return NotFound(ApiResponse<PublishedProjectDetailDto>.ErrorResult(
                    Text(ApiTexts.PublishedProjectNotFound)));
            }

            // HasFusionDrawingMasters needs both the engine string "Fusion" and at least one
            // stored Fusion document set; any other engine reports false. Unlike the admin DTO,
            // this one carries no filesystem paths, bindings or customer details.
            var dto = new PublishedProjectDetailDto
            {
                CadEngine = project.CadEngine,
                HasFusionDrawingMasters = project.CadEngine == "Fusion" &&
                    FusionDocumentSets.Deserialize(project.CadFusionDocumentSetsJson).Count > 0,
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description,
                IconUrl = project.IconUrl,
                Version = project.Version,
                PublishedAt = project.PublishedAt,
                BundleUrl = project.BundleUrl,
                GeneratePart = project.GeneratePart,
                GenerateAssembly = project.GenerateAssembly,
                GenerateDrawing = project.GenerateDrawing,
                OutputFormats = project.OutputFormats
            };

            return Ok(ApiResponse<PublishedProjectDetailDto>.SuccessResult(dto));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting published project {ProjectId}", id);
            return StatusCode(500, ApiResponse<PublishedProjectDetailDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Crea un nuevo proyecto
    /// </summary>
    /// <param name="request">Datos del proyecto</param>
    /// <returns>Proyecto creado</returns>
    [HttpPost]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<ProjectDto>), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ApiResponse<ProjectDto>>> CreateProject(
        [FromBody] CreateProjectRequest request,
        [FromServices] IGroupRepository groupRepository,
        [FromServices] IOptions<StorageOptions> storage,
        [FromServices] NativeCadMasterArchive nativeMasters,
        CancellationToken cancellationToken)
    {
        // Declared outside the try so it can be the out target of TryGetValue below. It holds
        // nothing useful unless that lookup succeeds.
        CadEngineConfiguration configured = default!;
        try
        {
            // A group is mandatory because it sets both the default models folder and the scope in
            // which the project code must be unique.
            if (request.GroupId == null)
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.GroupIdRequired)));

            // Validar que el grupo exista
            var group = await groupRepository.GetByIdAsync(request.GroupId.Value);
            if (group == null)
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.GroupIdNotFound, request.GroupId)));

            // A code is 1 to 50 characters: a letter or digit first, then letters, digits,
            // underscores or hyphens. "P-01" passes; "_P1" and "P 1" fail, and so does a
            // 51-character code. The code becomes a folder name in the default models path and in
            // the bundle folder.
            if (!System.Text.RegularExpressions.Regex.IsMatch(
                request.Code,
                "^[A-Za-z0-9][A-Za-z0-9_-]{0,49}$"))
            {
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.InvalidProjectCode)));
            }

            // With no models path given, the default is the projects root, then the group code,
            // then the project code, for example root/G1/P-01. A supplied path is used exactly as
            // given.
            var projectModelsPath = string.IsNullOrWhiteSpace(request.ModelsPath)
                ? Path.Combine(storage.Value.GetProjectsPath(), group.Code, request.Code)
                : request.ModelsPath;

            // Uniqueness is checked within the group only, so two groups can each hold a project
            // coded P-01.
            var existingInGroup = await _projectRepository.FindAsync(
                p => p.GroupId == request.GroupId && p.Code == request.Code);
            if (existingInGroup.Count > 0)
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult(
                    Text(ApiTexts.ProjectCodeExists, request.Code, group.Name)));

            // Obtener el ID del usuario actual
            var userId = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value ?? "unknown";

            // The project starts as a Draft at version 1, with equal created and updated times.
            // BundleUrl comes from a storage lookup by project code rather than from the request.
            // OutputPath defaults to an Output subfolder of the models path chosen above.
            var project = new Project
            {
                Id = Guid.NewGuid(),
                GroupId = request.GroupId,
                Code = request.Code,
                Name = request.Name,
                BundleUrl = ProjectBundleAssociationService.FindBundleUrl(
                    storage.Value,
                    request.Code),
                Description = request.Description ?? string.Empty,
                IconUrl = request.IconUrl,
                ModelsPath = projectModelsPath,
                CadEngine = request.CadEngine,
                CadMasterPath = request.CadMasterPath,
                CadAssemblyMasterPath = request.CadAssemblyMasterPath,
                CadFusionDocumentSetsJson = FusionDocumentSets.Serialize(request.CadFusionDocumentSets),
                CadParameterBindingsJson = CadConfigurationValidator.SerializeBindings(
                    request.CadParameterBindings),
                OutputPath = string.IsNullOrWhiteSpace(request.OutputPath)
                    ? Path.Combine(projectModelsPath, "Output")
                    : request.OutputPath,
                Status = ProjectStatus.Draft,
                Version = 1,
                CreatedBy = userId,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            // The first validation checks the project as built from the request's flat CAD fields,
            // before any per-engine profile is merged in.
            CadConfigurationValidator.ValidateProject(project);
            var profiles = CadEngineConfigurations.Read(project);
            // Read returns the profiles stored on this new entity, and Merge then overlays
            // whatever per-engine configurations the request carried.
            CadEngineConfigurations.Merge(profiles, request.CadConfigurations);
            // When the request carries a profile for the selected engine, that profile is applied
            // to the flat fields. Any master paths, Fusion sets and bindings sent explicitly are
            // then written again so they take precedence over the profile. Empty lists count as
            // not sent.
            if (request.CadConfigurations?.TryGetValue(project.CadEngine, out configured!) == true)
            {
                CadEngineConfigurations.Apply(project, configured);
                if (request.CadMasterPath != null) project.CadMasterPath = request.CadMasterPath;
                if (request.CadAssemblyMasterPath != null)
                    project.CadAssemblyMasterPath = request.CadAssemblyMasterPath;
                if (request.CadFusionDocumentSets.Count > 0)
                    project.CadFusionDocumentSetsJson = FusionDocumentSets.Serialize(request.CadFusionDocumentSets);
                if (request.CadParameterBindings.Count > 0)
                    project.CadParameterBindingsJson = CadConfigurationValidator.SerializeBindings(
                        request.CadParameterBindings);
            }
            // Validated again because applying the profile can change the flat CAD fields that the
            // first check saw.
            CadConfigurationValidator.ValidateProject(project);
            // The new models path is passed as the previous one and previous profiles are null, so
            // no engine keeps an old folder and every master goes to the resolved destination.
            // This call can also replace project.ModelsPath before the folders are created.
            await ArchiveProfilesAsync(
                project, profiles, nativeMasters, group.Code, project.ModelsPath,
                null, cancellationToken);

            // Create the complete physical structure before the record becomes
            // visible. A later upload must not create the project folder.
            try
            {
                // Creates the folders for project.ModelsPath, as ArchiveProfilesAsync may have
                // updated it, and for the output path. CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(project.ModelsPath);
                Directory.CreateDirectory(project.OutputPath);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                or ArgumentException or NotSupportedException)
            {
                // A filesystem error here gives a 400 naming the path and the exception message.
                // No record has been saved at this point.
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult(
                    Text(ApiTexts.ProjectFolderFailed, project.ModelsPath, ex.Message)));
            }

            // Reached only after validation, archiving and folder creation have all passed, so a
            // failure in any of them leaves no database record.
            await _projectRepository.AddAsync(project, cancellationToken);

            // Counts are zero because a new project has no variables or instances. PublishedAt and
            // the customer fields are omitted, since a Draft has none.
            var projectDto = new ProjectDto
            {
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description,
                Status = project.Status,
                PublicationActive = project.Status == ProjectStatus.Published &&
                    _publishedLicenses.HasValidGrant(project),
                IconUrl = project.IconUrl,
                BundleUrl = project.BundleUrl,
                ModelsPath = project.ModelsPath,
                CadEngine = project.CadEngine,
                CadMasterPath = project.CadMasterPath,
                CadAssemblyMasterPath = project.CadAssemblyMasterPath,
                CadFusionDocumentSets = FusionDocumentSets.Deserialize(
                    project.CadFusionDocumentSetsJson),
                CadParameterBindings = CadConfigurationValidator.DeserializeBindings(
                    project.CadParameterBindingsJson),
                CadConfigurations = User.IsInRole(Roles.Admin)
                    ? CadEngineConfigurations.Read(project)
                    : null,
                OutputPath = project.OutputPath,
                GeneratePart = project.GeneratePart,
                GenerateAssembly = project.GenerateAssembly,
                GenerateDrawing = project.GenerateDrawing,
                OutputFormats = project.OutputFormats,
                NameByReferenceAndLot = project.NameByReferenceAndLot,
                Version = project.Version,
                CreatedBy = project.CreatedBy,
                CreatedAt = project.CreatedAt,
                UpdatedAt = project.UpdatedAt,
                VariablesCount = 0,
                ModelInstancesCount = 0
            };

            _logger.LogInformation("Project {Code} created by user {UserId}", project.Code, userId);

            // Returns 201 with a Location that points at GetProject for the new ID.
            return CreatedAtAction(
                nameof(GetProject),
                new { id = project.Id },
                ApiResponse<ProjectDto>.SuccessResult(projectDto, Text(ApiTexts.ProjectCreated)));
        }
        catch (NativeCadMasterConflictException ex)
        {
            // A conflict while archiving a native master maps to 409, with the exception message
            // translated for the caller.
            return Conflict(ApiResponse<ProjectDto>.ErrorResult(Translate(ex.Message)));
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException
            or NotSupportedException or CadConfigurationException)
        {
            // Input and filesystem errors, including failed CAD validation, map to a 400 carrying
            // the translated exception message. Anything else falls through to the logged 500.
            return BadRequest(ApiResponse<ProjectDto>.ErrorResult(Translate(ex.Message)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating project");
            return StatusCode(500, ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Syncs the per-engine CAD profiles with the project and moves the non-SolidWorks master files
    /// into one models folder. The selected engine's profile is first rebuilt from the project's
    /// flat fields, then all profiles are validated together. Archiving is skipped only when the
    /// selected engine is SolidWorks and no other profile names a master or assembly master.
    /// Otherwise each non-SolidWorks profile's files are archived toward the resolved destination,
    /// and project.ModelsPath becomes that destination. Finally the selected profile is applied
    /// back to the flat fields and every profile is written onto the entity.
    /// </summary>
    private static async Task ArchiveProfilesAsync(
        Project project,
        Dictionary<string, CadEngineConfiguration> profiles,
        NativeCadMasterArchive archive,
        string groupCode,
        string previousModelsPath,
        Dictionary<string, CadEngineConfiguration>? previousProfiles,
        CancellationToken cancellationToken)
    {
        // All profiles of one project must share its folder.
        profiles[project.CadEngine] = CadEngineConfigurations.Capture(project);
        // Validation covers every profile in the map, not just the selected one, so a bad profile
        // for an unused engine still stops the save.
        CadEngineConfigurations.Validate(profiles);
        // With SolidWorks selected and a Fusion profile whose MasterPath is set, the block still
        // runs. With SolidWorks selected and every other profile lacking both paths, it is skipped
        // and ModelsPath stays as it was.
        if (project.CadEngine != CadEngines.SolidWorks ||
            profiles.Any(p => p.Key != CadEngines.SolidWorks &&
                              (!string.IsNullOrWhiteSpace(p.Value.MasterPath) ||
                               !string.IsNullOrWhiteSpace(p.Value.AssemblyMasterPath))))
        {
            // One destination is resolved for all engines, from the current models path, the group
            // code and the project code.
            var destination = archive.ResolveModelsPath(
                project.ModelsPath,
                groupCode,
                project.Code);
            // Iterates over a snapshot because the loop body replaces entries in the same
            // dictionary.
            foreach (var (engine, profile) in profiles.ToArray())
            {
                if (engine == CadEngines.SolidWorks) continue;
                // keepsFolder is true when the engine had a previous profile with the same master
                // path, ignoring case; the previous models path is then passed as the fourth
                // argument instead of the destination. On create the previous profiles are null,
                // so it is always false there.
                var keepsFolder = previousProfiles?.TryGetValue(engine, out var old) == true &&
                    string.Equals(old.MasterPath, profile.MasterPath, StringComparison.OrdinalIgnoreCase);
                var archived = await archive.ArchiveExistingAsync(
                    profile.MasterPath,
                    engine,
                    destination,
                    keepsFolder ? previousModelsPath : destination,
                    cancellationToken);
                // The same comparison is made separately for the assembly master, so part and
                // assembly can differ. A changed part with an unchanged assembly passes the
                // destination for one and the previous folder for the other.
                var keepsAssemblyFolder = previousProfiles?.TryGetValue(
                    engine,
                    out var oldProfile) == true && string.Equals(
                    oldProfile.AssemblyMasterPath,
                    profile.AssemblyMasterPath,
                    StringComparison.OrdinalIgnoreCase);
                var archivedAssembly = await archive.ArchiveExistingAsync(
                    profile.AssemblyMasterPath,
                    engine,
                    destination,
                    keepsAssemblyFolder ? previousModelsPath : destination,
                    cancellationToken);
                // A null archive result keeps the profile's existing path; otherwise the archived
                // CadMasterPath replaces it. Both the part result and the assembly result are read
                // from their CadMasterPath property.
                profiles[engine] = profile with
                {
                    MasterPath = archived?.CadMasterPath ?? profile.MasterPath,
                    AssemblyMasterPath = archivedAssembly?.CadMasterPath ??
                        profile.AssemblyMasterPath
                };
            }
            project.ModelsPath = destination;
        }
        // Apply must follow archiving so the flat fields pick up the archived paths. Write then
        // stores the whole map, including the updated entries, on the entity.
        CadEngineConfigurations.Apply(project, profiles[project.CadEngine]);
        CadEngineConfigurations.Write(project, profiles);
    }

    /// <summary>
    /// Changes the parameter bindings of one CAD engine independently from full metadata saves.
    /// </summary>
    [HttpPut("{id}/cad-parameter-bindings")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<ProjectDto>), 200)]
    public async Task<ActionResult<ApiResponse<ProjectDto>>> UpdateCadParameterBindings(
        Guid id,
        [FromBody] UpdateCadParameterBindingsRequest request,
        CancellationToken cancellationToken)
    {
        // The project lookup sits outside the try, so failures here are not turned into a response
        // by this method.
        var project = await _projectRepository.GetByIdAsync(id, cancellationToken);
        if (project is null)
            return NotFound(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
        try
        {
            // An unsupported engine or a missing bindings list throws the same configuration
            // exception that the catch turns into a 400.
            if (!CadEngines.IsSupported(request.CadEngine) || request.ParameterBindings is null)
                throw new CadConfigurationException(
                    ApiTexts.SelectCadEngineAndBindings.Original());
            var profiles = CadEngineConfigurations.Read(project);
            // Only ParameterBindings changes. An existing profile is copied with the new bindings,
            // or a default profile is created when that engine has none stored. The other engines'
            // profiles stay as they were read.
            profiles[request.CadEngine] =
                (profiles.GetValueOrDefault(request.CadEngine) ??
                 CadEngineConfigurations.CreateDefault(request.CadEngine)) with
                { ParameterBindings = request.ParameterBindings };
            // Validates the whole map, so the new bindings must fit alongside every other engine's
            // profile.
            CadEngineConfigurations.Validate(profiles);

            // Keep this route independent from archive paths, publication and
            // files: it touches only the selected engine's bindings.
            var storedProject = (Project)_context.Entry(project).CurrentValues.ToObject();
            // Edits are made on a detached copy of the current values. The flat CAD fields are
            // overwritten only when the bindings belong to the project's selected engine; for any
            // other engine, only the stored profile map changes.
            if (request.CadEngine == storedProject.CadEngine)
                CadEngineConfigurations.Apply(
                    storedProject,
                    profiles[request.CadEngine]);
            CadEngineConfigurations.Write(storedProject, profiles);
            storedProject.UpdatedAt = DateTime.UtcNow;
            // SetValues copies the edited scalar values back onto the tracked entity in one step,
            // so the tracked entity is untouched if validation above threw.
            _context.Entry(project).CurrentValues.SetValues(storedProject);
            await _projectRepository.UpdateAsync(project, cancellationToken);
            // Re-reads through GetProject so the response has the same shape as a plain read.
            return await GetProject(id);
        }
        catch (CadConfigurationException ex)
        {
            return BadRequest(ApiResponse<ProjectDto>.ErrorResult(Translate(ex.Message)));
        }
    }

    /// <summary>
    /// Stores one converted native CAD master without rewriting project metadata or paths.
    /// </summary>
    [HttpPost("{id}/cad-master")]
    [Authorize(Roles = Roles.Admin)]
    [RequestSizeLimit(269_484_032)]
    [RequestFormLimits(MultipartBodyLengthLimit = 269_484_032)]
    [ProducesResponseType(typeof(ApiResponse<NativeCadMasterArchiveResult>), 200)]
    public async Task<ActionResult<ApiResponse<NativeCadMasterArchiveResult>>> ArchiveNativeMaster(
        Guid id,
        [FromForm] IFormFile file,
        [FromForm] string cadEngine,
        [FromServices] NativeCadMasterArchive nativeMasters,
        [FromForm] string? modelsPath = null,
        CancellationToken cancellationToken = default)
    {
        // The project lookup sits outside the try, so an unknown ID gives a 404 before any file
        // checks run.
        var project = await _projectRepository.GetByIdAsync(id, cancellationToken);
        if (project is null)
            return NotFound(ApiResponse<NativeCadMasterArchiveResult>.ErrorResult(Text(ApiTexts.ProjectNotFound)));

        try
        {
            // A missing file, an empty file and a file over the archive's MaximumBytes are all
            // rejected with the same message.
            if (file is null || file.Length == 0 || file.Length > NativeCadMasterArchive.MaximumBytes)
                return BadRequest(ApiResponse<NativeCadMasterArchiveResult>.ErrorResult(Text(ApiTexts.NativeCadFileRequired)));
            // The file name is checked against the chosen engine before any disk work starts.
            NativeCadMasterArchive.ValidateFileName(cadEngine, file.FileName);
            // The group code feeds the destination resolution; it is null when no group row
            // matches.
            var groupCode = await _context.Groups
                .Where(g => g.Id == project.GroupId)
                .Select(g => g.Code)
                .FirstOrDefaultAsync(cancellationToken);
            // An optional models path from the form overrides the stored one when resolving the
            // destination. The project record is never updated here, so recording the returned
            // path is up to the caller.
            var destination = nativeMasters.ResolveModelsPath(
                modelsPath ?? project.ModelsPath,
                groupCode,
                project.Code);
            await using var input = file.OpenReadStream();
            var archived = await nativeMasters.ArchiveAsync(
                input,
                file.FileName,
                cadEngine,
                destination,
                cancellationToken);
            // Returns the archive result unchanged, without touching project metadata.
            return Ok(ApiResponse<NativeCadMasterArchiveResult>.SuccessResult(archived));
        }
        catch (NativeCadMasterConflictException ex)
        {
            return Conflict(ApiResponse<NativeCadMasterArchiveResult>.ErrorResult(Translate(ex.Message)));
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException
            or NotSupportedException)
        {
            return BadRequest(ApiResponse<NativeCadMasterArchiveResult>.ErrorResult(Translate(ex.Message)));
        }
    }

    /// <summary>
    /// Actualiza un proyecto existente
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <param name="request">Datos actualizados</param>
    /// <returns>Proyecto actualizado</returns>
    [HttpPut("{id}")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<ProjectDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ProjectDto>>> UpdateProject(
        Guid id,
        [FromBody] UpdateProjectRequest request,
        [FromServices] NativeCadMasterArchive nativeMasters,
        CancellationToken cancellationToken)
    {
        try
        {
            var storedProject = await _projectRepository.GetByIdAsync(id, cancellationToken);
            if (storedProject is null)
                return NotFound(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            // Changes go to a detached copy. The tracked entity changes only at SetValues below,
            // after validation and archiving have succeeded.
            var project = (Project)_context.Entry(storedProject).CurrentValues.ToObject();
            // previousProfiles stays unchanged for ArchiveProfilesAsync's folder comparisons.
            // profiles is an ordinal-keyed copy that takes in the request's configurations.
            var previousProfiles = CadEngineConfigurations.Read(storedProject);
            var profiles = new Dictionary<string, CadEngineConfiguration>(
                previousProfiles,
                StringComparer.Ordinal);
            CadEngineConfigurations.Merge(profiles, request.CadConfigurations);
            // A null engine in the request keeps the current engine, and engineChanged compares
            // the result with the stored value.
            project.CadEngine = request.CadEngine ?? project.CadEngine;
            var engineChanged = project.CadEngine != storedProject.CadEngine;

            // Engine-only switches must not forge legacy path mutation flags.
            var preserveFlatFields = engineChanged && request.CadConfigurations is null &&
                previousProfiles.ContainsKey(project.CadEngine);
            // The selected engine's merged profile, or a default one, is applied to the flat
            // fields. Example: switching from SolidWorks to Fusion with no configurations sent and
            // a stored Fusion profile applies that profile and skips the flat-field overrides
            // below, so request defaults do not overwrite the stored Fusion paths.
            CadEngineConfigurations.Apply(
                project,
                profiles.GetValueOrDefault(project.CadEngine) ??
                    CadEngineConfigurations.CreateDefault(project.CadEngine));
            // Otherwise each flat field changes only when its Specified flag is set. Whitespace
            // master paths clear to null, and a specified null Fusion list stores an empty list.
            // Bindings are governed by a null check instead of a flag.
            if (!preserveFlatFields)
            {
                if (request.CadMasterPathSpecified)
                    project.CadMasterPath = string.IsNullOrWhiteSpace(request.CadMasterPath)
                        ? null : request.CadMasterPath;
                if (request.CadAssemblyMasterPathSpecified)
                    project.CadAssemblyMasterPath = string.IsNullOrWhiteSpace(
                        request.CadAssemblyMasterPath)
                        ? null : request.CadAssemblyMasterPath;
                if (request.CadFusionDocumentSetsSpecified)
                    project.CadFusionDocumentSetsJson = FusionDocumentSets.Serialize(
                        request.CadFusionDocumentSets ?? new List<FusionDocumentSet>());
                if (request.CadParameterBindings is not null)
                    project.CadParameterBindingsJson = CadConfigurationValidator.SerializeBindings(
                        request.CadParameterBindings);
                if (request.GeneratePartSpecified) project.GeneratePart = request.GeneratePart;
                if (request.GenerateAssemblySpecified) project.GenerateAssembly = request.GenerateAssembly;
                if (request.GenerateDrawingSpecified) project.GenerateDrawing = request.GenerateDrawing;
                if (request.OutputFormatsSpecified) project.OutputFormats = request.OutputFormats;
            }

            // These apply in every case. Name is always replaced and a null description becomes
            // empty. A null icon, models path or output path keeps the stored value, so none of
            // those three can be cleared through this route.
            project.Name = request.Name;
            project.Description = request.Description ?? string.Empty;
            if (request.IconUrl != null) project.IconUrl = request.IconUrl;
            if (request.ModelsPath != null) project.ModelsPath = request.ModelsPath;
            if (request.OutputPath != null) project.OutputPath = request.OutputPath;
            if (request.NameByReferenceAndLot.HasValue)
                project.NameByReferenceAndLot = request.NameByReferenceAndLot.Value;
            // Validation runs once every field on the copy has its final value, before any file is
            // archived.
            CadConfigurationValidator.ValidateProject(project);

            // Looks up the group code for destination resolution; it is passed on with the
            // null-forgiving operator.
            var groupCode = await _context.Groups
                .Where(g => g.Id == project.GroupId)
                .Select(g => g.Code)
                .FirstOrDefaultAsync(cancellationToken);
            // The stored models path and previous profiles let an unchanged master stay relative
            // to its old folder. project.ModelsPath may be replaced with the destination.
            await ArchiveProfilesAsync(
                project, profiles, nativeMasters, groupCode!,
                storedProject.ModelsPath, previousProfiles, cancellationToken);
            // BundleUrl changes only when the request sends one.
            if (request.BundleUrl != null) project.BundleUrl = request.BundleUrl;
            project.UpdatedAt = DateTime.UtcNow;

            // Writes the copy's scalar values onto the tracked entity and saves it. project then
            // points back at the tracked entity, so the DTO below reads the tracked entity's
            // Variables and ModelInstances for its counts.
            _context.Entry(storedProject).CurrentValues.SetValues(project);
            await _projectRepository.UpdateAsync(storedProject, cancellationToken);
            project = storedProject;

            var projectDto = new ProjectDto
            {
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description,
                Status = project.Status,
                PublicationActive = project.Status == ProjectStatus.Published &&
                    _publishedLicenses.HasValidGrant(project),
                IconUrl = project.IconUrl,
                BundleUrl = project.BundleUrl,
                ModelsPath = project.ModelsPath,
                CadEngine = project.CadEngine,
                CadMasterPath = project.CadMasterPath,
                CadAssemblyMasterPath = project.CadAssemblyMasterPath,
                CadFusionDocumentSets = FusionDocumentSets.Deserialize(
                    project.CadFusionDocumentSetsJson),
                CadParameterBindings = CadConfigurationValidator.DeserializeBindings(
                    project.CadParameterBindingsJson),
                CadConfigurations = User.IsInRole(Roles.Admin)
                    ? CadEngineConfigurations.Read(project)
                    : null,
                OutputPath = project.OutputPath,
                GeneratePart = project.GeneratePart,
                GenerateAssembly = project.GenerateAssembly,
                GenerateDrawing = project.GenerateDrawing,
                OutputFormats = project.OutputFormats,
                NameByReferenceAndLot = project.NameByReferenceAndLot,
                Version = project.Version,
                CreatedBy = project.CreatedBy,
                CreatedAt = project.CreatedAt,
                PublishedAt = project.PublishedAt,
                UpdatedAt = project.UpdatedAt,
                VariablesCount = project.Variables.Count,
                ModelInstancesCount = project.ModelInstances.Count
            };

            _logger.LogInformation("Project {ProjectId} updated", id);

            return Ok(ApiResponse<ProjectDto>.SuccessResult(projectDto, Text(ApiTexts.ProjectUpdated)));
        }
        catch (NativeCadMasterConflictException ex)
        {
            return Conflict(ApiResponse<ProjectDto>.ErrorResult(Translate(ex.Message)));
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException
            or NotSupportedException or CadConfigurationException)
        {
            return BadRequest(ApiResponse<ProjectDto>.ErrorResult(Translate(ex.Message)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating project {ProjectId}", id);
            return StatusCode(500, ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Publica un proyecto cambiando su estado a Published
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <returns>Proyecto actualizado</returns>
    [HttpPost("{id}/publish")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<ProjectDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ProjectDto>>> PublishProject(Guid id, [FromBody] PublishProjectRequest request)
    {
        // Together with the flag below, records whether a reservation made by this request must be
        // undone if a later step fails.
        Project? reservedProject = null;
        var releaseReservationOnFailure = false;
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);

            if (project == null)
            {
                return NotFound(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            var customerName = request.CustomerName?.Trim();
            // The customer name is trimmed and must be 1 to 200 characters. Errors here return
            // fixed codes instead of localized text.
            if (string.IsNullOrWhiteSpace(customerName) || customerName.Length > 200)
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult("customer_name_required"));
            // The domain must normalize to a bare host, with a port only when it is not the
            // default.
            if (!TryNormalizePublicationDomain(request.Domain, out var domain))
                return BadRequest(ApiResponse<ProjectDto>.ErrorResult("invalid_domain"));

            // Reserves publication capacity for this project, customer and domain; the call is
            // cancelled if the request is aborted.
            var reservation = await _publishedLicenses.ReserveAsync(
                project, customerName, domain, HttpContext.RequestAborted);
            if (!reservation.Success)
            {
                // Only the limit-reached reason is localized. Any other reason passes through,
                // with a fallback code when none is given, and the HTTP status comes from the
                // reservation.
                var reason = reservation.Reason == "configurator_limit_reached"
                    ? Text(ApiTexts.PublicationsExhausted)
                    : reservation.Reason ?? "configurator_reservation_failed";
                return StatusCode(reservation.StatusCode,
                    ApiResponse<ProjectDto>.ErrorResult(reason));
            }
            reservedProject = project;
            // Only a project that was not already Published gives its reservation back on failure;
            // a republish keeps whatever reservation it held.
            releaseReservationOnFailure = project.Status != ProjectStatus.Published;

            // A grant that comes with the reservation must apply to the entity; if it does not,
            // the call ends with a 502.
            if (reservation.Grant is not null &&
                !_publishedLicenses.TryApplyGrant(project, reservation.Grant))
            {
                // Release uses CancellationToken.None so it still runs when the client has aborted
                // the request.
                if (releaseReservationOnFailure)
                    await _publishedLicenses.ReleaseAsync(project, CancellationToken.None);
                return StatusCode(502,
                    ApiResponse<ProjectDto>.ErrorResult("invalid_configurator_grant"));
            }

            project.PublishedCustomerName = customerName;
            project.PublishedDomain = domain;
            // Checked after the customer name and domain are set, so the grant is judged against
            // the values about to be saved.
            if (!_publishedLicenses.HasValidGrant(project))
            {
                if (releaseReservationOnFailure)
                    await _publishedLicenses.ReleaseAsync(project, CancellationToken.None);
                return StatusCode(502,
                    ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.PublicationActivationFailed)));
            }

            // Every successful publish, a republish included, raises Version by one (for example 3
            // to 4) and resets PublishedAt.
            project.Status = ProjectStatus.Published;
            project.PublishedAt = DateTime.UtcNow;
            project.UpdatedAt = DateTime.UtcNow;
            project.Version++;

            await _projectRepository.UpdateAsync(project);

            _logger.LogInformation("Project {ProjectId} published", id);
            // The broadcast is sent only after the save has succeeded.
            await _hubContext.Clients.All.SendAsync("ProjectsChanged");

            var projectDto = new ProjectDto
            {
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description,
                Status = project.Status,
                PublicationActive = project.Status == ProjectStatus.Published &&
                    _publishedLicenses.HasValidGrant(project),
                IconUrl = project.IconUrl,
                BundleUrl = project.BundleUrl,
                ModelsPath = project.ModelsPath,
                CadEngine = project.CadEngine,
                CadMasterPath = project.CadMasterPath,
                CadAssemblyMasterPath = project.CadAssemblyMasterPath,
                CadFusionDocumentSets = FusionDocumentSets.Deserialize(
                    project.CadFusionDocumentSetsJson),
                CadParameterBindings = CadConfigurationValidator.DeserializeBindings(
                    project.CadParameterBindingsJson),
                CadConfigurations = User.IsInRole(Roles.Admin)
                    ? CadEngineConfigurations.Read(project)
                    : null,
                OutputPath = project.OutputPath,
                GeneratePart = project.GeneratePart,
                GenerateAssembly = project.GenerateAssembly,
                GenerateDrawing = project.GenerateDrawing,
                OutputFormats = project.OutputFormats,
                NameByReferenceAndLot = project.NameByReferenceAndLot,
                Version = project.Version,
                CreatedBy = project.CreatedBy,
                CreatedAt = project.CreatedAt,
                PublishedAt = project.PublishedAt,
                PublishedCustomerName = project.PublishedCustomerName,
                PublishedDomain = project.PublishedDomain,
                UpdatedAt = project.UpdatedAt,
                VariablesCount = project.Variables.Count,
                ModelInstancesCount = project.ModelInstances.Count
            };

            return Ok(ApiResponse<ProjectDto>.SuccessResult(projectDto, Text(ApiTexts.ProjectPublished)));
        }
        catch (Exception ex)
        {
            // If an exception hits after a reservation was made for a project that was not yet
            // published, the reservation is released before the 500 is returned.
            if (releaseReservationOnFailure && reservedProject is not null)
                await _publishedLicenses.ReleaseAsync(reservedProject, CancellationToken.None);
            _logger.LogError(ex, "Error publishing project {ProjectId}", id);
            return StatusCode(500, ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Despublica un proyecto cambiándole el estado a Draft
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <returns>Proyecto actualizado</returns>
    [HttpPost("{id}/unpublish")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<ProjectDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ProjectDto>>> UnpublishProject(Guid id)
    {
        Project? releasedProject = null;
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);

            if (project == null)
            {
                return NotFound(ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            // Release comes first. If the licence service refuses, the project is left unchanged,
            // and the service's status code and reason are returned.
            var release = await _publishedLicenses.ReleaseAsync(project, HttpContext.RequestAborted);
            if (!release.Success)
                return StatusCode(release.StatusCode,
                    ApiResponse<ProjectDto>.ErrorResult(release.Reason ?? "configurator_release_failed"));
            releasedProject = project;

            // Clears the reservation and grant fields but keeps PublishedCustomerName,
            // PublishedDomain and PublishedAt; the catch below reuses the first two. Status
            // becomes Draft whatever it was before.
            project.Status = ProjectStatus.Draft;
            project.UpdatedAt = DateTime.UtcNow;
            project.PublishedReservationId = null;
            project.PublishedGrantAccountId = null;
            project.PublishedGrantInstallationId = null;
            project.PublishedGrantValidUntil = null;
            project.PublishedGrantSignature = null;

            await _projectRepository.UpdateAsync(project);

            _logger.LogInformation("Project {ProjectId} unpublished", id);
            await _hubContext.Clients.All.SendAsync("ProjectsChanged");

            var projectDto = new ProjectDto
            {
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description,
                Status = project.Status,
                PublicationActive = project.Status == ProjectStatus.Published &&
                    _publishedLicenses.HasValidGrant(project),
                IconUrl = project.IconUrl,
                BundleUrl = project.BundleUrl,
                ModelsPath = project.ModelsPath,
                CadEngine = project.CadEngine,
                CadMasterPath = project.CadMasterPath,
                CadAssemblyMasterPath = project.CadAssemblyMasterPath,
                CadFusionDocumentSets = FusionDocumentSets.Deserialize(
                    project.CadFusionDocumentSetsJson),
                CadParameterBindings = CadConfigurationValidator.DeserializeBindings(
                    project.CadParameterBindingsJson),
                CadConfigurations = User.IsInRole(Roles.Admin)
                    ? CadEngineConfigurations.Read(project)
                    : null,
                OutputPath = project.OutputPath,
                GeneratePart = project.GeneratePart,
                GenerateAssembly = project.GenerateAssembly,
                GenerateDrawing = project.GenerateDrawing,
                OutputFormats = project.OutputFormats,
                NameByReferenceAndLot = project.NameByReferenceAndLot,
                Version = project.Version,
                CreatedBy = project.CreatedBy,
                CreatedAt = project.CreatedAt,
                PublishedAt = project.PublishedAt,
                UpdatedAt = project.UpdatedAt,
                VariablesCount = project.Variables.Count,
                ModelInstancesCount = project.ModelInstances.Count
            };

            return Ok(ApiResponse<ProjectDto>.SuccessResult(projectDto, Text(ApiTexts.ProjectUnpublished)));
        }
        catch (Exception ex)
        {
            // If a step after a successful release fails, a new reservation is requested with the
            // stored customer and domain, or placeholder values when they are null. The result of
            // that reservation is not checked.
            if (releasedProject is not null)
                await _publishedLicenses.ReserveAsync(
                    releasedProject,
                    releasedProject.PublishedCustomerName ?? "Unknown customer",
                    releasedProject.PublishedDomain ?? "unknown.invalid",
                    CancellationToken.None);
            _logger.LogError(ex, "Error unpublishing project {ProjectId}", id);
            return StatusCode(500, ApiResponse<ProjectDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    private static bool TryNormalizePublicationDomain(string? value, out string domain)
    {
        domain = null!;
        value = value?.Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(value) || value.Length > 253) return false;
        var candidate = value.Contains("://", StringComparison.Ordinal)
            ? value : "https://" + value;
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri) ||
            string.IsNullOrWhiteSpace(uri.Host) || uri.Host.Contains(' ') ||
            uri.AbsolutePath != "/" || uri.Query.Length != 0 || uri.Fragment.Length != 0)
            return false;
        domain = uri.IsDefaultPort ? uri.Host : $"{uri.Host}:{uri.Port}";
        return true;
    }

    /// <summary>
    /// Elimina un proyecto
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <param name="force">Si es true, elimina también los instances relacionadas</param>
    /// <returns>Sin contenido</returns>
    [HttpDelete("{id}")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<object>), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ApiResponse<object>>> DeleteProject(Guid id, [FromQuery] bool force = false)
    {
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);

            if (project == null)
            {
                return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            // Check for related instances
            var instanceIds = await _context.ModelInstances
                .Where(m => m.ProjectId == id)
                .Select(m => m.Id)
                .ToListAsync();

            // Example: three instances without force gives a 409 naming the project and the count
            // 3. With force, the instances are removed first.
            if (instanceIds.Count > 0 && !force)
            {
                return Conflict(
                    ApiResponse<object>.ErrorResult(
                        Text(ApiTexts.ProjectHasInstances, project.Name, instanceIds.Count)));
            }

            if (instanceIds.Count > 0)
            {
                // Documents and jobs that reference the instances are removed before the instances
                // themselves, and all three removals go out in one SaveChanges.
                var docs = await _context.GeneratedDocuments
                    .Where(d => instanceIds.Contains(d.ModelInstanceId)).ToListAsync();
                _context.GeneratedDocuments.RemoveRange(docs);
                var jobs = await _context.GenerationJobs
                    .Where(j => instanceIds.Contains(j.ModelInstanceId)).ToListAsync();
                _context.GenerationJobs.RemoveRange(jobs);
                var instances = await _context.ModelInstances
                    .Where(m => instanceIds.Contains(m.Id)).ToListAsync();
                _context.ModelInstances.RemoveRange(instances);
                await _context.SaveChangesAsync();
                _logger.LogWarning("Force-deleted {Count} model instances and dependencies from project {ProjectId}",
                    instances.Count, id);
            }

            // The project itself is deleted through the repository after that save, as a separate
            // step.
            await _projectRepository.DeleteAsync(project);

            _logger.LogInformation("Project {ProjectId} deleted", id);
            await _hubContext.Clients.All.SendAsync("ProjectsChanged");

            return Ok(ApiResponse<object>.SuccessResult(null, Text(ApiTexts.ProjectDeleted)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting project {ProjectId}", id);
            return StatusCode(500, ApiResponse<object>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Obtiene las variables de un proyecto específico
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <returns>Lista de variables del proyecto</returns>
    [HttpGet("{id}/variables")]
    [ProducesResponseType(typeof(ApiResponse<List<Variable>>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<List<Variable>>>> GetProjectVariables(Guid id)
    {
        try
        {
            // Existence is checked first, so an unknown ID gives a 404 rather than an empty list.
            var project = await _projectRepository.GetByIdAsync(id);

            if (project == null)
            {
                return NotFound(ApiResponse<List<Variable>>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            // Get the project's variables ordered for evaluation
            var variables = await _variableRepository.GetOrderedForEvaluationAsync(id);

            return Ok(ApiResponse<List<Variable>>.SuccessResult(variables));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting variables for project {ProjectId}", id);
            return StatusCode(500, ApiResponse<List<Variable>>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Sube el bundle del configurador (contenido compilado de @syvira/model-core) como un fichero .zip.
    /// Se extrae en /bundles/{code}/ y se asocia al proyecto el paquete entero, no un fichero suelto:
    /// el .zip incluye el index.html de entrada y los assets compilados con sus nombres reales.
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <param name="file">Fichero .zip con el bundle compilado</param>
    /// <returns>URL del bundle</returns>
    [HttpPost("{id}/bundle")]
    [Authorize(Roles = Roles.Admin)]
    [RequestSizeLimit(104_857_600)] // 100 MB
    [ProducesResponseType(typeof(ApiResponse<object>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<object>>> UploadBundle(Guid id, IFormFile file,
        [FromServices] IOptions<StorageOptions> storageOpts)
    {
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);
            if (project == null)
            {
                return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            if (file == null || file.Length == 0)
            {
                return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.NoFileUploaded)));
            }

            // El configurador se entrega como el paquete compilado (.zip).
            if (!file.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.ZipExpected)));
            }

            // The bundle folder is the bundles root plus the project code alone, so it does not
            // depend on the group.
            var bundleDir = Path.Combine(storageOpts.Value.GetBundlesPath(), project.Code);
            await using var stream = file.OpenReadStream();

            // Validar ANTES de borrar el bundle anterior: un paquete con fuentes o sin el
            // índice no debe dejar inservible el que ya estaba publicado.
            using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read))
            {
                // Rejects the zip if any entry counts as a source entry by BundleSource's rule, or
                // if there is no index.html at the zip root. GetEntry needs that exact entry name.
                if (archive.Entries.Any(e => BundleSource.IsSourceEntry(e.FullName)))
                {
                    return BadRequest(ApiResponse<object>.ErrorResult(
                        Text(ApiTexts.ZipContainsSources, BundleSource.FolderName)));
                }
                if (archive.GetEntry("index.html") == null)
                {
                    return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.ZipIndexMissing)));
                }

                // Extraer con los nombres reales, sin patch.
                BundleSource.ClearBuild(bundleDir);
                // Extraction runs only after both checks pass, and files already in the folder are
                // overwritten.
                Directory.CreateDirectory(bundleDir);
                archive.ExtractToDirectory(bundleDir, overwriteFiles: true);

                // The URL is rebuilt from the code and always points at index.html, the entry the
                // check required.
                project.BundleUrl = "/bundles/" + project.Code + "/index.html";
                project.UpdatedAt = DateTime.UtcNow;

                await _projectRepository.UpdateAsync(project);

                _logger.LogInformation("Bundle uploaded for project {Code} ({Id})", project.Code, id);

                return Ok(ApiResponse<object>.SuccessResult(new { bundleUrl = project.BundleUrl }, Text(ApiTexts.BundleUploaded)));
            }
        }
        catch (Exception ex)
        {
            // Any failure, validation reads included, returns a 500 with the bundle-specific
            // message.
            _logger.LogError(ex, "Error uploading bundle for project {Id}", id);
            return StatusCode(500, ApiResponse<object>.ErrorResult(Text(ApiTexts.BundleUploadFailed)));
        }
    }

    /// <summary>
    /// Sube un archivo de icono para el proyecto.
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    /// <param name="file">Archivo de imagen</param>
    /// <returns>URL del icono</returns>
    [HttpPost("{id}/icon")]
    [Authorize(Roles = Roles.Admin)]
    [RequestSizeLimit(5_242_880)] // 5 MB
    [ProducesResponseType(typeof(ApiResponse<string>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<string>>> UploadIcon(Guid id, IFormFile file,
        [FromServices] IOptions<StorageOptions> storageOpts)
    {
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);
            if (project == null)
            {
                return NotFound(ApiResponse<string>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            if (file == null || file.Length == 0)
            {
                return BadRequest(ApiResponse<string>.ErrorResult(Text(ApiTexts.NoFileUploaded)));
            }

            var allowedContentTypes = new[] { "image/jpeg", "image/png", "image/gif", "image/webp", "image/svg+xml" };
            // The check uses the content type the request declares, lowercased, against five
            // allowed image types.
            if (!allowedContentTypes.Contains(file.ContentType.ToLowerInvariant()))
            {
                return BadRequest(ApiResponse<string>.ErrorResult(Text(ApiTexts.IconTypeNotAllowed)));
            }

            // The extension comes from the uploaded file name and defaults to .png when the name
            // has none.
            var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
            if (string.IsNullOrEmpty(extension)) extension = ".png";

            var folder = Path.Combine(storageOpts.Value.GetUploadsPath(), "projects");
            Directory.CreateDirectory(folder);

            // The project ID plus the current ticks gives a new name on each upload, so each
            // upload gets its own URL.
            var fileName = $"{id}-{DateTime.UtcNow.Ticks}{extension}";
            var filePath = Path.Combine(folder, fileName);

            // Delete old icon files for this project
            var oldFiles = Directory.GetFiles(folder, $"{id}*");
            // Every file in the folder whose name starts with the project ID is deleted before the
            // new one is written, so one icon file per project remains after a successful upload.
            foreach (var old in oldFiles)
            {
                System.IO.File.Delete(old);
            }

            // FileMode.Create makes a new file, or truncates one that already exists with the same
            // name.
            await using var stream = new FileStream(filePath, FileMode.Create);
            await file.CopyToAsync(stream);

            var iconUrl = "/uploads/projects/" + fileName;

            project.IconUrl = iconUrl;
            // Only IconUrl changes on the entity; UpdatedAt is not touched here.
            await _projectRepository.UpdateAsync(project);

            _logger.LogInformation("Icono subido para proyecto {ProjectId}: {IconUrl}", id, iconUrl);

            return Ok(ApiResponse<string>.SuccessResult(iconUrl, Text(ApiTexts.IconSaved)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al subir icono del proyecto {ProjectId}", id);
            return StatusCode(500, ApiResponse<string>.ErrorResult(Text(ApiTexts.IconSaveFailed)));
        }
    }

    /// <summary>
    /// Elimina el icono del proyecto y borra el archivo del disco
    /// </summary>
    /// <param name="id">ID del proyecto</param>
    [HttpDelete("{id}/icon")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteIcon(Guid id, [FromServices] IOptions<StorageOptions> storageOpts)
    {
        var project = await _projectRepository.GetByIdAsync(id);

        if (project == null)
        {
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
        }

        if (!string.IsNullOrEmpty(project.IconUrl))
        {
            // Only the file-name part of the stored URL is used, looked up under the projects
            // folder in uploads. A file that does not exist is skipped.
            var fileName = Path.GetFileName(project.IconUrl);
            var filePath = Path.Combine(storageOpts.Value.GetUploadsPath(), "projects", fileName);
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
        }

        // IconUrl is cleared and a 204 is returned whether or not the project had an icon.
        project.IconUrl = null;

        await _projectRepository.UpdateAsync(project);

        return NoContent();
    }

    /// <summary>
    /// Abre en VSCode la ruta configurada como WebPath
    /// </summary>
    [HttpPost("{id}/open-in-vscode")]
    [Authorize(Roles = Roles.Admin)]
    [ProducesResponseType(typeof(ApiResponse<object>), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(501)]
    public async Task<ActionResult<ApiResponse<object>>> OpenInVsCode(Guid id,
        [FromServices] IOptions<StorageOptions> storageOpts)
    {
        try
        {
            var project = await _projectRepository.GetByIdAsync(id);
            if (project == null)
            {
                return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ProjectNotFound)));
            }

            // The project is loaded only for the 404 check. The path opened is the WebPath from
            // storage options, the same for every project.
            var webPath = storageOpts.Value.WebPath;
            if (string.IsNullOrEmpty(webPath))
            {
                return StatusCode(StatusCodes.Status501NotImplemented, ApiResponse<object>.ErrorResult(Text(ApiTexts.WebPathNotConfigured)));
            }

            if (!Directory.Exists(webPath))
            {
                return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.WebPathMissing, webPath)));
            }

            // Starts the "code" command through the shell on the machine running this API. The
            // path is quoted so spaces survive, and the call does not wait for the process to
            // finish.
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "code",
                Arguments = $"\"{webPath}\"",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);

            _logger.LogInformation("Opened VSCode for web path: {WebPath}", webPath);

            return Ok(ApiResponse<object>.SuccessResult(null, Text(ApiTexts.VsCodeOpened)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error opening VSCode");
            return StatusCode(500, ApiResponse<object>.ErrorResult(Text(ApiTexts.VsCodeFailed)));
        }
    }


    /// <summary>
    /// Obtiene las plantillas de documento asignadas a un proyecto.
    /// </summary>
    [HttpGet("{id:guid}/document-templates")]
    [ProducesResponseType(typeof(ApiResponse<ProjectDocumentTemplatesResponse>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ProjectDocumentTemplatesResponse>>>
        GetProjectDocumentTemplates(Guid id)
    {
        // Checks existence without loading the project.
        var projectExists = await _context.Projects.AnyAsync(p => p.Id == id);
        if (!projectExists)
        {
            return NotFound(ApiResponse<ProjectDocumentTemplatesResponse>.ErrorResult(
                Text(ApiTexts.ProjectNotFound)));
        }

        // Asignaciones explícitas del proyecto (si no hay ninguna, el proyecto
        // acepta todas las compatibles).
        var selectedIds = await _context.ProjectDocumentTemplates
            .Where(x => x.ProjectId == id)
            .Select(x => x.DocumentTemplateId)
            .ToListAsync();
        // Any explicit assignment switches the project to restricted mode.
        var isRestricted = selectedIds.Count > 0;

        // Loads all templates, inactive ones included, ordered by DisplayOrder and then by Name.
        var templates = await _context.DocumentTemplates
            .OrderBy(t => t.DisplayOrder)
            .ThenBy(t => t.Name)
            .ToListAsync();

        // Example: with no assignments, a Cost template is marked unselected and every other type
        // selected. Once assignments exist, only the assigned IDs are selected, whatever their
        // type.
        var dtos = templates.Select(t => new ProjectDocumentTemplateDto(
            t.Id,
            t.Name,
            t.Type.ToString(),
            t.Format.ToString(),
            t.IsActive,
            // Sin asignaciones explícitas, las plantillas de coste (Cost) no se
            // aplican; el resto es válido por defecto.
            isRestricted ? selectedIds.Contains(t.Id) : t.Type != DocumentType.Cost
        )).ToList();

        return Ok(ApiResponse<ProjectDocumentTemplatesResponse>.SuccessResult(
            new ProjectDocumentTemplatesResponse(isRestricted, dtos)));
    }

    /// <summary>
    /// Sustituye las asignaciones de plantillas de un proyecto.
    /// Envía una lista vacía para no acotar (acepta todas las compatibles).
    /// </summary>
    [HttpPut("{id:guid}/document-templates")]
    [Authorize(Roles = SyviRa.Core.Entities.Roles.Admin + "," + SyviRa.Core.Entities.Roles.Autor)]
    [ProducesResponseType(typeof(ApiResponse<ProjectDocumentTemplatesResponse>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<ProjectDocumentTemplatesResponse>>>
        SetProjectDocumentTemplates(Guid id, [FromBody] SetProjectDocumentTemplatesRequest request)
    {
        var projectExists = await _context.Projects.AnyAsync(p => p.Id == id);
        if (!projectExists)
        {
            return NotFound(ApiResponse<ProjectDocumentTemplatesResponse>.ErrorResult(
                Text(ApiTexts.ProjectNotFound)));
        }

        // Solo se aceptan plantillas que existan.
        var requestedIds = request.TemplateIds.Distinct().ToList();
        var validIds = await _context.DocumentTemplates
            .Where(t => requestedIds.Contains(t.Id))
            .Select(t => t.Id)
            .ToListAsync();
        // Duplicates are dropped first. Example: [A, A, B] becomes [A, B]; if only A exists, one
        // valid ID against two requested gives a 400.
        if (validIds.Count != requestedIds.Count)
        {
            return BadRequest(ApiResponse<ProjectDocumentTemplatesResponse>.ErrorResult(
                Text(ApiTexts.TemplateIdsMissing)));
        }

        var existing = _context.ProjectDocumentTemplates.Where(x => x.ProjectId == id);
        // Old rows are marked for removal and new ones added in the same context, so a single
        // SaveChanges replaces the whole set. An empty request list removes every row, which makes
        // the project unrestricted.
        _context.ProjectDocumentTemplates.RemoveRange(existing);

        var now = DateTime.UtcNow;
        foreach (var templateId in validIds)
        {
            _context.ProjectDocumentTemplates.Add(new ProjectDocumentTemplate
            {
                ProjectId = id,
                DocumentTemplateId = templateId,
                CreatedAt = now
            });
        }

        await _context.SaveChangesAsync();
        _logger.LogInformation(
            "Plantillas de documento de {ProjectId} actualizadas: {Count} seleccionadas por {User}",
            id, validIds.Count, User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value ?? "?");

        // Returns the freshly stored state in the same shape as the read route.
        return await GetProjectDocumentTemplates(id);
    }
}
