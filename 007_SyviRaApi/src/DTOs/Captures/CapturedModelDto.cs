/*
 * Read shape of a captured model in a project, giving its path, display name, configuration,
 * document type and master flag, plus a dimension count.
 */
namespace SyviRa.Api.DTOs.Captures;

public class CapturedModelDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }

    public string RelativePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Configuration { get; set; }
    public string DocumentType { get; set; } = "Part";
    public bool IsMaster { get; set; }

    public DateTime CreatedAt { get; set; }

    public int DimensionsCount { get; set; }
}
