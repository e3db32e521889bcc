/*
 * Gives each entity type the same data access over one shared AppDbContext: reads query the
 * entity's DbSet directly, while each write commits with SaveChangesAsync before returning, so it
 * also saves any other pending changes that context tracks. Derived repositories use the protected
 * fields for their own queries.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Repositories;

/// <summary>
/// Basic CRUD over one entity set. Add, update and delete save at once.
/// </summary>
public class GenericRepository<T> : IRepository<T> where T : class
{
    protected readonly AppDbContext _context;
    protected readonly DbSet<T> _dbSet;

    public GenericRepository(AppDbContext context)
    {
        _context = context;
        _dbSet = context.Set<T>();
    }

    public virtual async Task<T?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // FindAsync returns an entity the context already tracks without a query, otherwise it
        // queries by primary key, and null when nothing matches; T's key must be a single Guid
        // column, or EF Core throws.
        return await _dbSet.FindAsync([id], cancellationToken);
    }

    public virtual async Task<List<T>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _dbSet.ToListAsync(cancellationToken);
    }

    public virtual async Task<List<T>> FindAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default)
    {
        return await _dbSet.Where(predicate).ToListAsync(cancellationToken);
    }

    public virtual async Task<T> AddAsync(T entity, CancellationToken cancellationToken = default)
    {
        // After the save the same instance holds any database-generated values, such as a
        // generated key.
        _dbSet.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);
        return entity;
    }

    public virtual async Task UpdateAsync(T entity, CancellationToken cancellationToken = default)
    {
        // A tracked entity saves only its changed columns; a detached one is attached whole.
        if (_context.Entry(entity).State == EntityState.Detached)
            _dbSet.Update(entity);
        await _context.SaveChangesAsync(cancellationToken);
    }

    public virtual async Task DeleteAsync(T entity, CancellationToken cancellationToken = default)
    {
        // A detached entity is attached first, so deleting a new instance that carries only its
        // key still removes the row.
        _dbSet.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken);
    }

    public virtual async Task<bool> ExistsAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default)
    {
        return await _dbSet.AnyAsync(predicate, cancellationToken);
    }

    public virtual async Task<int> CountAsync(Expression<Func<T, bool>>? predicate = null, CancellationToken cancellationToken = default)
    {
        // A null predicate counts every row of the set.
        return predicate is null
            ? await _dbSet.CountAsync(cancellationToken)
            : await _dbSet.CountAsync(predicate, cancellationToken);
    }
}
