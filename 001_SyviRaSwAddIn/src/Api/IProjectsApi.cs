/*
 * Refit client for projects that gets a paged list, gets a single project by id, and creates a
 * project from a request body, with each response wrapped in an ApiEnvelope.
 */
using Refit;
using System.Threading;
using System.Threading.Tasks;

namespace SyviRa.SwAddIn.Api
{
    public interface IProjectsApi
    {
        /// <summary>
        /// pageNumber and pageSize are not in the route, so they go as query parameters, and the
        /// defaults ask for page 1 with 100 items.
        /// </summary>
        [Get("/api/projects")]
        Task<ApiEnvelope<PagedResult<ProjectListItemDto>>> GetProjectsAsync(
            int pageNumber = 1,
            int pageSize = 100,
            CancellationToken ct = default);

        [Get("/api/projects/{id}")]
        Task<ApiEnvelope<ProjectDetailDto>> GetProjectByIdAsync(
            System.Guid id,
            CancellationToken ct = default);

        [Post("/api/projects")]
        Task<ApiEnvelope<ProjectListItemDto>> CreateProjectAsync(
            [Body] CreateProjectRequestDto dto,
            CancellationToken ct = default);
    }
}
