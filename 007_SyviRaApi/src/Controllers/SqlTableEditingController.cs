/*
 * Binds a stored lookup table, whose rows live as a JSON array in DataJson, to a SQL Server table
 * and keeps the two in step. A binding (connection request plus column metadata) is read through
 * Load, which falls back to a per-user protected file and copies it into SqlTableLinkStore, or it
 * is found by ResolveSource or set explicitly by Link. Save turns the difference between the
 * client's original and edited rows into per-row edits with ValidateRows, applies them under a
 * serializable transaction with per-row checks, and then replaces DataJson with a fresh Snapshot.
 * MutateRowAsync, InsertServerRowAsync and SynchronizeLinkedAsync follow the same pattern for row
 * inserts, deletes and refreshes. Save and those three methods hold the gate
 * SqlTableLinkStore.Gate returns for the table id, and each writes SQL first and the local copy
 * second.
 */
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.DTOs.LookupTables;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Configuration;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Data;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Every action needs the Admin role and is never response-cached; the body cap equals MaxBytes,
/// 67,108,864 = 64 × 1,048,576 bytes.
/// </summary>
[ApiController]
[Route("api/lookuptables/{id:int}/sql")]
[Authorize(Roles = "Admin")]
[ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
[RequestSizeLimit(67_108_864)]
public sealed class SqlTableEditingController : LocalizedControllerBase
{
    /// <summary>
    /// Row ceiling for both directions: Snapshot reads MaxRows + 1 rows to detect overflow, and the
    /// validators reject incoming arrays longer than this.
    /// </summary>
    private const int MaxRows = 100_000;
    /// <summary>
    /// UTF-8 byte ceiling applied to incoming JSON strings and to the running total of row JSON in
    /// Snapshot.
    /// </summary>
    private const int MaxBytes = 67_108_864;

    private readonly AppDbContext context;
    private readonly IOptions<StorageOptions> storage;
    private readonly IDataProtectionProvider protection;

    public SqlTableEditingController(AppDbContext context, IOptions<StorageOptions> storage, IDataProtectionProvider protection)
    {
        this.context = context;
        this.storage = storage;
        this.protection = protection;
    }

    /// <summary>
    /// Falls back to the "sub" claim when no NameIdentifier claim exists; every action answers
    /// Unauthorized when both are missing.
    /// </summary>
    private string? UserId => User.FindFirstValue(ClaimTypes.NameIdentifier) ?? User.FindFirstValue("sub");
    /// <summary>
    /// Per-user file name: 64 uppercase hex characters of the SHA-256 of the user id, then "-" and
    /// the table id, so table 7 ends in "-7.protected".
    /// </summary>
    private string SourcePath(int id, string user) => Path.Combine(storage.Value.RootPath, "Data", "SqlTableSources",
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user))) + "-" + id + ".protected");
    /// <summary>
    /// The purpose chain includes the user id and table id, so a payload protected for one user and
    /// table cannot be unprotected under another pair.
    /// </summary>
    private IDataProtector Protector(int id, string user) => protection.CreateProtector("SyviRa.SqlTableSource.v1", user, id.ToString());
    /// <summary>
    /// The link store, keyed by table id alone, wins; only when it has nothing is the caller's own
    /// per-user file read, and a binding found there is copied into the store so the next call
    /// stops at the first lookup. The file itself is left in place.
    /// </summary>
    private SqlTableSourceBinding? Load(int id, string user)
    {
        var links = new SqlTableLinkStore(storage, protection);
        var existing = links.Load(id);
        if (existing is not null)
        {
            return existing;
        }
        var path = SourcePath(id, user);
        var legacy = System.IO.File.Exists(path)
            ? JsonSerializer.Deserialize<SqlTableSourceBinding>(Protector(id, user).Unprotect(System.IO.File.ReadAllText(path)))
            : null;
        if (legacy is not null)
        {
            links.Save(id, legacy);
        }
        return legacy;
    }

    /// <summary>
    /// The user argument is not used; bindings are saved per table id, so every user shares the
    /// same link.
    /// </summary>
    private void Store(int id, string user, SqlTableSourceBinding source) =>
        new SqlTableLinkStore(storage, protection).Save(id, source);

    /// <summary>
    /// Internal entry point for other callers; it only forwards to ResolveSource.
    /// </summary>
    internal Task<SqlTableSourceBinding?> EnsureSourceAsync(int id, string user, string? name, string json, CancellationToken ct) =>
        ResolveSource(id, user, name, json, ct);

    /// <summary>
    /// Returns an existing binding at once; otherwise searches every reachable database for a table
    /// named tableName, stores and returns the single match, throws when more than one distinct
    /// table matches, and returns null when none does.
    /// </summary>
    private async Task<SqlTableSourceBinding?> ResolveSource(int id, string user, string tableName, string dataJson, CancellationToken ct)
    {
        var existing = Load(id, user);
        if (existing is not null)
        {
            return existing;
        }
        var profilesController = new SqlConnectionProfilesController(storage, protection);
        // Profiles of every user in the database are searched, and the caller is added if absent
        // from that list.
        var owners = await context.Users.AsNoTracking().Select(owner => owner.Id).ToListAsync(ct);
        if (!owners.Contains(user))
        {
            owners.Add(user);
        }
        var profiles = owners.SelectMany(profilesController.ReadStoredProfiles).ToList();
        // An extra profile is built from a separately protected connection string; Encrypt becomes
        // true for every option other than Optional, so Mandatory and Strict both map to true.
        var systemPath = Path.Combine(storage.Value.RootPath, "Data", "customer-registration.protected");
        if (System.IO.File.Exists(systemPath))
        {
            var system = JsonSerializer.Deserialize<SyviRa.Api.Registration.CustomerRegistrationOptions>(
                protection.CreateProtector("SyviRa.CustomerRegistration.v1").Unprotect(System.IO.File.ReadAllText(systemPath)));
            if (!string.IsNullOrWhiteSpace(system?.ConnectionString))
            {
                var builder = new SqlConnectionStringBuilder(system.ConnectionString);
                profiles.Add(new SqlConnectionProfile
                {
                    Name = "Conexión SQL de SyviRa",
                    Connection = new SqlTableImportRequest
                    {
                        Server = builder.DataSource, Database = builder.InitialCatalog, User = builder.UserID, Password = builder.Password,
                        IntegratedSecurity = builder.IntegratedSecurity, Encrypt = builder.Encrypt != SqlConnectionEncryptOption.Optional, TrustServerCertificate = builder.TrustServerCertificate
                    }
                });
            }
        }
        // Profiles that already name a database are kept as they are; the others are expanded into
        // one profile per database the login can reach.
        var final = new List<SqlConnectionProfile>();
        foreach (var profile in profiles)
        {
            if (!string.IsNullOrWhiteSpace(profile.Connection.Database))
            {
                final.Add(profile);
                continue;
            }
            // A profile whose server cannot be opened is skipped with SqlException only; other
            // exceptions end the whole resolution.
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(profile.Connection, true));
            try { await connection.OpenAsync(ct); }
            catch (SqlException) { continue; }
            // database_id above 4 leaves out the system databases, state 0 keeps online databases,
            // and HAS_DBACCESS keeps those the login may enter.
            await using var databases = new SqlCommand("SELECT name FROM sys.databases WHERE database_id>4 AND state=0 AND HAS_DBACCESS(name)=1", connection);
            await using var reader = await databases.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // The serialize-deserialize round trip makes a separate copy per database, so
                // setting Database does not change the shared profile object.
                var imported = JsonSerializer.Deserialize<SqlTableImportRequest>(
                    JsonSerializer.Serialize(profile.Connection))!;
                imported.Database = reader.GetString(0);
                final.Add(new SqlConnectionProfile { Name = profile.Name, Connection = imported });
            }
        }
        // Profiles whose stored Table equals the wanted name, ignoring case, narrow the search;
        // when there are none, every expanded profile is searched.
        var named = final.Where(profile => string.Equals(profile.Connection.Table, tableName, StringComparison.OrdinalIgnoreCase)).ToArray();
        var matches = new Dictionary<string, SqlTableSourceBinding>(StringComparer.Ordinal);
        foreach (var selected in named.Length > 0 ? named : final.ToArray())
        {
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(selected.Connection, false));
            // Unlike the expansion loop, an open failure here is not caught and ends the
            // resolution.
            await connection.OpenAsync(ct);
            var found = new List<(string Schema, string Table)>();
            // Collects every schema in this database holding a table with the wanted name.
            await using (var find = new SqlCommand("SELECT s.name,t.name FROM sys.tables t JOIN sys.schemas s ON s.schema_id=t.schema_id WHERE t.name=@name", connection))
            {
                find.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = tableName;
                await using var reader = await find.ExecuteReaderAsync(ct);
                while (await reader.ReadAsync(ct))
                {
                    found.Add((reader.GetString(0), reader.GetString(1)));
                }
            }
            foreach (var item in found)
            {
                // The stored schema filters results only while searching the narrowed profiles,
                // and it is compared case-sensitively.
                if (named.Length > 0 && !string.IsNullOrWhiteSpace(selected.Connection.Schema) && !string.Equals(selected.Connection.Schema, item.Schema, StringComparison.Ordinal))
                {
                    continue;
                }
                var match = JsonSerializer.Deserialize<SqlTableImportRequest>(
                    JsonSerializer.Serialize(selected.Connection))!;
                match.Schema = item.Schema;
                match.Table = item.Table;
                // Column reading or row validation that throws here ends the whole search rather
                // than skipping this candidate, so the current DataJson must fit the table that is
                // found.
                var columns = await Columns(connection, null, match, ct);
                ValidateImportedRows(dataJson, columns);
                // The key uppercases the server, so the same table reached as "sql01" and "SQL01"
                // through two profiles counts once; TryAdd keeps the first binding seen.
                var key = JsonSerializer.Serialize(new[] { match.Server.ToUpperInvariant(), match.Database, match.Schema, match.Table });
                matches.TryAdd(key, new SqlTableSourceBinding(match, columns));
            }
        }
        // Two or more distinct tables leave the choice open, so nothing is stored.
        if (matches.Count > 1)
        {
            throw new InvalidOperationException(ApiTexts.SqlAmbiguousTable.Original());
        }
        var bound = matches.Count == 1 ? matches.Values.Single() : null;
        if (bound is not null)
        {
            Store(id, user, bound);
        }
        return bound;
    }
    [HttpGet("source")]
    public async Task<IActionResult> Source(int id, CancellationToken ct = default)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        var table = await context.LookupTables.FindAsync(new object[]{id}, ct);
        if (table is null) return NotFound();
        try
        {
            // Load can write: a binding found only in the per-user file is copied into the link
            // store during this read.
            var source = Load(id, user);
            // linked and editable both depend on the presence of a primary key; readOnlyColumns lists
            // key columns and columns that cannot be written.
            return Ok(new { found = source is not null, linked = source?.Columns.Any(c => c.PrimaryKey) == true, editable = source?.Columns.Any(c => c.PrimaryKey) == true, server = source?.Connection.Server, database = source?.Connection.Database, schema = source?.Connection.Schema, table = source?.Connection.Table, readOnlyColumns = source?.Columns.Where(column => column.PrimaryKey || column.ReadOnly).Select(column => column.Name).ToArray() ?? Array.Empty<string>() });
        }
        catch (SqlException)
        {
            return BadRequest(new { error = Text(ApiTexts.SqlSavedConnectionFailed) });
        }
        catch (InvalidOperationException error)
        {
            return BadRequest(new { error = Translate(error.Message) });
        }
    }
    /// <summary>
    /// Binds the table explicitly to the requested source, replacing any stored binding once the
    /// current DataJson passes validation against the source's columns.
    /// </summary>
    [HttpPut("source")]
    public async Task<IActionResult> Link(int id, SqlTableImportRequest source, CancellationToken ct)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        var table = await context.LookupTables.FindAsync(new object[]{id}, ct);
        if (table is null) return NotFound();
        try
        {
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(source, false));
            await connection.OpenAsync(ct);
            var columns = await Columns(connection, null, source, ct, false);
            ValidateImportedRows(table.DataJson, columns);
            Store(id, user, new SqlTableSourceBinding(source, columns));
            return Ok(new { ok = true, source.Server, source.Database, source.Schema, source.Table, readOnlyColumns = columns.Where(column => column.PrimaryKey || column.ReadOnly).Select(column => column.Name).ToArray() });
        }
        catch (Exception error) when (error is SqlException or InvalidOperationException or System.Text.Json.JsonException or ArgumentException)
        {
            // SQL failures get a fixed message; the other listed exceptions carry a message that
            // is passed through Translate.
            return BadRequest(new { error = error switch { SqlException => Text(ApiTexts.SqlLinkFailed), _ => Translate(error.Message) } });
        }
    }
    /// <summary>
    /// Same checks as Link without storing anything; returns the binding a caller can keep.
    /// </summary>
    public static async Task<SqlTableSourceBinding> ValidateSourceAsync(SqlTableImportRequest source, string json, CancellationToken ct)
    {
        await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(source, false));
        await connection.OpenAsync(ct);
        var columns = await Columns(connection, null, source, ct, false);
        ValidateImportedRows(json, columns);
        return new SqlTableSourceBinding(source, columns);
    }
    /// <summary>
    /// Serializes the whole table into a JSON array of objects keyed by column name, with DBNull as
    /// null. Rows come in primary-key order when a key exists and in server order otherwise. With
    /// MaxRows 100,000 the query asks for 100,001 rows, and reading the 100,001st throws because
    /// rows.Count is already 100,000. The byte total counts each row's JSON but not the brackets or
    /// commas of the array.
    /// </summary>
    private static async Task<string> Snapshot(SqlConnection connection, SqlTableImportRequest source, IReadOnlyList<SqlEditColumn> columns, CancellationToken ct, SqlTransaction? transaction = null)
    {
        var keys = columns.Where(column => column.PrimaryKey).ToArray();
        var qualified = SqlTableImportController.QuoteIdentifier(source.Schema) + "." + SqlTableImportController.QuoteIdentifier(source.Table);
        var order = string.Join(",", keys.Select(key => SqlTableImportController.QuoteIdentifier(key.Name)));
        await using var command = new SqlCommand($"SELECT TOP ({MaxRows + 1}) * FROM {qualified}" + (keys.Length == 0 ? "" : " ORDER BY " + order), connection, transaction) { CommandTimeout = 30 };
        await using var reader = await command.ExecuteReaderAsync(ct);
        var rows = new JsonArray();
        var bytes = 0;
        while (await reader.ReadAsync(ct))
        {
            if (rows.Count >= MaxRows) throw new InvalidOperationException(ApiTexts.SqlTableTooManyRowsKept.Original());
            var row = new JsonObject();
            for (var index = 0; index < reader.FieldCount; index++)
                row[reader.GetName(index)] = await reader.IsDBNullAsync(index, ct) ? null : JsonSerializer.SerializeToNode(reader.GetValue(index));
            bytes += Encoding.UTF8.GetByteCount(row.ToJsonString());
            if (bytes > MaxBytes) throw new InvalidOperationException(ApiTexts.SqlTableTooLargeKept.Original());
            rows.Add(row);
        }
        return rows.ToJsonString();
    }
    /// <summary>
    /// Refreshes DataJson from the linked SQL table under the gate, writing only when the content
    /// differs. Returns null for a missing table, and the unchanged table when no link exists.
    /// </summary>
    internal async Task<LookupTableDto?> SynchronizeLinkedAsync(int id, CancellationToken ct)
    {
        var gate = SqlTableLinkStore.Gate(id);
        await gate.WaitAsync(ct);
        try
        {
        var table = await context.LookupTables.FindAsync([id], ct);
        if (table is null) return null;
        // FindAsync may hand back an entity already tracked by this context, so the reload makes
        // the comparison and write start from the stored row.
        await context.Entry(table).ReloadAsync(ct);
        var link = new SqlTableLinkStore(storage, protection).Load(id);
        if (link is not null)
        {
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(link.Connection, false));
            await connection.OpenAsync(ct);
            var columns = await Columns(connection, null, link.Connection, ct, false);
            var json = await Snapshot(connection, link.Connection, columns, ct);
            if (!JsonNode.DeepEquals(JsonNode.Parse(table.DataJson), JsonNode.Parse(json)))
            {
                table.DataJson = json;
                table.UpdatedAt = DateTime.UtcNow;
                await context.SaveChangesAsync(ct);
            }
            // Column metadata is compared in order and re-saved only when the table's shape or
            // flags changed, keeping the stored binding current.
            if (!link.Columns.SequenceEqual(columns))
            {
                new SqlTableLinkStore(storage, protection).Save(id, new SqlTableSourceBinding(link.Connection, columns));
            }
        }
        return new LookupTableDto { Id = table.Id, Name = table.Name, Description = table.Description, DataJson = table.DataJson, CreatedAt = table.CreatedAt, UpdatedAt = table.UpdatedAt };
        }
        finally { gate.Release(); }
    }
    /// <summary>
    /// Table existence is checked before synchronizing; any SQL or validation failure maps to one
    /// refresh message.
    /// </summary>
    [HttpGet("live")]
    public async Task<IActionResult> Live(int id, CancellationToken ct)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        var table = await context.LookupTables.FindAsync(new object[]{id}, ct);
        if (table is null) return NotFound();
        try
        {
            var dto = await SynchronizeLinkedAsync(id, ct);
            return Ok(ApiResponse<LookupTableDto>.SuccessResult(dto!));
        }
        catch (Exception error) when (error is SqlException or InvalidOperationException)
        {
            return BadRequest(new { error = Text(ApiTexts.SqlRefreshFailed) });
        }
    }
    /// <summary>
    /// Saves edited rows either straight into DataJson when no SQL source is bound, or into SQL
    /// first and then DataJson, all under the gate for this table id.
    /// </summary>
    [HttpPut("data")]
    public async Task<IActionResult> Save(int id, SqlTableEditRequest request, CancellationToken ct)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        var gate = SqlTableLinkStore.Gate(id);
        await gate.WaitAsync(ct);
        try
        {
        var table = await context.LookupTables.FindAsync(new object[]{id}, ct);
        if (table is null) return NotFound();
        // Becomes true once SQL has committed, so a later failure is reported as a stale local
        // copy and not as a rejected save.
        var sqlCommitted = false;
        try
        {
            var source = Load(id, user)?.Connection;
            if (source is null)
            {
                // The size check runs before parsing, so oversized bodies are refused without
                // building a node tree; an empty array passes both checks.
                if (Encoding.UTF8.GetByteCount(request.DataJson) > MaxBytes)
                    return BadRequest(new { error = Text(ApiTexts.DataTooLarge) });
                if (System.Text.Json.Nodes.JsonNode.Parse(request.DataJson) is not JsonArray rows || rows.Any(row => row is not JsonObject))
                    return BadRequest(new { error = Text(ApiTexts.JsonObjectArrayRequired) });
                await context.Entry(table).ReloadAsync(ct);
                // Optimistic check: with stored [{"a":1}] and original [{"a":1}] the save
                // proceeds; if another writer stored [{"a":2}] the result is 409, unless the
                // stored rows already equal the new ones, so a repeated submit of the same save
                // succeeds.
                if (!JsonNode.DeepEquals(JsonNode.Parse(table.DataJson), JsonNode.Parse(request.OriginalJson))
                    && !JsonNode.DeepEquals(JsonNode.Parse(table.DataJson), rows))
                {
                    return Conflict(new { error = Text(ApiTexts.TableChangedNotOverwritten) });
                }
                table.DataJson = rows.ToJsonString();
                table.UpdatedAt = DateTime.UtcNow;
                await context.SaveChangesAsync(ct);
                return Ok(ApiResponse<LookupTableDto>.SuccessResult(new LookupTableDto { Id = table.Id, Name = table.Name, Description = table.Description,
                    DataJson = table.DataJson, CreatedAt = table.CreatedAt, UpdatedAt = table.UpdatedAt }, Text(ApiTexts.SavedToSyviRaJson)));
            }
            // Reloaded here as well, so the final SaveChanges writes over current values of the
            // tracked row.
            await context.Entry(table).ReloadAsync(ct);
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(source, false));
            await connection.OpenAsync(ct);
            // Serializable isolation with UPDLOCK and HOLDLOCK on each keyed read holds every
            // checked row until commit, so no other writer can change it between check and update;
            // throwing at any point disposes the uncommitted transaction, which rolls back.
            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(IsolationLevel.Serializable, ct);
            // Reading columns inside the transaction makes a keyless table come back all
            // read-only, and ValidateRows then rejects it for lacking a primary key.
            var columns = await Columns(connection, transaction, source, ct);
            var edits = ValidateRows(request.OriginalJson, request.DataJson, columns);
            var persisted = JsonNode.Parse(request.DataJson)!.AsArray();
            var keys = columns.Where(column => column.PrimaryKey).ToArray();
            var qualified = SqlTableImportController.QuoteIdentifier(source.Schema) + "." + SqlTableImportController.QuoteIdentifier(source.Table);
            foreach (var edit in edits)
            {
                await using var command = new SqlCommand { Connection = connection, Transaction = transaction, CommandTimeout = 30 };
                // Rows are located by the client's original key values, bound as @key0, @key1 and
                // so on, because ValidateRows forbids changing key columns.
                var where = string.Join(" AND ", keys.Select((key, index) => SqlTableImportController.QuoteIdentifier(key.Name) + "=@key" + index));
                for (var index = 0; index < keys.Length; index++) command.Parameters.AddWithValue("@key" + index, Value(edit.Original[keys[index].Name], keys[index].Type));
                command.CommandText = "SELECT * FROM " + qualified + " WITH (UPDLOCK,HOLDLOCK) WHERE " + where;
                var current = new JsonObject();
                await using (var reader = await command.ExecuteReaderAsync(ct))
                {
                    // No row means it was deleted or its key changed; a second row means the
                    // listed key columns do not identify one row.
                    if (!await reader.ReadAsync(ct)) throw new InvalidOperationException(ApiTexts.SqlRowMissingReopen.Original());
                    for (var index = 0; index < reader.FieldCount; index++)
                        current[reader.GetName(index)] = await reader.IsDBNullAsync(index, ct) ? null : JsonSerializer.SerializeToNode(reader.GetValue(index));
                    if (await reader.ReadAsync(ct)) throw new InvalidOperationException(ApiTexts.SqlKeyNotUnique.Original());
                }
                if (!edit.ChangedColumns.All(name => Equivalent(current[name], edit.Updated[name]))) // já aplicada em nova tentativa
                {
                    // Example: original Price 10, edited 12, server now 11. Since 11 is not 12,
                    // the edit is not yet applied, and since 11 is not 10, someone else changed
                    // the cell, so the whole transaction is abandoned.
                    if (edit.ChangedColumns.Any(name => !Equivalent(current[name], edit.Original[name])))
                        throw new InvalidOperationException(ApiTexts.SqlCellChanged.Original());
                    // The same command keeps its @key parameters, and @value0, @value1 and so on
                    // are added for the changed columns only.
                    var set = string.Join(",", edit.ChangedColumns.Select((name, index) => SqlTableImportController.QuoteIdentifier(name) + "=@value" + index));
                    for (var index = 0; index < edit.ChangedColumns.Length; index++)
                    {
                        var name = edit.ChangedColumns[index];
                        command.Parameters.AddWithValue("@value" + index, Value(edit.Updated[name], columns.Single(column => column.Name == name).Type));
                    }
                    command.CommandText = $"UPDATE {qualified} SET {set} WHERE {where}";
                    // Any affected-row count other than exactly one aborts and rolls back every
                    // edit in this save.
                    if (await command.ExecuteNonQueryAsync(ct) != 1) throw new InvalidOperationException(ApiTexts.SqlUpdateNotConfirmed.Original());
                }
                command.CommandText = "SELECT * FROM " + qualified + " WHERE " + where;
                await using var verify = await command.ExecuteReaderAsync(ct);
                if (!await verify.ReadAsync(ct)) throw new InvalidOperationException(ApiTexts.SqlRowRereadFailed.Original());
                var row = persisted.OfType<JsonObject>().Single(row => keys.All(key => Equivalent(row[key.Name], edit.Original[key.Name])));
                for (var index = 0; index < verify.FieldCount; index++)
                    if (row.ContainsKey(verify.GetName(index))) row[verify.GetName(index)] = await verify.IsDBNullAsync(index, ct) ? null : JsonSerializer.SerializeToNode(verify.GetValue(index));
            }
            // Commit comes before the snapshot, so DataJson is rebuilt from committed data read
            // outside the transaction.
            await transaction.CommitAsync(ct);
            sqlCommitted = true;
            table.DataJson = await Snapshot(connection, source, columns, ct);
            table.UpdatedAt = DateTime.UtcNow;
            await context.SaveChangesAsync(ct);
            return Ok(ApiResponse<LookupTableDto>.SuccessResult(new LookupTableDto { Id = table.Id, Name = table.Name, Description = table.Description,
                DataJson = table.DataJson, CreatedAt = table.CreatedAt, UpdatedAt = table.UpdatedAt }, Text(ApiTexts.SavedToSqlAndSyviRa)));
        }
        catch (Exception error) when (error is SqlException or InvalidOperationException or System.Text.Json.JsonException or ArgumentException or FormatException or OverflowException or DbUpdateException)
        {
            // After commit the SQL data is already changed, so every error becomes the copy-failed
            // message regardless of its type.
            return BadRequest(new { error = sqlCommitted ? Text(ApiTexts.SqlUpdatedCopyFailed) : error switch { SqlException => Text(ApiTexts.SqlChangesRejected), _ => Translate(error.Message) } });
        }
        }
        finally { gate.Release(); }
    }
    /// <summary>
    /// With a primary key, the rows are checked against themselves by ValidateRows, which yields no
    /// edits but enforces shape, present non-null keys and unique key values. For example, with key
    /// Id, [{"Id":1},{"Id":1}] is rejected. Keyless tables get only size, array shape, row count
    /// and column-name checks.
    /// </summary>
    public static void ValidateImportedRows(string json, IReadOnlyList<SqlEditColumn> columns)
    {
        if (columns.Any(c => c.PrimaryKey))
        {
            ValidateRows(json, json, columns);
            return;
        }
        if (Encoding.UTF8.GetByteCount(json) > MaxBytes) throw new InvalidOperationException(ApiTexts.DataTooLarge.Original());
        if (JsonNode.Parse(json) is not JsonArray rows) throw new JsonException(ApiTexts.ObjectArrayRequired.Original());
        if (rows.Count > MaxRows) throw new InvalidOperationException(ApiTexts.SqlTableTooManyRows.Original());
        var names = columns.Select(column => column.Name).ToHashSet(StringComparer.Ordinal);
        foreach (var item in rows)
        {
            if (item is not JsonObject row) throw new JsonException(ApiTexts.ObjectArrayRequired.Original());
            // Rows may omit columns but not name one the table lacks; names are compared
            // case-sensitively.
            if (row.Any(property => !names.Contains(property.Key))) throw new InvalidOperationException(ApiTexts.SqlColumnsMismatch.Original());
        }
    }
    /// <summary>
    /// Compares original and edited rows by position and returns one SqlRowEdit per row with
    /// changed cells. With key Id, before {"Id":5,"Name":"a"} and after {"Id":5,"Name":"b"} give
    /// identity "[5]" and changed ["Name"].
    /// </summary>
    public static List<SqlRowEdit> ValidateRows(string originalJson, string dataJson, IReadOnlyList<SqlEditColumn> columns)
    {
        if (Encoding.UTF8.GetByteCount(originalJson) > MaxBytes
            || Encoding.UTF8.GetByteCount(dataJson) > MaxBytes)
            throw new InvalidOperationException(ApiTexts.DataTooLarge.Original());
        if (System.Text.Json.Nodes.JsonNode.Parse(originalJson) is not JsonArray original
            || System.Text.Json.Nodes.JsonNode.Parse(dataJson) is not JsonArray updated)
            throw new JsonException(ApiTexts.ObjectArrayRequired.Original());
        // Equal counts let rows pair up by index, which also means rows cannot be added or removed
        // through this path.
        if (original.Count != updated.Count || original.Count > MaxRows) throw new InvalidOperationException(ApiTexts.SqlEditCellsOnly.Original());
        var keys = columns.Where(column => column.PrimaryKey).ToArray();
        if (keys.Length == 0) throw new InvalidOperationException(ApiTexts.SqlPrimaryKeyRequiredToUpdate.Original());
        var known = columns.ToDictionary(column => column.Name, StringComparer.Ordinal);
        var identities = new HashSet<string>(StringComparer.Ordinal);
        var edits = new List<SqlRowEdit>();
        for (var index = 0; index < original.Count; index++)
        {
            if (original[index] is not JsonObject before || updated[index] is not JsonObject after)
                throw new JsonException(ApiTexts.ObjectArrayRequired.Original());
            // Each edited row must carry exactly the same property names as its original, in any
            // order.
            if (!before.Select(p => p.Key).Order().SequenceEqual(after.Select(p => p.Key).Order()))
                throw new InvalidOperationException(ApiTexts.SqlColumnStructureChanged.Original());
            // Only the original row is checked against the table columns; the previous check
            // guarantees the edited row has the same names.
            if (before.Any(p => !known.ContainsKey(p.Key))) throw new InvalidOperationException(ApiTexts.SqlColumnsMismatch.Original());
            foreach (var key in keys) if (!before.TryGetPropertyValue(key.Name, out var value) || value is null)
                throw new InvalidOperationException(ApiTexts.SqlImportedPrimaryKeyMissing.Original());
            // The key values, serialized as a JSON array, form the row identity used to detect
            // duplicate keys.
            var identity = new JsonArray(keys.Select(key => before[key.Name]!.DeepClone()).ToArray()).ToJsonString();
            if (!identities.Add(identity)) throw new InvalidOperationException(ApiTexts.SqlDuplicatePrimaryKeys.Original());
            var changed = before.Where(property => !Equivalent(property.Value, after[property.Key])).Select(p => p.Key).ToArray();
            // known[name] cannot miss here because every name in the original row was checked
            // against the columns above.
            if (changed.Any(name => known[name].ReadOnly || known[name].PrimaryKey)) throw new InvalidOperationException(ApiTexts.SqlReadOnlyColumnsChanged.Original());
            if (changed.Length > 0) edits.Add(new SqlRowEdit(before, after, changed));
        }
        return edits;
    }
    /// <summary>
    /// Two JSON numbers that both parse as decimal compare by value, so 1.50, 1.5 and 15e-1 all
    /// count as equal. Everything else, including numbers outside the decimal range, goes to
    /// JsonNode.DeepEquals.
    /// </summary>
    public static bool Equivalent(System.Text.Json.Nodes.JsonNode? left, System.Text.Json.Nodes.JsonNode? right)
    {
        if (left is JsonValue { } leftValue && right is JsonValue { } rightValue
            && leftValue.GetValueKind() == System.Text.Json.JsonValueKind.Number
            && rightValue.GetValueKind() == System.Text.Json.JsonValueKind.Number
            && decimal.TryParse(leftValue.ToJsonString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var leftNumber)
            && decimal.TryParse(rightValue.ToJsonString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var rightNumber))
            return leftNumber == rightNumber;
        return JsonNode.DeepEquals(left, right);
    }
    /// <summary>
    /// Result columns by position: name, type name, identity flag, computed flag, generated-always
    /// type, and 1 or 0 for primary-key membership. Below major version 13 a constant 0 stands in
    /// for generated_always_type, so readers keep the same column order. Tables ('U') and views
    /// ('V') are both accepted.
    /// </summary>
    internal static string BuildColumnMetadataQuery(int serverMajorVersion)
    {
        var generated = serverMajorVersion >= 13 ? "c.generated_always_type" : "CAST(0 AS tinyint)";
        return "SELECT c.name, ty.name, c.is_identity, c.is_computed, " + generated + ", " +
               "CASE WHEN EXISTS (SELECT 1 FROM sys.indexes i JOIN sys.index_columns ic " +
               "ON ic.object_id=i.object_id AND ic.index_id=i.index_id " +
               "WHERE i.object_id=c.object_id AND i.is_primary_key=1 AND ic.column_id=c.column_id) THEN 1 ELSE 0 END " +
               "FROM sys.columns c JOIN sys.objects t ON t.object_id=c.object_id AND t.type IN ('U','V') " +
               "JOIN sys.schemas s ON s.schema_id=t.schema_id JOIN sys.types ty ON ty.user_type_id=c.user_type_id " +
               "WHERE s.name=@schema AND t.name=@table ORDER BY c.column_id";
    }
    /// <summary>
    /// Reads column metadata for the source table. A ServerVersion of "16.00.1000" parses to major
    /// 16. Identity, computed, generated, timestamp and rowversion columns become read-only.
    /// </summary>
    private static async Task<List<SqlEditColumn>> Columns(SqlConnection connection, SqlTransaction? transaction, SqlTableImportRequest source, CancellationToken ct, bool insertOnly = false)
    {
        var major = Version.Parse(connection.ServerVersion).Major;
        await using var command = new SqlCommand(BuildColumnMetadataQuery(major), connection, transaction);
        command.Parameters.Add("@schema", SqlDbType.NVarChar, 128).Value = source.Schema!;
        command.Parameters.Add("@table", SqlDbType.NVarChar, 128).Value = source.Table!;
        await using var reader = await command.ExecuteReaderAsync(ct);
        var columns = new List<SqlEditColumn>();
        while (await reader.ReadAsync(ct))
        {
            var system = reader.GetBoolean(2) || reader.GetBoolean(3) || reader.GetByte(4) != 0 ||
                         reader.GetString(1) is "timestamp" or "rowversion";
            columns.Add(new SqlEditColumn(reader.GetString(0), reader.GetString(1), system, reader.GetInt32(5) == 1));
        }
        // No rows means the schema and table pair was not found as a table or view.
        if (columns.Count == 0) throw new InvalidOperationException(ApiTexts.SqlTableMetadataMissing.Original());
        // Without a primary key every column is marked read-only, which makes Source report the
        // table as not editable and stops updates. insertOnly keeps the real flags so inserts can
        // still target keyless tables.
        if (!insertOnly && !columns.Any(column => column.PrimaryKey))
            return columns.Select(column => column with { ReadOnly = true }).ToList();
        return columns;
    }
    /// <summary>
    /// Turns a JSON cell into a SqlParameter value. Null becomes DBNull, numbers go through
    /// GetDecimal, booleans pass through, and strings stay strings except for binary-type columns,
    /// where they are base64-decoded. This matches how System.Text.Json serializes byte arrays in
    /// Snapshot. Objects and arrays are refused.
    /// </summary>
    private static object Value(System.Text.Json.Nodes.JsonNode? node, string type)
    {
        if (node is null) return DBNull.Value;
        var value = JsonSerializer.Deserialize<JsonElement>(node.ToJsonString());
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetDecimal(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String when type is "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => Convert.FromBase64String(value.GetString()!),
            JsonValueKind.String => value.GetString()!,
            _ => throw new InvalidOperationException(ApiTexts.SqlScalarRequired.Original())
        };
    }
    /// <summary>
    /// Both routes share MutateRowAsync; the DELETE route also reads its ProjectTableMutation from
    /// the request body.
    /// </summary>
    [HttpPost("rows")]
    public Task<IActionResult> InsertRow(int id, ProjectTableMutation request, CancellationToken ct) => MutateRowAsync(id, "insert", request, ct);
    [HttpDelete("rows")]
    public Task<IActionResult> DeleteRow(int id, ProjectTableMutation request, CancellationToken ct) => MutateRowAsync(id, "delete", request, ct);
    /// <summary>
    /// Inserts one row into the linked table and returns the names it left out. Column names match
    /// ignoring case, read-only or unknown names are dropped rather than refused, and keyless
    /// tables are allowed.
    /// </summary>
    internal async Task<string[]> InsertServerRowAsync(int id, JsonObject row, CancellationToken ct)
    {
        var gate = SqlTableLinkStore.Gate(id);
        await gate.WaitAsync(ct);
        try
        {
            var table = await context.LookupTables.FindAsync([id], ct) ?? throw new InvalidOperationException(ApiTexts.TableNoLongerExists.Original());
            var source = new SqlTableLinkStore(storage, protection).Load(id)?.Connection
                ?? throw new InvalidOperationException(ApiTexts.TableHasNoSqlSource.Original());
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(source, false));
            await connection.OpenAsync(ct);
            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(IsolationLevel.ReadCommitted, ct);
            var columns = await Columns(connection, transaction, source, ct, insertOnly: true);
            var writable = columns.Where(c => !c.ReadOnly).ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
            var rejected = row.Where(p => !writable.ContainsKey(p.Key)).Select(p => p.Key).ToArray();
            var fields = row.Where(p => writable.ContainsKey(p.Key)).Select(p => (Column: writable[p.Key], p.Value)).ToArray();
            // At least one writable column must remain after filtering, so a row of only unknown
            // names is refused.
            if (fields.Length == 0) throw new InvalidOperationException(ApiTexts.SqlNoMatchingColumns.Original());
            var qualified = SqlTableImportController.QuoteIdentifier(source.Schema) + "." + SqlTableImportController.QuoteIdentifier(source.Table);
            await using var command = new SqlCommand { Connection = connection, Transaction = transaction, CommandTimeout = 30 };
            for (var index = 0; index < fields.Length; index++)
                command.Parameters.AddWithValue("@v" + index, ServerValue(fields[index].Value, fields[index].Column.Type));
            command.CommandText = $"INSERT INTO {qualified} ({string.Join(",", fields.Select(f => SqlTableImportController.QuoteIdentifier(f.Column.Name)))}) VALUES ({string.Join(",", fields.Select((_, i) => "@v" + i))})";
            await command.ExecuteNonQueryAsync(ct);
            await transaction.CommitAsync(ct);
            // Errors while refreshing the local copy after the commit are caught and ignored; the
            // SQL insert stands and the rejected names are still returned.
            try { table.DataJson = await Snapshot(connection, source, columns, ct); table.UpdatedAt = DateTime.UtcNow; await context.SaveChangesAsync(ct); }
            catch (Exception error) when (error is SqlException or InvalidOperationException or DbUpdateException) { }
            return rejected;
        }
        finally { gate.Release(); }
    }
    private static object? ServerValue(System.Text.Json.Nodes.JsonNode? node, string type)
    {
        // Date-typed columns take a value that already reads as a DateTime as is, or an
        // invariant-culture date string; anything else goes through Value.
        if (type is "date" or "datetime" or "datetime2" or "smalldatetime" or "datetimeoffset" && node is JsonValue value && value.TryGetValue<DateTime>(out var date)) return date;
        if (type is "date" or "datetime" or "datetime2" or "smalldatetime" or "datetimeoffset" && node is JsonValue text
            && text.TryGetValue<string>(out var textValue) && DateTime.TryParse(textValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
            return parsed;
        return Value(node, type);
    }

    /// <summary>
    /// Inserts or deletes one row under the gate in a serializable transaction, and requires a
    /// primary key. The snapshot is taken inside the transaction before commit, so a failing
    /// snapshot, for example one over MaxRows after an insert, rolls the mutation back.
    /// </summary>
    internal async Task<IActionResult> MutateRowAsync(int id, string operation, ProjectTableMutation request, CancellationToken ct)
    {
        var gate = SqlTableLinkStore.Gate(id);
        await gate.WaitAsync(ct);
        var committed = false;
        try
        {
        try
        {
            var table = await context.LookupTables.FindAsync(new object[]{id}, ct);
            if (table is null) return NotFound();
            var source = new SqlTableLinkStore(storage, protection).Load(id)?.Connection;
            if (source is null) return BadRequest(new { error = Text(ApiTexts.TableHasNoSqlSource) });
            await using var connection = new SqlConnection(SqlTableImportController.BuildConnectionString(source, false));
            await connection.OpenAsync(ct);
            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync(IsolationLevel.Serializable, ct);
            var columns = await Columns(connection, transaction, source, ct);
            var keys = columns.Where(c => c.PrimaryKey).ToArray();
            if (keys.Length == 0) return BadRequest(new { error = Text(ApiTexts.SqlPrimaryKeyRequiredToWrite) });
            var qualified = SqlTableImportController.QuoteIdentifier(source.Schema) + "." + SqlTableImportController.QuoteIdentifier(source.Table);
            await using var command = new SqlCommand { Connection = connection, Transaction = transaction, CommandTimeout = 30 };
            if (operation == "insert")
            {
                // Unlike InsertServerRowAsync, every supplied name must match a writable column
                // exactly, including case, or the request is refused.
                if (request.Row.Any(p => !columns.Any(c => c.Name == p.Key && !c.ReadOnly))) return BadRequest(new { error = Text(ApiTexts.SqlRowInvalidColumns) });
                var fields = request.Row.ToArray();
                for (var i = 0; i < fields.Length; i++) command.Parameters.AddWithValue("@v" + i, Value(fields[i].Value, columns.Single(c => c.Name == fields[i].Key).Type));
                // An empty row inserts with DEFAULT VALUES.
                command.CommandText = fields.Length == 0 ? "INSERT INTO " + qualified + " DEFAULT VALUES" :
                    $"INSERT INTO {qualified} ({string.Join(",", fields.Select(p => SqlTableImportController.QuoteIdentifier(p.Key)))}) VALUES ({string.Join(",", fields.Select((_, i) => "@v" + i))})";
            }
            else if (operation == "delete")
            {
                var original = request.Original ?? throw new InvalidOperationException(ApiTexts.SqlOriginalRowMissing.Original());
                // Delete locates the row by the client's original key values, which must all be
                // present and non-null.
                if (keys.Any(key => original[key.Name] is null)) throw new InvalidOperationException(ApiTexts.SqlPrimaryKeyMissing.Original());
                var where = string.Join(" AND ", keys.Select((key, i) => SqlTableImportController.QuoteIdentifier(key.Name) + "=@k" + i));
                for (var i = 0; i < keys.Length; i++) command.Parameters.AddWithValue("@k" + i, Value(original[keys[i].Name], keys[i].Type));
                command.CommandText = "SELECT * FROM " + qualified + " WITH (UPDLOCK,HOLDLOCK) WHERE " + where;
                await using (var reader = await command.ExecuteReaderAsync(ct))
                {
                    if (!await reader.ReadAsync(ct)) return Conflict(new { error = Text(ApiTexts.SqlRowGone) });
                    var current = new JsonObject();
                    for (var i = 0; i < reader.FieldCount; i++)
                        current[reader.GetName(i)] = await reader.IsDBNullAsync(i, ct) ? null : JsonSerializer.SerializeToNode(reader.GetValue(i));
                    // Delete proceeds only when the locked row has the same column count and every
                    // value Equivalent to the client's original; any difference returns 409 and
                    // disposal rolls back.
                    if (current.Count != original.Count || current.Any(p => !original.ContainsKey(p.Key) || !Equivalent(p.Value, original[p.Key])))
                        return Conflict(new { error = Text(ApiTexts.SqlRowChangedNotDeleted) });
                }
                command.CommandText = "DELETE FROM " + qualified + " WHERE " + where;
            }
            else throw new ArgumentException(ApiTexts.UnsupportedRowOperation.Original());
            // The affected-row count is not checked here, unlike the update path in Save.
            await command.ExecuteNonQueryAsync(ct);
            var json = await Snapshot(connection, source, columns, ct, transaction);
            await transaction.CommitAsync(ct);
            committed = true;
            table.DataJson = json;
            table.UpdatedAt = DateTime.UtcNow;
            await context.SaveChangesAsync(ct);
            return Ok();
        }
        catch (Exception error) when (error is SqlException or InvalidOperationException or System.Text.Json.JsonException or ArgumentException or FormatException or OverflowException or DbUpdateException)
        {
            // After commit the wording reports only the local copy failure; before commit, SQL
            // errors get a fixed message and the others are passed through Translate.
            return BadRequest(new { error = committed ? Text(ApiTexts.SqlSavedLocalCopyFailed) : error switch { SqlException => Text(ApiTexts.SqlOperationRejected), _ => Translate(error.Message) } });
        }
        }
        finally { gate.Release(); }
    }
}
