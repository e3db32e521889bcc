using SyviRa.Api.Localization;
using SyviRa.Core.Configuration;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Documents.Interfaces;
using SyviRa.Documents.Models;
using SyviRa.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace SyviRa.Api.Services;

/// <summary>
/// Generates the bundle of documents for a model instance.
///
/// If the job delivered the native SolidWorks drawing, the drawing template
/// is left out of the generation and the real artifact is the one in the
/// job's artifact list. The internal renderer only runs when the job carries
/// no real drawing.
/// </summary>
public sealed class DocumentGenerationService : IDocumentGenerationService
{
    private readonly IDocumentTemplateRepository _templateRepository;
    private readonly IModelInstanceRepository _modelInstanceRepository;
    private readonly IGeneratedDocumentRepository _documentRepository;
    private readonly IPdfDocumentService _pdfService;
    private readonly IDocxDocumentService _docxService;
    private readonly IDrawingPdfService _drawingService;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly StorageOptions _storage;
    private readonly ILogger<DocumentGenerationService> _logger;

    public DocumentGenerationService(
        IDocumentTemplateRepository templateRepository,
        IModelInstanceRepository modelInstanceRepository,
        IGeneratedDocumentRepository documentRepository,
        IPdfDocumentService pdfService,
        IDocxDocumentService docxService,
        IDrawingPdfService drawingService,
        UserManager<ApplicationUser> userManager,
        IOptions<StorageOptions> storageOptions,
        ILogger<DocumentGenerationService> logger)
    {
        _templateRepository = templateRepository;
        _modelInstanceRepository = modelInstanceRepository;
        _documentRepository = documentRepository;
        _pdfService = pdfService;
        _docxService = docxService;
        _drawingService = drawingService;
        _userManager = userManager;
        _storage = storageOptions.Value;
        _logger = logger;
    }

