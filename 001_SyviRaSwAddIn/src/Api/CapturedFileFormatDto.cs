/*
 * Per-format setting for a captured model, with options held as nullable JSON text.
 */
namespace SyviRa.SwAddIn.Api;

public record CapturedFileFormatDto(
    Guid Id,
    Guid CapturedModelId,
    string Format,
    bool Enabled,
    string? OptionsJson,
    DateTime CreatedAt);
