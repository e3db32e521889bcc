namespace SyviRa.Core.Entities;

/// <summary>
/// Job execution state.
/// </summary>
public enum JobStatus
{
    /// <summary>
    /// Pending is zero, so a default-initialised job starts pending.
    /// </summary>
    Pending = 0,
    Running = 1,
    Completed = 2,
    Failed = 3,
    Cancelled = 4
}
