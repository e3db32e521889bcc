/*
 * Declares immutable records whose properties can be set only at initialization; non-nullable
 * strings get an empty or fixed default, so they are not null when unset.
 */
namespace SyviRa.SwWorker.Services;

public sealed record ModelInstanceDetail
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public Guid ProjectId { get; init; }
    public string Code { get; init; } = string.Empty;
    /// <summary>
    /// Both paths are nullable with no default, so readers must handle null.
    /// </summary>
    public string? WorkspacePath { get; init; }
    public string? ModelsPath { get; init; }
}

public sealed record CapturedMasterDto
{
    public Guid Id { get; init; }
    public Guid ProjectId { get; init; }
    public string RelativePath { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    /// <summary>
    /// An unset DocumentType reads as "Part", here and in CustomPropertyInfoDto.
    /// </summary>
    public string DocumentType { get; init; } = "Part";
}

public sealed record DimensionInfoDto
{
    public string SwName { get; init; } = string.Empty;
    /// <summary>
    /// Unit falls back to "mm" when not given.
    /// </summary>
    public string Unit { get; init; } = "mm";
}

public sealed record CustomPropertyInfoDto
{
    public string SwName { get; init; } = string.Empty;
    public string Alias { get; init; } = string.Empty;
    public string? Configuration { get; init; }
    /// <summary>
    /// PropertyType falls back to "Text", while Configuration and DefaultValue stay null when
    /// absent.
    /// </summary>
    public string PropertyType { get; init; } = "Text";
    public string? DefaultValue { get; init; }
    public string DocumentType { get; init; } = "Part";
    public bool IsMaster { get; init; }
}
