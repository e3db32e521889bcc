namespace SyviRa.Api.DTOs.Jobs;

/// <summary>
/// Compteurs de jobs de génération par statut, pour la supervision globale.
/// </summary>
public sealed record JobSummaryDto
{
    public int Pending { get; init; }

    public int Running { get; init; }

    /// <summary>Jobs en échec ("Probleme") ou dont la SLA de retard est dépassée.</summary>
    public int NeedsAttention { get; init; }

    public int Completed { get; init; }

    /// <summary>
    /// Total is set on its own and is not computed here from the other counters.
    /// </summary>
    public int Total { get; init; }
}
