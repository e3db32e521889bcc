using System.Text.Json.Serialization;

namespace SyviRa.Admin.Models;

public sealed class PagedJobsResult
{
    public List<GenerationJobDto> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// One generation job. Status is the API's JobStatus as its number (0 Pending, 1 Running,
/// 2 Completed, 3 Failed, 4 Cancelled); InstanceStatus is the model instance's status (4 Failed).
/// </summary>
public sealed class GenerationJobDto
{
    /// <summary>
    /// The model instance status the API gives a failed instance.
    /// </summary>
    private const int FailedInstance = (int)SyviRa.Core.Enums.ModelInstanceStatus.Failed;

    public Guid Id { get; set; }
    public Guid ModelInstanceId { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string CadEngine { get; set; } = "SolidWorks";
    public SyviRa.Core.Cad.CadJobConfiguration CadConfiguration { get; set; } = new();
    public string InstanceCode { get; set; } = string.Empty;
    public string? InstanceName { get; set; }
    public string RequestedBy { get; set; } = string.Empty;
    public int? InstanceStatus { get; set; }
    public int Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? ErrorMessage { get; set; }
    public Dictionary<string, object?> InputVariables { get; set; } = new();
    public Dictionary<string, object?> CalculatedVariables { get; set; } = new();
    public List<GeneratedFileDto> GeneratedFiles { get; set; } = new();

    /// <summary>
    /// Its model instance has failed and waits for a retry or a deletion.
    /// </summary>
    [JsonIgnore]
    public bool NeedsAttention => InstanceStatus == FailedInstance;

    /// <summary>
    /// The instance code, followed by its name when it has one.
    /// </summary>
    [JsonIgnore]
    public string InstanceLabel => string.IsNullOrWhiteSpace(InstanceName) ? InstanceCode : $"{InstanceCode} ({InstanceName})";
}

public sealed class GeneratedFileDto
{
    public string FileName { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public string FileType { get; set; } = string.Empty;
    public long FileSizeBytes { get; set; }
}

/// <summary>
/// Job counts by state.
/// </summary>
public sealed class JobSummary
{
    public int Pending { get; set; }
    public int Running { get; set; }
    public int NeedsAttention { get; set; }
    public int Completed { get; set; }
    public int Total { get; set; }
}

public sealed class PagedModelInstancesResult
{
    public List<ModelInstanceListItemDto> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// Status is the API's ModelInstanceStatus as its number (0 Draft, 1 Submitted, 2 Generating,
/// 3 Completed, 4 Failed).
/// </summary>
public sealed class ModelInstanceListItemDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string? Name { get; set; }
    public int Status { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
}
