/*
 * Declares the job store: an enqueue guarded by an expected status; start, heartbeat and finish
 * calls that each carry a worker id and an execution id; plus queries, paging, a status summary
 * and recovery of running jobs past a timeout in minutes.
 */
using SyviRa.Core.Entities;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository for generation job management.
/// </summary>
public interface IGenerationJobRepository : IRepository<GenerationJob>
{
    /// <summary>
    /// The guard is a ModelInstanceStatus, not a JobStatus, so enqueueing depends on the owning
    /// model instance's state.
    /// </summary>
    Task<bool> TryEnqueueAsync(GenerationJob job, Enums.ModelInstanceStatus expectedStatus);
    Task<GenerationJob?> TryStartAsync(Guid id, string workerId, Guid executionId);
    Task<bool> HeartbeatAsync(Guid id, string workerId, Guid executionId);
    /// <summary>
    /// One finish call takes both outcomes. The error message and stack trace default to null for
    /// the success case.
    /// </summary>
    Task<GenerationJob?> TryFinishAsync(Guid id, string workerId, Guid executionId, bool success,
        string calculatedVariablesJson, string generatedFilesJson,
        string? errorMessage = null, string? stackTrace = null);
    Task<List<GenerationJob>> GetPendingJobsAsync(int limit, CancellationToken cancellationToken = default);
    Task<List<GenerationJob>> GetJobsByModelInstanceAsync(Guid modelInstanceId, CancellationToken cancellationToken = default);
    Task<List<GenerationJob>> GetJobsByStatusAsync(JobStatus status, CancellationToken cancellationToken = default);
    Task<(List<GenerationJob> Items, int TotalCount)> GetPagedAsync(
        int pageNumber, int pageSize, JobStatus? status = null, Guid? projectId = null,
        CancellationToken cancellationToken = default);
    Task<int> RecoverStuckRunningJobsAsync(int timeoutMinutes, CancellationToken cancellationToken = default);
    Task<(int Pending, int Running, int Completed, int Failed, int Total)> GetSummaryAsync(
        CancellationToken cancellationToken = default);
}
