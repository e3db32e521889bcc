/*
 * Attaches an optional Expression to one CapturedDimension within a Project and keeps when it was
 * last tested and the text result of that test; both stay null until set.
 */
namespace SyviRa.Core.Entities;

public class DimensionRule
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public Project Project { get; set; } = null!;
    public Guid CapturedDimensionId { get; set; }
    public CapturedDimension CapturedDimension { get; set; } = null!;
    public string? Expression { get; set; }
    public DateTime? LastTestedAt { get; set; }
    public string? LastTestResult { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string UpdatedBy { get; set; } = string.Empty;
}
