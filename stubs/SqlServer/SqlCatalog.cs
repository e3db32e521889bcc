// Part of the SQL Server stand-in: the SQL Server catalog the API reads (sys.databases, sys.tables, sys.schemas,
// sys.objects, sys.columns, sys.types, sys.indexes, sys.index_columns, OBJECT_ID(), HAS_DBACCESS()), made as views and
// functions in schema sys over pg_catalog of the PostgreSQL database that stands for the SQL Server database; a customer
// table lives in schema dbo. Flag columns (is_*) are boolean (bit); generated_always_type is PostgreSQL "char", the
// one-byte type that stands for tinyint. SQL Server type names and ids in sys.types are mapped from PostgreSQL types.
using Npgsql;

namespace SyviRa.Stubs.SqlServer;

/// <summary>
/// In the sys.object_id function, a name without a schema falls back to dbo rather than to the
/// caller's default schema as in SQL Server's OBJECT_ID. Names are compared exactly, case included,
/// whereas a database with SQL Server's usual case-insensitive collation matches either case.
/// </summary>
public static class SqlCatalog
{
    // Raised whenever the script below changes, so a database made by an older stand-in gets the new catalog.
    private const string Version = "SyviRa SQL Server stand-in catalog 3";
    private const long LockKey = 0x5359_5649_5241_5351; // any constant shared by all connections

