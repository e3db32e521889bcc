using Microsoft.Data.SqlClient;

namespace SyviRa.Api.Registration;

/// <summary>Browses the customer's SQL Server through its catalog views.</summary>
public sealed class SqlCustomerDirectoryBrowser : ICustomerDirectoryBrowser
{
    public Task<IReadOnlyList<string>> GetDatabasesAsync(string connectionString, CancellationToken ct) =>
        QueryAsync(connectionString, "SELECT name FROM sys.databases WHERE state = 0 AND HAS_DBACCESS(name) = 1 ORDER BY name",
            null, reader => reader.GetString(0), ct);

    public Task<IReadOnlyList<DirectoryObject>> GetObjectsAsync(string connectionString, CancellationToken ct) =>
        QueryAsync(connectionString,
            "SELECT s.name, o.name, CASE o.type WHEN 'V' THEN 'View' ELSE 'Table' END FROM sys.objects o " +
            "JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U', 'V') AND o.is_ms_shipped = 0 ORDER BY s.name, o.name",
            null, reader => new DirectoryObject(reader.GetString(0), reader.GetString(1), reader.GetString(2)), ct);

    /// <summary>The columns of a schema.name source; none when the connection cannot see it.</summary>
    public Task<IReadOnlyList<DirectoryColumn>> GetColumnsAsync(string connectionString, string source, CancellationToken ct)
    {
        var parts = source.Split('.', 2);
        if (parts.Length != 2) return Task.FromResult<IReadOnlyList<DirectoryColumn>>([]);
        return QueryAsync(connectionString,
            "SELECT c.name, t.name FROM sys.columns c JOIN sys.types t ON t.user_type_id = c.user_type_id " +
            "WHERE c.object_id = OBJECT_ID(@source) ORDER BY c.column_id",
            new SqlParameter("@source", string.Join(".", parts.Select(SqlCustomerDirectory.QuoteIdentifier))),
            reader => new DirectoryColumn(reader.GetString(0), reader.GetString(1)), ct);
    }

    private static async Task<IReadOnlyList<T>> QueryAsync<T>(string connectionString, string sql, SqlParameter? parameter,
        Func<SqlDataReader, T> read, CancellationToken ct)
    {
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(ct);
        await using var command = connection.CreateCommand();
        command.CommandTimeout = 10;
        command.CommandText = sql;
        if (parameter is not null) command.Parameters.Add(parameter);
        await using var reader = await command.ExecuteReaderAsync(ct);
        var rows = new List<T>();
        while (await reader.ReadAsync(ct)) rows.Add(read(reader));
        return rows;
    }
}
