using System;
using System.Collections.Generic;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>
/// Request payload used to replace the document template selection of a project.
/// </summary>
public sealed class SetProjectDocumentTemplatesRequest
{
    /// <summary>Identifiers of the DOCUMENT templates that must remain selected for the project.</summary>
    public List<Guid> TemplateIds { get; set; } = new();
}
