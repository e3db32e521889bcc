/*
 * Extends the generic repository for groups with lookups by code, by user and by recent use. It
 * also fetches a group with its memberships, checks whether a code is taken, and gets, adds and
 * removes a single user's membership.
 */
using SyviRa.Core.Entities;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository for group management.
/// </summary>
public interface IGroupRepository : IRepository<Group>
{
    Task<Group?> GetByCodeAsync(string code, CancellationToken cancellationToken = default);
    Task<Group?> GetWithMembershipsAsync(Guid id, CancellationToken cancellationToken = default);
    Task<List<Group>> GetForUserAsync(string userId, CancellationToken cancellationToken = default);
    Task<List<Group>> GetRecentAsync(string userId, int take = 10, CancellationToken cancellationToken = default);
    /// <summary>
    /// excludeId lets a caller check a code while leaving out one group's own record.
    /// </summary>
    Task<bool> CodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default);
    Task<GroupMembership?> GetMembershipAsync(Guid groupId, string userId, CancellationToken cancellationToken = default);
    Task<GroupMembership> AddMembershipAsync(Guid groupId, string userId, CancellationToken cancellationToken = default);
    Task RemoveMembershipAsync(Guid groupId, string userId, CancellationToken cancellationToken = default);
}
