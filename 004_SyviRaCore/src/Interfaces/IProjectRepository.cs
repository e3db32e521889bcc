using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository interface for Project entity.
/// </summary>
public interface IProjectRepository : IRepository<Project>
{
    /// <summary>
    /// Gets a project by its unique code.
    /// </summary>
    /// <param name="code">The unique code.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The project if found, null otherwise.</returns>
    Task<Project?> GetByCodeAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a project by its ID with user group.
    /// </summary>
    /// <param name="id">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The project with user group if found, null otherwise.</returns>
    Task<Project?> GetWithGroupAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a project by its ID with variables.
    /// </summary>
    /// <param name="id">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The project with variables if found, null otherwise.</returns>
    Task<Project?> GetWithVariablesAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a project by its ID with model instances.
    /// </summary>
    /// <param name="id">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The project with model instances if found, null otherwise.</returns>
    Task<Project?> GetWithModelInstancesAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all projects by status.
    /// </summary>
    /// <param name="status">The project status.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of projects with the specified status.</returns>
    Task<List<Project>> GetByStatusAsync(ProjectStatus status, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the list of published projects.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of projects.</returns>
    Task<List<Project>> GetPublishedProjectsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets paginated projects with optional filters.
    /// </summary>
    /// <param name="pageNumber">The page number (1-based).</param>
    /// <param name="pageSize">The page size.</param>
    /// <param name="status">Optional status filter.</param>
    /// <param name="searchTerm">Optional search term for name or code.</param>
    /// <param name="groupId">Optional user group ID filter.</param>
    /// <param name="projectIds">Optional projects the list is limited to, applied before paging.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Tuple containing the projects and total count.</returns>
    Task<(List<Project> Items, int TotalCount)> GetPagedAsync(
        int pageNumber,
        int pageSize,
        ProjectStatus? status = null,
        string? searchTerm = null,
        Guid? groupId = null,
        IReadOnlyCollection<Guid>? projectIds = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a project code already exists.
    /// </summary>
    /// <param name="code">The code to check.</param>
    /// <param name="excludeId">Optional ID to exclude from check.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if code exists, false otherwise.</returns>
    Task<bool> CodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default);
}
