/*
 * Project-scoped token with a description and path list; record equality compares Paths by
 * reference.
 */
namespace SyviRa.SwAddIn.Api;

public record CapturedReplacementModelDto(
    Guid Id,
    Guid ProjectId,
    string Token,
    string Description,
    List<string> Paths,
    DateTime CreatedAt);
