/*
 * Runs as a hosted background loop that polls once at startup and then on each timer tick, each
 * poll doing the licence check, stuck-job recovery, batch processing and one catalog request in
 * that order. A refusal at the gate ends the poll early. Each poll catches its own failures, so
 * one bad poll never stops the loop. A 401 from the API also discards the cached token. On
 * shutdown, SolidWorks is stopped only after the loop has ended.
 */
using System.Net;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Refit;
using SyviRa.SwWorker.Configuration;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// The worker's loop: every JobPolling interval it asks the licence gate whether work is allowed,
/// hands stuck jobs back to the queue, takes a batch of pending jobs to the job processor and lets
/// the Fusion catalog processor handle one request.
/// </summary>
public sealed class JobPollingService : BackgroundService
{
    private readonly ISyviRaApiClient _api;
    private readonly IEntitlementGateApi _gate;
    private readonly IJobProcessor _jobs;
    private readonly IFusionCatalogProcessor _catalog;
    private readonly IAuthenticationService _authentication;
    private readonly ISolidWorksService _solidWorks;
    private readonly JobPollingOptions _polling;
    private readonly SolidWorksOptions _solidWorksOptions;
    private readonly ILogger<JobPollingService> _logger;
    /// <summary>
    /// Null while work is allowed; otherwise it holds the last refusal reason (empty for a null
    /// reason), so a repeated refusal with the same reason is not logged again.
    /// </summary>
    private string? _refusal;

    public JobPollingService(
        ISyviRaApiClient api,
        IEntitlementGateApi gate,
        IJobProcessor jobs,
        IFusionCatalogProcessor catalog,
        IAuthenticationService authentication,
        ISolidWorksService solidWorks,
        IOptions<JobPollingOptions> polling,
        IOptions<SolidWorksOptions> solidWorksOptions,
        ILogger<JobPollingService> logger)
    {
        _api = api;
        _gate = gate;
        _jobs = jobs;
        _catalog = catalog;
        _authentication = authentication;
        _solidWorks = solidWorks;
        _polling = polling.Value;
        _solidWorksOptions = solidWorksOptions.Value;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Worker polling every {Interval} s for up to {Batch} jobs", _polling.IntervalSeconds, _polling.BatchSize);
        // A zero or negative IntervalSeconds becomes 1 s. If a poll outlasts the interval, the
        // next one starts at once rather than in a burst of missed ticks.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(Math.Max(1, _polling.IntervalSeconds)));
        // The first poll runs immediately rather than after one interval. The loop ends when
        // stoppingToken cancels the wait.
        do
        {
            await PollOnceAsync(stoppingToken);
        }
        while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // The base stop cancels stoppingToken and waits for ExecuteAsync to end, so SolidWorks is
        // shut down only after the current poll finishes or gives up.
        await base.StopAsync(cancellationToken);
        await _solidWorks.StopAsync();
    }

    private async Task PollOnceAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The gate comes first, so a refusal also skips recovery, job fetching and the catalog
            // step.
            var verdict = await _gate.GetGateAsync();
            if (!verdict.Allowed)
            {
                // The refusal is logged when it begins or its reason changes, not on every poll.
                if (_refusal != (verdict.Reason ?? string.Empty))
                {
                    _logger.LogWarning("The licence does not allow work now ({Mode}): {Reason}", verdict.Mode, verdict.Reason);
                }

                _refusal = verdict.Reason ?? string.Empty;
                return;
            }

            // Cleared so that a later refusal, even one with the same reason, is logged again.
            _refusal = null;
            // Recovery runs before fetching, so jobs returned to the queue can be picked up in
            // this same batch.
            var recovered = await _api.RecoverStuckJobsAsync(_polling.StuckJobTimeoutMinutes);
            if (recovered.Success && recovered.Data > 0)
            {
                _logger.LogWarning("{Count} stuck jobs were returned to the queue", recovered.Data);
            }

            var pending = await _api.GetPendingJobsAsync(_polling.BatchSize);
            if (pending.Success && pending.Data is { Count: > 0 } jobs)
            {
                // At most MaxConcurrentJobs jobs (at least 1) run at once. The first exception
                // cancels the remaining jobs and is rethrown into the catches below, which also
                // skips the catalog step for this poll.
                await Parallel.ForEachAsync(
                    jobs,
                    new ParallelOptions
                    {
                        MaxDegreeOfParallelism = Math.Max(1, _solidWorksOptions.MaxConcurrentJobs),
                        CancellationToken = cancellationToken
                    },
                    async (job, token) => await _jobs.ProcessJobAsync(job, token));
            }

            // Runs only after every job in the batch has completed.
            await _catalog.ProcessOneAsync(cancellationToken);
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Dropping the token makes the next poll's Refit header getter ask the authentication
            // service for a new one.
            _authentication.InvalidateToken();
            _logger.LogWarning("The API refused the worker's token; signing in again on the next poll");
        }
        catch (Exception ex) when (ex is HttpRequestException or { InnerException: HttpRequestException })
        {
            _logger.LogWarning("The API is not reachable: {Error}", ex.Message);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Once shutdown is requested this catch no longer applies, so cancellation ends
            // ExecuteAsync instead of being logged as a failure.
            _logger.LogError(ex, "Polling failed: {Error}", ex.Message);
        }
    }
}
