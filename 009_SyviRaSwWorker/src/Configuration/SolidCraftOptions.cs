namespace SyviRa.SwWorker.Configuration;

/// <summary>
/// Path and default timeout for the SolidCraft CLI adapter.
/// </summary>
public sealed class SolidCraftOptions
{
    /// <summary>
    /// Configuration section key; the colon marks nesting, so values live under CadEngines, then
    /// SolidCraft.
    /// </summary>
    public const string SectionName = "CadEngines:SolidCraft";

    /// <summary>
    /// Path to the <c>sc</c> executable. Leave unset to resolve it from
    /// <c>PATH</c>.
    /// </summary>
    public string? CliPath { get; set; }

    /// <summary>
    /// Execution timeout in seconds when a command does not supply its
    /// own.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 600;
}
