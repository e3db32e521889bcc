/*
 * Reads generated documents through the context's GeneratedDocument set, filtered by model
 * instance or by template and returned newest first by CreatedAt. Each query eager-loads the
 * navigation that the filter does not already fix.
 */
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace SyviRa.Infrastructure.Repositories;

public class GeneratedDocumentRepository : GenericRepository<GeneratedDocument>, IGeneratedDocumentRepository
{
    public GeneratedDocumentRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<IEnumerable<GeneratedDocument>> GetByModelInstanceIdAsync(Guid modelInstanceId)
    {
        // The related Template is loaded so callers can read it from each document without a
        // second query.
        return await _context.Set<GeneratedDocument>()
            .Include(d => d.Template)
            .Where(d => d.ModelInstanceId == modelInstanceId)
            .OrderByDescending(d => d.CreatedAt)
            .ToListAsync();
    }

    public async Task<IEnumerable<GeneratedDocument>> GetByTemplateIdAsync(Guid templateId)
    {
        // Here ModelInstance is loaded instead, because all rows share the requested template.
        return await _context.Set<GeneratedDocument>()
            .Include(d => d.ModelInstance)
            .Where(d => d.TemplateId == templateId)
            .OrderByDescending(d => d.CreatedAt)
            .ToListAsync();
    }
}
