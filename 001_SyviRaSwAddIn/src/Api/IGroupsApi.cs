/*
 * Refit client that lists groups with one GET and returns the list wrapped in an ApiEnvelope.
 */
using Refit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SyviRa.SwAddIn.Api
{
    public interface IGroupsApi
    {
        [Get("/api/groups")]
        Task<ApiEnvelope<List<GroupListItemDto>>> GetGroupsAsync(CancellationToken ct = default);
    }
}
