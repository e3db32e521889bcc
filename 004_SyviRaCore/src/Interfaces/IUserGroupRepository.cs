using SyviRa.Core.Entities;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository interface for UserGroup entity.
/// </summary>
public interface IUserGroupRepository : IRepository<UserGroup>
{
    /// <summary>
    /// Gets a user group by its unique code.
    /// </summary>
    /// <param name="code">The unique code.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The user group if found, null otherwise.</returns>
    Task<UserGroup?> GetByCodeAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a user group by its ID with members.
    /// </summary>
    /// <param name="id">The user group ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The user group with members if found, null otherwise.</returns>
    Task<UserGroup?> GetWithMembersAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all user groups ordered by name.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of user groups.</returns>
    Task<List<UserGroup>> GetAllOrderedAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a user group code already exists.
    /// </summary>
    /// <param name="code">The code to check.</param>
    /// <param name="excludeId">Optional ID to exclude from check.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if code exists, false otherwise.</returns>
    Task<bool> CodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets members of a user group.
    /// </summary>
    /// <param name="userGroupId">The user group ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of user group members.</returns>
    Task<List<UserGroupMember>> GetMembersAsync(Guid userGroupId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a specific member by user ID.
    /// </summary>
    /// <param name="userGroupId">The user group ID.</param>
    /// <param name="userId">The user ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The user group member if found, null otherwise.</returns>
    Task<UserGroupMember?> GetMemberAsync(Guid userGroupId, string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a user to a user group.
    /// </summary>
    /// <param name="userGroupId">The user group ID.</param>
    /// <param name="userId">The user ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The created member.</returns>
    Task<UserGroupMember> AddMemberAsync(Guid userGroupId, string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes a user from a user group.
    /// </summary>
    /// <param name="userGroupId">The user group ID.</param>
    /// <param name="userId">The user ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task RemoveMemberAsync(Guid userGroupId, string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets user groups that a user belongs to.
    /// </summary>
    /// <param name="userId">The user ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of user groups the user belongs to.</returns>
    Task<List<UserGroup>> GetGroupsForUserAsync(string userId, CancellationToken cancellationToken = default);
}
