/*
 * Lists the five states a job can be in, from pending to cancelled.
 */
namespace SyviRa.Api.DTOs.Jobs;

public enum JobStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    Cancelled
}
