using SyviRa.Core.Operations;


namespace SyviRa.Api.DTOs.Captures;

/// <summary>
/// Read shape of a captured feature; the suppression default and operation options are the parts
/// meant to be edited.
/// </summary>
public class CapturedFeatureDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }

    /// <summary>
    /// Nome da feature como está no SolidWorks
    /// </summary>
    public string SwName { get; set; } = string.Empty;

    /// <summary>
    /// Alias para uso em fórmulas dos ModelVariable
    /// </summary>
    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// Tipo da feature (Extrusion, Revolve, Sweep, etc.)
    /// </summary>
    public string FeatureType { get; set; } = string.Empty;

    /// <summary>
    /// Tipo de documento ao qual pertence (Part, Assembly, Drawing)
    /// </summary>
    public string DocumentType { get; set; } = "Part";

    /// <summary>
    /// Estado padrão de supressão capturado (true = suprimida, false = ativa)
    /// </summary>
    public bool DefaultSuppressed { get; set; }

    /// <summary>
    /// Optional settings of the shared operation type; null means none are set.
    /// </summary>
    public OperationOptions? OperationOptions { get; set; }

    /// <summary>
    /// Indica se é a versão master da parametrização
    /// </summary>
    public bool IsMaster { get; set; }

    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Both fields are sent together; a null OperationOptions is carried through as it stands, with no
/// validation applied.
/// </summary>
public class UpdateFeatureDefaultRequest
{
    public bool DefaultSuppressed { get; set; }
    public OperationOptions? OperationOptions { get; set; }
}
