using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.ModelInstances;

/// <summary>Request payload used for preview recalculation and instance updates.</summary>
public class RecalculateRequest
{
    /// <summary>Input payload keyed by normalized schema.</summary>
    [Required(ErrorMessage = "Input values are required")]
    public Dictionary<string, object?> InputValues { get; set; } = new();
}
