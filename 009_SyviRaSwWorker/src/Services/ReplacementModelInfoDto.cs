namespace SyviRa.SwWorker.Services;

/// <summary>
/// Dto record for replacement model information
/// </summary>
public sealed record ReplacementModelInfoDto
{
    /// <summary>
    /// Token used to look up replacement model (e.g., "$$TURBO_DETAIL")
    /// </summary>
    public string Token { get; init; } = string.Empty;

    /// <summary>
    /// Human-readable description of the replacement
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// List of candidate file paths (comma-separated in database, split for display)
    /// </summary>
    public List<string> Paths { get; init; } = new();
}
