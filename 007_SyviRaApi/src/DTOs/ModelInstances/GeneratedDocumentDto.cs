using System;
using SyviRa.Core.Entities;

namespace SyviRa.Api.DTOs.ModelInstances;

/// <summary>Generated document artifact descriptor for one instance.</summary>
public class GeneratedDocumentDto
{
    /// <summary>Document identifier.</summary>
    public Guid Id { get; set; }

    /// <summary>Identifier of the owning instance.</summary>
    public Guid ModelInstanceId { get; set; }

    /// <summary>Descriptive name of the generated template.</summary>
    public string TemplateName { get; set; } = string.Empty;

    /// <summary>Identifier of the generation template.</summary>
    public Guid TemplateId { get; set; }

    /// <summary>Relative file path of the generated artifact.</summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>Output format enum value.</summary>
    public DocumentFormat Format { get; set; }

    /// <summary>Creation timestamp.</summary>
    public DateTime CreatedAt { get; set; }
}
