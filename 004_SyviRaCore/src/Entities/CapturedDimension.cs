/*
 * Records one dimension of a CapturedModel under its SwName and an Alias, with optional sketch and
 * feature names and a numeric DefaultValue whose Unit defaults to "mm".
 */
namespace SyviRa.Core.Entities;

public class CapturedDimension
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public CapturedModel CapturedModel { get; set; } = null!;
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string Unit { get; set; } = "mm";
    public string? SketchName { get; set; }
    public string? FeatureName { get; set; }
    public double DefaultValue { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
