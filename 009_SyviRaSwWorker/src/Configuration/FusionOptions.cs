namespace SyviRa.SwWorker.Configuration;

public sealed class FusionOptions
{
    public const string SectionName = "CadEngines:Fusion";

    /// <summary>
    /// The FusionBridge add-in's connection-descriptor path. Leave unset to
    /// use the per-user default
    /// <c>%LOCALAPPDATA%\SyviRa\FusionBridge\connection.json</c>.
    /// </summary>
    public string? ConnectionFilePath { get; set; }

    public string GetConnectionFilePath()
    {
        if (!string.IsNullOrWhiteSpace(ConnectionFilePath))
        {
            // Environment variables such as %LOCALAPPDATA% are expanded before the path is made
            // absolute, so a relative setting resolves against the worker's current directory.
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(ConnectionFilePath));
        }

        var localApplicationData =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Used only when ConnectionFilePath is blank or whitespace; the path is built under the
        // local application data folder, which may differ from the folder named in the summary
        // above.
        return Path.Combine(localApplicationData, "SyviRa", "FusionBridge", "connection.json");
    }

    /// <summary>Per-command execution timeout, in seconds.</summary>
    public int TimeoutSeconds { get; set; } = 600;

    /// <summary>
    /// How long to keep retrying a <c>Busy</c> refusal, in seconds.
    /// </summary>
    public int BusyWaitSeconds { get; set; } = 600;
}
