namespace SyviRa.SwWorker.Configuration;

public sealed class JobPollingOptions
{
    /// <summary>
    /// Configuration section bound to these polling settings.
    /// </summary>
    public const string SectionName = "JobPolling";

    /// <summary>How often the worker polls for pending jobs, in seconds.</summary>
    public int IntervalSeconds { get; set; } = 10;

    /// <summary>Maximum number of jobs requested per poll.</summary>
    public int BatchSize { get; set; } = 5;

    /// <summary>A Running job untouched for longer than this is reclaimed (crash recovery).</summary>
    public int StuckJobTimeoutMinutes { get; set; } = 30;
}
