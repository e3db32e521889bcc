/*
 * Describes a captured model's export file formats: a read shape, a create request that starts
 * enabled with empty JSON options, and an update request whose two fields may both be null.
 */
using System.ComponentModel.DataAnnotations;


namespace SyviRa.Api.DTOs.Captures;

public class CapturedFileFormatDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public string Format { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public string OptionsJson { get; set; } = "{}";
    public string DocumentType { get; set; } = "Part";
    public bool IsMaster { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class CreateCapturedFileFormatDto
{
    [Required]
    public Guid CapturedModelId { get; set; }
    
    [Required]
    [MaxLength(50)]
    public string Format { get; set; } = string.Empty;
    
    public bool Enabled { get; set; } = true;
    
    public string OptionsJson { get; set; } = "{}";
}

public class UpdateCapturedFileFormatRequest
{
    public bool? Enabled { get; set; }
    
    /// <summary>
    /// Capped at 4000 characters by validation, while the create request puts no length limit on
    /// its options.
    /// </summary>
    [MaxLength(4000)]
    public string? OptionsJson { get; set; }
}
