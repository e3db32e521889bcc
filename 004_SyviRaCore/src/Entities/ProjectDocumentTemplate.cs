namespace SyviRa.Core.Entities;

/// <summary>
/// Selects a template for a project. A project with no selection uses the default templates.
/// </summary>
public class ProjectDocumentTemplate
{
    public Guid ProjectId { get; set; }
    public Guid DocumentTemplateId { get; set; }
    public DocumentTemplate DocumentTemplate { get; set; } = null!;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
