/*
 * Gives each test class its own PostgreSQL database, named with a fresh GUID. The database is
 * created through the server's postgres database and migrated with EF Core's Migrate, unless it
 * was built through Empty. It is dropped on Dispose, and every context from NewContext points at
 * it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Npgsql;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Infrastructure.Tests;

/// <summary>
/// A uniquely named database on the test PostgreSQL server (SYVIRA_TEST_POSTGRES), migrated the
/// way the API does it and dropped at the end.
/// </summary>
public sealed class PostgresDatabase : IDisposable
{
    /// <summary>
    /// Falls back to a local server on port 55432 when the variable is unset.
    /// </summary>
    static readonly string Server = Environment.GetEnvironmentVariable("SYVIRA_TEST_POSTGRES")
        ?? "Host=127.0.0.1;Port=55432;Username=syvira;Password=syvira";

    readonly string name = "syvira_infra_" + Guid.NewGuid().ToString("N");

    public PostgresDatabase() : this(migrate: true) { }

    /// <summary>An empty database, not migrated.</summary>
    public static PostgresDatabase Empty() => new(migrate: false);

    PostgresDatabase(bool migrate)
    {
        Execute($"CREATE DATABASE \"{name}\"");
        if (migrate)
        {
            using var context = NewContext();
            context.Database.Migrate();
        }
    }

    /// <summary>
    /// Each call builds new options, so interceptors apply only to the context they are passed to.
    /// </summary>
    public AppDbContext NewContext(params IInterceptor[] interceptors) => new(new DbContextOptionsBuilder<AppDbContext>()
        .UseNpgsql(new NpgsqlConnectionStringBuilder(Server) { Database = name }.ConnectionString,
            o => o.MigrationsAssembly("SyviRa.Migrations.PostgreSql"))
        .AddInterceptors(interceptors)
        .Options);

    public void Dispose()
    {
        // Pools are cleared and FORCE ends the remaining sessions, since PostgreSQL will not drop
        // a database that still has connections.
        NpgsqlConnection.ClearAllPools();
        Execute($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
    }

    static void Execute(string sql)
    {
        // Both CREATE and DROP run from the postgres database, because a database cannot be
        // dropped over its own connection.
        using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ConnectionString);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}
