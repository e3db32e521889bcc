/*
 * Entity types for a user group, its members and its project grants. Unlike GroupProjectAccess, a
 * grant here has no access level, so having a row is the whole grant.
 */
namespace SyviRa.Core.Entities;

/// <summary>
/// A group of users. AllowedPages lists the page codes (e.g. "studio") its members may open.
/// </summary>
public class UserGroup
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? IconUrl { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so pages can be added without a null check.
    /// </summary>
    public List<string> AllowedPages { get; set; } = new();
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
}

public class UserGroupMember
{
    public Guid UserGroupId { get; set; }
    /// <summary>
    /// Holds the user id as a string, with no navigation property to a user.
    /// </summary>
    public string UserId { get; set; } = string.Empty;
    public DateTime AddedAt { get; set; } = DateTime.UtcNow;
}

public class UserGroupProjectAccess
{
    public Guid UserGroupId { get; set; }
    public Guid ProjectId { get; set; }
    public Project? Project { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
