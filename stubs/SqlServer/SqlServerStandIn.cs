// Stand-in for a customer's Microsoft SQL Server, which cannot be had here. It speaks TDS 7.4 to
// Microsoft.Data.SqlClient (PRELOGIN with TLS inside it, LOGIN7, SQL batches, RPC sp_executesql,
// transaction-manager requests) and hands the work on to PostgreSQL: a SQL Server database is the
// PostgreSQL database of the same name ("master" is the "postgres" database), a SQL login is a
// PostgreSQL role and its password, and the T-SQL is translated by TSqlTranslator.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SyviRa.Stubs.SqlServer;

public sealed class SqlServerStandIn : IAsyncDisposable
{
    /// <summary>The server version the login reports (major 16, which ServerVersion shows as 16.00.1000).</summary>
    public const int VersionMajor = 16;
    private const string Name = "SQLSTANDIN";
    /// <summary>One catalog set-up at a time in this process, so two stand-ins never replace the same view at once.</summary>
    private static readonly SemaphoreSlim CatalogLock = new(1, 1);

    private readonly TcpListener listener;
    private readonly NpgsqlConnectionStringBuilder postgres;
    private readonly X509Certificate2 certificate;
    private readonly CancellationTokenSource stopping = new();
    private readonly ConcurrentDictionary<string, bool> catalogs = new();
    private readonly Task accepting;

    private SqlServerStandIn(int port, string postgresConnectionString)
    {
        postgres = new NpgsqlConnectionStringBuilder(postgresConnectionString) { Pooling = false };
        // A self-signed certificate made at start; the client takes it with TrustServerCertificate=true.
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        accepting = AcceptAsync();
    }

    /// <summary>The TCP port it listens on (127.0.0.1); the client's server is "127.0.0.1,port".</summary>
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// Starts listening on 127.0.0.1:<paramref name="port"/> (0 for a free one). <paramref name="postgres"/>
    /// names the PostgreSQL server and an account that may create the catalog views in each database served.
    /// </summary>
    public static SqlServerStandIn Start(int port, string postgres) => new(port, postgres);

