using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;
using System.Text.Json;

namespace SyviRa.Infrastructure.Repositories;

/// <summary>
/// Repositório de Jobs de geração de código.
/// Fonte de verdade: GenerationJob.Status compare-and-swap antes de alterar ModelInstance.Status.
/// </summary>
public sealed class GenerationJobRepository : GenericRepository<GenerationJob>, IGenerationJobRepository
{
    public GenerationJobRepository(AppDbContext context) : base(context)
    {
    }

    /// <summary>
    /// Enfileira um Job em transação única:
    /// 1. Atualiza ModelInstance.Status para Submitted com compare-and-swap
    /// 2. Insere GenerationJob com status Pending
    /// 
    /// Se o compare-and-swap falhar (status mudou), retorna false e nenhum Job é criado.
    /// Usa compare-and-swap atômico via UPDATE WHERE Status = expected.
    /// </summary>
    public async Task<bool> TryEnqueueAsync(
        GenerationJob job,
        ModelInstanceStatus expectedStatus)
    {
        // The compare-and-swap on ModelInstance and the job insert share this transaction, so an
        // instance is never left Submitted without a job, and a job never exists for an instance
        // whose swap failed.
        await using var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            var now = DateTime.UtcNow;

            // Atualiza ModelInstance.Status com compare-and-swap
            var rowsAffected = await _context.ModelInstances
                .Where(m => m.Id == job.ModelInstanceId && m.Status == expectedStatus)
                .ExecuteUpdateAsync(m => m.SetProperty(x => x.Status, ModelInstanceStatus.Submitted)
                    .SetProperty(x => x.UpdatedAt, now));

            // Zero rows means the instance does not exist or its Status is no longer
            // expectedStatus. Rolling back here means nothing has been written.
            if (rowsAffected == 0)
            {
                // Status mudou, falha do compare-and-swap
                await transaction.RollbackAsync();
                return false;
            }

            // A tracked ModelInstance keeps what the caller set on it (SubmittedAt, computed
            // values, error): SaveChangesAsync below writes those changed columns with the job.

            // Insere Job — qualquer falha faz rollback de toda a transação, incluindo o CAS acima
            _dbSet.Add(job);
            // This runs inside the open transaction, so an insert failure is caught below and
            // rolls back the status swap as well.
            await _context.SaveChangesAsync();

            // Invalida cache do ModelInstance para forçar releitura com novo Status
            _context.InvalidateCache(job.ModelInstanceId);

            await transaction.CommitAsync();
            return true;
        }
        catch
        {
            // Garante rollback em caso de exceção
            await transaction.RollbackAsync();
            // Rollback happens first, then the original exception goes to the caller unchanged.
            throw;
        }
    }

    /// <summary>
    /// Inicia um Job em transação única:
    /// 1. Atualiza GenerationJob: Status=Running, StartedAt, LockedAt, WorkerId, ExecutionId
    /// 2. Atualiza ModelInstance: Status=Generating
    /// 
    /// Usa compare-and-swap no GenerationJob: Status = Pending
    /// Retorna o job atualizado.
    /// </summary>
    public async Task<GenerationJob?> TryStartAsync(
        Guid id,
        string workerId,
        Guid executionId)
    {
        await using var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            // One timestamp is used for every column set in this call, so LockedAt and the
            // instance's UpdatedAt match exactly.
            var now = DateTime.UtcNow;

            // Lê o job com compare-and-swap e monta o job atualizado
            var job = await _dbSet
                .Where(j => j.Id == id && j.Status == JobStatus.Pending)
                .Select(j => new GenerationJob
                {
                    Id = id,
                    Status = JobStatus.Running,
                    StartedAt = j.StartedAt ?? now,
                    LockedAt = now,
                    WorkerId = workerId,
                    ExecutionId = executionId,
                    ModelInstanceId = j.ModelInstanceId
                })
                .SingleOrDefaultAsync();

            // A null result means the job is missing or no longer Pending, for example because
            // another worker claimed it first.
            if (job is null)
            {
                await transaction.RollbackAsync();
                return null; // Status mudou, falha do compare-and-swap
            }

            // Atualiza apenas as colunas de transição
            var rowsAffected = await _dbSet
                .Where(j => j.Id == id && j.Status == JobStatus.Pending)
                .ExecuteUpdateAsync(j => j.SetProperty(x => x.Status, JobStatus.Running)
                    .SetProperty(x => x.StartedAt, job.StartedAt)
                    .SetProperty(x => x.LockedAt, now)
                    .SetProperty(x => x.WorkerId, workerId)
                    .SetProperty(x => x.ExecutionId, executionId));

            // Zero rows means another worker took the job between the read above and this update.
            if (rowsAffected == 0)
            {
                await transaction.RollbackAsync();
                return null;
            }

            // Atualiza ModelInstance para Generating
            await _context.ModelInstances
                .Where(m => m.Id == job.ModelInstanceId)
                .ExecuteUpdateAsync(m => m.SetProperty(x => x.Status, ModelInstanceStatus.Generating)
                    .SetProperty(x => x.GenerationStartedAt, now)
                    .SetProperty(x => x.UpdatedAt, now));

            // Invalida cache do ModelInstance para forçar releitura com novos Status
            _context.InvalidateCache(job.ModelInstanceId);

            await transaction.CommitAsync();
            // The returned job holds only the projected fields. Other columns keep their default
            // values.
            return job;
        }
        catch
        {
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Atualiza heartbeat do job em execução:
    /// UPDATE GenerationJobs SET LockedAt = @now WHERE Id = @id AND Status = @Running AND WorkerId = @workerId AND ExecutionId = @executionId
    /// </summary>
    public async Task<bool> HeartbeatAsync(Guid id, string workerId, Guid executionId)
    {
        // This is a single guarded statement with no transaction. It returns false once the job
        // has left Running or belongs to a different worker or execution, and the caller should
        // then stop working on it.
        var now = DateTime.UtcNow;

        var rowsAffected = await _dbSet
            .Where(j => j.Id == id && 
                       j.Status == JobStatus.Running && 
                       j.WorkerId == workerId && 
                       j.ExecutionId == executionId)
            .ExecuteUpdateAsync(j => j.SetProperty(x => x.LockedAt, now));

        return rowsAffected > 0;
    }

    /// <summary>
    /// Finaliza um Job em transação única:
    /// 1. Atualiza GenerationJob: Status(Completed/Failed), FinishedAt, CalculatedVariablesJson, GeneratedFilesJson, ErrorMessage, StackTrace
    /// 2. Atualiza ModelInstance: Status, CalculatedVariablesJson, GeneratedFilesJson
    /// 
    /// Guarda: WHERE Id = @id AND WorkerId = @workerId AND ExecutionId = @executionId AND Status = Running
    /// </summary>
    public async Task<GenerationJob?> TryFinishAsync(
        Guid id,
        string workerId,
        Guid executionId,
        bool success,
        string? calculatedVariablesJson,
        string? generatedFilesJson,
        string? errorMessage = null,
        string? stackTrace = null)
    {
        await using var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            var now = DateTime.UtcNow;
            var targetStatus = success ? JobStatus.Completed : JobStatus.Failed;

            // Guarda de ExecutionId: apenas o job do ExecutionId atual pode finalizar
            // Lê o job e monta o job atualizado
            var job = await _dbSet
                .Where(j => j.Id == id &&
                           j.Status == JobStatus.Running &&
                           j.WorkerId == workerId &&
                           j.ExecutionId == executionId)
                .Select(j => new GenerationJob
                {
                    Id = id,
                    Status = targetStatus,
                    StartedAt = j.StartedAt,
                    FinishedAt = now,
                    WorkerId = workerId,
                    ExecutionId = executionId,
                    ModelInstanceId = j.ModelInstanceId
                })
                .SingleOrDefaultAsync();

            // A null result means the job is missing, not Running, or owned by a different worker
            // or ExecutionId. A stale execution therefore cannot overwrite the result of a newer
            // one.
            if (job is null)
            {
                await transaction.RollbackAsync();
                return null; // Guard falhou - job pertence a outro ExecutionId
            }

            // Atualiza apenas as colunas de conclusão
            await _dbSet
                .Where(j => j.Id == id &&
                           j.Status == JobStatus.Running &&
                           j.WorkerId == workerId &&
                           j.ExecutionId == executionId)
                .ExecuteUpdateAsync(j => j.SetProperty(x => x.Status, targetStatus)
                    .SetProperty(x => x.FinishedAt, now)
                    .SetProperty(x => x.CalculatedVariablesJson, calculatedVariablesJson)
                    .SetProperty(x => x.GeneratedFilesJson, generatedFilesJson)
                    .SetProperty(x => x.ErrorMessage, errorMessage)
                    .SetProperty(x => x.StackTrace, stackTrace));

            // Atualiza ModelInstance com o resultado final
            var finalInstanceStatus = success ? ModelInstanceStatus.Completed : ModelInstanceStatus.Failed;
            // This instance update has no status guard. Whenever the job guard above passed, the
            // job result is copied onto the instance.
            await _context.ModelInstances
                .Where(m => m.Id == job.ModelInstanceId)
                .ExecuteUpdateAsync(m => m.SetProperty(x => x.Status, finalInstanceStatus)
                    .SetProperty(x => x.CalculatedVariablesJson, calculatedVariablesJson)
                    .SetProperty(x => x.GeneratedFilesJson, generatedFilesJson)
                    .SetProperty(x => x.CompletedAt, now)
                    .SetProperty(x => x.UpdatedAt, now));

            // Invalida cache do ModelInstance para forçar releitura com novos Status
            _context.InvalidateCache(job.ModelInstanceId);

            await transaction.CommitAsync();
            return job;
        }
        catch
        {
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Busca jobs pendentes para processamento.
    /// </summary>
    public async Task<List<GenerationJob>> GetPendingJobsAsync(int limit, CancellationToken cancellationToken = default)
    {
        // Oldest jobs come first, and at most limit rows are returned. Take is applied before the
        // Include loads ModelInstance.
        return await _dbSet
            .Where(j => j.Status == JobStatus.Pending)
            .OrderBy(j => j.CreatedAt)
            .Take(limit)
            .Include(j => j.ModelInstance)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Busca jobs por ModelInstance.
    /// </summary>
    public async Task<List<GenerationJob>> GetJobsByModelInstanceAsync(
        Guid modelInstanceId,
        CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(j => j.ModelInstanceId == modelInstanceId)
            .OrderByDescending(j => j.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Busca jobs por status.
    /// </summary>
    public async Task<List<GenerationJob>> GetJobsByStatusAsync(
        JobStatus status,
        CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(j => j.Status == status)
            .Include(j => j.ModelInstance)
            .OrderByDescending(j => j.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Busca jobs com paginação e filtros opcionais.
    /// Retorna jobs do mais recente para o mais antigo.
    /// </summary>
    /// <param name="pageNumber">Número da página (base 1)</param>
    /// <param name="pageSize">Tamanho da página</param>
    /// <param name="status">Filtro opcional por status do job</param>
    /// <param name="projectId">Filtro opcional por projeto (via ModelInstance)</param>
    /// <param name="cancellationToken">Token de cancelamento</param>
    public async Task<(List<GenerationJob> Items, int TotalCount)> GetPagedAsync(
        int pageNumber,
        int pageSize,
        JobStatus? status = null,
        Guid? projectId = null,
        CancellationToken cancellationToken = default)
    {
        // Filters are applied before counting, so TotalCount matches the filtered set rather than
        // the whole table.
        var query = _dbSet.AsQueryable();

        if (status.HasValue)
            query = query.Where(j => j.Status == status.Value);

        if (projectId.HasValue)
            query = query.Where(j => j.ModelInstance.ProjectId == projectId.Value);

        // The count is a separate query from the page fetch, so rows written in between can make
        // it disagree with the page contents.
        var totalCount = await query.CountAsync(cancellationToken);

        // pageNumber is 1-based. For example, page 3 with pageSize 20 skips 40 rows and returns
        // rows 41 to 60.
        var jobs = await query
            .Include(j => j.ModelInstance)
            .OrderByDescending(j => j.CreatedAt)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return (jobs, totalCount);
    }

    /// <summary>
    /// Obtém um resumo do pipeline de jobs.
    /// </summary>
    public async Task<(int Pending, int Running, int Completed, int Failed, int Total)> GetSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        // Each status present produces one group. A status with no jobs has no group, and the
        // lookups below turn it into 0.
        var byStatus = await _dbSet
            .GroupBy(j => j.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // The total counts every job in any status, so it can exceed the sum of the four named
        // counts.
        var total = await _dbSet.CountAsync(cancellationToken);

        return (
            Pending: byStatus.FirstOrDefault(x => x.Status == JobStatus.Pending)?.Count ?? 0,
            Running: byStatus.FirstOrDefault(x => x.Status == JobStatus.Running)?.Count ?? 0,
            Completed: byStatus.FirstOrDefault(x => x.Status == JobStatus.Completed)?.Count ?? 0,
            Failed: byStatus.FirstOrDefault(x => x.Status == JobStatus.Failed)?.Count ?? 0,
            Total: total
        );
    }

    /// <summary>
    /// Recupera Jobs que estão em Running há mais de X minutos (Heartbeat expirado).
    /// Atualiza Jobs para Failed e ModelInstances para Failed.
    /// Cada job é atualizado apenas se ainda estiver Running com heartbeat expirado,
    /// evitando condição de corrida com um worker que renovou o heartbeat.
    /// </summary>
    public async Task<int> RecoverStuckRunningJobsAsync(int timeoutMinutes, CancellationToken cancellationToken = default)
    {
        await using var transaction = await _context.Database.BeginTransactionAsync(cancellationToken);

        try
        {
            // For example, with timeoutMinutes 10 at 12:00, only jobs whose last heartbeat is
            // before 11:50 are expired. A heartbeat at exactly 11:50 is kept.
            var cutoff = DateTime.UtcNow.AddMinutes(-timeoutMinutes);

            // Busca jobs Running expirados
            var jobIds = await _dbSet
                .Where(j => j.Status == JobStatus.Running && j.LockedAt < cutoff)
                .Select(j => j.Id)
                .ToListAsync(cancellationToken);

            // When no job is expired, nothing has been written, and the empty transaction is
            // discarded.
            if (jobIds.Count == 0)
            {
                await transaction.RollbackAsync(cancellationToken);
                return 0;
            }

            var updatedCount = 0;

            // Processa cada job isoladamente
            foreach (var id in jobIds)
            {
                // Each job gets its own FinishedAt, taken at the moment that job is processed.
                var now = DateTime.UtcNow;

                var instanceId = await _dbSet
                    .Where(j => j.Id == id)
                    .Select(j => j.ModelInstanceId)
                    .FirstOrDefaultAsync(cancellationToken);

                // Atualiza GenerationJob apenas se ainda está Running com heartbeat expirado
                var rowsAffected = await _dbSet
                    .Where(j => j.Id == id &&
                               j.Status == JobStatus.Running &&
                               j.LockedAt < cutoff)
                    .ExecuteUpdateAsync(
                        j => j.SetProperty(x => x.Status, JobStatus.Failed)
                            .SetProperty(x => x.FinishedAt, now)
                            .SetProperty(x => x.ErrorMessage, "Recovered: Job stuck in Running beyond heartbeat timeout")
                            .SetProperty(x => x.StackTrace, "Automatic recovery due to heartbeat expiration"),
                        cancellationToken);

                // Skipping here also leaves the instance untouched and keeps the job out of the
                // returned count.
                if (rowsAffected == 0)
                    continue; // Job já foi finalizado ou teve o heartbeat renovado

                // Atualiza ModelInstance correspondente se ainda está Generating
                await _context.ModelInstances
                    .Where(m => m.Id == instanceId &&
                               m.Status == ModelInstanceStatus.Generating)
                    .ExecuteUpdateAsync(
                        m => m.SetProperty(x => x.Status, ModelInstanceStatus.Failed)
                            .SetProperty(x => x.UpdatedAt, now),
                        cancellationToken);

                // Invalida o cache do ModelInstance afetado
                _context.InvalidateCache(instanceId);

                updatedCount++;
            }

            // All recoveries in this pass commit together. An exception on any job rolls back
            // every job failed so far in the loop.
            await transaction.CommitAsync(cancellationToken);
            return updatedCount;
        }
        catch
        {
            await transaction.RollbackAsync(cancellationToken);
            throw;
        }
    }
}
