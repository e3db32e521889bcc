using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Jobs;

/// <summary>
/// Request from runner when job fails
/// </summary>
public sealed record JobFailureRequest
{
    /// <summary>
    /// Error message describing what went wrong
    /// </summary>
    [Required]
    public string ErrorMessage { get; init; } = string.Empty;

    /// <summary>
    /// Detailed error information (stack trace, logs)
    /// </summary>
    public string? StackTrace { get; init; }
}
