/*
 * Reads and numbers ModelInstance rows through the generic repository's _dbSet and _context.
 * Lookups filter by code, project, status or creator, and every list comes back newest first by
 * CreatedAt. GetPagedAsync adds its optional filters before counting and paging.
 * GenerateUniqueCodeAsync reads the project's code and tries candidate codes until it finds one no
 * instance uses.
 */
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Repositories;

public class ModelInstanceRepository : GenericRepository<ModelInstance>, IModelInstanceRepository
{
    public ModelInstanceRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<ModelInstance?> GetByCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        // Returns the first match with no ordering, so if more than one instance shared a code,
        // this query does not fix which one comes back.
        return await _dbSet.FirstOrDefaultAsync(m => m.Code == code, cancellationToken);
    }

    /// <summary>
    /// The project comes with its variables: rule evaluation reads instance.Project.Variables.
    /// </summary>
    public async Task<ModelInstance?> GetWithProjectAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Include and ThenInclude bring the project and its variables with the instance, and an
        // unknown id gives null.
        return await _dbSet
            .Include(m => m.Project)
            .ThenInclude(p => p.Variables)
            .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);
    }

    public async Task<List<ModelInstance>> GetByProjectIdAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(m => m.ProjectId == projectId)
            .OrderByDescending(m => m.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<ModelInstance>> GetByStatusAsync(ModelInstanceStatus status, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(m => m.Status == status)
            .OrderByDescending(m => m.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<ModelInstance>> GetByUserAsync(string userId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(m => m.CreatedBy == userId)
            .OrderByDescending(m => m.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Newest first; pageNumber is 1-based and userId filters on the creator.
    /// </summary>
    public async Task<(List<ModelInstance> Items, int TotalCount)> GetPagedAsync(
        int pageNumber,
        int pageSize,
        Guid? projectId = null,
        ModelInstanceStatus? status = null,
        string? userId = null,
        CancellationToken cancellationToken = default)
    {
        // Each filter is added only when its argument is set, so all nulls page over every
        // instance; an empty userId is treated like null.
        var query = _dbSet.AsQueryable();

        if (projectId.HasValue)
            query = query.Where(m => m.ProjectId == projectId.Value);

        if (status.HasValue)
            query = query.Where(m => m.Status == status.Value);

        if (!string.IsNullOrEmpty(userId))
            query = query.Where(m => m.CreatedBy == userId);

        // The count is taken on the filtered query before Skip and Take, so TotalCount is the full
        // number of matches, not the size of this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Page 3 with pageSize 20 skips 40 rows and takes rows 41 to 60; sorting before Skip gives
        // each page a defined set of rows.
        var items = await query
            .OrderByDescending(m => m.CreatedAt)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return (items, totalCount);
    }

    /// <summary>
    /// The project code followed by a four-digit sequence number (for example ABC-0003), the
    /// first number past the project's instance count that no instance uses yet.
    /// </summary>
    public async Task<string> GenerateUniqueCodeAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // Falls back to MI when no project has that id or its code is null.
        var projectCode = await _context.Projects
            .Where(p => p.Id == projectId)
            .Select(p => p.Code)
            .FirstOrDefaultAsync(cancellationToken) ?? "MI";

        // With two instances already in the project the first candidate is 3; each code already in
        // use pushes it up by one.
        var next = await _dbSet.CountAsync(m => m.ProjectId == projectId, cancellationToken) + 1;
        while (true)
        {
            // D4 pads to four digits, so 3 becomes ABC-0003; from 10000 on the number has five
            // digits.
            var code = $"{projectCode}-{next:D4}";
            // The code is checked against every instance, not only this project's.
            if (!await _dbSet.AnyAsync(m => m.Code == code, cancellationToken))
                return code;
            next++;
        }
    }
}
