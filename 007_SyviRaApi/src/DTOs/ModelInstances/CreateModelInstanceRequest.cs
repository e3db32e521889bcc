using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.ModelInstances;

/// <summary>Request payload to create and submit a new instance.</summary>
public class CreateModelInstanceRequest
{
    /// <summary>Identifier of the project used by the new instance.</summary>
    [Required(ErrorMessage = "Project ID is required")]
    public Guid ProjectId { get; set; }

    /// <summary>Optional instance name used by clients.</summary>
    [StringLength(100, ErrorMessage = "Name cannot exceed 100 characters")]
    public string? Name { get; set; }

    /// <summary>Input payload keyed by normalized model schema.</summary>
    [Required(ErrorMessage = "Input values are required")]
    public Dictionary<string, object?> InputValues { get; set; } = new();
}
