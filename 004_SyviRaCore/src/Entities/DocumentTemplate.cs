/*
 * Describes a document template by type and format, with its content held as text, an optional
 * DOCX file path and the expected variables as JSON, "{}" by default. A new template starts active
 * and is stamped with the current UTC time.
 */
using SyviRa.Core.Enums;

namespace SyviRa.Core.Entities;

public class DocumentTemplate
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DocumentType Type { get; set; }
    public DocumentFormat Format { get; set; }
    public string? DocxFilePath { get; set; }
    public string TemplateContent { get; set; } = string.Empty;
    public string ExpectedVariablesJson { get; set; } = "{}";
    public string? Category { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
