/*
 * Represents a model file captured into a Project, addressed by its relative path, with a
 * DocumentType that defaults to "Part" and an optional configuration. It is the parent of the
 * captured dimensions, features, custom properties, drawings and file formats. Each of those child
 * entities points back to it through CapturedModelId and a CapturedModel navigation.
 */
namespace SyviRa.Core.Entities;

public class CapturedModel
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public Project Project { get; set; } = null!;
    public string RelativePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string DocumentType { get; set; } = "Part";
    public string? Configuration { get; set; }
    public bool IsMaster { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;

    public ICollection<CapturedDimension> Dimensions { get; set; } = new List<CapturedDimension>();
    public ICollection<CapturedFeature> Features { get; set; } = new List<CapturedFeature>();
    public ICollection<CapturedCustomProperty> CustomProperties { get; set; } = new List<CapturedCustomProperty>();
    public ICollection<CapturedDrawing> Drawings { get; set; } = new List<CapturedDrawing>();
    public ICollection<CapturedFileFormat> FileFormats { get; set; } = new List<CapturedFileFormat>();
}
