/*
 * Hands export path requests to an outside responder and awaits its dependency lists. PrepareAsync
 * registers a request under a new Guid, ReadPending lists the waiting requests, and Complete
 * resolves one by id; each request is removed once its wait ends.
 */
using System.Collections.Concurrent;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Services;

public sealed class ProjectExportPreparation
{
    public sealed record Request(Guid Id, string[] Paths);
    public sealed record Result(Dictionary<string, string[]>? Dependencies, string? Error);
    private sealed record Pending(Request Request, TaskCompletionSource<Result> Completion);

    private readonly ConcurrentDictionary<Guid, Pending> pending = new();

    public Request[] ReadPending()
        => pending.Values.Select(p => p.Request).ToArray();

    /// <summary>
    /// Returns false for an unknown id or an already completed one, so later answers are ignored.
    /// </summary>
    public bool Complete(Guid id, Result result)
        => pending.TryGetValue(id, out var p) && p.Completion.TrySetResult(result);

    public async Task<Dictionary<string, string[]>> PrepareAsync(
        string[] paths,
        CancellationToken ct)
    {
        var request = new Request(Guid.NewGuid(), paths);
        var completion = new TaskCompletionSource<Result>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        pending[request.Id] = new Pending(request, completion);

        try
        {
            // A 20-second timeout becomes InvalidDataException below; cancellation propagates
            // unchanged.
            var result = await completion.Task.WaitAsync(TimeSpan.FromSeconds(20), ct);
            if (!string.IsNullOrEmpty(result.Error))
                throw new InvalidDataException(result.Error);
            var dependencies = new Dictionary<string, string[]>(
                result.Dependencies ?? [], StringComparer.OrdinalIgnoreCase);
            // Every requested path needs an entry with no null or blank file names; an empty list
            // passes.
            if (paths.Any(path =>
                !dependencies.TryGetValue(path, out var files) ||
                files == null ||
                files.Any(string.IsNullOrWhiteSpace)))
                throw new InvalidDataException(ApiTexts.ExportDependenciesFailed.Original());
            return dependencies;
        }
        catch (TimeoutException) { throw new InvalidDataException(ApiTexts.ExportPreparationFailed.Original()); }
        finally { pending.TryRemove(request.Id, out _); }
    }
}
