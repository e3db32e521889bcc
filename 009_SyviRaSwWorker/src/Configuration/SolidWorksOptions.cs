namespace SyviRa.SwWorker.Configuration;

public sealed class SolidWorksOptions
{
    /// <summary>
    /// Configuration section bound to the SolidWorks connection settings.
    /// </summary>
    public const string SectionName = "SolidWorks";

    /// <summary>When true, file writes and exports are skipped.</summary>
    public bool SimulationMode { get; set; }

    /// <summary>
    /// Startup, retry delay and save limits are all in seconds.
    /// </summary>
    public int StartupTimeoutSeconds { get; set; } = 90;
    public int ConnectRetryDelaySeconds { get; set; } = 5;
    public int SaveTimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Maximum SolidWorks jobs in flight at once. Default 1: the worker claims
    /// one job and waits for it before claiming the next.
    /// </summary>
    public int MaxConcurrentJobs { get; set; } = 1;
}
