/*
 * Reads and edits user groups and their members. Membership is a separate UserGroupMembers set
 * keyed by group id and user id, not a navigation on UserGroup. Group queries go through _dbSet
 * and member queries through _context. AddMemberAsync and RemoveMemberAsync save at once, and
 * RemoveMemberAsync finds its row through GetMemberAsync first.
 */
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Repositories;

public class UserGroupRepository : GenericRepository<UserGroup>, IUserGroupRepository
{
    public UserGroupRepository(AppDbContext context) : base(context)
    {
    }

    public async Task<UserGroup?> GetByCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        return await _dbSet.FirstOrDefaultAsync(g => g.Code == code, cancellationToken);
    }

    /// <summary>
    /// UserGroup has no member navigation: this loads the group's UserGroupMembers rows into the
    /// context alongside it, and callers read them through UserGroupMembers.Local.
    /// </summary>
    public async Task<UserGroup?> GetWithMembersAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var group = await _dbSet.FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
        // Members are loaded only when the group exists, so an unknown id costs one query and
        // returns null.
        if (group != null)
            await _context.UserGroupMembers.Where(m => m.UserGroupId == id).LoadAsync(cancellationToken);
        return group;
    }

    public async Task<List<UserGroup>> GetAllOrderedAsync(CancellationToken cancellationToken = default)
    {
        // Sorted by Name; GetGroupsForUserAsync uses the same order for a user's groups.
        return await _dbSet.OrderBy(g => g.Name).ToListAsync(cancellationToken);
    }

    public async Task<bool> CodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default)
    {
        // With excludeId set, the group with that id is left out, so a group that keeps its own
        // code is not a clash; a null excludeId checks every group.
        return await _dbSet.AnyAsync(g => g.Code == code && (excludeId == null || g.Id != excludeId), cancellationToken);
    }

    /// <summary>
    /// Members in the order they were added.
    /// </summary>
    public async Task<List<UserGroupMember>> GetMembersAsync(Guid userGroupId, CancellationToken cancellationToken = default)
    {
        return await _context.UserGroupMembers
            .Where(m => m.UserGroupId == userGroupId)
            .OrderBy(m => m.AddedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<UserGroupMember?> GetMemberAsync(Guid userGroupId, string userId, CancellationToken cancellationToken = default)
    {
        // Matches on both group id and user id; null when the user is not in that group.
        return await _context.UserGroupMembers
            .FirstOrDefaultAsync(m => m.UserGroupId == userGroupId && m.UserId == userId, cancellationToken);
    }

    public async Task<UserGroupMember> AddMemberAsync(Guid userGroupId, string userId, CancellationToken cancellationToken = default)
    {
        var member = new UserGroupMember { UserGroupId = userGroupId, UserId = userId };
        _context.UserGroupMembers.Add(member);
        // The save happens at once, so the membership is stored before the method returns, and any
        // other change pending on the same context is saved with it.
        await _context.SaveChangesAsync(cancellationToken);
        return member;
    }

    /// <summary>
    /// Removing a user who is not a member does nothing.
    /// </summary>
    public async Task RemoveMemberAsync(Guid userGroupId, string userId, CancellationToken cancellationToken = default)
    {
        // Reuses the single-member lookup, so a missing membership returns before anything is
        // removed or saved.
        var member = await GetMemberAsync(userGroupId, userId, cancellationToken);
        if (member == null)
            return;
        _context.UserGroupMembers.Remove(member);
        await _context.SaveChangesAsync(cancellationToken);
    }

    public async Task<List<UserGroup>> GetGroupsForUserAsync(string userId, CancellationToken cancellationToken = default)
    {
        // The Any over UserGroupMembers is a correlated subquery, so the database filters the
        // groups without loading any member rows.
        return await _dbSet
            .Where(g => _context.UserGroupMembers.Any(m => m.UserGroupId == g.Id && m.UserId == userId))
            .OrderBy(g => g.Name)
            .ToListAsync(cancellationToken);
    }
}
