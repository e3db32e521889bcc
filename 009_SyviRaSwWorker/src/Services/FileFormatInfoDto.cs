namespace SyviRa.SwWorker.Services;

/// <summary>
/// Dto record for file format information
/// </summary>
public sealed record FileFormatInfoDto
{
    /// <summary>
    /// File format (e.g., "STEP", "SLDPRT", "PDF")
    /// </summary>
    public string Format { get; init; } = string.Empty;

    /// <summary>
    /// Whether this format is enabled for export
    /// </summary>
    public bool Enabled { get; init; }

    /// <summary>
    /// JSON formatted export options
    /// </summary>
    public string OptionsJson { get; init; } = "{}";

    /// <summary>
    /// Document type this format applies to (Part, Assembly, Drawing)
    /// </summary>
    public string DocumentType { get; init; } = "Part";

    /// <summary>
    /// Whether this is a master table entry (system default)
    /// </summary>
    public bool IsMaster { get; init; }
}
