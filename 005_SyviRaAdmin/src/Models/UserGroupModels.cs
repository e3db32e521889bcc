namespace SyviRa.Admin.Models;

public sealed class UserGroupDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IconUrl { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public int MemberCount { get; set; }
    public List<string>? AllowedPages { get; set; }
}

public sealed class UserGroupListItemDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IconUrl { get; set; }
    public int MemberCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public sealed class CreateUserGroupRequest
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IconUrl { get; set; }
    /// <summary>
    /// Null gives the new group the default pages.
    /// </summary>
    public List<string>? AllowedPages { get; set; }
}

public sealed class UpdateUserGroupRequest
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IconUrl { get; set; }
    /// <summary>
    /// Null leaves the group's pages as they are.
    /// </summary>
    public List<string>? AllowedPages { get; set; }
}

public sealed class UserGroupMemberDto
{
    public string UserId { get; set; } = string.Empty;
    public string? UserName { get; set; }
    public string? Email { get; set; }
    public string? FullName { get; set; }
    public DateTime AddedAt { get; set; }
}

public sealed class UserGroupProjectDto
{
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public string? GroupName { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Replaces the group's whole member list.
/// </summary>
public sealed class SetUserGroupMembersRequest
{
    public List<string> UserIds { get; set; } = new();
}

/// <summary>
/// Replaces the group's whole project list.
/// </summary>
public sealed class SetUserGroupProjectsRequest
{
    public List<Guid> ProjectIds { get; set; } = new();
}
