using System.ComponentModel.DataAnnotations;


namespace SyviRa.Api.DTOs.Captures;

/// <summary>
/// Read shape of a captured drawing; the export flags choose which output formats are produced.
/// </summary>
public class CapturedDrawingDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }

    /// <summary>
    /// Caminho relativo do drawing dentro do workspace (ou relativo ao modelo)
    /// </summary>
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    /// Nome da sheet capturada
    /// </summary>
    public string? SheetName { get; set; }

    /// <summary>
    /// Nome amigável para exibição na UI
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Se deve exportar como PDF
    /// </summary>
    public bool ExportPdf { get; set; }

    /// <summary>
    /// Se deve exportar como DXF
    /// </summary>
    public bool ExportDxf { get; set; }

    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Input for registering a drawing; without explicit flags a new drawing exports to PDF only.
/// </summary>
public class CreateCapturedDrawingDto
{
    [Required]
    public Guid CapturedModelId { get; set; }

    [Required]
    [MaxLength(500)]
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    /// Sheet name is optional; null leaves the sheet unspecified.
    /// </summary>
    [MaxLength(200)]
    public string? SheetName { get; set; }

    [Required]
    [MaxLength(200)]
    public string DisplayName { get; set; } = string.Empty;

    public bool ExportPdf { get; set; } = true;
    
    public bool ExportDxf { get; set; } = false;
}
