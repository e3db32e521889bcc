namespace SyviRa.SwWorker.Models;

/// <summary>
/// What the SolidWorks service applies to a document besides its dimensions: custom properties,
/// feature suppression, Hole Wizard operations and, for an assembly, component replacements.
/// </summary>
public sealed record ModelCustomizations
{
    public IReadOnlyList<CustomPropertyValue> CustomProperties { get; init; } = [];
    public IReadOnlyList<FeatureState> Features { get; init; } = [];
    public IReadOnlyList<OperationControl> Operations { get; init; } = [];
    public IReadOnlyList<ComponentReplacement> Replacements { get; init; } = [];
}

/// <summary>
/// A custom property value as text; a null Configuration addresses the document-level property.
/// </summary>
public sealed record CustomPropertyValue(string SwName, string? Configuration, string PropertyType, string Value);

public sealed record FeatureState(string SwName, bool Suppressed);
