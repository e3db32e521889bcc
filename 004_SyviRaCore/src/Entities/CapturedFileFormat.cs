/*
 * Marks one output format for a CapturedModel; a new entry starts enabled, with the empty JSON
 * object "{}" as its options.
 */
namespace SyviRa.Core.Entities;

public class CapturedFileFormat
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public CapturedModel CapturedModel { get; set; } = null!;
    public string Format { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public string OptionsJson { get; set; } = "{}";
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
