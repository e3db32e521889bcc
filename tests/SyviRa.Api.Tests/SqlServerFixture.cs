using Npgsql;
using SyviRa.Stubs.SqlServer;

namespace SyviRa.Api.Tests;

/// <summary>
/// A customer's SQL Server for the API tests: the stand-in (stubs/SqlServer) on a free port of
/// 127.0.0.1 over the test PostgreSQL, and a customer database owned by its own login (a role with a
/// password) holding dbo.Parts (Id int primary key, Name, Price) with three rows. Database and role
/// are dropped on dispose.
/// </summary>
public sealed class SqlServerFixture : IAsyncLifetime
{
    private readonly string _postgres = ApiFactory.PostgresServer;
    private SqlServerStandIn? _server;

    public string Database { get; } = "syvira_customer_" + Guid.NewGuid().ToString("N");
    public string User { get; } = "syvira_customer_" + Guid.NewGuid().ToString("N")[..12];
    public string Password => "Customer-Pass-1!";
    /// <summary>The server field of a SQL connection: "127.0.0.1,port".</summary>
    public string Server => "127.0.0.1," + _server!.Port;

    /// <summary>The import/link request body for dbo.Parts (encrypted, the stand-in's certificate trusted).</summary>
    public object Connection(string? password = null) => new
    {
        server = Server, database = Database, user = User, password = password ?? Password,
        encrypt = true, trustServerCertificate = true, schema = "dbo", table = "Parts",
    };

    /// <summary>Runs SQL on the customer database in PostgreSQL directly; returns the first value.</summary>
    public async Task<object?> PostgresAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(_postgres)
            { Database = Database, Pooling = false }.ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        return await command.ExecuteScalarAsync();
    }

    private async Task AdminAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(_postgres)
            { Database = "postgres", Pooling = false }.ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }

    async Task IAsyncLifetime.InitializeAsync()
    {
        await AdminAsync($"CREATE ROLE \"{User}\" LOGIN PASSWORD '{Password}'");
        await AdminAsync($"CREATE DATABASE \"{Database}\" OWNER \"{User}\"");
        await PostgresAsync($"""
            SET ROLE "{User}";
            CREATE SCHEMA dbo;
            CREATE TABLE dbo."Parts" ("Id" int PRIMARY KEY, "Name" varchar(50) NOT NULL, "Price" numeric(10,2));
            INSERT INTO dbo."Parts" VALUES (1, 'Bolt', 1.50), (2, 'Nut', 0.25), (3, 'Washer', 0.10);
            """);
        _server = SqlServerStandIn.Start(0, _postgres);
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        if (_server is not null) await _server.DisposeAsync();
        await AdminAsync($"DROP DATABASE IF EXISTS \"{Database}\" WITH (FORCE)");
        await AdminAsync($"DROP ROLE IF EXISTS \"{User}\"");
    }
}
