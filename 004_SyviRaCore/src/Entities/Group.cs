/*
 * Entity types for a workspace (Group), a user's membership in one (GroupMembership) and one
 * workspace's access to a project (GroupProjectAccess). The membership and access types point back
 * to the workspace only through GroupId.
 */
using SyviRa.Core.Enums;

namespace SyviRa.Core.Entities;

/// <summary>
/// A workspace holding projects and lookup tables. The settings JSON columns default to an empty
/// object.
/// </summary>
public class Group
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? IconUrl { get; set; }
    public string? WorkspacePath { get; set; }
    public string SecuritySettingsJson { get; set; } = "{}";
    public string AutopilotSettingsJson { get; set; } = "{}";
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>
/// Has no Id of its own; the row is described only by GroupId and UserId.
/// </summary>
public class GroupMembership
{
    public Guid GroupId { get; set; }
    public string UserId { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Project is nullable, so code reading it must handle a grant loaded without its project.
/// </summary>
public class GroupProjectAccess
{
    public Guid GroupId { get; set; }
    public Guid ProjectId { get; set; }
    public Project? Project { get; set; }
    public ProjectAccessLevel AccessLevel { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
