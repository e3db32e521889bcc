using SyviRa.Core.Enums;

namespace SyviRa.Core.Entities;

/// <summary>
/// One configured model of a project: the user's inputs, the values the rules computed and, once
/// a job has run, the generated files.
/// </summary>
public class ModelInstance
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public Project Project { get; set; } = null!;
    public string Code { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? LotNumber { get; set; }
    public ModelInstanceStatus Status { get; set; }
    public string InputValuesJson { get; set; } = "{}";
    public string ComputedValuesJson { get; set; } = "{}";
    public string? CalculatedVariablesJson { get; set; }
    public string? GeneratedFilesJson { get; set; }
    public string? ErrorMessage { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? SubmittedAt { get; set; }
    public DateTime? GenerationStartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
}
