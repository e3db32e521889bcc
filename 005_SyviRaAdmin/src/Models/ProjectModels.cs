namespace SyviRa.Admin.Models;

/// <summary>
/// One page of the project list.
/// </summary>
public sealed class PagedProjectsResult
{
    public List<ProjectListItemDto> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// Only name and description are sent: the API keeps every field the body leaves out.
/// </summary>
public sealed class UpdateProjectRequest
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}

public sealed class ProjectDocumentTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string TypeName { get; set; } = string.Empty;
    public string FormatName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool IsSelected { get; set; }
}

/// <summary>
/// Project status values the client compares with <see cref="ProjectDto.Status"/>.
/// </summary>
public static class ProjectStatusAdmin
{
    /// <summary>
    /// Published on the web server (the API's ProjectStatus.Published).
    /// </summary>
    public const int Published = (int)SyviRa.Core.Enums.ProjectStatus.Published;
}

public sealed class CreateCapturedModelDto
{
    public string RelativePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Configuration { get; set; }
    public string DocumentType { get; set; } = "Part";
    public bool IsMaster { get; set; }
}
