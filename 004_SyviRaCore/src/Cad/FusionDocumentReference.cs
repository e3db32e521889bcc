/*
 * Immutable reference to one version of a named data file.
 */
namespace SyviRa.Core.Cad;

public sealed record FusionDocumentReference
{
    public string DataFileId { get; init; } = string.Empty;

    public int Version { get; init; }

    public string Name { get; init; } = string.Empty;
}
