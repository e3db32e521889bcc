namespace SyviRa.SwWorker.Services;

/// <summary>
/// Processes one claimed Fusion catalog request per call.
/// </summary>
public interface IFusionCatalogProcessor
{
    /// <summary>
    /// Handles at most one request on each call, so the caller loops to drain the queue.
    /// </summary>
    Task ProcessOneAsync(CancellationToken cancellationToken);
}
