/*
 * Admin endpoints that set up the SQL Server customer directory used for registration. They save
 * the connection, browse databases, objects and columns, save the full settings and run a test
 * lookup. A new connection is tried through the directory browser before it is stored, and a
 * changed connection string switches registration off and blanks the view and column mappings. Get
 * blanks both secrets before sending the settings, and an empty incoming secret reuses the stored
 * one. Browser failures become codes through DirectoryError, and Result pairs each code with a
 * localized message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.Localization;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Registration;

[ApiController]
[Route("api/admin/customer-registration")]
[Authorize(Roles = "Admin")]
public sealed class RegistrationSettingsController(RegistrationSettingsStore store, AppDbContext db,
    ICustomerDirectoryBrowser browser) : LocalizedControllerBase
{
    [HttpGet("connection")]
    public IActionResult GetConnection()
    {
        // Only whether a password is set goes out, never the password itself.
        var builder = new SqlConnectionStringBuilder(store.Value.ConnectionString);
        return Ok(new
        {
            server = builder.DataSource,
            database = builder.InitialCatalog,
            user = builder.UserID,
            integratedSecurity = builder.IntegratedSecurity,
            trustServerCertificate = builder.TrustServerCertificate,
            passwordConfigured = !string.IsNullOrEmpty(builder.Password)
        });
    }
    [HttpPut("connection")]
    public async Task<IActionResult> SaveConnection(ConnectionSettings request, CancellationToken ct)
    {
        // Server and Database are always required; a user name is required only with SQL
        // authentication.
        if (string.IsNullOrWhiteSpace(request.Server) || string.IsNullOrWhiteSpace(request.Database) ||
            (!request.IntegratedSecurity && string.IsNullOrWhiteSpace(request.User)))
            return BadRequest(Result("connection_required"));

        var settings = store.Value;
        var current = new SqlConnectionStringBuilder(settings.ConnectionString);
        // The string is built fresh rather than edited from the current one, so no other keys from
        // the stored string carry over. Encryption is always on, and the 10-second timeout keeps a
        // wrong server from holding the request long.
        var connection = new SqlConnectionStringBuilder
        {
            DataSource = request.Server.Trim(),
            InitialCatalog = request.Database.Trim(),
            IntegratedSecurity = request.IntegratedSecurity,
            Encrypt = true,
            TrustServerCertificate = request.TrustServerCertificate,
            ConnectTimeout = 10
        };
        if (!request.IntegratedSecurity)
        {
            connection.UserID = request.User.Trim();
            // An empty password keeps the one already stored for the same server and user, so the
            // admin can change other fields without typing it again. If nothing is kept, the
            // request is refused.
            var sameTarget = string.Equals(connection.DataSource, current.DataSource, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(connection.UserID, current.UserID, StringComparison.OrdinalIgnoreCase);
            connection.Password = string.IsNullOrEmpty(request.Password) && sameTarget ? current.Password : request.Password;
            if (string.IsNullOrEmpty(connection.Password))
                return BadRequest(Result("connection_required"));
        }
        // The new string is tried by listing objects before anything is saved, so a failure leaves
        // the stored settings unchanged. Cancellation is not caught and propagates.
        try { await browser.GetObjectsAsync(connection.ConnectionString, ct); }
        catch (Exception error) when (error is not OperationCanceledException)
        { return BadRequest(Result(DirectoryError(error))); }

        // The whole string is compared, so a new password alone also disables registration and
        // clears the mappings.
        if (settings.ConnectionString != connection.ConnectionString)
        {
            settings.Enabled = false;
            settings.TaxIdColumn = settings.NameColumn = settings.NumberColumn = settings.EmailColumn = settings.View = "";
        }
        settings.ConnectionString = connection.ConnectionString;
        store.Save(settings);
        return Ok(Result("connection_saved"));
    }

    [HttpPost("databases")]
    public async Task<IActionResult> Databases(ConnectionSettings request, CancellationToken ct)
    {
        // Unlike SaveConnection, no database is needed here.
        if (string.IsNullOrWhiteSpace(request.Server) ||
            (!request.IntegratedSecurity && string.IsNullOrWhiteSpace(request.User)))
            return BadRequest(Result("connection_required"));
        var current = new SqlConnectionStringBuilder(store.Value.ConnectionString);
        // Databases are listed through master, so no database has to be chosen yet. The password
        // falls back to the stored one only for the stored server and user, just as in
        // SaveConnection.
        var connection = new SqlConnectionStringBuilder
        {
            DataSource = request.Server.Trim(),
            InitialCatalog = "master",
            IntegratedSecurity = request.IntegratedSecurity,
            Encrypt = true,
            TrustServerCertificate = request.TrustServerCertificate,
            ConnectTimeout = 10
        };
        if (!request.IntegratedSecurity)
        {
            connection.UserID = request.User.Trim();
            var sameTarget = string.Equals(connection.DataSource, current.DataSource, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(connection.UserID, current.UserID, StringComparison.OrdinalIgnoreCase);
            connection.Password = string.IsNullOrEmpty(request.Password) && sameTarget ? current.Password : request.Password;
            if (string.IsNullOrEmpty(connection.Password))
                return BadRequest(Result("connection_required"));
        }
        try { return Ok(await browser.GetDatabasesAsync(connection.ConnectionString, ct)); }
        catch (Exception error) when (error is not OperationCanceledException)
        { return BadRequest(Result(DirectoryError(error))); }
    }

    [HttpGet("objects")]
    public async Task<IActionResult> Objects(CancellationToken ct)
    {
        // A blank stored string means no connection has been saved yet.
        if (string.IsNullOrWhiteSpace(store.Value.ConnectionString)) return BadRequest(Result("connection_required"));
        try { return Ok(await browser.GetObjectsAsync(store.Value.ConnectionString, ct)); }
        catch (Exception error) when (error is not OperationCanceledException)
        { return BadRequest(Result(DirectoryError(error))); }
    }

    [HttpPost("columns")]
    public async Task<IActionResult> Columns(ColumnsRequest request, CancellationToken ct)
    {
        try
        {
            // An empty column list is taken to mean the source was not found and is reported as
            // invalid_view.
            var columns = await browser.GetColumnsAsync(store.Value.ConnectionString, request.Source, ct);
            return columns.Count == 0 ? BadRequest(Result("invalid_view")) : Ok(columns);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        { return BadRequest(Result(DirectoryError(error))); }
    }

    /// <summary>
    /// These are SQL Server error numbers: 18456 login failed, 4060 cannot open database, 916 no
    /// access to the database, 229 permission denied, and -2 the client-side timeout. Any other SQL
    /// error is a generic connection failure, and non-SQL errors become directory_unavailable.
    /// </summary>
    private static string DirectoryError(Exception error) => error is SqlException sql
        ? sql.Number switch
        {
            18456 => "sql_login_failed",
            916 or 4060 => "sql_database_failed",
            -2 => "sql_timeout",
            229 => "sql_permission_failed",
            _ => "sql_connection_failed"
        }
        : "directory_unavailable";

    /// <summary>
    /// The raw code stays in the response so clients can branch on it, while the message is
    /// localized through Text. Unknown codes get the generic operation-failed text.
    /// </summary>
    private object Result(string code) => new
    { code, message = Text(code switch
    {
        "connection_required" => ApiTexts.RegistrationConnectionRequired,
        "invalid_view" => ApiTexts.RegistrationInvalidView,
        "invalid_directory" => ApiTexts.RegistrationInvalidDirectory,
        "invalid_group" => ApiTexts.RegistrationInvalidGroup,
        "settings_saved" => ApiTexts.RegistrationSettingsSaved,
        "connection_saved" => ApiTexts.RegistrationConnectionSaved,
        "sql_login_failed" => ApiTexts.RegistrationSqlLoginFailed,
        "sql_database_failed" => ApiTexts.RegistrationSqlDatabaseFailed,
        "sql_timeout" => ApiTexts.RegistrationSqlTimeout,
        "sql_permission_failed" => ApiTexts.RegistrationSqlPermissionFailed,
        "sql_connection_failed" => ApiTexts.RegistrationSqlConnectionFailed,
        "customer_not_found" => ApiTexts.RegistrationCustomerNotFound,
        "customer_found" => ApiTexts.RegistrationCustomerFound,
        "directory_unavailable" => ApiTexts.RegistrationDirectoryUnavailable,
        _ => ApiTexts.RegistrationOperationFailed
    }) };

    [HttpGet]
    public IActionResult Get()
    {
        var value = store.Value;
        // The flag is computed before the string is blanked, so the client learns whether a
        // connection exists without seeing it.
        var connectionConfigured = !string.IsNullOrEmpty(value.ConnectionString);
        value.ConnectionString = "";
        value.SmtpPassword = "";
        return Ok(new { settings = value, connectionConfigured });
    }
    /// <summary>
    /// Returns null when the settings pass, otherwise an error code for Result. When Enabled is
    /// false, only the secret fallback runs, so incomplete settings can be saved while disabled.
    /// </summary>
    private async Task<string?> Validate(CustomerRegistrationOptions value, CancellationToken ct)
    {
        // An empty incoming connection string or SMTP password means keep the stored one, since Get
        // never sends them out. This mutates the request object, so Save persists the stored values.
        if (string.IsNullOrEmpty(value.ConnectionString)) value.ConnectionString = store.Value.ConnectionString;
        if (string.IsNullOrEmpty(value.SmtpPassword)) value.SmtpPassword = store.Value.SmtpPassword;
        if (!value.Enabled) return null;
        try
        {
            // The builder is created only to throw ArgumentException on a malformed string, which
            // is caught below as invalid_directory. This runs before the blank check.
            _ = new SqlConnectionStringBuilder(value.ConnectionString);
            if (string.IsNullOrWhiteSpace(value.ConnectionString)) return "connection_required";
            // View must be schema.name. With a limit of 2, "dbo.Customers" gives two parts,
            // "a.b.c" gives "a" and "b.c", and "Customers" gives one part and is rejected.
            var parts = value.View.Split('.', 2);
            if (parts.Length != 2) return "invalid_view";
            // The quoted result is discarded. The call only serves to raise the caught exceptions
            // for identifiers it rejects.
            foreach (var name in parts.Concat(new[] { value.TaxIdColumn, value.NameColumn, value.NumberColumn, value.EmailColumn }))
                SqlCustomerDirectory.QuoteIdentifier(name);
        }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException)
        { return "invalid_directory"; }
        // The customer group is checked in the local database before the directory is contacted.
        if (!await db.UserGroups.AnyAsync(g => g.Id == value.CustomerGroupId, ct)) return "invalid_group";
        try
        {
            // Each mapped column must match a column name exactly, using case-sensitive string
            // equality.
            var columns = await browser.GetColumnsAsync(value.ConnectionString, value.View, ct);
            if (new[] { value.TaxIdColumn, value.NameColumn, value.NumberColumn, value.EmailColumn }
                .Any(name => !columns.Any(column => column.Name == name)))
                return "invalid_directory";
        }
        catch (Exception error) when (error is not OperationCanceledException) { return "directory_unavailable"; }
        return null;
    }
    [HttpPut]
    public async Task<IActionResult> Save(CustomerRegistrationOptions value, CancellationToken ct)
    {
        // Validate may already have filled in the stored secrets on value, so those are what Save
        // persists.
        if (await Validate(value, ct) is { } error) return BadRequest(Result(error));
        store.Save(value);
        return Ok(Result("settings_saved"));
    }
    [HttpPost("test")]
    public async Task<IActionResult> Test(TestRequest request, CancellationToken ct)
    {
        // Enabled is forced so the full validation runs even for settings not yet enabled. Nothing
        // is saved.
        request.Settings.Enabled = true;
        if (await Validate(request.Settings, ct) is { } error) return BadRequest(Result(error));
        try
        {
            // A one-off directory is built from the request's settings rather than the stored
            // ones. Any failure is reported as directory_unavailable without the SQL error detail.
            var directory = new SqlCustomerDirectory(Microsoft.Extensions.Options.Options.Create(request.Settings));
            var customer = await directory.FindAsync(CustomerRegistrationController.NormalizeTaxId(request.TaxId), ct);
            return Ok(Result(customer is null ? "customer_not_found" : "customer_found"));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        { return BadRequest(Result("directory_unavailable")); }
    }
    /// <summary>
    /// Request body shared by SaveConnection and Databases. Databases ignores Database, and an
    /// empty Password means reuse the stored one for the same server and user.
    /// </summary>
    public sealed class ConnectionSettings
    {
        public string Server { get; set; } = "";
        public string Database { get; set; } = "";
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        public bool IntegratedSecurity { get; set; }
        public bool TrustServerCertificate { get; set; }
    }
    public sealed record ColumnsRequest(string Source);
    public sealed record TestRequest(CustomerRegistrationOptions Settings, string TaxId);
}
