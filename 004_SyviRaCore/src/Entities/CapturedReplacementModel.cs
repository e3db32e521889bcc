/*
 * Stores, for one Project, a Token with a description and a JSON array of paths, which starts as
 * the empty array "[]".
 */
namespace SyviRa.Core.Entities;

public class CapturedReplacementModel
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public Project Project { get; set; } = null!;
    public string Token { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string PathsJson { get; set; } = "[]";
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
