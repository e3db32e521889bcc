using System.Diagnostics;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Runs an external command-line process with a hard wall-clock timeout,
/// having captured its standard and error output and its exit code.
/// </summary>
public interface ICadProcessRunner
{
    /// <summary>
    /// A run that goes past timeout is cut off; cancellationToken lets the caller stop the wait
    /// sooner.
    /// </summary>
    Task<CadProcessResult> RunAsync(
        ProcessStartInfo startInfo,
        TimeSpan timeout,
        CancellationToken cancellationToken);
}
