using System.ComponentModel.DataAnnotations;


namespace SyviRa.Api.DTOs.Captures;

/// <summary>
/// Read shape of a captured custom property; the name, type and configuration come from capture,
/// and the alias is what formulas reference.
/// </summary>
public class CapturedCustomPropertyDto
{
    /// <summary>
    /// Both identifiers are filled by the server and carry no validation attributes.
    /// </summary>
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }

    /// <summary>
    /// Nome da propriedade como está no SolidWorks
    /// </summary>
    public string SwName { get; set; } = string.Empty;

    /// <summary>
    /// Alias para uso em fórmulas dos ModelVariable
    /// </summary>
    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// Tipo da propriedade (Text, Number, Yes/No, Date, Custom)
    /// </summary>
    public string PropertyType { get; set; } = "Text";

    /// <summary>
    /// Tipo de documento ao qual pertence (Part, Assembly, Drawing)
    /// </summary>
    public string DocumentType { get; set; } = "Part";

    /// <summary>
    /// Configuração SolidWorks a qual pertence
    /// </summary>
    public string? Configuration { get; set; }

    /// <summary>
    /// Valor padrão capturado do SolidWorks
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Indica se é a versão master da parametrização
    /// </summary>
    public bool IsMaster { get; set; }

    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Only the default value is editable here; null is accepted and at most 1000 characters pass
/// validation.
/// </summary>
public class UpdateCustomPropertyDefaultRequest
{
    [MaxLength(1000)]
    public string? DefaultValue { get; set; }
}
