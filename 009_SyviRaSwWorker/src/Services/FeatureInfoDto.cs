using SyviRa.Core.Operations;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Dto record for feature information from RemoveRedundanceFeature
/// </summary>
public sealed record FeatureInfoDto
{
    /// <summary>
    /// Operation options
    /// </summary>
    public OperationOptions? OperationOptions { get; init; }

    /// <summary>
    /// SolidWorks feature name
    /// </summary>
    public string SwName { get; init; } = string.Empty;

    /// <summary>
    /// Description/alias for matching
    /// </summary>
    public string Alias { get; init; } = string.Empty;

    /// <summary>
    /// Default suppressed state (true = suppressed by default)
    /// </summary>
    public bool DefaultSuppressed { get; init; }

    /// <summary>
    /// Document type this feature applies to (Part, Assembly, Drawing)
    /// </summary>
    public string DocumentType { get; init; } = "Part";

    /// <summary>
    /// Whether this is a master table entry (system default)
    /// </summary>
    public bool IsMaster { get; init; }
}