    /// <summary>dotnet run --project stubs/SqlServer -- --Port 14330 --PostgreSql "Host=127.0.0.1;Port=55432;Username=syvira;Password=syvira"</summary>
    public static async Task Main(string[] args)
    {
        var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Port"] = "14330",
            ["PostgreSql"] = "Host=127.0.0.1;Port=55432;Username=syvira;Password=syvira",
        };
        for (var index = 0; index < args.Length; index++)
        {
            var arg = args[index].TrimStart('-');
            var split = arg.IndexOf('=');
            if (split > 0) settings[arg[..split]] = arg[(split + 1)..];
            else if (index + 1 < args.Length) settings[arg] = args[++index];
        }
        await using var server = Start(int.Parse(settings["Port"]), settings["PostgreSql"]);
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1,{server.Port} (PostgreSQL {server.postgres.Host}:{server.postgres.Port})");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        await stop.Task;
    }

    public async ValueTask DisposeAsync()
    {
        stopping.Cancel();
        listener.Stop();
        try { await accepting; } catch (Exception) { }
        certificate.Dispose();
    }

    private async Task AcceptAsync()
    {
        while (!stopping.IsCancellationRequested)
        {
            var client = await listener.AcceptTcpClientAsync(stopping.Token);
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    try { await new Session(this, client.GetStream()).RunAsync(stopping.Token); }
                    catch (Exception error) when (error is IOException or OperationCanceledException or AuthenticationException or SocketException) { }
                }
            });
        }
    }

    /// <summary>
    /// Opens the PostgreSQL connection of a SQL login. The account's own connection checks the role,
    /// the password and the database; where the server trusts every password (as the test server
    /// does), the password is also checked against the role's stored SCRAM verifier.
    /// </summary>
    private async Task<NpgsqlConnection> OpenAsync(string user, string password, string database, CancellationToken ct)
    {
        await using (var admin = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(postgres.ConnectionString) { Database = database }.ConnectionString))
        {
            await admin.OpenAsync(ct);
            await using var command = new NpgsqlCommand("SELECT rolpassword FROM pg_authid WHERE rolname = @name", admin);
            command.Parameters.AddWithValue("name", user);
            if (await command.ExecuteScalarAsync(ct) is string verifier && !PasswordMatches(verifier, user, password))
                throw new PostgresException("password authentication failed for user \"" + user + "\"", "FATAL", "FATAL", "28P01");
            if (catalogs.TryAdd(database, true))
            {
                await CatalogLock.WaitAsync(ct);
                try { await SqlCatalog.EnsureAsync(admin, ct); }
                catch { catalogs.TryRemove(database, out _); throw; }
                finally { CatalogLock.Release(); }
            }
        }
        var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(postgres.ConnectionString)
            { Username = user, Password = password, Database = database }.ConnectionString);
        await connection.OpenAsync(ct);
        return connection;
    }

    /// <summary>SCRAM-SHA-256$iterations:salt$StoredKey:ServerKey (or the older md5 form), as PostgreSQL stores a password.</summary>
    private static bool PasswordMatches(string verifier, string user, string password)
    {
        var parts = Regex.Match(verifier, @"^SCRAM-SHA-256\$(\d+):([^$]+)\$([^:]+):");
        if (!parts.Success) return verifier == "md5" + Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(password + user)));
        var salted = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromBase64String(parts.Groups[2].Value),
            int.Parse(parts.Groups[1].Value), HashAlgorithmName.SHA256, 32);
        var stored = SHA256.HashData(HMACSHA256.HashData(salted, "Client Key"u8));
        return CryptographicOperations.FixedTimeEquals(stored, Convert.FromBase64String(parts.Groups[3].Value));
    }

    /// <summary>One client connection: PRELOGIN, LOGIN7, then requests until the client goes.</summary>
    private sealed class Session(SqlServerStandIn server, Stream socket)
    {
        private Stream? tls;
        private Stream stream => tls ?? socket;
        private NpgsqlConnection? connection;
        private NpgsqlTransaction? transaction;
        private long transactionId;

        public async Task RunAsync(CancellationToken ct)
        {
            try
            {
                if (await Tds.ReadMessageAsync(stream, ct) is not { Type: Tds.PreLogin } preLogin) return;
                var encrypt = await PreLoginAsync(preLogin.Payload, ct);
                if (encrypt)
                {
                    var transport = new PreLoginTlsStream(socket);
                    var ssl = new SslStream(transport);
                    await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                    {
                        ServerCertificate = server.certificate,
                        // TLS 1.2: its handshake ends with the server's Finished, so nothing of it
                        // follows once the client stops wrapping records in PRELOGIN packets.
                        EnabledSslProtocols = SslProtocols.Tls12,
                    }, ct);
                    transport.HandshakeDone = true;
                    tls = ssl;
                }
                if (await Tds.ReadMessageAsync(stream, ct) is not { Type: Tds.Login7 } login || !await LoginAsync(login.Payload, ct)) return;
                while (await Tds.ReadMessageAsync(stream, ct) is { } message)
                {
                    var reply = new TokenWriter();
                    switch (message.Type)
                    {
                        case Tds.SqlBatch:
                        {
                            var reader = new PayloadReader(message.Payload);
                            reader.SkipAllHeaders();
                            await ExecuteAsync(reply, reader.Chars((message.Payload.Length - reader.Position) / 2), [], false, ct);
                            break;
                        }
                        case Tds.Rpc: await RpcAsync(reply, message.Payload, ct); break;
                        case Tds.TransactionManager: await TransactionAsync(reply, message.Payload, ct); break;
                        case Tds.Attention: reply.Done(0xFD, 0x0020, 0, 0); break;
                        default: reply.Error(50000, 16, $"Request type {message.Type} is not handled by the stand-in.", Name).Done(0xFD, 0x0002, 0, 0); break;
                    }
                    await Tds.WriteMessageAsync(stream, Tds.Reply, reply.Payload, ct);
                }
            }
            finally
            {
                if (connection is not null) await connection.DisposeAsync();
            }
        }

        /// <summary>Answers PRELOGIN; encryption is on when the client asks for it, else none at all.</summary>
        private async Task<bool> PreLoginAsync(byte[] payload, CancellationToken ct)
        {
            var encrypt = false;
            for (var at = 0; payload[at] != 0xFF; at += 5)
                if (payload[at] == 0x01) // ENCRYPTION: ON (1) or REQUIRED (3)
                    encrypt = payload[(payload[at + 1] << 8) | payload[at + 2]] is 1 or 3;
            // VERSION, ENCRYPTION, INSTOPT, THREADID, MARS; then their data
            byte[][] options = [[VersionMajor, 0, 0x03, 0xE8, 0, 0], [(byte)(encrypt ? 1 : 2)], [0], [], [0]];
            var reply = new TokenWriter();
            var offset = options.Length * 5 + 1;
            for (var index = 0; index < options.Length; index++)
            {
                reply.Byte((byte)index).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte(0).Byte((byte)options[index].Length);
                offset += options[index].Length;
            }
            reply.Byte(0xFF);
            foreach (var option in options) reply.Bytes(option);
            await Tds.WriteMessageAsync(stream, Tds.Reply, reply.Payload, ct);
            return encrypt;
        }

        /// <summary>LOGIN7: user, password (nibbles swapped, then XOR 0xA5 on the wire) and database.</summary>
        private async Task<bool> LoginAsync(byte[] payload, CancellationToken ct)
        {
            var reader = new PayloadReader(payload);
            byte[] Field(int at)
            {
                reader.Position = at;
                var offset = reader.UShort();
                var length = reader.UShort();
                reader.Position = offset;
                return reader.Bytes(length * 2);
            }
            var user = Encoding.Unicode.GetString(Field(40));
            var password = Encoding.Unicode.GetString(Field(44).Select(b => { b ^= 0xA5; return (byte)((b << 4) | (b >> 4)); }).ToArray());
            var database = Encoding.Unicode.GetString(Field(68));
            if (database.Length == 0) database = "master";

            var reply = new TokenWriter();
            try
            {
                connection = await server.OpenAsync(user, password, database == "master" ? "postgres" : database, ct);
            }
            catch (NpgsqlException error)
            {
                if (error is PostgresException { SqlState: "3D000" })
                    reply.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.", Name);
                reply.Error(18456, 14, $"Login failed for user '{user}'.", Name).Done(0xFD, 0x0002, 0, 0);
                await Tds.WriteMessageAsync(stream, Tds.Reply, reply.Payload, ct);
                return false;
            }
            reply.EnvChange(1, database, "master")
                .EnvChange(7, Tds.Collation, [])
                .EnvChange(4, Tds.PacketSize.ToString(), Tds.PacketSize.ToString())
                .LoginAck("SQL Server stand-in", VersionMajor)
                .Done(0xFD, 0, 0, 0);
            await Tds.WriteMessageAsync(stream, Tds.Reply, reply.Payload, ct);
            return true;
        }

        /// <summary>RPC: sp_executesql (procedure id 10, or by name) with the statement, its declarations and the values.</summary>
        private async Task RpcAsync(TokenWriter reply, byte[] payload, CancellationToken ct)
        {
            var reader = new PayloadReader(payload);
            reader.SkipAllHeaders();
            var nameLength = reader.UShort();
            var procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
            reader.UShort(); // option flags
            var parameters = new List<(string Name, object? Value)>();
            while (!reader.AtEnd)
            {
                var name = reader.BVarChar();
                reader.Byte(); // status
                parameters.Add((name, reader.Value()));
            }
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0 || parameters[0].Value is not string statement)
            {
                reply.Error(2812, 16, $"Could not find stored procedure '{procedure}'.", Name).Done(0xFE, 0x0002, 0, 0);
                return;
            }
            await ExecuteAsync(reply, statement, parameters.Skip(2).ToList(), true, ct);
        }

        /// <summary>
        /// Runs one translated batch: each result set goes out as COLMETADATA, ROWs and a DONE with its
        /// row count; a statement without rows reports the rows it changed.
        /// </summary>
        private async Task ExecuteAsync(TokenWriter reply, string sql, List<(string Name, object? Value)> parameters, bool rpc, CancellationToken ct)
        {
            var done = rpc ? (byte)0xFF : (byte)0xFD;
            var status = 0;
            try
            {
                await using var command = new NpgsqlCommand(TSqlTranslator.Translate(sql), connection, transaction);
                foreach (var (name, value) in parameters)
                    command.Parameters.Add(new NpgsqlParameter(name.TrimStart('@'), value ?? DBNull.Value));
                await using var reader = await command.ExecuteReaderAsync(ct);
                var results = 0;
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var count = await ResultWriter.WriteAsync(reply, reader, ct);
                    reply.Done(done, 0x0011, 0xC1, count); // more, count; SELECT
                    results++;
                } while (await reader.NextResultAsync(ct));
                await reader.CloseAsync();
                if (results == 0) reply.Done(done, 0x0011, 0xC5, Math.Max(0, reader.RecordsAffected));
            }
            catch (PostgresException error)
            {
                var (number, severity) = error.SqlState switch
                {
                    "23505" => (2627, 14), // unique / primary key violation
                    "23503" => (547, 16),
                    "23502" => (515, 16),
                    "42P01" => (208, 16),
                    "42703" => (207, 16),
                    "42501" => (229, 14),
                    "40001" or "40P01" => (1205, 13),
                    _ => (50000, 16),
                };
                reply.Error(number, (byte)severity, error.MessageText, Name);
                status = 0x0002; // error
            }
            if (rpc) reply.ReturnStatus(status == 0 ? 0 : -6);
            reply.Done(rpc ? (byte)0xFE : (byte)0xFD, status, 0, 0);
        }

        /// <summary>Transaction-manager requests: begin (with its isolation level), commit, rollback.</summary>
        private async Task TransactionAsync(TokenWriter reply, byte[] payload, CancellationToken ct)
        {
            var reader = new PayloadReader(payload);
            reader.SkipAllHeaders();
            var request = reader.UShort();
            var id = BitConverter.GetBytes(transactionId);
            switch (request)
            {
                case 5: // TM_BEGIN_XACT
                    var level = reader.Byte() switch
                    {
                        1 => System.Data.IsolationLevel.ReadUncommitted,
                        3 => System.Data.IsolationLevel.RepeatableRead,
                        4 => System.Data.IsolationLevel.Serializable,
                        5 => System.Data.IsolationLevel.Snapshot,
                        _ => System.Data.IsolationLevel.ReadCommitted,
                    };
                    transaction = await connection!.BeginTransactionAsync(level, ct);
                    id = BitConverter.GetBytes(++transactionId);
                    reply.EnvChange(8, id, []);
                    break;
                case 7 or 8: // TM_COMMIT_XACT, TM_ROLLBACK_XACT
                    if (transaction is not null)
                    {
                        try
                        {
                            if (request == 7) await transaction.CommitAsync(ct);
                            else await transaction.RollbackAsync(ct);
                        }
                        finally
                        {
                            await transaction.DisposeAsync();
                            transaction = null;
                        }
                    }
                    reply.EnvChange((byte)(request == 7 ? 9 : 10), [], id);
                    break;
                default:
                    reply.Error(50000, 16, $"Transaction request {request} is not handled by the stand-in.", Name).Done(0xFD, 0x0002, 0, 0);
                    return;
            }
            reply.Done(0xFD, 0, 0, 0);
        }
    }
}
