using Microsoft.Extensions.Options;
using SyviRa.Core.Cad;
using SyviRa.SwWorker.Configuration;
using Refit;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Handles at most one catalogue job per call. The session id is fixed per instance and sent with
/// both the claim and the completion.
/// </summary>
public sealed class FusionCatalogProcessor : IFusionCatalogProcessor
{
    private ISyviRaApiClient api;
    private FusionCadEngine bridge;
    private ILogger<FusionCatalogProcessor> logger;
    private readonly Guid _sessionId = Guid.NewGuid();

    public FusionCatalogProcessor(ISyviRaApiClient api, FusionCadEngine bridge, ILogger<FusionCatalogProcessor> logger)
    {
        this.api = api;
        this.bridge = bridge;
        this.logger = logger;
    }

    public async Task ProcessOneAsync(CancellationToken cancellationToken)
    {
        // Nothing is claimed while the bridge is not ready, so the job stays pending for another
        // call or worker.
        if (!await bridge.IsCatalogReadyAsync(cancellationToken))
            return;

        // The machine name is cut to at most 100 characters.
        var claim = await api.ClaimFusionCatalogAsync(new ClaimFusionCatalogRequest
        {
            WorkerSessionId = _sessionId,
            WorkerName = Environment.MachineName[..Math.Min(Environment.MachineName.Length, 100)]
        }, cancellationToken);
        // A failed claim, or no job returned, ends the call without reporting anything.
        if (!claim.Success || claim.Data is not { } work)
            return;

        CompleteFusionCatalogRequest completion;
        try
        {
            var reply = await bridge.CatalogAsync(work, cancellationToken);
            completion = new()
            {
                WorkerSessionId = _sessionId,
                LeaseId = work.LeaseId,
                Success = true,
                HubId = reply.HubId,
                HubName = reply.HubName,
                Result = reply.Result
            };
        }
        catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
        {
            // Failures are reported rather than rethrown. Once cancellation is requested the
            // filter lets the exception escape, so no completion is sent.
            logger.LogWarning("Fusion catalogue request {RequestId} failed", work.RequestId);
            completion = new()
            {
                WorkerSessionId = _sessionId,
                LeaseId = work.LeaseId,
                Success = false,
                HubId = work.ExpectedHubId ?? string.Empty,
                HubName = string.Empty,
                Error = exception.Message[..Math.Min(exception.Message.Length, 2048)]
            };
        }
        // Runs after both the success and the failure path, so every claimed lease gets a result
        // unless the call is cancelled.
        await api.CompleteFusionCatalogAsync(work.RequestId, completion, cancellationToken);
    }
}
