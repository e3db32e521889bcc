using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyviRa.Api.Controllers;
using SyviRa.Core.Configuration;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Api.Services;

/// <summary>
/// Records a successful generation in the tables the project declares
/// (<see cref="ProjectTableAccess"/>).
///
/// When a generation job finishes, one row is inserted into every table of the
/// project that is marked for automatic recording. The row holds
///
/// - the lot number the model instance was issued; when it has none, a number
///   carried in the job inputs (see <see cref="GenerationRecordWriter.AcceptedLot"/>)
///   or, failing that, <see cref="GenerationRecordWriter.LotNumber"/>,
/// - the customer number the user carries in <c>ApplicationUser.MetadataJson</c>
///   (<c>customerNumber</c>, then <c>internalUserNumber</c>),
/// - every <c>__record:&lt;column&gt;</c> value the model asked to be stored,
/// - the folder the job wrote to,
/// - and the completion time in the date column.
///
/// Dates are written in local time. The job's timestamps arrive as UTC and are
/// converted.
/// </summary>
public sealed class GenerationRecordWriter : IGenerationRecordWriter
{
    private readonly AppDbContext _db;
    private readonly IOptions<StorageOptions> _storage;
    private readonly IDataProtectionProvider _protection;
    private readonly UserManager<ApplicationUser> _users;
    private readonly ILogger<GenerationRecordWriter> _logger;

    public const string RecordPrefix = "__record:";
    public const string LotInput = "__lot";

    /// <summary>
    /// The per-user opt-out: <c>{ "createsOrders": false }</c> in the user's metadata
    /// keeps the user's jobs out of every table. Absent means <c>true</c>.
    /// </summary>
    public const string CreatesOrdersKey = "createsOrders";

    public GenerationRecordWriter(
        AppDbContext db,
        IOptions<StorageOptions> storage,
        IDataProtectionProvider protection,
        UserManager<ApplicationUser> users,
        ILogger<GenerationRecordWriter> logger)
    {
        _db = db;
        _storage = storage;
        _protection = protection;
        _users = users;
        _logger = logger;
    }

