/*
 * Immutable record of a drawing sheet linked to a captured model, with PDF and DXF export flags.
 */
namespace SyviRa.SwAddIn.Api;

public record CapturedDrawingDto(
    Guid Id,
    Guid CapturedModelId,
    string RelativePath,
    string DisplayName,
    string SheetName,
    bool ExportPdf,
    bool ExportDxf,
    DateTime CreatedAt);
