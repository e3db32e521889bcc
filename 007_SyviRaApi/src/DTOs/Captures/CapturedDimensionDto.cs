using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Captures;

/// <summary>
/// Read shape of a captured dimension; it also carries the sketch and feature names where the
/// dimension was found.
/// </summary>
public class CapturedDimensionDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }

    /// <summary>
    /// Nome da cota como está no SolidWorks
    /// </summary>
    public string SwName { get; set; } = string.Empty;

    /// <summary>
    /// Alias para uso em fórmulas dos ModelVariable
    /// </summary>
    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// Unidade da dimensão (mm, m, etc.)
    /// </summary>
    public string Unit { get; set; } = "mm";

    /// <summary>
    /// Nome do esboço onde a cota foi criada
    /// </summary>
    public string? SketchName { get; set; }

    /// <summary>
    /// Nome do recurso onde a cota foi criada
    /// </summary>
    public string? FeatureName { get; set; }

    /// <summary>
    /// Valor padrão capturado do SolidWorks
    /// </summary>
    public double DefaultValue { get; set; }

    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Input for creating a dimension; the length limits here are the only rules a client must meet.
/// </summary>
public class CreateCapturedDimensionDto
{
    [Required]
    public Guid CapturedModelId { get; set; }

    [Required]
    [MaxLength(200)]
    public string SwName { get; set; } = string.Empty;

    [Required]
    [MaxLength(100)]
    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// Unit is required and at most 10 characters, so it holds a short unit code such as "mm", not
    /// a spelled-out name.
    /// </summary>
    [Required]
    [MaxLength(10)]
    public string Unit { get; set; } = "mm";

    [MaxLength(200)]
    public string? SketchName { get; set; }

    [MaxLength(200)]
    public string? FeatureName { get; set; }

    /// <summary>
    /// No range is enforced, so zero and negative values pass validation.
    /// </summary>
    public double DefaultValue { get; set; }
}

/// <summary>
/// Replaces only the captured default value; the other fields stay as captured.
/// </summary>
public class UpdateDimensionDefaultRequest
{
    public double DefaultValue { get; set; }
}
