/*
 * Creation input for a captured drawing, lacking the Id and CreatedAt of CapturedDrawingDto.
 */
namespace SyviRa.SwAddIn.Api;

public record CreateCapturedDrawingDto(
    Guid CapturedModelId,
    string RelativePath,
    string DisplayName,
    string SheetName,
    bool ExportPdf,
    bool ExportDxf);
