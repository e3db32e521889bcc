/*
 * Reads document templates from the shared context inherited from GenericRepository; every list
 * query except the by-name lookup keeps only active templates and orders them by DisplayOrder.
 * GetActiveTemplatesForProjectAsync runs two queries in sequence. It first loads the template IDs
 * chosen for a project from ProjectDocumentTemplates, then either returns those active templates
 * or, when the project has chosen none, falls back to every active non-Cost template.
 */
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace SyviRa.Infrastructure.Repositories;

public class DocumentTemplateRepository : GenericRepository<DocumentTemplate>, IDocumentTemplateRepository
{
    public DocumentTemplateRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<IEnumerable<DocumentTemplate>> GetActiveTemplatesAsync()
    {
        return await _context.DocumentTemplates
            .Where(t => t.IsActive)
            .OrderBy(t => t.DisplayOrder)
            .ThenBy(t => t.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Results are ordered by DisplayOrder alone, without the Name tie-break that the
    /// active-template queries use.
    /// </summary>
    public async Task<IEnumerable<DocumentTemplate>> GetByTypeAsync(DocumentType type)
    {
        return await _context.DocumentTemplates
            .Where(t => t.Type == type && t.IsActive)
            .OrderBy(t => t.DisplayOrder)
            .ToListAsync();
    }

    public async Task<IEnumerable<DocumentTemplate>> GetByCategoryAsync(string category)
    {
        return await _context.DocumentTemplates
            .Where(t => t.Category == category && t.IsActive)
            .OrderBy(t => t.DisplayOrder)
            .ToListAsync();
    }

    /// <summary>
    /// IsActive is not checked here, so an inactive template with a matching name is still
    /// returned; with no match the result is null.
    /// </summary>
    public async Task<DocumentTemplate?> GetByNameAsync(string name)
    {
        return await _context.DocumentTemplates
            .FirstOrDefaultAsync(t => t.Name == name);
    }

    public async Task<IEnumerable<DocumentTemplate>> GetActiveTemplatesForProjectAsync(Guid projectId)
    {
        // Obtener los IDs de plantillas seleccionadas para este proyecto
        var selectedIds = await _context.ProjectDocumentTemplates
            .Where(x => x.ProjectId == projectId)
            .Select(x => x.DocumentTemplateId)
            .ToListAsync();

        // Nothing is executed yet: both branches below extend this same active-only query before
        // ToListAsync runs it.
        var query = _context.DocumentTemplates.Where(t => t.IsActive);

        if (selectedIds.Count == 0)
        {
            // Sin selección para el proyecto: heredar TODAS las plantillas activas
            // excepto las de tipo Costo, que son de uso exclusivo del cotizador BoM
            // (el PdfGenerator no tiene implementación PDF para ellas).
            return await query
                .Where(t => t.Type != DocumentType.Cost)
                .OrderBy(t => t.DisplayOrder)
                .ThenBy(t => t.Name)
                .ToListAsync();
        }

        // The Contains call becomes a SQL IN over the selected IDs, and the active filter still
        // applies. A selection of three IDs where one template is inactive yields two templates. A
        // selected Cost template is kept, since the Cost exclusion only applies to the
        // empty-selection fallback.
        return await query
            .Where(t => selectedIds.Contains(t.Id))
            .OrderBy(t => t.DisplayOrder)
            .ThenBy(t => t.Name)
            .ToListAsync();
    }
}
