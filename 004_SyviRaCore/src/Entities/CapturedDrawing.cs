/*
 * Describes a drawing tied to a CapturedModel by relative path and display name; PDF export starts
 * switched on and DXF export off.
 */
namespace SyviRa.Core.Entities;

public class CapturedDrawing
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public CapturedModel CapturedModel { get; set; } = null!;
    public string RelativePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public bool ExportPdf { get; set; } = true;
    public bool ExportDxf { get; set; }
    public string? SheetName { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
