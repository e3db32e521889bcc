/*
 * Queues catalog queries from an admin subject and hands them to worker processes that poll with
 * Claim and answer with Complete. All state lives in two in-memory dictionaries guarded by one
 * lock, and every public method first prunes stale sessions and requests against the injected
 * clock. A request moves from Pending to Running when claimed, then to Completed, Failed,
 * Cancelled or Expired, and stays readable for five minutes after that. A session ties one owner
 * and project to one worker subject and process, and it keeps the hub that the last successful
 * completion reported. Follow-up queries on that session therefore go to the same worker and must
 * come back from the same hub. Results are validated per operation and deep-copied on the way in
 * and out.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using SyviRa.Api.Localization;
using SyviRa.Core.Cad;

namespace SyviRa.Api.Services;

/// <summary>
/// Passing no time provider uses the system clock; a fake provider lets expiry be driven by hand.
/// </summary>
public sealed class FusionCatalogBroker(TimeProvider? timeProvider = null) {
    /// <summary>
    /// Caps the whole completion, serialized as UTF-8 JSON, at 1 MiB, not just its result.
    /// </summary>
    public const int MaximumResponseBytes = 1_048_576;
    /// <summary>
    /// A request expires 120 s after creation regardless of activity, a session after 10 idle
    /// minutes since LastActivity, and a finished request is dropped 5 minutes after it ended.
    /// </summary>
    private static readonly TimeSpan RequestLifetime = TimeSpan.FromSeconds(120), SessionLifetime = TimeSpan.FromMinutes(10), TerminalRetention = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; the same options are used
    /// for the size check and for Copy.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly TimeProvider clock = timeProvider ?? TimeProvider.System;
    /// <summary>
    /// Guards both dictionaries and the mutable fields of every Pending and Session they hold.
    /// </summary>
    private readonly object gate = new();
    private readonly Dictionary<Guid, Pending> requests = [];
    private readonly Dictionary<Guid, Session> sessions = [];

    public FusionCatalogStatus Create(Guid projectId, string adminSubject,
        CreateFusionCatalogRequest request, string? masterPath = null,
        FusionDocumentReference? design = null) {
        // Validation runs outside the lock because it touches only the request and the subject.
        ValidateRequest(request);
        RequireSubject(adminSubject);
        lock (gate) {
            var now = clock.GetUtcNow();
            Prune(now);
            Session? session = null;
            // Reusing a session requires it to exist, belong to the same subject and project, and
            // already know its hub. All failures share one 404, so foreign sessions look the same
            // as missing ones.
            if (request.CatalogSessionId is { } sessionId) {
                if (!sessions.TryGetValue(sessionId, out session)
                    || session.Owner != adminSubject
                    || session.Project != projectId || session.HubId is null)
                    throw new FusionCatalogException(404,
                        ApiTexts.FusionSessionUnavailable.Original());
            }
            // The 128 limit counts finished requests still inside retention; the per-subject limit
            // of 8 counts only Pending and Running ones.
            if (requests.Count >= 128
                || requests.Values.Count(p => p.Owner == adminSubject && IsActive(p)) >= 8)
                throw new FusionCatalogException(429,
                    ApiTexts.FusionTooManyQueries.Original());
            // Touching the session restarts its 10-minute idle window.
            if (session is not null) session.LastActivity = now;
            // The drawing list is copied, so later changes to the caller's list do not reach the
            // stored request.
            var item = new Pending(Guid.NewGuid(), adminSubject, projectId,
                request with { DrawingIds = request.DrawingIds?.ToList() }, now,
                session) { MasterPath = masterPath, Design = design };
            requests.Add(item.Id, item);
            return Status(item);
        }
    }

    public FusionCatalogStatus? Read(Guid projectId, string adminSubject, Guid requestId) {
        lock (gate) {
            var now = clock.GetUtcNow();
            Prune(now);
            if (!Owned(projectId, adminSubject, requestId, out var item)) return null;
            // The session may already have been pruned while the request still references it; only
            // a live session is touched.
            if (item.Session is not null && sessions.ContainsKey(item.Session.Id))
                item.Session.LastActivity = now;
            return Status(item);
        }
    }

    public FusionCatalogStatus? Cancel(Guid projectId, string adminSubject, Guid requestId) {
        lock (gate) {
            var now = clock.GetUtcNow();
            Prune(now);
            if (!Owned(projectId, adminSubject, requestId, out var item)) return null;
            // Only active requests change state; a finished one is returned as is. A Running
            // request cancelled here makes the worker's later Complete return false.
            if (IsActive(item)) Finish(item, "Cancelled", null, now);
            return Status(item);
        }
    }

    public FusionCatalogWork? Claim(string workerSubject, ClaimFusionCatalogRequest request) {
        RequireSubject(workerSubject);
        // The process id must not be Guid.Empty, and the worker name must pass Name with a
        // 100-character limit.
        if (request.WorkerSessionId == Guid.Empty || !Name(request.WorkerName, 100))
            throw new FusionCatalogException(400, ApiTexts.FusionInvalidWorker.Original());
        lock (gate) {
            var now = clock.GetUtcNow();
            Prune(now);
            // A process already holding a Running request gets nothing, so each worker process
            // handles one request at a time.
            if (requests.Values.Any(p => p.State == "Running"
                && p.Session?.Worker == workerSubject
                && p.Session.Process == request.WorkerSessionId))
                return null;
            // Takes the oldest Pending request that is either unbound or bound to exactly this
            // worker subject and process; session-bound requests wait for their own worker.
            var item = requests.Values
                .Where(p => p.State == "Pending" && (p.Session is null || (p.Session.Worker == workerSubject && p.Session.Process == request.WorkerSessionId)))
                .OrderBy(p => p.Created).FirstOrDefault();
            if (item is null) return null;
            // The first claim of an unbound request creates the session, owned by the requester
            // and bound to this worker, with no hub yet.
            if (item.Session is null) {
                item.Session = new(Guid.NewGuid(), item.Owner, item.Project,
                    workerSubject, request.WorkerSessionId, request.WorkerName, now);
                sessions.Add(item.Session.Id, item.Session);
            }
            item.Session.LastActivity = now;
            // A fresh lease on every claim; Complete must echo it back.
            item.Lease = Guid.NewGuid(); item.State = "Running";
            return new() {
                RequestId = item.Id, LeaseId = item.Lease,
                Operation = item.Request.Operation, MasterPath = item.MasterPath,
                Design = item.Design,
                ExpectedHubId = item.Session.HubId,
                FolderId = item.Request.FolderId,
                DrawingIds = item.Request.DrawingIds?.ToList(),
                Target = item.Request.Target, Offset = item.Request.Offset
            };
        }
    }

    public bool Complete(Guid requestId, string workerSubject, CompleteFusionCatalogRequest completion) {
        lock (gate) {
            var now = clock.GetUtcNow();
            Prune(now);
            // An unknown id, a request that is not Running, or a worker, process or lease mismatch
            // returns false without touching the request.
            if (!requests.TryGetValue(requestId, out var item)
                || item.State != "Running" || item.Session is not { } session
                || session.Worker != workerSubject
                || session.Process != completion.WorkerSessionId
                || item.Lease != completion.LeaseId)
                return false;
            // Once a hub is known, a different non-empty hub fails the request. An empty hub skips
            // this check, but a successful completion then fails MetadataId below.
            if (session.HubId is not null && !string.IsNullOrEmpty(completion.HubId)
                && session.HubId != completion.HubId) {
                Finish(item, "Failed", ApiTexts.FusionHubChanged.Original(), now);
                return false;
            }
            try {
                // Oversized errors or bodies throw here and are caught below, which marks the
                // request Failed and rethrows a 400.
                if (completion.Error is { Length: > 2048 }
                    || JsonSerializer.SerializeToUtf8Bytes(completion, Json).Length
                    > MaximumResponseBytes)
                    throw new FusionCatalogException(400,
                        ApiTexts.FusionResponseTooLarge.Original());
                // A failure reported by the worker ends the request with the worker's text or a
                // default message; the session's hub and activity stay unchanged.
                if (!completion.Success) {
                    Finish(item, "Failed", string.IsNullOrWhiteSpace(completion.Error)
                        ? ApiTexts.FusionQueryFailed.Original() : completion.Error, now);
                    return true;
                }
                if (!MetadataId(completion.HubId) || !Name(completion.HubName))
                    throw new FusionCatalogException(400,
                        ApiTexts.FusionInvalidHub.Original());
                // A null result is rejected inside ValidateResult.
                ValidateResult(item.Request, completion.Result!);
                session.HubId = completion.HubId;
                session.HubName = completion.HubName;
                session.LastActivity = now;
                // Stores a copy so the stored result shares no objects with the worker's payload.
                item.Result = Copy(completion.Result!);
                Finish(item, "Completed", null, now);
                return true;
            } catch (Exception exception) when (
                exception is FusionCatalogException or CadConfigurationException) {
                Finish(item, "Failed", ApiTexts.FusionInvalidCatalog.Original(), now);
                throw new FusionCatalogException(400, exception.Message);
            }
        }
    }

    /// <summary>
    /// Unknown and foreign ids look the same to the caller; item is null when false is returned.
    /// </summary>
    private bool Owned(Guid project, string owner, Guid id, out Pending item) {
        if (requests.TryGetValue(id, out var found)
            && found.Owner == owner && found.Project == project) {
            item = found; return true;
        }
        item = null!;
        return false;
    }
    /// <summary>
    /// Sessions are pruned first, so requests bound to a just-removed session expire in the same
    /// pass. Both loops iterate over snapshots because they remove entries as they go.
    /// </summary>
    private void Prune(DateTimeOffset now) {
        foreach (var session in sessions.Values.Where(s => now - s.LastActivity >= SessionLifetime)
            .ToArray()) sessions.Remove(session.Id);
        foreach (var item in requests.Values.ToArray()) {
            if (IsActive(item) && (now - item.Created >= RequestLifetime
                || item.Session is not null && !sessions.ContainsKey(item.Session.Id)))
                Finish(item, "Expired", ApiTexts.FusionTimedOut.Original(), now);
            // A request expired in this pass gets Ended = now, so it is removed no earlier than a
            // later pass five minutes on, for example at 7:00 for one created at 0:00.
            if (item.Ended is { } end && now - end >= TerminalRetention) requests.Remove(item.Id);
        }
    }
    private static bool IsActive(Pending item) => item.State is "Pending" or "Running";
    /// <summary>
    /// Sets Ended, which starts the retention clock, and overwrites any earlier error.
    /// </summary>
    private static void Finish(Pending item, string state, string? error, DateTimeOffset now) {
        item.State = state; item.Error = error; item.Ended = now;
    }
    /// <summary>
    /// Source appears only once the session knows its hub; the result is copied so callers cannot
    /// alter the stored one.
    /// </summary>
    private static FusionCatalogStatus Status(Pending item) => new() {
        RequestId = item.Id, State = item.State, CatalogSessionId = item.Session?.Id,
        Source = item.Session?.HubId is null ? null : new()
        { WorkerName = item.Session.WorkerName,
          HubId = item.Session.HubId, HubName = item.Session.HubName },
        Result = item.Result is null ? null : Copy(item.Result), Error = item.Error
    };
    /// <summary>
    /// A JSON round trip gives a deep copy; anything the serializer skips is lost.
    /// </summary>
    private static FusionCatalogResult Copy(FusionCatalogResult result) =>
        JsonSerializer.Deserialize<FusionCatalogResult>(JsonSerializer.Serialize(result, Json), Json)!;
    private static void RequireSubject(string subject) {
        if (string.IsNullOrWhiteSpace(subject))
            throw new FusionCatalogException(401,
                ApiTexts.FusionSubjectRequired.Original());
    }
    private static void ValidateRequest(CreateFusionCatalogRequest request) {
        // Accepts one of four operations and an offset between 0 and 100000; an explicit
        // Guid.Empty session id is rejected, while null is allowed.
        if (request.Operation is not ("Projects" or "Folder" or "Resolve"
            or "Parameters") || request.Offset is < 0 or > 100000
            || request.CatalogSessionId == Guid.Empty)
            throw new FusionCatalogException(400,
                ApiTexts.FusionInvalidOperation.Original());
        // Folder and Resolve need an existing session, Projects may start a new one, and
        // Parameters must start a new one (checked below).
        if (request.Operation is not ("Projects" or "Parameters")
            && request.CatalogSessionId is null)
            throw new FusionCatalogException(400,
                ApiTexts.FusionOpenCatalogFirst.Original());
        // Folder needs a valid folder URN; every other operation must omit it.
        if (request.Operation == "Folder"
            ? !FolderId(request.FolderId) : request.FolderId is not null)
            throw new FusionCatalogException(400,
                ApiTexts.FusionInvalidFolder.Original());
        if (request.Operation == "Resolve") {
            // Resolve takes offset 0, a Part or Assembly target, and 1 to 20 distinct lineage URNs
            // compared ordinally.
            if (request.Offset != 0 || request.Target is not ("Part" or "Assembly")
                || request.DrawingIds is not { Count: >= 1 and <= 20 }
                || request.DrawingIds.Any(id => !FileId(id))
                || request.DrawingIds.Distinct(StringComparer.Ordinal).Count()
                    != request.DrawingIds.Count)
                throw new FusionCatalogException(400,
                    ApiTexts.FusionDrawingSelection.Original());
        } else if (request.Operation == "Parameters") {
            // Parameters needs a target but no drawings, no offset and no session, so it always
            // runs unbound and any worker may claim it.
            if (request.Target is not ("Part" or "Assembly")
                || request.DrawingIds is not null || request.Offset != 0
                || request.CatalogSessionId is not null)
                throw new FusionCatalogException(400,
                    ApiTexts.FusionParameterCaptureTarget.Original());
        } else if (request.DrawingIds is not null || request.Target is not null) {
            throw new FusionCatalogException(400,
                ApiTexts.FusionOnlyResolveSelects.Original());
        }
    }
    private static void ValidateResult(
        CreateFusionCatalogRequest request, FusionCatalogResult result) {
        // Every operation needs a non-null page of at most 100 entries.
        if (result is null || result.Entries is null || result.Entries.Count > 100)
            throw new FusionCatalogException(400, ApiTexts.FusionPageLimit.Original());
        if (request.Operation == "Parameters") {
            // Parameter results carry only parameters: at most 500, with a skipped count that is
            // null or non-negative.
            if (result.Entries.Count != 0 || result.DocumentSet is not null
                || result.NextOffset is not null || result.Parameters is null
                || result.Parameters.Count > 500
                || result.SkippedParameterCount is < 0)
                throw new FusionCatalogException(400,
                    ApiTexts.FusionInvalidParameterResponse.Original());
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var parameter in result.Parameters) {
                // Each name is a unique identifier of up to 100 characters, so "Length_1" passes
                // and "1Length" fails. The unit must come from the fixed list or be empty, the
                // value must be finite, and the expression must pass Name with up to 2048
                // characters.
                if (parameter is null || !Name(parameter.Name, 100)
                    || !Regex.IsMatch(parameter.Name, @"^[A-Za-z_][A-Za-z0-9_]*\z")
                    || !names.Add(parameter.Name)
                    || parameter.Unit is not ("mm" or "cm" or "in" or "m"
                        or "deg" or "rad" or "")
                    || !double.IsFinite(parameter.Value)
                    || !Name(parameter.Expression, 2048))
                    throw new FusionCatalogException(400,
                        ApiTexts.FusionInvalidParameter.Original());
            }
            return;
        }
        // All other operations must return an empty list, not null.
        if (result.Parameters is not { Count: 0 })
            throw new FusionCatalogException(400,
                ApiTexts.FusionUnexpectedParameters.Original());
        if (request.Operation == "Resolve") {
            // Resolve returns only a document set whose target matches the request and whose
            // drawing lineage ids, taken as a set, equal the requested ones.
            if (result.Entries.Count != 0 || result.NextOffset is not null
                || result.DocumentSet is null
                || result.DocumentSet.Target != request.Target)
                throw new FusionCatalogException(400,
                    ApiTexts.FusionUnexpectedResolved.Original());
            FusionDocumentSets.Validate([result.DocumentSet]);
            if (!request.DrawingIds!.ToHashSet(StringComparer.Ordinal)
                .SetEquals(result.DocumentSet.Drawings.Select(d => d.DataFileId)))
                throw new FusionCatalogException(400,
                    ApiTexts.FusionResolvedMismatch.Original());
            return;
        }
        // A next offset needs a non-empty page and must equal offset plus count, capped at 100000;
        // for example, offset 100 with 50 entries must give 150. Because && binds tighter than ||,
        // a document set fails on its own.
        if (result.DocumentSet is not null || result.NextOffset is { } next
            && (result.Entries.Count == 0
                || next != request.Offset + result.Entries.Count || next > 100000))
            throw new FusionCatalogException(400,
                ApiTexts.FusionInvalidPagination.Original());
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var entry in result.Entries) {
            // Entry ids must be unique within the page, compared ordinally.
            if (entry is null || !Name(entry.Name)
                || !ids.Add(entry.Id))
                throw new FusionCatalogException(400,
                    ApiTexts.FusionInvalidEntry.Original());
            // A Projects page holds only projects with a metadata id, a root folder URN and no
            // version. A Folder page holds folders without a version, or drawings with a lineage
            // URN and version 1 or higher, and never a root folder.
            if (request.Operation == "Projects"
                ? !(entry.Kind == "Project" && MetadataId(entry.Id)
                    && FolderId(entry.RootFolderId) && entry.Version is null)
                : entry.RootFolderId is not null
                    || !(entry.Kind == "Folder" && FolderId(entry.Id)
                            && entry.Version is null
                        || entry.Kind == "Drawing" && FileId(entry.Id)
                            && entry.Version >= 1))
                throw new FusionCatalogException(400,
                    ApiTexts.FusionInvalidEntryKind.Original());
        }
    }
    /// <summary>
    /// Non-empty, at most max characters, no leading or trailing whitespace, and no control
    /// characters.
    /// </summary>
    private static bool Name(string? value, int max = 200) =>
        value is { Length: > 0 } && value.Length <= max
        && value == value.Trim() && !value.Any(char.IsControl);
    /// <summary>
    /// Between 1 and 256 characters drawn from letters, digits and _ . : -.
    /// </summary>
    private static bool MetadataId(string? value) =>
        value is { Length: > 0 and <= 256 }
        && Regex.IsMatch(value, @"^[A-Za-z0-9_.:-]+\z");
    private static bool FolderId(string? value) =>
        value is not null && Regex.IsMatch(value,
            @"^urn:adsk\.wipprod:fs\.folder:co\.[A-Za-z0-9_-]{1,200}\z");
    private static bool FileId(string? value) =>
        value is not null && Regex.IsMatch(value,
            @"^urn:adsk\.wipprod:dm\.lineage:[A-Za-z0-9_-]{1,200}\z");

    /// <summary>
    /// Identity fields are fixed at creation; only the hub and the activity time change later.
    /// </summary>
    private sealed class Session(Guid id, string owner, Guid project,
        string worker, Guid process, string workerName, DateTimeOffset now) {
        public Guid Id { get; } = id;
        public string Owner { get; } = owner;
        public Guid Project { get; } = project;
        public string Worker { get; } = worker;
        public Guid Process { get; } = process;
        public string WorkerName { get; } = workerName;
        public string? HubId { get; set; }
        public string? HubName { get; set; }
        public DateTimeOffset LastActivity { get; set; } = now;
    }
    /// <summary>
    /// Session starts null for new queries and is set on first claim; State holds one of the six
    /// state strings used above.
    /// </summary>
    private sealed class Pending(
        Guid id, string owner, Guid project,
        CreateFusionCatalogRequest request, DateTimeOffset now, Session? session) {
        public Guid Id { get; } = id;
        public string Owner { get; } = owner;
        public Guid Project { get; } = project;
        public CreateFusionCatalogRequest Request { get; } = request;
        public string? MasterPath { get; init; }
        public FusionDocumentReference? Design { get; init; }
        public DateTimeOffset Created { get; } = now;
        public Session? Session { get; set; } = session;
        public Guid Lease { get; set; }
        public string State { get; set; } = "Pending";
        public string? Error { get; set; }
        public FusionCatalogResult? Result { get; set; }
        public DateTimeOffset? Ended { get; set; }
    }
}
