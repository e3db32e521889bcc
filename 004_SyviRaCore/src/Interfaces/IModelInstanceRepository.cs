using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository interface for ModelInstance entity.
/// </summary>
public interface IModelInstanceRepository : IRepository<ModelInstance>
{
    /// <summary>
    /// Gets a model instance by its unique code.
    /// </summary>
    /// <param name="code">The unique code.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The model instance if found, null otherwise.</returns>
    Task<ModelInstance?> GetByCodeAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a model instance by its ID with project.
    /// </summary>
    /// <param name="id">The model instance ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The model instance with project if found, null otherwise.</returns>
    Task<ModelInstance?> GetWithProjectAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all model instances for a project.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of model instances for the project.</returns>
    Task<List<ModelInstance>> GetByProjectIdAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all model instances by status.
    /// </summary>
    /// <param name="status">The model instance status.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of model instances with the specified status.</returns>
    Task<List<ModelInstance>> GetByStatusAsync(ModelInstanceStatus status, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all model instances by user ID.
    /// </summary>
    /// <param name="userId">The user ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of model instances created by the user.</returns>
    Task<List<ModelInstance>> GetByUserAsync(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets paginated model instances with optional filters.
    /// </summary>
    /// <param name="pageNumber">The page number (1-based).</param>
    /// <param name="pageSize">The page size.</param>
    /// <param name="projectId">Optional project ID filter.</param>
    /// <param name="status">Optional status filter.</param>
    /// <param name="userId">Optional user ID filter.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Tuple containing the model instances and total count.</returns>
    Task<(List<ModelInstance> Items, int TotalCount)> GetPagedAsync(
        int pageNumber,
        int pageSize,
        Guid? projectId = null,
        ModelInstanceStatus? status = null,
        string? userId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a unique code for a new model instance.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A unique code string.</returns>
    Task<string> GenerateUniqueCodeAsync(Guid projectId, CancellationToken cancellationToken = default);
}
