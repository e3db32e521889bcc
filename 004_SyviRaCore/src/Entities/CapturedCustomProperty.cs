/*
 * Records one custom property of a CapturedModel, linked by CapturedModelId and its navigation;
 * PropertyType defaults to "Text", while Configuration and DefaultValue may stay null.
 */
namespace SyviRa.Core.Entities;

public class CapturedCustomProperty
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public CapturedModel CapturedModel { get; set; } = null!;
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string PropertyType { get; set; } = "Text";
    public string? Configuration { get; set; }
    public string? DefaultValue { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
