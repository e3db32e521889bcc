using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Executes a single generation job end to end. <see cref="ProcessJobAsync"/>
/// returns true only when the job completed successfully and false on any
/// failure.
/// </summary>
public interface IJobProcessor
{
    /// <summary>
    /// A failed job comes back as false, not as an exception, so the caller can move on to the next
    /// job.
    /// </summary>
    Task<bool> ProcessJobAsync(GenerationJob job, CancellationToken cancellationToken = default);
}
