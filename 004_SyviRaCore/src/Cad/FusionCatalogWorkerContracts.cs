/*
 * Init-only records carry catalog work between a worker and its caller. A claim request names the
 * worker session. The returned work item carries a lease id, and the completion request repeats
 * that session and lease with a result or error text. The work item's Offset and the result's
 * NextOffset both track a position in the catalog.
 */
namespace SyviRa.Core.Cad;

public sealed record FusionCatalogResult
{
    public List<FusionCapturedParameter> Parameters { get; init; } = [];

    public int SkippedParameterCount { get; init; }

    public List<FusionCatalogEntry> Entries { get; init; } = [];

    /// <summary>
    /// Nullable, unlike FusionCatalogWork.Offset, which is a plain int defaulting to zero.
    /// </summary>
    public int? NextOffset { get; init; }

    public FusionDocumentSet? DocumentSet { get; init; }
}

public sealed record FusionCatalogEntry
{
    public string Kind { get; init; } = string.Empty;

    public string Id { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string? RootFolderId { get; init; }

    public int? Version { get; init; }
}

public sealed record ClaimFusionCatalogRequest
{
    public Guid WorkerSessionId { get; init; }

    public string WorkerName { get; init; } = string.Empty;
}

public sealed record FusionCatalogWork
{
    /// <summary>
    /// `default!` leaves these properties null at runtime unless an initializer sets them, despite
    /// their non-nullable types.
    /// </summary>
    public string MasterPath { get; init; } = default!;

    public FusionDocumentReference Design { get; init; } = default!;

    public Guid RequestId { get; init; }

    public Guid LeaseId { get; init; }

    public string Operation { get; init; } = string.Empty;

    public string ExpectedHubId { get; init; } = default!;

    public string? FolderId { get; init; }

    public List<string>? DrawingIds { get; init; }

    public string? Target { get; init; }

    public int Offset { get; init; }
}

public sealed record CompleteFusionCatalogRequest
{
    public Guid WorkerSessionId { get; init; }

    public Guid LeaseId { get; init; }

    public bool Success { get; init; }

    public string HubId { get; init; } = string.Empty;

    public string HubName { get; init; } = string.Empty;

    public FusionCatalogResult? Result { get; init; }

    public string? Error { get; init; }
}
