using System;
using System.Collections.Generic;
using SyviRa.Core.Enums;

namespace SyviRa.Api.DTOs.ModelInstances;

/// <summary>Full model instance DTO including payloads and generation metadata.</summary>
public class ModelInstanceDto
{
    /// <summary>Instance identifier.</summary>
    public Guid Id { get; set; }

    /// <summary>Readable instance code.</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>Identifier of the parent project.</summary>
    public Guid ProjectId { get; set; }

    /// <summary>Optional instance name.</summary>
    public string? Name { get; set; }

    /// <summary>Input values submitted by the client.</summary>
    public Dictionary<string, object?> InputValues { get; set; } = new();

    /// <summary>Computed values returned by generation rules.</summary>
    public Dictionary<string, object?> ComputedValues { get; set; } = new();

    /// <summary>Current lifecycle status.</summary>
    public ModelInstanceStatus Status { get; set; }

    /// <summary>Error detail when generation fails.</summary>
    public string? ErrorMessage { get; set; }

    /// <summary>Creation timestamp.</summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>Submission timestamp.</summary>
    public DateTime? SubmittedAt { get; set; }

    /// <summary>Generation start timestamp.</summary>
    public DateTime? GenerationStartedAt { get; set; }

    /// <summary>Completion timestamp.</summary>
    public DateTime? CompletedAt { get; set; }

    /// <summary>User who created the instance.</summary>
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>Physical folder where instance outputs are generated.</summary>
    public string? WorkspacePath { get; set; }

    /// <summary>Model family source path used for this instance.</summary>
    public string? ModelsPath { get; set; }
}

/// <summary>Compact model instance DTO used by list endpoints.</summary>
public class ModelInstanceListItemDto
{
    /// <summary>Instance identifier.</summary>
    public Guid Id { get; set; }

    /// <summary>Readable instance code.</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>Optional instance name.</summary>
    public string? Name { get; set; }

    /// <summary>Current lifecycle status.</summary>
    public ModelInstanceStatus Status { get; set; }

    /// <summary>User who created the instance.</summary>
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>Creation timestamp.</summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>Completion timestamp.</summary>
    public DateTime? CompletedAt { get; set; }
}
