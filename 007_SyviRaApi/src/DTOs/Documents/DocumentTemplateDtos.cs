using SyviRa.Core.Entities;

namespace SyviRa.Api.DTOs.Documents;

/// <summary>A document template as the clients read it; TemplateContent only for the roles that edit templates.</summary>
public class DocumentTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DocumentType Type { get; set; }
    public DocumentFormat Format { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; }
    public int DisplayOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? TemplateContent { get; set; }
}

/// <summary>Request to create a document template.</summary>
public class CreateDocumentTemplateRequest
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DocumentType Type { get; set; }
    public DocumentFormat Format { get; set; }
    public string TemplateContent { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string ExpectedVariablesJson { get; set; } = "{}";
    public int DisplayOrder { get; set; }
}

/// <summary>Request to generate a document: a template by id, or the first template of a type.</summary>
public class GenerateDocumentRequest
{
    public Guid? TemplateId { get; set; }
    public DocumentType? DocumentType { get; set; }
    public Dictionary<string, object?> InputVariables { get; set; } = new();
    public Dictionary<string, object?> ComputedVariables { get; set; } = new();
    public Dictionary<string, object?> Metadata { get; set; } = new();
}
