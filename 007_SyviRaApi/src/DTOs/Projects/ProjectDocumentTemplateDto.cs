using System;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>
/// Minimal document template projection used by the project masters modal.
/// </summary>
/// <param name="Id">Template identifier.</param>
/// <param name="Name">Template display name.</param>
/// <param name="TypeName">Template type name.</param>
/// <param name="FormatName">Template format name.</param>
/// <param name="IsActive">Whether the template is active in the catalog.</param>
/// <param name="IsSelected">Whether the template is assigned to the current project.</param>
public sealed record ProjectDocumentTemplateDto(
    Guid Id,
    string Name,
    string TypeName,
    string FormatName,
    bool IsActive,
    bool IsSelected);