    /// <summary>
    /// Records the job in every table marked for automatic recording.
    ///
    /// Best effort: a generation that succeeded must not be reported as failed because
    /// the record could not be written. Failures are logged per table.
    /// </summary>
    public async Task WriteAsync(GenerationJob job, string outputFolder, CancellationToken ct = default)
    {
        // The instance names the project...
        var instance = await _db.ModelInstances.AsNoTracking()
            .Where(i => i.Id == job.ModelInstanceId)
            .Select(i => new { i.ProjectId, i.LotNumber })
            .SingleOrDefaultAsync(ct);
        // An instance that no longer exists leaves nothing to record and is not reported as an
        // error.
        if (instance is null) return;

        var tables = await _db.ProjectTableAccesses.AsNoTracking()
            .Where(a => a.ProjectId == instance.ProjectId && a.RecordOnGenerate)
            .ToListAsync(ct);
        if (tables.Count == 0) return;

        // ...and the identity the job was ordered for names the customer.
        var user = await _users.FindByIdAsync(job.CreatedBy);
        // A missing user has no metadata, which permits recording, so the job continues and fails
        // per table only where a customer number is needed.
        if (!CreatesOrders(user?.MetadataJson))
        {
            _logger.LogInformation(
                "Job {JobId}: user {UserId} does not create orders; no table was recorded",
                job.Id, job.CreatedBy);
            return;
        }
        var customer = CustomerNumber(user?.MetadataJson);

        // The job's timestamps are UTC; the rows are written in local time.
        var submitted = DateTime.SpecifyKind(job.CreatedAt, DateTimeKind.Utc).ToLocalTime();
        // A job that reports no completion time is dated at the moment it is recorded.
        var completed = DateTime.SpecifyKind(job.FinishedAt ?? DateTime.UtcNow, DateTimeKind.Utc).ToLocalTime();

        // Input JSON that is a valid array or scalar yields an empty object, so no "__record:"
        // values are copied. Input that does not parse throws here, before the per-table handling,
        // and leaves the job unrecorded in every table.
        var inputs = JsonNode.Parse(string.IsNullOrWhiteSpace(job.InputVariablesJson) ? "{}" : job.InputVariablesJson)
            as JsonObject ?? new JsonObject();

        // One SqlTableEditingController serves both the UI and this writer, so the
        // column policy is enforced once, not twice.
        var editor = new SqlTableEditingController(_db, _storage, _protection);

        foreach (var table in tables)
        {
            // Each table is written on its own, so a missing customer number or a failed insert
            // leaves the other tables recorded.
            try
            {
                var row = BuildRow(table, inputs, customer, submitted, outputFolder, completed,
                    issuedLot: instance.LotNumber);
                // The returned names are the row's columns the table could not take; the rest of
                // the row is still inserted.
                var skipped = await editor.InsertServerRowAsync(table.LookupTableId, row, ct);
                _logger.LogInformation(
                    "Job {JobId} recorded in table {Alias} with lot {Lot}",
                    job.Id, table.Alias, instance.LotNumber ?? LotNumber(customer, submitted));
                if (skipped.Length > 0)
                {
                    _logger.LogWarning(
                        "Job {JobId}: table {Alias} has no writable column for {Columns}; those values were not recorded",
                        job.Id, table.Alias, string.Join(", ", skipped));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Job {JobId} could not be recorded in table {Alias}", job.Id, table.Alias);
            }
        }
    }

    /// <summary>
    /// One row of the record.
    ///
    /// System columns are never taken from a <c>__record:</c> input; they are set last
    /// from their own values, so a stray input can never corrupt the customer number.
    /// </summary>
    public static JsonObject BuildRow(
        ProjectTableAccess target,
        JsonObject inputs,
        string customer,
        DateTime submittedLocal,
        string outputFolder,
        DateTime completedLocal,
        // The lot the instance was issued, when it has one; it takes precedence over
        // any number carried in the inputs.
        string issuedLot = null)
    {
        var systemColumns = SystemColumns(
            target.RecordCustomerColumn,
            target.RecordLotColumn,
            target.RecordOutputColumn,
            target.RecordDateColumn);
        var row = new JsonObject();
        foreach (var (key, value) in inputs)
        {
            if (!key.StartsWith(RecordPrefix, StringComparison.Ordinal)) continue;

            // The column name after the prefix is trimmed before use, so " Amount" and "Amount"
            // are one column; the first of them in input order is kept and later duplicates are
            // dropped.
            var column = key[RecordPrefix.Length..].Trim();
            if (column.Length == 0 ||
                systemColumns.Contains(column, StringComparer.OrdinalIgnoreCase) ||
                row.ContainsKey(column)) continue;

            // An object or an array cannot be stored in a column; the rest of the row
            // is not held up.
            if (value is not null &&
                value.GetValueKind() is JsonValueKind.Object or JsonValueKind.Array)
                continue;

            // The value is cloned because a JsonNode can belong to only one parent, and the inputs
            // object still holds the original.
            row[column] = value?.DeepClone();
        }

        // A customer number is required even when only the lot column is set, because every lot
        // number, issued or built here, starts with it.
        if (Has(target.RecordCustomerColumn) || Has(target.RecordLotColumn))
        {
            if (customer is null)
            {
                throw new InvalidOperationException(
                    "El usuario que generó el modelo no tiene número de cliente.");
            }
            // The number goes in as an integer whenever it is one; otherwise as text.
            if (Has(target.RecordCustomerColumn))
            {
                // A number such as "0042" parses as 42, so leading zeros are lost in the stored
                // value; text that does not parse, such as "A-17", is stored unchanged.
                row[target.RecordCustomerColumn] = long.TryParse(customer, out var number)
                    ? JsonValue.Create(number)
                    : JsonValue.Create(customer);
            }
            if (Has(target.RecordLotColumn))
            {
                row[target.RecordLotColumn] =
                    issuedLot
                    ?? AcceptedLot(inputs[RecordPrefix + target.RecordLotColumn], customer, submittedLocal)
                    ?? LotNumber(customer, submittedLocal);
            }
        }
        if (Has(target.RecordOutputColumn))
        {
            row[target.RecordOutputColumn] = outputFolder
                ?? throw new InvalidOperationException("El trabajo no informó de la carpeta de salida.");
        }
        if (Has(target.RecordDateColumn))
        {
            row[target.RecordDateColumn] = JsonValue.Create(completedLocal);
        }
        return row;
    }

    /// <summary>
    /// The customer number padded to four digits, followed by the submission time to
    /// the second. Submission time, so the number does not depend on how long the run
    /// took.
    /// </summary>
    public static string LotNumber(string customer, DateTime submittedLocal) =>
        $"{(customer ?? "").PadLeft(4, '0')}-{submittedLocal:yyyyMMdd-HHmmss}";

    /// <summary>
    /// The lot number carried in the job inputs, when it is one this run could have
    /// issued: for this customer, and issued no more than 24 hours before and no more
    /// than five minutes after submission.
    ///
    /// Null when the job carries none or the number does not qualify.
    /// </summary>
    public static string AcceptedLot(JsonNode sent, string customer, DateTime submittedLocal)
    {
        if (sent is not JsonValue value || !value.TryGetValue<string>(out var lot)) return null;

        // The prefix is padded the same way as in LotNumber, so customer "42" expects lots that
        // start with "0042-".
        var prefix = customer.PadLeft(4, '0') + "-";
        if (!lot.StartsWith(prefix, StringComparison.Ordinal) ||
            !DateTime.TryParseExact(lot[prefix.Length..], "yyyyMMdd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var issued))
        {
            return null;
        }
        // The window is measured from submission: for a job submitted at 10:00 a lot issued from
        // 10:00 the day before up to 10:05 is accepted, and one issued at 10:06 is not.
        return issued >= submittedLocal.AddHours(-24)
            && issued <= submittedLocal.AddMinutes(5)
            ? lot
            : null;
    }

    public static List<string> SystemColumns(params string[] columns) =>
        columns.Where(Has).Select(c => c.Trim()).ToList();

    /// <summary>
    /// The customer number the user carries, by the two aliases the convention names.
    /// </summary>
    public static string CustomerNumber(string metadataJson)
    {
        try
        {
            using var document = JsonDocument.Parse(
                string.IsNullOrWhiteSpace(metadataJson) ? "{}" : metadataJson);
            // A valid JSON value that is not an object, such as an array, carries no customer
            // number.
            if (document.RootElement.ValueKind is not JsonValueKind.Object) return null;

            foreach (var alias in new[] { "customerNumber", "internalUserNumber" })
            {
                // Only string values count; a numeric customerNumber is skipped and the next alias
                // is tried.
                if (document.RootElement.TryGetProperty(alias, out var number) &&
                    number.ValueKind == JsonValueKind.String &&
                    !string.IsNullOrWhiteSpace(number.GetString()))
                {
                    return number.GetString().Trim();
                }
            }
        }
        catch (JsonException)
        {
            // No usable metadata is no customer number; the caller says so.
        }
        return null;
    }

    /// <summary>
    /// Whether the user's metadata permits a job's output to be recorded.
    ///
    /// An explicit <c>false</c> - and only one - opts out; anything else, including
    /// metadata that does not parse or is missing, permits.
    /// </summary>
    public static bool CreatesOrders(string metadataJson)
    {
        try
        {
            using var document = JsonDocument.Parse(
                string.IsNullOrWhiteSpace(metadataJson) ? "{}" : metadataJson);
            // Only the JSON literal false opts out; the string "false" or the number 0 leaves
            // recording on.
            return document.RootElement.ValueKind is not JsonValueKind.Object ||
                   !document.RootElement.TryGetProperty(CreatesOrdersKey, out var flag) ||
                   flag.ValueKind != JsonValueKind.False;
        }
        catch (JsonException)
        {
            return true;
        }
    }

    /// <summary>
    /// Sets or clears the opt-out in the metadata, preserving every other key.
    /// Metadata that does not parse is replaced - it carried no valid flag either way.
    /// </summary>
    public static string WithCreatesOrders(string metadataJson, bool createsOrders)
    {
        // When the flag already has the wanted meaning, the metadata is returned unchanged,
        // including text that does not parse.
        if (CreatesOrders(metadataJson) == createsOrders) return metadataJson;

        JsonObject metadata;
        try
        {
            // Metadata that is valid JSON but not an object is replaced by an empty object when
            // the flag changes.
            metadata = JsonNode.Parse(
                           string.IsNullOrWhiteSpace(metadataJson) ? "{}" : metadataJson)
                       as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            metadata = new JsonObject();
        }

        // Absent is the same as true.
        if (createsOrders) metadata.Remove(CreatesOrdersKey);
        else metadata[CreatesOrdersKey] = false;
        return metadata.ToJsonString();
    }

    private static bool Has(string column) => !string.IsNullOrWhiteSpace(column);
}