    /// <summary>
    /// The views differ from SQL Server in several places. The type column holds 'U' or 'V' with no
    /// trailing space, unlike SQL Server's char(2) 'U '. index_id is the index's PostgreSQL oid,
    /// not SQL Server's per-table numbering of 1 for the clustered index and 2 onward for the
    /// others. A table with no clustered index gets no heap row with index_id 0, and every primary
    /// key reads as clustered. generated_always_type is 0 for every column. A database that is not
    /// a system one takes its PostgreSQL oid as its database_id.
    /// </summary>
    private const string Script = """
        CREATE SCHEMA IF NOT EXISTS dbo;
        CREATE SCHEMA IF NOT EXISTS sys;
        DROP VIEW IF EXISTS sys.databases, sys.index_columns, sys.indexes, sys.columns, sys.tables, sys.objects, sys.schemas,
          sys.types CASCADE;
        DROP FUNCTION IF EXISTS sys.type_id(text), sys.object_id(text, text), sys.has_dbaccess(text) CASCADE;

        CREATE FUNCTION sys.type_id(pg_type_name text) RETURNS int LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE pg_type_name WHEN 'bool' THEN 104 WHEN 'char' THEN 48 WHEN 'int2' THEN 52 WHEN 'int4' THEN 56
            WHEN 'int8' THEN 127 WHEN 'numeric' THEN 106 WHEN 'money' THEN 60 WHEN 'float4' THEN 59 WHEN 'float8' THEN 62
            WHEN 'date' THEN 40 WHEN 'time' THEN 41 WHEN 'timestamp' THEN 42 WHEN 'timestamptz' THEN 43
            WHEN 'bpchar' THEN 239 WHEN 'bytea' THEN 165 WHEN 'uuid' THEN 36 WHEN 'xml' THEN 241 ELSE 231 END $$;

        CREATE VIEW sys.types AS
        SELECT t.name::varchar(128) AS name, t.id AS system_type_id, t.id AS user_type_id,
               (SELECT oid::int FROM pg_namespace WHERE nspname = 'sys') AS schema_id, t.max_length::smallint AS max_length,
               t.p::smallint AS precision, t.s::smallint AS scale, true AS is_nullable, false AS is_user_defined
        FROM (VALUES ('bit', 104, 1, 1, 0), ('tinyint', 48, 1, 3, 0), ('smallint', 52, 2, 5, 0), ('int', 56, 4, 10, 0),
          ('bigint', 127, 8, 19, 0), ('decimal', 106, 17, 38, 38), ('numeric', 108, 17, 38, 38), ('money', 60, 8, 19, 4),
          ('real', 59, 4, 24, 0), ('float', 62, 8, 53, 0), ('date', 40, 3, 10, 0), ('time', 41, 5, 16, 7),
          ('datetime2', 42, 8, 27, 7), ('datetimeoffset', 43, 10, 34, 7), ('datetime', 61, 8, 23, 3),
          ('char', 175, 8000, 0, 0), ('varchar', 167, 8000, 0, 0), ('nchar', 239, 8000, 0, 0), ('nvarchar', 231, 8000, 0, 0),
          ('binary', 173, 8000, 0, 0), ('varbinary', 165, 8000, 0, 0), ('uniqueidentifier', 36, 16, 0, 0),
          ('xml', 241, -1, 0, 0)) AS t(name, id, max_length, p, s);

        CREATE VIEW sys.schemas AS
        SELECT n.nspname::varchar(128) AS name, n.oid::int AS schema_id, n.nspowner::int AS principal_id
        FROM pg_namespace n WHERE n.nspname NOT IN ('information_schema') AND n.nspname NOT LIKE 'pg\_%';

        CREATE VIEW sys.objects AS
        SELECT c.oid::int AS object_id, c.relname::varchar(128) AS name, NULL::int AS principal_id,
               c.relnamespace::int AS schema_id, 0 AS parent_object_id,
               (CASE WHEN c.relkind IN ('v', 'm') THEN 'V' ELSE 'U' END)::varchar(2) AS type,
               (CASE WHEN c.relkind IN ('v', 'm') THEN 'VIEW' ELSE 'USER_TABLE' END)::varchar(60) AS type_desc,
               false AS is_ms_shipped
        FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
        WHERE c.relkind IN ('r', 'p', 'f', 'v', 'm') AND n.nspname NOT IN ('information_schema', 'sys')
          AND n.nspname NOT LIKE 'pg\_%';

        CREATE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';

        CREATE VIEW sys.columns AS
        SELECT a.attrelid::int AS object_id, a.attname::varchar(128) AS name, a.attnum::int AS column_id,
               ty.system_type_id, ty.user_type_id,
               (CASE WHEN b.typname IN ('varchar', 'bpchar') AND a.atttypmod > 4 THEN (a.atttypmod - 4) * 2
                     WHEN b.typname = 'numeric' THEN 17 WHEN b.typlen > 0 THEN b.typlen ELSE -1 END)::smallint AS max_length,
               (CASE WHEN b.typname <> 'numeric' THEN ty.precision WHEN a.atttypmod > 4 THEN ((a.atttypmod - 4) >> 16) & 65535
                     ELSE 38 END)::smallint AS precision,
               (CASE WHEN b.typname <> 'numeric' THEN ty.scale WHEN a.atttypmod > 4 THEN (a.atttypmod - 4) & 65535
                     ELSE 0 END)::smallint AS scale,
               NOT a.attnotnull AS is_nullable,
               (a.attidentity <> '' OR coalesce(pg_get_expr(d.adbin, d.adrelid) LIKE 'nextval(%', false)) AS is_identity,
               a.attgenerated <> '' AS is_computed, 0::"char" AS generated_always_type
        FROM pg_attribute a
        JOIN sys.objects o ON o.object_id = a.attrelid::int
        JOIN pg_type t ON t.oid = a.atttypid
        JOIN pg_type b ON b.oid = CASE WHEN t.typtype = 'd' THEN t.typbasetype ELSE t.oid END
        JOIN sys.types ty ON ty.user_type_id = sys.type_id(b.typname)
        LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
        WHERE a.attnum > 0 AND NOT a.attisdropped;

        CREATE VIEW sys.indexes AS
        SELECT i.indrelid::int AS object_id, x.relname::varchar(128) AS name, i.indexrelid::int AS index_id,
               (CASE WHEN i.indisprimary OR i.indisclustered THEN 1 ELSE 2 END)::smallint AS type,
               (CASE WHEN i.indisprimary OR i.indisclustered THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::varchar(60) AS type_desc,
               i.indisunique AS is_unique, i.indisprimary AS is_primary_key,
               EXISTS (SELECT 1 FROM pg_constraint k WHERE k.conindid = i.indexrelid AND k.contype = 'u') AS is_unique_constraint
        FROM pg_index i JOIN pg_class x ON x.oid = i.indexrelid JOIN sys.objects o ON o.object_id = i.indrelid::int;

        CREATE VIEW sys.index_columns AS
        SELECT i.indrelid::int AS object_id, i.indexrelid::int AS index_id, k.ord::int AS index_column_id,
               k.attnum::int AS column_id, (CASE WHEN k.ord <= i.indnkeyatts THEN k.ord ELSE 0 END)::smallint AS key_ordinal,
               coalesce(k.opt & 1 = 1, false) AS is_descending_key, k.ord > i.indnkeyatts AS is_included_column
        FROM pg_index i JOIN sys.objects o ON o.object_id = i.indrelid::int
        CROSS JOIN LATERAL unnest(i.indkey::int2[], i.indoption::int2[]) WITH ORDINALITY AS k(attnum, opt, ord)
        WHERE k.attnum > 0;

        -- database_id 1-4 are the system databases (postgres and any named as SQL Server's own); templates are left out.
        CREATE VIEW sys.databases AS
        SELECT name, (CASE WHEN is_system THEN least(row_number() OVER (PARTITION BY is_system ORDER BY oid), 4)
                      ELSE oid::int END)::int AS database_id,
               (CASE WHEN datallowconn THEN 0 ELSE 6 END)::smallint AS state,
               (CASE WHEN datallowconn THEN 'ONLINE' ELSE 'OFFLINE' END)::varchar(60) AS state_desc,
               0::smallint AS user_access, 'MULTI_USER'::varchar(60) AS user_access_desc, false AS is_read_only,
               datcollate::varchar(128) AS collation_name
        FROM (SELECT d.oid, d.datname::varchar(128) AS name, d.datallowconn, d.datcollate,
                     d.datname IN ('postgres', 'master', 'tempdb', 'model', 'msdb') AS is_system
              FROM pg_database d WHERE NOT d.datistemplate) d;

        -- OBJECT_ID('[schema].[name]') and its forms name, schema.name, database.schema.name; the schema defaults to dbo.
        CREATE FUNCTION sys.object_id(object_name text, object_type text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
          WITH p AS (
            SELECT array_agg(CASE WHEN m[1] LIKE '[%' THEN replace(substr(m[1], 2, length(m[1]) - 2), ']]', ']')
                                  WHEN m[1] LIKE '"%' THEN replace(substr(m[1], 2, length(m[1]) - 2), '""', '"')
                                  ELSE btrim(m[1]) END ORDER BY r.ord) AS parts
            FROM regexp_matches(object_name, '(\[(?:[^\]]|\]\])*\]|"(?:[^"]|"")*"|[^.\[\]"]+)', 'g') WITH ORDINALITY AS r(m, ord))
          SELECT o.object_id FROM p, sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id
          WHERE cardinality(p.parts) BETWEEN 1 AND 3 AND o.name = p.parts[cardinality(p.parts)]
            AND s.name = CASE WHEN cardinality(p.parts) > 1 THEN p.parts[cardinality(p.parts) - 1] ELSE 'dbo' END
            AND (cardinality(p.parts) < 3 OR p.parts[1] = current_database())
            AND (object_type IS NULL OR o.type = upper(rtrim(object_type))) $$;

        -- 1 when the login may connect to the database, 0 when not, NULL when there is no such database.
        CREATE FUNCTION sys.has_dbaccess(database_name text) RETURNS int LANGUAGE sql STABLE AS $$
          SELECT CASE WHEN d.datallowconn AND has_database_privilege(d.oid, 'CONNECT') THEN 1 ELSE 0 END
          FROM pg_database d WHERE d.datname = database_name $$;

        -- Every login reads the catalog (the views run as their owner over pg_catalog).
        GRANT USAGE ON SCHEMA sys TO PUBLIC;
        GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;
        """;