    /// <inheritdoc />
    /// <param name="generatedFiles">
    /// What the job produced. When it carries the native drawing, the
    /// renderer's drawing template is skipped so no internal bytes are written.
    /// </param>
    public async Task<int> GenerateForInstanceAsync(
        Guid modelInstanceId,
        string createdBy,
        string? outputFolder = null,
        IReadOnlyCollection<string>? generatedFiles = null,
        CancellationToken cancellationToken = default)
    {
        var instance = await _modelInstanceRepository.GetWithProjectAsync(modelInstanceId, cancellationToken);
        if (instance is null)
        {
            _logger.LogWarning("No se generan documentos: la instancia {ModelInstanceId} no existe", modelInstanceId);
            return 0;
        }

        // Templates are processed in display order.
        var templates = (await _templateRepository.GetActiveTemplatesForProjectAsync(instance.ProjectId))
            .OrderBy(t => t.DisplayOrder)
            .ToList();

        if (templates.Count == 0)
        {
            _logger.LogInformation(
                "No hay plantillas activas; {Code} se queda sin documentos", instance.Code);
            return 0;
        }

        // The native drawing from the job is the deliverable,
        // so the renderer must not produce a competing drawing file.
        if (generatedFiles is not null && GeneratedDrawings.HasSolidWorksDrawing(generatedFiles))
        {
            templates.RemoveAll(t => t.Type == DocumentType.Drawing);
        }

        // Removing the drawing templates can leave nothing to build; returning here skips the user
        // lookup and folder creation.
        if (templates.Count == 0)
        {
            return 0;
        }

        // Without a stored creator no lookup is made and the context receives null.
        var creator = string.IsNullOrEmpty(instance.CreatedBy)
            ? null
            : await _userManager.FindByIdAsync(instance.CreatedBy);

        var context = DocumentContextFactory.ForInstance(instance, creator);
        var folder = string.IsNullOrWhiteSpace(outputFolder)
            ? Path.Combine(_storage.GetDocumentsPath(), SafeName(instance.Code))
            : outputFolder;
        Directory.CreateDirectory(folder);

        var generated = 0;
        // Blank entries are dropped, and paths are made absolute and compared without case so they
        // match what FreePath checks.
        var jobFiles = (generatedFiles ?? Array.Empty<string>())
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(FullPath)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var template in templates)
        {
            var isDrawing = template.Type == DocumentType.Drawing;
            string? path = null;
            try
            {
                var extension = template.Format == DocumentFormat.PDF ? ".pdf" : ".docx";
                // The drawing is named after the instance code, falling back to "drawing" when the
                // code has no valid file-name characters left; other documents are named after
                // their template.
                var baseName = isDrawing ? SafeName(instance.Code) is { Length: > 0 } c ? c : "drawing" : SafeName(template.Name);
                // Only job files and paths already taken in this run are avoided; any other file at
                // this path, such as an earlier run's output, is overwritten by the write below.
                path = FreePath(folder, baseName, extension, isDrawing ? "-drawing" : "-document", jobFiles);
                jobFiles.Add(FullPath(path));
                // The context is shared across templates, so the output path is set again before
                // each render.
                context.OutputPath = path;

                var result = await RenderAsync(template, context, cancellationToken);

                if (!result.Success || result.Content is null)
                {
                    _logger.LogError(
                        "La plantilla {Template} falló para {Code}: {Error}",
                        template.Name, instance.Code, result.ErrorMessage ?? "sin detalle");

                    // A drawing that cannot be rendered must not leave a
                    // stale file behind that looks like the delivered drawing.
                    if (isDrawing)
                    {
                        // The path is the one this run would have written, so only an earlier file
                        // in that slot is removed.
                        DiscardStaleDrawing(path);
                    }
                    continue;
                }

                await File.WriteAllBytesAsync(path, result.Content, cancellationToken);

                // The file is already on disk, so the record is saved without the caller's token
                // to keep file and record together.
                await _documentRepository.AddAsync(new GeneratedDocument
                {
                    Id = Guid.NewGuid(),
                    ModelInstanceId = instance.Id,
                    TemplateId = template.Id,
                    Format = template.Format,
                    FilePath = path,
                    FileSizeBytes = result.Content.Length,
                    CreatedAt = DateTime.UtcNow,
                    CreatedBy = createdBy
                }, default);
                generated++;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "La plantilla {Template} reventó para {Code}", template.Name, instance.Code);
                // The path is still null when the failure happened before a name was chosen, and
                // then there is nothing to discard.
                if (isDrawing && path is not null)
                {
                    DiscardStaleDrawing(path);
                }
            }
        }

        // The total counts templates after drawing removal.
        _logger.LogInformation("Generados {Count}/{Total} documentos para {Code}",
            generated, templates.Count, instance.Code);
        return generated;
    }

    private void DiscardStaleDrawing(string path)
    {
        try
        {
            if (!File.Exists(path)) return;
            File.Delete(path);
            _logger.LogWarning(
                "Removed the previous drawing {Path}: this generation could not render it", path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogError(ex, "The previous drawing {Path} could not be removed", path);
        }
    }

    /// <summary>
    /// Keeps the bundle and the job's artifact list apart. When the renderer's
    /// output shares a name with a file from the job it would overwrite it on
    /// disk; the suffixed name lets both coexist.
    /// </summary>
    private static string FreePath(
        string folder, string baseName, string extension, string suffix, HashSet<string> jobFiles)
    {
        // With folder "out", base "A1", ".pdf" and job files "out/A1.pdf" and
        // "out/A1-drawing.pdf", the result is "out/A1-drawing-2.pdf"; the first retry carries no
        // number.
        var path = Path.Combine(folder, baseName + extension);
        var attempt = 1;
        // Candidates are normalized the same way as jobFiles, so relative, absolute and
        // differently cased spellings of one file match.
        while (jobFiles.Contains(FullPath(path)))
        {
            path = Path.Combine(folder, baseName + suffix + (attempt > 1 ? $"-{attempt}" : string.Empty) + extension);
            attempt++;
        }
        return path;
    }

    private static string FullPath(string path)
    {
        try
        {
            return Path.GetFullPath(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // A path that cannot be resolved is compared as written instead of aborting
            // generation.
            return path;
        }
    }

    private Task<DocumentResult> RenderAsync(
        DocumentTemplate template, DocumentContext context, CancellationToken cancellationToken)
    {
        if (template.Format == DocumentFormat.PDF)
        {
            return template.Type switch
            {
                DocumentType.Quote => _pdfService.GenerateQuoteAsync(context),
                DocumentType.TechnicalSheet => _pdfService.GenerateTechnicalSheetAsync(context),
                DocumentType.BOM => _pdfService.GenerateBomAsync(context),
                DocumentType.Drawing => _drawingService.GenerateAsync(template.TemplateContent, context, cancellationToken),
                _ => _pdfService.GenerateFromTemplateAsync(template.TemplateContent, context)
            };
        }

        // Any format other than PDF is treated as DOCX; a template with no DOCX file yields a
        // failed result that the loop logs and skips.
        return string.IsNullOrEmpty(template.DocxFilePath)
            ? Task.FromResult(new DocumentResult { Success = false, ErrorMessage = ApiTexts.DocxTemplateHasNoFile.Original() })
            : _docxService.GenerateFromTemplateAsync(template.DocxFilePath, context);
    }

    private static string SafeName(string name) =>
        string.Concat(name.Split(Path.GetInvalidFileNameChars())).Trim();
}
