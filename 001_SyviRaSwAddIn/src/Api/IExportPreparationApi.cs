/*
 * Refit client that fetches pending export preparation requests as a bare array rather than an
 * ApiEnvelope, and posts each result back by request id.
 */
using Refit;
using System.Threading;
using System.Threading.Tasks;

namespace SyviRa.SwAddIn.Api
{
    public interface IExportPreparationApi
    {
        [Get("/api/project-export-preparation")]
        Task<ExportPreparationRequest[]> PendingAsync(CancellationToken ct = default);

        [Post("/api/project-export-preparation/{id}")]
        Task CompleteAsync(System.Guid id, [Body] ExportPreparationResult result, CancellationToken ct = default);
    }
}
