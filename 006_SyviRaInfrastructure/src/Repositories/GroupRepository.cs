/*
 * Adds group lookups by code and by member to the generic repository, plus reading and writing
 * GroupMemberships rows through the same context. Per-user queries filter groups by a subquery on
 * GroupMemberships, and membership adds and removes commit at once, like the base writes.
 */
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Repositories;

public class GroupRepository : GenericRepository<Group>, IGroupRepository
{
    public GroupRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<Group?> GetByCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        // Codes are uniquely indexed, so at most one group matches; no trimming or case folding is
        // applied here.
        return await _dbSet.FirstOrDefaultAsync(g => g.Code == code, cancellationToken);
    }

    /// <summary>
    /// Group has no membership navigation: this loads the group's GroupMemberships rows into the
    /// context alongside it, and callers read them through GroupMemberships.Local.
    /// </summary>
    public async Task<Group?> GetWithMembershipsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var group = await _dbSet.FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
        // Memberships are loaded only when the group exists; a missing id returns null without the
        // second query.
        if (group != null)
            await _context.GroupMemberships.Where(m => m.GroupId == id).LoadAsync(cancellationToken);
        return group;
    }

    /// <summary>
    /// Groups the user is a member of, by name.
    /// </summary>
    public async Task<List<Group>> GetForUserAsync(string userId, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(g => _context.GroupMemberships.Any(m => m.GroupId == g.Id && m.UserId == userId))
            .OrderBy(g => g.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The user's groups, most recently updated first.
    /// </summary>
    public async Task<List<Group>> GetRecentAsync(string userId, int take = 10, CancellationToken cancellationToken = default)
    {
        // take caps the count, and groups with equal UpdatedAt come back in no fixed order.
        return await _dbSet
            .Where(g => _context.GroupMemberships.Any(m => m.GroupId == g.Id && m.UserId == userId))
            .OrderByDescending(g => g.UpdatedAt)
            .Take(take)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> CodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        // excludeId lets an edit keep its own code: passing group A's id ignores A's row, so A's
        // current code gives false while another group's code gives true.
        return await _dbSet.AnyAsync(g => g.Code == code && (excludeId == null || g.Id != excludeId), cancellationToken);
    }

    public async Task<GroupMembership?> GetMembershipAsync(Guid groupId, string userId, CancellationToken cancellationToken = default)
    {
        return await _context.GroupMemberships
            .FirstOrDefaultAsync(m => m.GroupId == groupId && m.UserId == userId, cancellationToken);
    }

    public async Task<GroupMembership> AddMembershipAsync(Guid groupId, string userId, CancellationToken cancellationToken = default)
    {
        // Nothing checks for an existing pair first; because (GroupId, UserId) is the key, adding
        // a pair twice throws instead of returning the existing row.
        var membership = new GroupMembership { GroupId = groupId, UserId = userId };
        _context.GroupMemberships.Add(membership);
        await _context.SaveChangesAsync(cancellationToken);
        return membership;
    }

    /// <summary>
    /// Removing a membership that does not exist does nothing.
    /// </summary>
    public async Task RemoveMembershipAsync(Guid groupId, string userId, CancellationToken cancellationToken = default)
    {
        var membership = await GetMembershipAsync(groupId, userId, cancellationToken);
        if (membership == null)
            return;
        _context.GroupMemberships.Remove(membership);
        await _context.SaveChangesAsync(cancellationToken);
    }
}
