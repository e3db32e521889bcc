/*
 * Reads Project entities through the base repository's DbSet, with each method building one EF
 * Core query and awaiting it. Lookups by id load the related collections or group each caller
 * needs with Include. The paged search first stacks optional filters, counts the filtered set,
 * then orders it and takes one page.
 */
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Repositories;

public class ProjectRepository : GenericRepository<Project>, IProjectRepository
{
    public ProjectRepository(AppDbContext context) : base(context)
    {
    }

    /// <summary>
    /// Variables and model instances come along: the project views show their counts.
    /// </summary>
    public override async Task<Project?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Two collection includes in one SQL query would repeat project rows for every variable
        // and instance pair; AsSplitQuery loads each collection in its own query.
        return await _dbSet
            .Include(p => p.Variables)
            .Include(p => p.ModelInstances)
            .AsSplitQuery()
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<Project?> GetByCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        // Returns null when no project has this code; the comparison follows the database's string
        // rules.
        return await _dbSet.FirstOrDefaultAsync(p => p.Code == code, cancellationToken);
    }

    public async Task<Project?> GetWithGroupAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(p => p.Group)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<Project?> GetWithVariablesAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The filtered Include returns the variables sorted by EvaluationOrder.
        return await _dbSet
            .Include(p => p.Variables.OrderBy(v => v.EvaluationOrder))
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<Project?> GetWithModelInstancesAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Include(p => p.ModelInstances)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<List<Project>> GetByStatusAsync(ProjectStatus status, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(p => p.Status == status)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<Project>> GetPublishedProjectsAsync(CancellationToken cancellationToken = default)
    {
        // Results are sorted by name, as in GetByStatusAsync.
        return await GetByStatusAsync(ProjectStatus.Published, cancellationToken);
    }

    /// <summary>
    /// The search term matches part of the code or the name, ignoring case. Newest projects come
    /// first; model instances are loaded for the list's instance count.
    /// </summary>
    public async Task<(List<Project> Items, int TotalCount)> GetPagedAsync(
        int pageNumber,
        int pageSize,
        ProjectStatus? status = null,
        string? searchTerm = null,
        Guid? groupId = null,
        IReadOnlyCollection<Guid>? projectIds = null,
        CancellationToken cancellationToken = default)
    {
        var query = _dbSet.AsQueryable();

        if (status.HasValue)
            query = query.Where(p => p.Status == status.Value);

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // Both sides are lowered, so a term of "  AbC " becomes "abc" and also matches a code
            // such as "ABC-01".
            var term = searchTerm.Trim().ToLower();
            query = query.Where(p => p.Code.ToLower().Contains(term) || p.Name.ToLower().Contains(term));
        }

        if (groupId.HasValue)
            query = query.Where(p => p.GroupId == groupId.Value);

        // A null list applies no filter, but an empty list matches no project at all.
        if (projectIds != null)
            query = query.Where(p => projectIds.Contains(p.Id));

        // The count is taken before paging, so it reports every match and not only the rows on
        // this page.
        var totalCount = await query.CountAsync(cancellationToken);

        var items = await query
            .Include(p => p.ModelInstances)
            .OrderByDescending(p => p.CreatedAt)
            .ThenBy(p => p.Code)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .AsSplitQuery()
            .ToListAsync(cancellationToken);

        return (items, totalCount);
    }

    public async Task<bool> CodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Passing excludeId lets an update check a code without matching its own project; null
        // checks every project.
        return await _dbSet.AnyAsync(p => p.Code == code && (excludeId == null || p.Id != excludeId), cancellationToken);
    }
}
