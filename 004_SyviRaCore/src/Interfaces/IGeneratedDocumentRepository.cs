/*
 * Adds two lookups for generated documents to the generic repository: one by owning model instance
 * and one by template.
 */
using SyviRa.Core.Entities;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository for generated document management.
/// </summary>
public interface IGeneratedDocumentRepository : IRepository<GeneratedDocument>
{
    Task<IEnumerable<GeneratedDocument>> GetByModelInstanceIdAsync(Guid modelInstanceId);
    Task<IEnumerable<GeneratedDocument>> GetByTemplateIdAsync(Guid templateId);
}
