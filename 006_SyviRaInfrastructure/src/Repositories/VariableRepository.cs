/*
 * Reads a project's variables, and every list comes sorted by EvaluationOrder, then Name, so
 * callers get them in a fixed order. GetOrderedForEvaluationAsync runs the same query as
 * GetByProjectIdAsync. NameExistsAsync checks names within one project.
 */
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Repositories;

public class VariableRepository : GenericRepository<Variable>, IVariableRepository
{
    public VariableRepository(AppDbContext context) : base(context)
    {
    }

    /// <summary>
    /// Equal EvaluationOrder values are broken by Name, giving a stable order.
    /// </summary>
    public async Task<List<Variable>> GetByProjectIdAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(v => v.ProjectId == projectId)
            .OrderBy(v => v.EvaluationOrder)
            .ThenBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<Variable>> GetByTypeAsync(Guid projectId, VariableType type, CancellationToken cancellationToken = default)
    {
        // Same order as GetByProjectIdAsync, limited to one VariableType.
        return await _dbSet
            .Where(v => v.ProjectId == projectId && v.Type == type)
            .OrderBy(v => v.EvaluationOrder)
            .ThenBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A variable is computed when it has a non-empty Expression.
    /// </summary>
    public async Task<List<Variable>> GetComputedVariablesAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // Only null and the empty string are left out, so an Expression of spaces still counts as
        // computed.
        return await _dbSet
            .Where(v => v.ProjectId == projectId && v.Expression != null && v.Expression != "")
            .OrderBy(v => v.EvaluationOrder)
            .ThenBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<Variable?> GetByNameAsync(Guid projectId, string name, CancellationToken cancellationToken = default)
    {
        // Names are matched within one project only; the same name in another project is not found
        // here.
        return await _dbSet.FirstOrDefaultAsync(v => v.ProjectId == projectId && v.Name == name, cancellationToken);
    }

    public Task<List<Variable>> GetOrderedForEvaluationAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // Returns the same task, so a change to GetByProjectIdAsync's filter or order changes the
        // evaluation order too.
        return GetByProjectIdAsync(projectId, cancellationToken);
    }

    public async Task<bool> NameExistsAsync(Guid projectId, string name, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        // excludeId leaves one variable out, so a variable saved under its own name does not clash
        // with itself; names in other projects are never counted.
        return await _dbSet.AnyAsync(
            v => v.ProjectId == projectId && v.Name == name && (excludeId == null || v.Id != excludeId),
            cancellationToken);
    }
}
