using System.Collections.Generic;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>
/// Response payload for the project document template selection workflow.
/// </summary>
/// <param name="IsRestricted">True when the current project only exposes DOCUMENT templates and writes must be blocked.</param>
/// <param name="Templates">Available document templates enriched with their current selection state.</param>
public sealed record ProjectDocumentTemplatesResponse(
    bool IsRestricted,
    List<ProjectDocumentTemplateDto> Templates);
