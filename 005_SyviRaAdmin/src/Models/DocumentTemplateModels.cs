namespace SyviRa.Admin.Models;

/// <summary>
/// A document template. Type is a <see cref="DocumentTypes"/> value; Format is 1 for PDF and 2 for
/// Word. TemplateContent comes back only to the roles that may edit templates.
/// </summary>
public sealed class DocumentTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Type { get; set; }
    public int Format { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; }
    public int DisplayOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? TemplateContent { get; set; }
}

public sealed class CreateDocumentTemplateRequest
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int Type { get; set; }
    public int Format { get; set; }
    public string TemplateContent { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string ExpectedVariablesJson { get; set; } = "{}";
    public int DisplayOrder { get; set; }
}
