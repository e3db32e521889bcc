/*
 * Carries the detail of one generation job to API clients: its links to the model instance and
 * project, the CAD engine and configuration, status and timing, input and calculated variables,
 * and the list of generated files.
 */
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;

namespace SyviRa.Api.DTOs.Jobs;

/// <summary>
/// Détail d'un job de génération, sans les fichiers binaires (le contenu et le PDF d'un
/// fichier se récupèrent à part).
/// </summary>
public sealed record GenerationJobDto
{
    public Guid Id { get; init; }

    public Guid ModelInstanceId { get; init; }

    public Guid ProjectId { get; init; }

    public string ProjectCode { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to "SolidWorks" whenever the initializer does not set another engine.
    /// </summary>
    public string CadEngine { get; init; } = "SolidWorks";

    public CadJobConfiguration CadConfiguration { get; init; } = new();

    public string InstanceCode { get; init; } = string.Empty;

    public string? InstanceName { get; init; }

    public string RequestedBy { get; init; } = string.Empty;

    /// <summary>
    /// Kept as a nullable int, unlike the typed JobStatus below.
    /// </summary>
    public int? InstanceStatus { get; init; }

    public JobStatus Status { get; init; }

    public DateTime CreatedAt { get; init; }

    /// <summary>
    /// Null until the job has started.
    /// </summary>
    public DateTime? StartedAt { get; init; }

    public DateTime? CompletedAt { get; init; }

    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Values are typed object? so each variable may hold any kind of value, including null.
    /// </summary>
    public Dictionary<string, object?> InputVariables { get; init; } = new();

    public Dictionary<string, object?> CalculatedVariables { get; init; } = new();

    public List<GeneratedFileDto> GeneratedFiles { get; init; } = new();
}