    /// <summary>
    /// Makes schema dbo and the sys catalog in the connected database unless this version is already there; safe at every
    /// login and from several connections at once (an advisory lock serializes the makers, the second finds it made).
    /// </summary>
    public static async Task EnsureAsync(NpgsqlConnection connection, CancellationToken cancellationToken = default)
    {
        if (await IsCurrentAsync(connection, cancellationToken)) return;
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);
        await using (var gate = new NpgsqlCommand($"SELECT pg_advisory_xact_lock({LockKey})", connection, transaction))
            await gate.ExecuteNonQueryAsync(cancellationToken);
        if (!await IsCurrentAsync(connection, cancellationToken))
        {
            await using var make = new NpgsqlCommand(Script + $"COMMENT ON SCHEMA sys IS '{Version}';", connection, transaction);
            await make.ExecuteNonQueryAsync(cancellationToken);
        }
        await transaction.CommitAsync(cancellationToken);
    }

    private static async Task<bool> IsCurrentAsync(NpgsqlConnection connection, CancellationToken cancellationToken)
    {
        await using var command = new NpgsqlCommand(
            "SELECT to_regnamespace('dbo') IS NOT NULL AND obj_description(to_regnamespace('sys'), 'pg_namespace') = @version",
            connection);
        command.Parameters.AddWithValue("version", Version);
        return await command.ExecuteScalarAsync(cancellationToken) is true;
    }
}
