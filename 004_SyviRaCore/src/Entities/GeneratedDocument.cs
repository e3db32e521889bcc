/*
 * Records one file produced from a DocumentTemplate for a ModelInstance, with where it was
 * written, its format and its size in bytes. Id is marked as the key, and both navigations are
 * virtual.
 */
using SyviRa.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Core.Entities;

public class GeneratedDocument
{
    [Key]
    public Guid Id { get; set; }
    public Guid ModelInstanceId { get; set; }
    public virtual ModelInstance ModelInstance { get; set; } = null!;
    public Guid TemplateId { get; set; }
    public virtual DocumentTemplate Template { get; set; } = null!;
    public string FilePath { get; set; } = string.Empty;
    public DocumentFormat Format { get; set; }
    public long FileSizeBytes { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}
