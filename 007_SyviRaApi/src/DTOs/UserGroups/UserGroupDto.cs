using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.UserGroups;

/// <summary>A user group with its page allowlist.</summary>
public class UserGroupDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? IconUrl { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public int MemberCount { get; set; }
    public List<string> AllowedPages { get; set; } = new();
}

/// <summary>A user group as listed.</summary>
public class UserGroupListItemDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? IconUrl { get; set; }
    public int MemberCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>A member of a user group.</summary>
public class UserGroupMemberDto
{
    public string UserId { get; set; } = string.Empty;
    public string? UserName { get; set; }
    public string? Email { get; set; }
    public string? FullName { get; set; }
    public DateTime AddedAt { get; set; }
}

/// <summary>A project linked to a user group.</summary>
public class UserGroupProjectDto
{
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public string? GroupName { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>The full member list of a user group.</summary>
public class SetUserGroupMembersRequest
{
    public List<string> UserIds { get; set; } = new();
}

/// <summary>
/// Name, description and icon of a user group; a null AllowedPages leaves the allowlist unchanged.
/// </summary>
public class UpdateUserGroupRequest
{
    [Required]
    [StringLength(200, MinimumLength = 1)]
    public string Name { get; set; } = string.Empty;

    [StringLength(1000)]
    public string? Description { get; set; }

    [StringLength(500)]
    public string? IconUrl { get; set; }

    public List<string>? AllowedPages { get; set; }
}
