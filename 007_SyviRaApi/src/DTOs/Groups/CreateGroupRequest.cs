using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Groups;

/// <summary>
/// Request to create a workspace (group); the Admin client sends Code, Name, Description,
/// WorkspacePath and IconUrl.
/// </summary>
public class CreateGroupRequest
{
    [Required]
    public string Code { get; set; } = string.Empty;

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    [StringLength(1000)]
    public string? Description { get; set; }

    [StringLength(500)]
    public string? WorkspacePath { get; set; }

    [StringLength(500)]
    public string? IconUrl { get; set; }
}
