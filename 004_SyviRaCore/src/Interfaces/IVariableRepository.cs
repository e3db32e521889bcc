using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Core.Interfaces;

/// <summary>
/// Repository interface for Variable entity.
/// </summary>
public interface IVariableRepository : IRepository<Variable>
{
    /// <summary>
    /// Gets all variables for a project ordered by EvaluationOrder.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of variables ordered by evaluation order.</returns>
    Task<List<Variable>> GetByProjectIdAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets variables by type for a project.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="type">The variable type.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of variables with the specified type.</returns>
    Task<List<Variable>> GetByTypeAsync(Guid projectId, VariableType type, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets computed variables for a project.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of computed variables.</returns>
    Task<List<Variable>> GetComputedVariablesAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a variable by name and project ID.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="name">The variable name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The variable if found, null otherwise.</returns>
    Task<Variable?> GetByNameAsync(Guid projectId, string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets variables ordered by evaluation order for computation.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of variables ordered by evaluation order.</returns>
    Task<List<Variable>> GetOrderedForEvaluationAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a variable name already exists in the project.
    /// </summary>
    /// <param name="projectId">The project ID.</param>
    /// <param name="name">The variable name.</param>
    /// <param name="excludeId">Optional ID to exclude from check.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if name exists, false otherwise.</returns>
    Task<bool> NameExistsAsync(Guid projectId, string name, Guid? excludeId = null, CancellationToken cancellationToken = default);
}
