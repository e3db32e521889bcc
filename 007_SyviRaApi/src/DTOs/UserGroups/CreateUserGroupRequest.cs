/*
 * Request bodies for creating a user group, adding a member by user id, and setting the projects
 * linked to a group.
 */
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.UserGroups;

public class CreateUserGroupRequest
{
    /// <summary>
    /// The pattern and the 2–80 length apply together: "ab-1" passes, while "-ab", "Ab" and "a"
    /// fail.
    /// </summary>
    [Required][StringLength(80, MinimumLength = 2)]
    [RegularExpression("^[a-z0-9][a-z0-9-]*$", ErrorMessage = "Code must be lowercase letters, digits or '-'.")]
    public string Code { get; set; } = string.Empty;

    [Required]
    [StringLength(200, MinimumLength = 1)]
    public string Name { get; set; } = string.Empty;

    [StringLength(1000)]
    public string? Description { get; set; }

    [StringLength(500)]
    public string? IconUrl { get; set; }

    /// <summary>
    /// The page codes (e.g. "studio", "user-groups") a member of this group
    /// may open/manage.
    /// </summary>
    public List<string>? AllowedPages { get; set; }
}

public class AddUserGroupMemberRequest
{
    [Required]
    public string UserId { get; set; } = string.Empty;
}

public class SetUserGroupProjectsRequest
{
    /// <summary>
    /// Not Required, so an omitted list binds as empty.
    /// </summary>
    public List<Guid> ProjectIds { get; set; } = new();
}
