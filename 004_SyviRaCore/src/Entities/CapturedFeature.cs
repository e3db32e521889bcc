/*
 * Records one feature of a CapturedModel under its SwName and Alias, with a feature type, whether
 * it starts suppressed, and optional operation options stored as JSON text.
 */
namespace SyviRa.Core.Entities;

public class CapturedFeature
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public CapturedModel CapturedModel { get; set; } = null!;
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string FeatureType { get; set; } = string.Empty;
    public bool DefaultSuppressed { get; set; }
    public string? OperationOptionsJson { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
