/*
 * Creation input for a replacement model, without the Id, ProjectId and CreatedAt of
 * CapturedReplacementModelDto.
 */
namespace SyviRa.SwAddIn.Api;

public record CreateCapturedReplacementModelDto(
    string Token,
    string Description,
    List<string> Paths);
