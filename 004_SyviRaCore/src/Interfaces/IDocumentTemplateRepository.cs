/*
 * Extends the generic repository with template lookups by active flag, document type, category and
 * name, plus the active templates for one project identified by its Guid.
 */
using SyviRa.Core.Entities;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository for document template management.
/// </summary>
public interface IDocumentTemplateRepository : IRepository<DocumentTemplate>
{
    Task<IEnumerable<DocumentTemplate>> GetActiveTemplatesAsync();
    Task<IEnumerable<DocumentTemplate>> GetByTypeAsync(DocumentType type);
    Task<IEnumerable<DocumentTemplate>> GetByCategoryAsync(string category);
    Task<DocumentTemplate?> GetByNameAsync(string name);
    Task<IEnumerable<DocumentTemplate>> GetActiveTemplatesForProjectAsync(Guid projectId);
}
