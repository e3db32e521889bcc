/*
 * Names a generation job's states: pending, running and three outcomes.
 */
namespace SyviRa.SwWorker.Models;

public enum JobStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    Cancelled
}
