using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Jobs;

/// <summary>
/// Request from runner when job completes successfully
/// </summary>
public sealed record JobCompletionRequest
{
    /// <summary>
    /// List of generated files
    /// </summary>
    [Required]
    public List<GeneratedFileDto> GeneratedFiles { get; init; } = new();

    /// <summary>
    /// Calculated variable values that were actually used
    /// </summary>
    [Required]
    public Dictionary<string, object> CalculatedVariables { get; init; } = new();
}
