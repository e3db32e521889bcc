/*
 * Holds one template's data in an immutable record whose equality compares every listed field.
 */
using Refit;

namespace SyviRa.Admin.Services;

public sealed record RemoteTemplate(
    Guid Id,
    string Name,
    string? Description,
    int Type,
    int Format,
    string Category,
    bool IsActive,
    int DisplayOrder,
    string TemplateContent,
    string Json);
