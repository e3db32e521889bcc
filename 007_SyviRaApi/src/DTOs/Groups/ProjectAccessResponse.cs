using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Groups;

/// <summary>
/// Request to update a specific project access entry
/// </summary>
public class ProjectAccessEntry
{
    /// <summary>
    /// Project ID
    /// </summary>
    public Guid ProjectId { get; set; }

    /// <summary>
    /// Access level value
    /// </summary>
    public int AccessLevel { get; set; } = 1;
}

/// <summary>
/// Request to set or clear overrides for project permissions on group
/// </summary>
public class SetGroupProjectAccessRequest
{
    /// <summary>
    /// List of project access entries
    /// </summary>
    public List<ProjectAccessEntry> Items { get; set; } = new();
}
