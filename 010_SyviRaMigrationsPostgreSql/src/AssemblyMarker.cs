namespace SyviRa.Migrations.PostgreSql;

/// <summary>
/// Маркер сборки миграций PostgreSQL.
/// </summary>
public sealed class AssemblyMarker
{
}
