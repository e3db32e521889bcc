/*
 * Tests the job repository against a real PostgreSQL database. Each test seeds a project, a model
 * instance and a queued job, then drives them through the repository's enqueue, start, heartbeat
 * and finish calls, checking both the returned job and the stored rows. StartJobAsync is the
 * shared setup: it leaves a job running under worker-1 with a known execution id, which the finish
 * tests must pass back. A command interceptor makes two workers interleave so that a job can be
 * started only once.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Infrastructure.Repositories;

namespace SyviRa.Infrastructure.Tests;

public class GenerationJobRepositoryTests : IClassFixture<PostgresDatabase>
{
    /// <summary>
    /// Shared by every test in the class through the xUnit class fixture, so rows from other tests
    /// are present and each setup makes its own project code.
    /// </summary>
    readonly PostgresDatabase db;

    public GenerationJobRepositoryTests(PostgresDatabase db) => this.db = db;

    /// <summary>
    /// Queues a job for a new draft instance and lets worker-1 take it.
    /// </summary>
    async Task<(GenerationJob Job, Guid ExecutionId)> StartJobAsync()
    {
        await using var context = db.NewContext();
        // The code is "J" plus the first eight hex digits of a new GUID, such as "J3f9a01c2", with
        // instance code "J3f9a01c2-0001", so repeated calls do not collide in the shared database.
        var project = new Project { Id = Guid.NewGuid(), Code = "J" + Guid.NewGuid().ToString("N")[..8], Name = "Jobs" };
        var instance = new ModelInstance { Id = Guid.NewGuid(), ProjectId = project.Id, Code = project.Code + "-0001" };
        context.AddRange(project, instance);
        await context.SaveChangesAsync();

        var jobs = new GenerationJobRepository(context);
        var job = new GenerationJob { Id = Guid.NewGuid(), ModelInstanceId = instance.Id, ProjectCode = project.Code };
        Assert.True(await jobs.TryEnqueueAsync(job, ModelInstanceStatus.Draft));
        // A second job for the same instance is refused while the first is queued.
        Assert.False(await jobs.TryEnqueueAsync(new GenerationJob { Id = Guid.NewGuid(), ModelInstanceId = instance.Id }, ModelInstanceStatus.Draft));
        // The large limit keeps jobs queued by other tests in this database from pushing this one
        // out of the result.
        Assert.Contains(await jobs.GetPendingJobsAsync(1000), j => j.Id == job.Id);

        var executionId = Guid.NewGuid();
        var started = await jobs.TryStartAsync(job.Id, "worker-1", executionId);
        Assert.Equal(JobStatus.Running, started!.Status);
        // Once the job is running, another worker cannot start it.
        Assert.Null(await jobs.TryStartAsync(job.Id, "worker-2", Guid.NewGuid()));
        Assert.Equal(ModelInstanceStatus.Generating, (await context.ModelInstances.SingleAsync(m => m.Id == instance.Id)).Status);
        return (job, executionId);
    }

    [Fact]
    public async Task A_pending_job_is_taken_once_and_finishes_as_succeeded()
    {
        var (job, executionId) = await StartJobAsync();
        await using var context = db.NewContext();
        var jobs = new GenerationJobRepository(context);

        // Finishing with the right worker but a fresh execution id returns null, so a finish is
        // bound to the execution id given to TryStartAsync.
        Assert.Null(await jobs.TryFinishAsync(job.Id, "worker-1", Guid.NewGuid(), true, "{}", "[]"));
        var finished = await jobs.TryFinishAsync(job.Id, "worker-1", executionId, true, "{\"Area\":6}", "[\"a.sldprt\"]");

        Assert.Equal(JobStatus.Completed, finished!.Status);
        var instance = await context.ModelInstances.SingleAsync(m => m.Id == job.ModelInstanceId);
        Assert.Equal(ModelInstanceStatus.Completed, instance.Status);
        Assert.Equal("[\"a.sldprt\"]", instance.GeneratedFilesJson);
        // After the finish, a heartbeat from the same execution is refused.
        Assert.False(await jobs.HeartbeatAsync(job.Id, "worker-1", executionId));
    }

    /// <summary>Runs another worker's start once, right after this context has read the job as pending.</summary>
    sealed class OtherWorkerAfterRead(Func<Task> otherWorker) : DbCommandInterceptor
    {
        /// <summary>
        /// Cleared before the await, so any later reader on this context does not start the other
        /// worker a second time.
        /// </summary>
        Func<Task>? pending = otherWorker;

        /// <summary>
        /// Runs after each reader command on the context it is attached to, while that context's
        /// start call is still in progress.
        /// </summary>
        public override async ValueTask<DbDataReader> ReaderExecutedAsync(DbCommand command, CommandExecutedEventData eventData, DbDataReader result, CancellationToken cancellationToken = default)
        {
            var run = pending;
            pending = null;
            if (run is not null) await run();
            return result;
        }
    }

    [Fact]
    public async Task Two_workers_that_both_read_a_pending_job_start_it_once()
    {
        await using var context = db.NewContext();
        var project = new Project { Id = Guid.NewGuid(), Code = "R" + Guid.NewGuid().ToString("N")[..8], Name = "Race" };
        var instance = new ModelInstance { Id = Guid.NewGuid(), ProjectId = project.Id, Code = project.Code + "-0001" };
        context.AddRange(project, instance);
        await context.SaveChangesAsync();
        var job = new GenerationJob { Id = Guid.NewGuid(), ModelInstanceId = instance.Id, ProjectCode = project.Code };
        Assert.True(await new GenerationJobRepository(context).TryEnqueueAsync(job, ModelInstanceStatus.Draft));

        GenerationJob? second = null;
        // Only firstContext carries the interceptor, so worker-2 starts the job inside worker-1's
        // call, after worker-1 has read it as pending.
        await using var firstContext = db.NewContext(new OtherWorkerAfterRead(async () =>
        {
            await using var secondContext = db.NewContext();
            second = await new GenerationJobRepository(secondContext).TryStartAsync(job.Id, "worker-2", Guid.NewGuid());
        }));
        var first = await new GenerationJobRepository(firstContext).TryStartAsync(job.Id, "worker-1", Guid.NewGuid());

        // worker-2 claims the job, and worker-1 must get null even though it saw the job as
        // pending. The stored row keeps worker-2.
        Assert.Equal("worker-2", second!.WorkerId);
        Assert.Null(first);
        // AsNoTracking reads the row from the database rather than returning any job entity this
        // context already tracks.
        Assert.Equal("worker-2", (await context.GenerationJobs.AsNoTracking().SingleAsync(j => j.Id == job.Id)).WorkerId);
    }

    [Fact]
    public async Task A_running_job_finishes_as_failed_with_its_error()
    {
        var (job, executionId) = await StartJobAsync();
        await using var context = db.NewContext();
        var jobs = new GenerationJobRepository(context);

        // Passing false as the success flag, together with an error message, must leave the job
        // Failed with that message and the instance Failed.
        var finished = await jobs.TryFinishAsync(job.Id, "worker-1", executionId, false, "{}", "[]", "CAD crashed", "at Rebuild()");

        Assert.Equal(JobStatus.Failed, finished!.Status);
        var stored = await context.GenerationJobs.AsNoTracking().SingleAsync(j => j.Id == job.Id);
        Assert.Equal("CAD crashed", stored.ErrorMessage);
        Assert.Equal(ModelInstanceStatus.Failed, (await context.ModelInstances.SingleAsync(m => m.Id == job.ModelInstanceId)).Status);
    }
}
