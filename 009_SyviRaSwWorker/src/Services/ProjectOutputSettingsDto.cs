namespace SyviRa.SwWorker.Services;

/// <summary>
/// Dto record for project output settings
/// </summary>
public sealed record ProjectOutputSettingsDto
{
    /// <summary>
    /// Whether to generate part files
    /// </summary>
    public bool GeneratePart { get; init; } = true;

    /// <summary>
    /// Whether to generate assembly files
    /// </summary>
    public bool GenerateAssembly { get; init; }

    /// <summary>
    /// Whether to generate drawing files
    /// </summary>
    public bool GenerateDrawing { get; init; }

    /// <summary>
    /// Output formats (comma-separated, e.g., "STEP, PDF, DWG")
    /// </summary>
    public string OutputFormats { get; init; } = string.Empty;
}
