using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Jobs;

/// <summary>
/// Request to create a new transformation job and send it to runner
/// </summary>
public sealed record CreateJobRequest
{
    /// <summary>
    /// ID of the ModelInstance to use for transformation
    /// </summary>
    [Required]
    public Guid ModelInstanceId { get; init; }

    /// <summary>
    /// Calculated variables for the transformation
    /// </summary>
    [Required]
    public Dictionary<string, object> InputVariables { get; init; } = new();
}
