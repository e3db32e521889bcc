/*
 * Serves the HTTP endpoints for document templates and generated documents. Templates can be
 * listed, read, created, updated and deleted, and drawing templates are validated and normalized
 * by InvalidDrawing before they are stored. Stored documents are downloaded from disk after
 * CanAccess confirms the caller is an Admin or created the linked model instance. Generation
 * resolves a template by id, or else takes the first template of a type, and builds a
 * DocumentContext. It then picks the PDF, drawing or DOCX service by the template's format and
 * type and returns the bytes as a file. MapToDto hides template content from callers outside the
 * Admin and Autor roles.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Security.Claims;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.DTOs.Documents;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Documents.Interfaces;
using SyviRa.Documents.Models;
using SyviRa.Documents.Services.Drawing;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Controller for document template management and generation.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class DocumentsController : LocalizedControllerBase
{
    /// <summary>
    /// The template repository backs the CRUD endpoints, the instance repository backs access
    /// checks and context building, and the document repository is used only to look up stored
    /// files for download.
    /// </summary>
    private readonly IDocumentTemplateRepository _templateRepository;
    private readonly IModelInstanceRepository _modelInstanceRepository;
    private readonly IGeneratedDocumentRepository _documentRepository;
    private readonly IPdfDocumentService _pdfService;
    private readonly IDocxDocumentService _docxService;
    private readonly IDrawingPdfService _drawingService;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILogger<DocumentsController> _logger;

    public DocumentsController(
        IDocumentTemplateRepository templateRepository,
        IModelInstanceRepository modelInstanceRepository,
        IGeneratedDocumentRepository documentRepository,
        IPdfDocumentService pdfService,
        IDocxDocumentService docxService,
        IDrawingPdfService drawingService,
        UserManager<ApplicationUser> userManager,
        ILogger<DocumentsController> logger)
    {
        _templateRepository = templateRepository;
        _modelInstanceRepository = modelInstanceRepository;
        _documentRepository = documentRepository;
        _pdfService = pdfService;
        _docxService = docxService;
        _drawingService = drawingService;
        _userManager = userManager;
        _logger = logger;
    }

    /// <summary>
    /// Gets all active document templates.
    /// </summary>
    [HttpGet("templates")]
    public async Task<ActionResult<ApiResponse<IEnumerable<DocumentTemplateDto>>>> GetTemplates(
        [FromQuery] bool includeInactive = false)
    {
        IEnumerable<DocumentTemplate> templates;
        // Only the full list is sorted here, by DisplayOrder then Name; the active-only branch
        // keeps whatever order the repository returns.
        if (includeInactive)
        {
            // Para administración: se incluyen también las plantillas desactivadas.
            var all = await _templateRepository.GetAllAsync();
            templates = all.OrderBy(t => t.DisplayOrder).ThenBy(t => t.Name);
        }
        else
        {
            templates = await _templateRepository.GetActiveTemplatesAsync();
        }

        // Select is deferred, so MapToDto, which reads the current User's roles, runs when the
        // result is enumerated during serialization of this same request.
        var dtos = templates.Select(MapToDto);
        return ApiResponse<IEnumerable<DocumentTemplateDto>>.SuccessResult(dtos);
    }

    /// <summary>
    /// Gets a specific template by ID.
    /// </summary>
    [HttpGet("templates/{id}")]
    public async Task<ActionResult<ApiResponse<DocumentTemplateDto>>> GetTemplate(Guid id)
    {
        // There is no IsActive filter here, so an inactive template can still be fetched by id.
        var template = await _templateRepository.GetByIdAsync(id);
        if (template == null)
        {
            return NotFound(ApiResponse<DocumentTemplateDto>.ErrorResult(
                Text(ApiTexts.TemplateNotFound)));
        }

        return ApiResponse<DocumentTemplateDto>.SuccessResult(MapToDto(template));
    }

    /// <summary>
    /// Gets templates by document type.
    /// </summary>
    [HttpGet("templates/by-type/{type}")]
    public async Task<ActionResult<ApiResponse<IEnumerable<DocumentTemplateDto>>>> GetTemplatesByType(
        DocumentType type)
    {
        // No role check applies here; MapToDto still strips TemplateContent for callers who are
        // not Admin or Autor.
        var templates = await _templateRepository.GetByTypeAsync(type);
        var dtos = templates.Select(MapToDto);
        return ApiResponse<IEnumerable<DocumentTemplateDto>>.SuccessResult(dtos);
    }

    /// <summary>
    /// Creates a new document template.
    /// </summary>
    [HttpPost("templates")]
    [Authorize(Roles = "Admin,Autor")]
    public async Task<ActionResult<ApiResponse<DocumentTemplateDto>>> CreateTemplate(
        [FromBody] CreateDocumentTemplateRequest request)
    {
        // The NameIdentifier claim becomes the template's CreatedBy; a caller who passes
        // [Authorize] but has no such claim is rejected with 401.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (userId == null)
        {
            return Unauthorized(ApiResponse<DocumentTemplateDto>.ErrorResult(
                Text(ApiTexts.UserNotAuthenticated)));
        }

        // Check for duplicate name
        var existing = await _templateRepository.GetByNameAsync(request.Name);
        // Any existing template with the same name blocks creation with 400, whether or not it is
        // active.
        if (existing != null)
        {
            return BadRequest(ApiResponse<DocumentTemplateDto>.ErrorResult(
                Text(ApiTexts.TemplateNameExists)));
        }

        // The content is copied to a local so InvalidDrawing can replace it through ref with the
        // normalized form while the request object stays unchanged.
        var templateContent = request.TemplateContent;
        if (request.Type == DocumentType.Drawing)
        {
            // Las plantillas de plano deben ser PDF y se validan y normalizan antes de guardar.
            if (request.Format != DocumentFormat.PDF)
            {
                return BadRequest(ApiResponse<DocumentTemplateDto>.ErrorResult(
                    Text(ApiTexts.DrawingTemplateMustBePdf)));
            }

            // A non-null return is the ready error response; null means templateContent now holds
            // the re-serialized drawing.
            var invalid = InvalidDrawing(ref templateContent);
            if (invalid != null)
            {
                return BadRequest(invalid);
            }
        }

        // New templates always start active. DocxFilePath is not filled from the request, and
        // generating from a non-PDF template without it returns DocxTemplatePathMissing.
        var template = new DocumentTemplate
        {
            Name = request.Name,
            Description = request.Description,
            Type = request.Type,
            Format = request.Format,
            TemplateContent = templateContent,
            Category = request.Category,
            ExpectedVariablesJson = request.ExpectedVariablesJson,
            DisplayOrder = request.DisplayOrder,
            IsActive = true,
            CreatedBy = userId
        };

        // template.Id is read after AddAsync, both for the log and for the Location header below.
        await _templateRepository.AddAsync(template);
        _logger.LogInformation("Template {TemplateName} created by user {UserId}", template.Name, userId);

        // CreatedAtAction points the Location header at GetTemplate with the new id and returns
        // 201.
        return CreatedAtAction(nameof(GetTemplate), new { id = template.Id },
            ApiResponse<DocumentTemplateDto>.SuccessResult(MapToDto(template)));
    }

    /// <summary>
    /// Updates an existing template.
    /// </summary>
    [HttpPut("templates/{id}")]
    [Authorize(Roles = "Admin,Autor")]
    public async Task<ActionResult<ApiResponse<DocumentTemplateDto>>> UpdateTemplate(
        Guid id, [FromBody] UpdateDocumentTemplateRequest request)
    {
        // This is a partial update. Each null or absent field leaves the stored value as it is, so
        // no field can be cleared to null here. Type and Format cannot be changed through this
        // endpoint.
        var template = await _templateRepository.GetByIdAsync(id);
        if (template == null)
        {
            return NotFound(ApiResponse<DocumentTemplateDto>.ErrorResult(
                Text(ApiTexts.TemplateNotFound)));
        }

        // Apply updates
        if (request.Name != null) template.Name = request.Name;
        if (request.Description != null) template.Description = request.Description;
        // New content is validated before UpdateAsync runs. An invalid drawing returns 400 and
        // skips UpdateAsync, even though Name and Description were already assigned on the loaded
        // entity.
        if (request.TemplateContent != null)
        {
            var templateContent = request.TemplateContent;
            // The stored Type decides whether the drawing check runs. Format is not re-checked
            // because neither Type nor Format can change here.
            if (template.Type == DocumentType.Drawing)
            {
                var invalid = InvalidDrawing(ref templateContent);
                if (invalid != null)
                {
                    return BadRequest(invalid);
                }
            }

            // For drawings this is the normalized serialization, not the raw request text.
            template.TemplateContent = templateContent;
        }
        if (request.Category != null) template.Category = request.Category;
        if (request.ExpectedVariablesJson != null) template.ExpectedVariablesJson = request.ExpectedVariablesJson;
        // The nullable flags let a request switch IsActive or DisplayOrder without resending the
        // other fields.
        if (request.IsActive.HasValue) template.IsActive = request.IsActive.Value;
        if (request.DisplayOrder.HasValue) template.DisplayOrder = request.DisplayOrder.Value;

        await _templateRepository.UpdateAsync(template);
        _logger.LogInformation("Template {TemplateId} updated", id);

        return ApiResponse<DocumentTemplateDto>.SuccessResult(MapToDto(template));
    }

    /// <summary>
    /// Deletes a template.
    /// </summary>
    [HttpDelete("templates/{id}")]
    [Authorize(Roles = "Admin")]
    public async Task<ActionResult<ApiResponse<bool>>> DeleteTemplate(Guid id)
    {
        // Only Admins reach this. A missing id returns 404; otherwise the template is deleted and
        // true is returned.
        var template = await _templateRepository.GetByIdAsync(id);
        if (template == null)
        {
            return NotFound(ApiResponse<bool>.ErrorResult(Text(ApiTexts.TemplateNotFound)));
        }

        await _templateRepository.DeleteAsync(template);
        _logger.LogInformation("Template {TemplateId} deleted", id);

        return ApiResponse<bool>.SuccessResult(true);
    }

    /// <summary>
    /// Descarga un documento generado en su formato original (PDF o Word) usando su id en la
    /// base de datos.
    /// </summary>
    [HttpGet("{id:guid}/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadGeneratedDocument(Guid id)
    {
        // Checks run in order: a missing record gives 404, a failed access check gives 403, and a
        // missing file on disk gives 404.
        var document = await _documentRepository.GetByIdAsync(id);
        if (document == null)
        {
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.DocumentNotFound)));
        }

        // El documento está ligado a una instancia del modelo: solo se sirve a quien pueda
        // ver el proyecto (su creador o un Admin).
        var instance = await _modelInstanceRepository.GetByIdAsync(document.ModelInstanceId);
        // If the linked instance no longer exists, CanAccess receives null and only an Admin gets
        // past this point.
        if (!CanAccess(instance))
        {
            return Forbid();
        }

        // The database record can outlive its file. The stale path is logged and the caller gets
        // GeneratedFileMissing.
        if (!System.IO.File.Exists(document.FilePath))
        {
            _logger.LogWarning(
                "El documento {DocumentId} apunta a {Path}, que ya no está", id, document.FilePath);
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.GeneratedFileMissing)));
        }

        // Only PDF gets the PDF content type. Every other format is served as a Word document.
        var contentType = document.Format == DocumentFormat.PDF
            ? "application/pdf"
            : "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        // The whole file is read into memory; the download name is the file-name part of the
        // stored path.
        var bytes = await System.IO.File.ReadAllBytesAsync(document.FilePath);
        return File(bytes, contentType, Path.GetFileName(document.FilePath));
    }

    /// <summary>
    /// Generates a document for a model instance using a template.
    /// </summary>
    [HttpPost("model-instances/{instanceId}/generate")]
    public async Task<IActionResult> GenerateDocumentFromModelInstance(
        Guid instanceId, [FromBody] GenerateDocumentRequest request)
    {
        // Passing RequestAborted lets a client disconnect cancel the lookup.
        var instance = await _modelInstanceRepository.GetWithProjectAsync(instanceId, HttpContext.RequestAborted);

        if (instance == null)
        {
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.ModelInstanceNotFound)));
        }

        if (!CanAccess(instance))
        {
            return Forbid();
        }

        // The creator is looked up only when CreatedBy is non-empty; otherwise the factory
        // receives null.
        var creator = string.IsNullOrEmpty(instance.CreatedBy)
            ? null
            : await _userManager.FindByIdAsync(instance.CreatedBy);

        var context = DocumentContextFactory.ForInstance(instance, creator);
        // Request variables replace the factory's values only when they have entries. For example,
        // an empty InputVariables keeps the instance-derived inputs, while Metadata is always
        // overwritten, even with an empty value.
        if (request.InputVariables.Any()) context.InputVariables = request.InputVariables;
        if (request.ComputedVariables.Any()) context.ComputedVariables = request.ComputedVariables;
        context.Metadata = request.Metadata;

        // Get template
        DocumentTemplate? template;
        // TemplateId takes precedence over DocumentType. With only a type, the first template the
        // repository returns for it is used. With neither, the request fails with 400.
        if (request.TemplateId.HasValue)
        {
            template = await _templateRepository.GetByIdAsync(request.TemplateId.Value);
            if (template == null)
            {
                return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.TemplateNotFound)));
            }
        }
        else if (request.DocumentType.HasValue)
        {
            var templates = await _templateRepository.GetByTypeAsync(request.DocumentType.Value);
            template = templates.FirstOrDefault();
            if (template == null)
            {
                return NotFound(ApiResponse<object>.ErrorResult(
                    Text(ApiTexts.NoTemplateForType, request.DocumentType.Value)));
            }
        }
        else
        {
            return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.TemplateOrTypeRequired)));
        }

        // Generate document
        DocumentResult result;
        // PDF templates dispatch on Type. Quote, TechnicalSheet and BOM use fixed generators,
        // Drawing treats TemplateContent as the drawing definition, and any other type renders
        // TemplateContent generically. Every non-PDF template goes to the DOCX service through
        // DocxFilePath, whatever its type.
        if (template.Format == DocumentFormat.PDF)
        {
            result = template.Type switch
            {
                DocumentType.Quote => await _pdfService.GenerateQuoteAsync(context),
                DocumentType.TechnicalSheet => await _pdfService.GenerateTechnicalSheetAsync(context),
                DocumentType.BOM => await _pdfService.GenerateBomAsync(context),
                DocumentType.Drawing => await _drawingService.GenerateAsync(
                    template.TemplateContent, context, HttpContext.RequestAborted),
                _ => await _pdfService.GenerateFromTemplateAsync(template.TemplateContent, context)
            };
        }
        else
        {
            if (string.IsNullOrEmpty(template.DocxFilePath))
            {
                return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.DocxTemplatePathMissing)));
            }

            result = await _docxService.GenerateFromTemplateAsync(template.DocxFilePath, context);
        }

        // A service error message is passed through Translate; without one, the generic
        // DocumentGenerationFailed text is sent.
        if (!result.Success)
        {
            _logger.LogError("Document generation failed: {Error}", result.ErrorMessage);
            return BadRequest(ApiResponse<object>.ErrorResult(
                result.ErrorMessage != null ? Translate(result.ErrorMessage) : Text(ApiTexts.DocumentGenerationFailed)));
        }

        _logger.LogInformation(
            "Document generated for model instance {ModelInstanceId} using template {TemplateId}",
            instanceId, template.Id);

        // The generated bytes go straight back to the caller; this method saves nothing through
        // the document repository.
        return File(result.Content, result.ContentType, result.FileName);
    }

    /// <summary>
    /// Generates a standalone document (not linked to project).
    /// </summary>
    [HttpPost("generate")]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> GenerateDocument([FromBody] GenerateDocumentRequest request)
    {
        // Both selectors are validated up front, before any repository call, so the later branches
        // can assume one of them is set.
        if (!request.TemplateId.HasValue && !request.DocumentType.HasValue)
        {
            return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.TemplateOrTypeRequired)));
        }

        // With no model instance involved, the context holds only what the request sends, and the
        // variables are taken even when empty.
        var context = new DocumentContext
        {
            InputVariables = request.InputVariables,
            ComputedVariables = request.ComputedVariables,
            Metadata = request.Metadata
        };

        DocumentTemplate? template = null;
        if (request.TemplateId.HasValue)
        {
            template = await _templateRepository.GetByIdAsync(request.TemplateId.Value);
        }
        else if (request.DocumentType.HasValue)
        {
            var templates = await _templateRepository.GetByTypeAsync(request.DocumentType.Value);
            template = templates.FirstOrDefault();
        }

        // One TemplateNotFound response covers both a bad id and a type with no templates, unlike
        // the instance endpoint, which reports NoTemplateForType.
        if (template == null)
        {
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.TemplateNotFound)));
        }

        // Dispatch and error handling repeat GenerateDocumentFromModelInstance, so a change to one
        // path applies equally to the other.
        DocumentResult result;
        if (template.Format == DocumentFormat.PDF)
        {
            result = template.Type switch
            {
                DocumentType.Quote => await _pdfService.GenerateQuoteAsync(context),
                DocumentType.TechnicalSheet => await _pdfService.GenerateTechnicalSheetAsync(context),
                DocumentType.BOM => await _pdfService.GenerateBomAsync(context),
                DocumentType.Drawing => await _drawingService.GenerateAsync(
                    template.TemplateContent, context, HttpContext.RequestAborted),
                _ => await _pdfService.GenerateFromTemplateAsync(template.TemplateContent, context)
            };
        }
        else
        {
            if (string.IsNullOrEmpty(template.DocxFilePath))
            {
                return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.DocxTemplatePathMissing)));
            }

            result = await _docxService.GenerateFromTemplateAsync(template.DocxFilePath, context);
        }

        if (!result.Success)
        {
            _logger.LogError("Document generation failed: {Error}", result.ErrorMessage);
            return BadRequest(ApiResponse<object>.ErrorResult(
                result.ErrorMessage != null ? Translate(result.ErrorMessage) : Text(ApiTexts.DocumentGenerationFailed)));
        }

        return File(result.Content, result.ContentType, result.FileName);
    }

    // ── Helpers ──────────────────────────────────────────────

    /// <summary>
    /// Decide si el usuario actual puede acceder a un recurso: el Admin a todo y el resto solo
    /// a los documentos de los proyectos que ha creado.
    /// </summary>
    private bool CanAccess(ModelInstance? instance)
    {
        // Admin short-circuits the check, even for a null instance. Any other caller passes only
        // when the instance exists and its CreatedBy equals the caller's NameIdentifier claim.
        return User.IsInRole("Admin") ||
               (instance != null && instance.CreatedBy == User.FindFirstValue(ClaimTypes.NameIdentifier));
    }

    /// <summary>
    /// Comprueba la plantilla de plano: si no es válida devuelve la respuesta de error a
    /// enviar; si lo es, sustituye el contenido por su forma normalizada.
    /// </summary>
    private ApiResponse<DocumentTemplateDto>? InvalidDrawing(ref string content)
    {
        // Read returns null and fills errors when the content is not a valid drawing. Each error
        // is translated; the details are joined with spaces into the main message and also sent as
        // a separate list. On success the parsed drawing is serialized back into content and null
        // signals validity.
        var drawing = DrawingTemplateReader.Read(content, out var errors);
        if (drawing == null)
        {
            var details = errors.Select(Translate).ToList();
            return ApiResponse<DocumentTemplateDto>.ErrorResult(
                Text(ApiTexts.InvalidDrawingTemplate, string.Join(" ", details)), details);
        }

        content = DrawingTemplateReader.Serialize(drawing);
        return null;
    }

    /// <summary>
    /// TemplateContent is exposed only to the Admin and Autor roles, the same roles allowed to
    /// create and update templates; everyone else receives null for it.
    /// </summary>
    private DocumentTemplateDto MapToDto(DocumentTemplate template) => new()
    {
        Id = template.Id,
        Name = template.Name,
        Description = template.Description,
        Type = template.Type,
        Format = template.Format,
        Category = template.Category,
        IsActive = template.IsActive,
        DisplayOrder = template.DisplayOrder,
        CreatedAt = template.CreatedAt,
        // El contenido de la plantilla (su diseño) solo lo ven quienes pueden editarlo.
        TemplateContent = User.IsInRole("Admin") || User.IsInRole("Autor") ? template.TemplateContent : null
    };
}
