using System.Net;
using Refit;
using SyviRa.SwAddIn.Api;
using SyviRa.SwAddIn.SolidWorks;

namespace SyviRa.SwAddIn
{
    /// <summary>
    /// Counts of one "capture all features" run. Pending are features whose capture is not
    /// confirmed: an ambiguous failure that could not be checked, or features not sent after the run
    /// was interrupted.
    /// </summary>
    internal sealed record FeatureCaptureBatchResult(
        int Added,
        int Existing,
        int Failed,
        int Pending,
        bool Interrupted,
        bool Unauthorized);

    /// <summary>
    /// Sends the features of one model for capture, one request each, skipping those the inventory
    /// already holds, so existing captures keep their alias and assignments.
    /// </summary>
    internal static class FeatureCaptureBatch
    {
        /// <summary>
        /// A conflict counts as existing and another 4xx as an error. A 5xx, a network failure or a
        /// timeout may still have stored the feature, so isStored re-reads the inventory to decide;
        /// when that check fails too, the run is interrupted. A 401 interrupts the run and is
        /// reported as Unauthorized rather than thrown. Cancelling ct throws.
        /// </summary>
        internal static async Task<FeatureCaptureBatchResult> RunAsync(
            Guid projectId,
            Guid modelId,
            IReadOnlyList<SelectedFeatureInfo> features,
            IEnumerable<CapturedFeatureDto> inventory,
            Func<Guid, CreateCapturedFeatureDto, CancellationToken, Task<ApiEnvelope<CapturedFeatureDto>>> create,
            Action<CapturedFeatureDto> captured,
            Action<string> warn,
            CancellationToken ct,
            Func<string, CancellationToken, Task<bool>> isStored)
        {
            var known = new HashSet<string>(
                inventory.Where(f => f.CapturedModelId == modelId).Select(f => f.SwName),
                StringComparer.OrdinalIgnoreCase);
            int added = 0, existing = 0, failed = 0, pending = 0;
            bool interrupted = false, unauthorized = false;

            foreach (var feature in features)
            {
                ct.ThrowIfCancellationRequested();
                if (known.Contains(feature.SwName)) { existing++; continue; }
                // After an interruption the rest are only counted, not sent.
                if (interrupted) { pending++; continue; }

                var request = new CreateCapturedFeatureDto(
                    modelId,
                    feature.SwName,
                    feature.SwName,
                    feature.FeatureType,
                    feature.IsSuppressed,
                    feature.OperationOptions);
                try
                {
                    var response = await create(projectId, request, ct);
                    if (response.Data is not null)
                    {
                        added++;
                        known.Add(feature.SwName);
                        captured(response.Data);
                    }
                    else
                    {
                        failed++;
                        warn($"Feature '{feature.SwName}' was not captured: {response.Message}");
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    pending++;
                    interrupted = unauthorized = true;
                }
                catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
                {
                    existing++;
                    known.Add(feature.SwName);
                }
                catch (ApiException ex) when ((int)ex.StatusCode < 500)
                {
                    failed++;
                    warn($"Feature '{feature.SwName}' was rejected: {(int)ex.StatusCode} {ex.ReasonPhrase}");
                }
                catch (Exception ex)
                {
                    warn($"Feature '{feature.SwName}' capture is uncertain ({ex.Message}); checking the inventory.");
                    try
                    {
                        if (await isStored(feature.SwName, ct))
                        {
                            added++;
                            known.Add(feature.SwName);
                        }
                        else failed++;
                    }
                    catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                    catch (Exception check)
                    {
                        pending++;
                        interrupted = true;
                        unauthorized = check is ApiException { StatusCode: HttpStatusCode.Unauthorized };
                        warn($"Feature capture interrupted; '{feature.SwName}' could not be confirmed: {check.Message}");
                    }
                }
            }

            return new FeatureCaptureBatchResult(added, existing, failed, pending, interrupted, unauthorized);
        }
    }
}
