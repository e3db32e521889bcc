/*
 * Request and status records for Fusion catalog operations, serialized with snake_case JSON keys.
 * A request names an operation plus an optional session, folder, drawing ids, target and paging
 * offset; a status reports a state, an optional source worker and hub, a result and an error.
 * Captured parameters hold a name, a unit, a numeric value and its expression text.
 */
using System.Text.Json.Serialization;

namespace SyviRa.Core.Cad;

public sealed record CreateFusionCatalogRequest
{
    [JsonPropertyName("operation")]
    public string Operation { get; init; } = string.Empty;

    /// <summary>
    /// A nullable Guid, so it stays null when no session is given.
    /// </summary>
    [JsonPropertyName("catalog_session_id")]
    public Guid? CatalogSessionId { get; init; }

    [JsonPropertyName("folder_id")]
    public string? FolderId { get; init; }

    [JsonPropertyName("drawing_ids")]
    public List<string>? DrawingIds { get; init; }

    [JsonPropertyName("target")]
    public string? Target { get; init; }

    /// <summary>
    /// A plain int, so it reads as 0 when omitted.
    /// </summary>
    [JsonPropertyName("offset")]
    public int Offset { get; init; }
}

public sealed record FusionCatalogStatus
{
    [JsonPropertyName("request_id")]
    public Guid RequestId { get; init; }

    /// <summary>
    /// A status deserialized without a state key starts as "Pending".
    /// </summary>
    [JsonPropertyName("state")]
    public string State { get; init; } = "Pending";

    [JsonPropertyName("catalog_session_id")]
    public Guid? CatalogSessionId { get; init; }

    [JsonPropertyName("source")]
    public FusionCatalogSource? Source { get; init; }

    [JsonPropertyName("result")]
    public FusionCatalogResult? Result { get; init; }

    [JsonPropertyName("error")]
    public string? Error { get; init; }
}

public sealed record FusionCatalogSource
{
    [JsonPropertyName("worker_name")]
    public string WorkerName { get; init; } = string.Empty;

    [JsonPropertyName("hub_id")]
    public string HubId { get; init; } = string.Empty;

    [JsonPropertyName("hub_name")]
    public string HubName { get; init; } = string.Empty;
}

public sealed record FusionCapturedParameter
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("unit")]
    public string Unit { get; init; } = string.Empty;

    [JsonPropertyName("value")]
    public double Value { get; init; }

    [JsonPropertyName("expression")]
    public string Expression { get; init; } = string.Empty;
}
