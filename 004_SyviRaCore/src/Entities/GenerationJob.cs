using SyviRa.Core.Cad;

namespace SyviRa.Core.Entities;

/// <summary>
/// One generation run for a model instance. A worker owns a running job through WorkerId and
/// ExecutionId, and LockedAt is its heartbeat.
/// </summary>
public class GenerationJob
{
    public Guid Id { get; set; }
    public Guid ModelInstanceId { get; set; }
    public ModelInstance ModelInstance { get; set; } = null!;
    public string ProjectCode { get; set; } = string.Empty;
    public string CadEngine { get; set; } = CadEngines.SolidWorks;
    public string? CadConfigurationJson { get; set; }
    public JobStatus Status { get; set; }
    public string InputVariablesJson { get; set; } = "{}";
    public string? CalculatedVariablesJson { get; set; }
    public string? GeneratedFilesJson { get; set; }
    public string? ErrorMessage { get; set; }
    public string? StackTrace { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? StartedAt { get; set; }
    public DateTime? FinishedAt { get; set; }
    public DateTime? LockedAt { get; set; }
    public string? WorkerId { get; set; }
    public Guid? ExecutionId { get; set; }
}
