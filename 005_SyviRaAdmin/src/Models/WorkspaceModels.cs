namespace SyviRa.Admin.Models;

/// <summary>
/// A workspace, served by the API's /api/groups routes.
/// </summary>
public sealed class WorkspaceDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? WorkspacePath { get; set; }
    public string? IconUrl { get; set; }
    public string? SecuritySettingsJson { get; set; }
    public string? AutopilotSettingsJson { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public sealed class WorkspaceListItemDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IconUrl { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public sealed class CreateWorkspaceRequest
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? WorkspacePath { get; set; }
    public string? IconUrl { get; set; }
}

public sealed class UpdateWorkspaceRequest
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? WorkspacePath { get; set; }
    public string? IconUrl { get; set; }
    /// <summary>
    /// Blank settings keep what the server has.
    /// </summary>
    public string? SecuritySettingsJson { get; set; }
    public string? AutopilotSettingsJson { get; set; }
}

public sealed class WorkspaceProjectAccessDto
{
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public int AccessLevel { get; set; }
}

/// <summary>
/// Replaces the workspace's whole project-access list.
/// </summary>
public sealed class SetWorkspaceProjectAccessRequest
{
    public List<WorkspaceProjectAccessEntry> Items { get; set; } = new();
}

public sealed class WorkspaceProjectAccessEntry
{
    public Guid ProjectId { get; set; }
    public int AccessLevel { get; set; } = 1;
}
