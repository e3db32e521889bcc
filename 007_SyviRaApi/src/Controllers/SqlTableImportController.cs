/*
 * Lets an Admin browse a SQL Server instance named in the request body and pull one table's rows
 * into the API as JSON. Every call posts the same connection settings to one action, and its route
 * segment picks the step: list databases, list tables and views, list a table's columns, or
 * import. Each call builds its own connection through BuildConnectionString and opens it. Open
 * failures become a 502 whose title comes from SqlFailureMessage and IsCertificateFailure. Import
 * reads rows under a row count and an estimated byte budget, and it rejects the whole result once
 * either is exceeded.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Connection settings and the chosen object, bound from the JSON body. Schema and Table are
/// checked only for the columns and import steps, and User and Password are not applied when
/// IntegratedSecurity is set.
/// </summary>
public sealed class SqlTableImportRequest
{
    [Required, StringLength(256)]
    public string Server { get; set; } = "";
    [StringLength(128)]
    public string Database { get; set; } = "";
    [StringLength(128)]
    public string User { get; set; } = "";
    [StringLength(1024)]
    public string Password { get; set; } = "";
    public bool IntegratedSecurity { get; set; }
    public bool Encrypt { get; set; } = true;
    public bool TrustServerCertificate { get; set; }
    [StringLength(128)]
    public string Schema { get; set; } = "";
    [StringLength(128)]
    public string Table { get; set; } = "";
}

[ApiController]
[Route("api/lookup-table-import")]
[Authorize(Roles = "Admin")]
[ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
public sealed class SqlTableImportController : LocalizedControllerBase
{
    /// <summary>
    /// Import fails with a 400 on reading a row past this count, so a table of exactly 100,000 rows
    /// still imports.
    /// </summary>
    public const int MaximumRows = 100000;
    /// <summary>
    /// Budget of 67,108,864 for the size estimate that Read adds up per value; it is not the length
    /// of the serialized JSON.
    /// </summary>
    public const int MaximumBytes = 64 * 1024 * 1024;

    /// <summary>
    /// Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]" and the
    /// bracket stays part of the name.
    /// </summary>
    public static string QuoteIdentifier(string name) =>
        "[" + name.Replace("]", "]]") + "]";

    /// <summary>
    /// A certificate failure wins over every other mapping, whether it comes from the flag or from
    /// either negative number. Listed numbers map to fixed texts, and any other number, such as 0,
    /// falls to the generic text that carries the number itself.
    /// </summary>
    public static string SqlFailureMessage(
        int number,
        bool certificateFailure,
        ApiLanguage language = ApiLanguage.Unspecified) => certificateFailure || number is -2146893022 or -2146893019
            ? ApiTexts.SqlCertificateRejected.Format(language)
            : number switch
            {
                2 or 53 or 10060 or 10061 or 11001 => ApiTexts.SqlInstanceUnreachable.Format(language),
                -2 => ApiTexts.SqlTimeout.Format(language),
                18456 or 18452 => ApiTexts.SqlLoginRejected.Format(language),
                18470 => ApiTexts.SqlLoginDisabled.Format(language),
                18487 or 18488 => ApiTexts.SqlPasswordExpired.Format(language),
                4060 or 916 => ApiTexts.SqlDatabaseAccessDenied.Format(language),
                297 or 229 or 230 => ApiTexts.SqlReadPermissionDenied.Format(language),
                40 or 26 => ApiTexts.SqlInstanceUnreachable.Format(language),
                _ => ApiTexts.SqlConnectionRejected.Format(language, number),
            };

    /// <summary>
    /// Walks the exception and its chain of inner exceptions, matching the English or the Spanish
    /// word for certificate in any message without regard to case.
    /// </summary>
    private static bool IsCertificateFailure(Exception error)
    {
        for (Exception? current = error; current is not null;
            current = current.InnerException)
            if (current.Message.Contains("certificate", StringComparison.OrdinalIgnoreCase) ||
                current.Message.Contains("certificado", StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    /// <summary>
    /// Listing databases connects to master because no database is chosen yet. Otherwise Database
    /// is used as given, and an empty value lets the server pick the login's default.
    /// </summary>
    public static string BuildConnectionString(SqlTableImportRequest request,
        bool listDatabases)
    {
        // When Encrypt is false, the option maps to Optional rather than to no encryption. Pooling
        // is off, so each request opens and closes its own physical connection within a 10-second
        // connect timeout.
        var cs = new SqlConnectionStringBuilder
        {
            DataSource = request.Server.Trim(),
            InitialCatalog = listDatabases ? "master" : request.Database,
            IntegratedSecurity = request.IntegratedSecurity,
            Encrypt = request.Encrypt ? SqlConnectionEncryptOption.Mandatory
                : SqlConnectionEncryptOption.Optional,
            TrustServerCertificate = request.TrustServerCertificate,
            ConnectTimeout = 10,
            ApplicationName = "SyviRa table import",
            Pooling = false,
        };
        // Credentials are set only for SQL logins; with integrated security, the identity of the
        // API process connects.
        if (!request.IntegratedSecurity)
        {
            cs.UserID = request.User;
            cs.Password = request.Password;
        }

        return cs.ConnectionString;
    }

    [HttpPost("{operation}")]
    public async Task<IActionResult> Read(string operation,
        [FromBody] SqlTableImportRequest request, CancellationToken ct)
    {
        // An unknown operation gets 404 before any connection is attempted.
        if (operation is not "databases" and not "tables" and not "columns"
            and not "import")
            return NotFound();
        await using SqlConnection connection =
            new(BuildConnectionString(request, operation == "databases"));
        // SqlException numbers go through SqlFailureMessage. Other exceptions become a 502 only
        // when a message in their chain mentions a certificate, and anything else propagates.
        try { await connection.OpenAsync(ct); }
        catch (SqlException ex) { return Problem(statusCode: 502, title: SqlFailureMessage(ex.Number, IsCertificateFailure(ex), Language)); }
        catch (Exception ex) when (IsCertificateFailure(ex))
        {
            return Problem(statusCode: 502, title: SqlFailureMessage(0, true, Language));
        }

        if (operation == "databases")
        {
            await using SqlCommand command = new(
                "SELECT name FROM sys.databases WHERE state = 0 AND user_access = 0 ORDER BY name",
                connection) { CommandTimeout = 15 };
            await using SqlDataReader reader = await command.ExecuteReaderAsync(
                System.Data.CommandBehavior.SequentialAccess |
                System.Data.CommandBehavior.SingleResult, ct);
            List<string> values = [];
            while (await reader.ReadAsync(ct))
                values.Add(reader.GetString(0));
            // The database names go back as a bare array, unlike the columns step, which wraps its
            // list in ApiData.
            return Ok(values);
        }

        if (operation == "tables")
        {
            // The tables and views of the chosen database, as the Admin's import dialog lists them.
            await using SqlCommand command = new(
                "SELECT s.name, o.name, CASE o.type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END FROM sys.objects o " +
                "JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U', 'V') AND o.is_ms_shipped = 0 ORDER BY s.name, o.name",
                connection) { CommandTimeout = 15 };
            await using SqlDataReader reader = await command.ExecuteReaderAsync(ct);
            List<object> tables = [];
            while (await reader.ReadAsync(ct))
                tables.Add(new { schema = reader.GetString(0), name = reader.GetString(1), objectType = reader.GetString(2) });
            return Ok(tables);
        }

        // Columns and import both need a schema and a table; databases and tables returned before this check.
        if (string.IsNullOrWhiteSpace(request.Schema) ||
            string.IsNullOrWhiteSpace(request.Table))
            return Problem(statusCode: 400, title: Validation("SelectTable"));
        if (operation == "columns")
        {
            // Lists only the non-identity columns of base tables, in declaration order. A view is
            // not in sys.tables, so it yields an empty list.
            const string sql = """
            SELECT c.name
            FROM sys.columns AS c
            INNER JOIN sys.tables AS t ON t.object_id = c.object_id
            INNER JOIN sys.schemas AS s ON s.schema_id = t.schema_id
            WHERE s.name = @schema AND t.name = @table AND c.is_identity = 0
            ORDER BY c.column_id
            """;
            await using SqlCommand command = new(sql, connection) { CommandTimeout = 15 };
            // The names are bound as parameters and matched as given, so an unknown schema or
            // table returns an empty list rather than an error.
            command.Parameters.AddWithValue("@schema", request.Schema);
            command.Parameters.AddWithValue("@table", request.Table);
            await using SqlDataReader reader = await command.ExecuteReaderAsync(
                System.Data.CommandBehavior.SequentialAccess |
                System.Data.CommandBehavior.SingleResult, ct);
            List<string> values = [];
            while (await reader.ReadAsync(ct))
                values.Add(reader.GetString(0));
            return Ok(new ApiData<IReadOnlyCollection<string>>(values));
        }

        // Object names cannot be passed as parameters, so schema and table are bracket-quoted into
        // the text, as in [dbo].[Orders].
        string table = QuoteIdentifier(request.Schema) + '.' +
            QuoteIdentifier(request.Table);
        string select = "SELECT * FROM " + table;
        await using SqlCommand rows = new(select, connection) { CommandTimeout = 30 };
        await using SqlDataReader data = await rows.ExecuteReaderAsync(
            System.Data.CommandBehavior.SequentialAccess |
            System.Data.CommandBehavior.SingleResult, ct);
        List<Dictionary<string, object?>> result = [];
        int totalBytes = 0;
        while (await data.ReadAsync(ct))
        {
            // The check runs before the row is built, so it fires on the 100,001st row and
            // discards everything read so far.
            if (result.Count == MaximumRows)
                return Problem(statusCode: 400, title: Validation("SqlImportLimitRows"));
            Dictionary<string, object?> row = new(data.FieldCount,
                StringComparer.Ordinal);
            int rowBytes = 0;
            for (int index = 0; index < data.FieldCount; index++)
            {
                object? value = await data.IsDBNullAsync(index, ct)
                    ? null : await data.GetFieldValueAsync<object>(index, ct);
                // Adds the column-name length plus UTF-8 bytes for text, four per byte for binary
                // clamped to int.MaxValue, 32 for any other value and 0 for null. A Name column
                // holding "héllo" counts 4 + 6 = 10.
                rowBytes += data.GetName(index).Length + (value switch
                {
                    null => 0,
                    string text => System.Text.Encoding.UTF8.GetByteCount(text),
                    byte[] bytes => (int)Math.Min(int.MaxValue, (long)bytes.Length * 4),
                    _ => 32,
                });
                // A later column with the same name overwrites the earlier value, although both
                // were counted in rowBytes.
                row[data.GetName(index)] = value;
            }

            // checked throws OverflowException for a sum beyond int.MaxValue, so a wrapped
            // negative total cannot slip under the limit.
            totalBytes = checked(totalBytes + rowBytes);
            if (totalBytes > MaximumBytes)
                return Problem(statusCode: 400, title: Validation("SqlImportLimitBytes"));
            result.Add(row);
        }

        // The Admin's import dialog reads the rows as JSON text and their count.
        return Ok(new { dataJson = System.Text.Json.JsonSerializer.Serialize(result), rowCount = result.Count });
    }

}
