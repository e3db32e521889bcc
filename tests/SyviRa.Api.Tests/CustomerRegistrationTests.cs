/*
 * Tests customer self-registration from both the admin side and the public side. Setup runs once
 * per test instance: it creates a customer view in the SQL fixture's database and starts an SMTP
 * server with STARTTLS on a free loopback port, whose mailbox queues every received message. It
 * also creates a customer group and derives a second host, _host, whose CustomerRegistration
 * settings point at that view, that mail server and that group. The admin test uses the plain
 * factory host and saves the same kind of settings through the admin routes. The signup and
 * unknown-tax-id tests go through _host and read the mails the API sent from the queue. Teardown
 * stops the mail server and disposes the derived host.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using MimeKit;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SyviRa.Api.Tests;

/// <summary>
/// Customer self-registration through the API against the SQL Server stand-in (the customer directory, a
/// dbo.customers view) and a served SMTP server (SmtpServer 11.1.0) offering STARTTLS with the certificate
/// scripts/test.sh makes (SYVIRA_TEST_SMTP_TLS) and the test run trusts through SSL_CERT_FILE.
/// </summary>
public sealed class CustomerRegistrationTests(ApiFactory api, SqlServerFixture sql)
    : IClassFixture<ApiFactory>, IClassFixture<SqlServerFixture>, IAsyncLifetime
{
    /// <summary>
    /// These are the route prefixes of the admin settings endpoints and the public signup
    /// endpoints.
    /// </summary>
    private const string Admin = "/api/admin/customer-registration", Public = "/api/customer-registration";
    /// <summary>
    /// The mailbox fills this queue on the SMTP server's own threads, which is why it is a
    /// concurrent queue. The test then reads it.
    /// </summary>
    private readonly ConcurrentQueue<MimeMessage> _mails = new();
    /// <summary>
    /// Cancelling this token stops the SMTP server that InitializeAsync started without awaiting
    /// it.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    private WebApplicationFactory<Program> _host = null!;
    private Guid _group;

    private sealed class Mailbox(ConcurrentQueue<MimeMessage> mails) : MessageStore
    {
        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            // The raw message bytes are parsed into a MimeMessage and queued. Answering Ok makes
            // the API's send succeed.
            mails.Enqueue(MimeMessage.Load(new MemoryStream(buffer.ToArray())));
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    public async Task InitializeAsync()
    {
        // SET ROLE makes the objects belong to the fixture's user. IF NOT EXISTS, ON CONFLICT DO
        // NOTHING and OR REPLACE let this run again for each test on the same shared fixture. The
        // stored tax id is the lowercase, dashed and spaced text 'b-1234 5678'.
        await sql.PostgresAsync($"""
            SET ROLE "{sql.User}";
            CREATE TABLE IF NOT EXISTS dbo.customer_rows (id int PRIMARY KEY, tax_id varchar(40), name varchar(100), number varchar(20), email varchar(100));
            INSERT INTO dbo.customer_rows VALUES (1, 'b-1234 5678', 'Acme S.L.', 'C-1001', 'anna@acme.example') ON CONFLICT DO NOTHING;
            CREATE OR REPLACE VIEW dbo.customers AS SELECT tax_id, name, number, email FROM dbo.customer_rows;
            """);
        // The folder must hold cert.pem and key.pem, and setup throws with guidance when the
        // variable is missing.
        var tls = Environment.GetEnvironmentVariable("SYVIRA_TEST_SMTP_TLS")
            ?? throw new InvalidOperationException("SYVIRA_TEST_SMTP_TLS is not set: run scripts/test.sh (it makes the mail server's certificate and trusts it through SSL_CERT_FILE).");
        var port = FreePort();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(new Mailbox(_mails));
        // The certificate is loaded from the PEM pair and offered for STARTTLS on the loopback
        // endpoint.
        var smtp = new SmtpServer.SmtpServer(new SmtpServerOptionsBuilder().ServerName("localhost")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                .Certificate(X509Certificate2.CreateFromPemFile(Path.Combine(tls, "cert.pem"), Path.Combine(tls, "key.pem"))))
            .Build(), services);
        // The server runs in the background until _stop is cancelled in DisposeAsync.
        _ = smtp.StartAsync(_stop.Token);
        // Eight hex characters of a Guid make the group code unique, so repeated setups on the
        // shared database do not collide.
        var group = await (await api.LoginAsync()).PostAsJsonAsync("/api/usergroups",
            new { code = "customers-" + Guid.NewGuid().ToString("N")[..8], name = "Customers" });
        _group = (await group.DataAsync()).GetProperty("id").GetGuid();
        // WithWebHostBuilder derives a host over the same database, adding the registration
        // settings so the public routes are enabled.
        _host = api.WithWebHostBuilder(builder => builder
            .UseSetting("CustomerRegistration:SmtpHost", "localhost")
            .UseSetting("CustomerRegistration:SmtpPort", port.ToString())
            .UseSetting("CustomerRegistration:SenderEmail", "noreply@syvira.test")
            .UseSetting("CustomerRegistration:Enabled", "true")
            .UseSetting("CustomerRegistration:ConnectionString",
                $"Server={sql.Server};Database={sql.Database};User ID={sql.User};Password={sql.Password};Encrypt=true;TrustServerCertificate=true")
            .UseSetting("CustomerRegistration:View", "dbo.customers")
            .UseSetting("CustomerRegistration:TaxIdColumn", "tax_id")
            .UseSetting("CustomerRegistration:NameColumn", "name")
            .UseSetting("CustomerRegistration:NumberColumn", "number")
            .UseSetting("CustomerRegistration:EmailColumn", "email")
            .UseSetting("CustomerRegistration:CustomerGroupId", _group.ToString()));
    }

    public async Task DisposeAsync()
    {
        await _stop.CancelAsync();
        await _host.DisposeAsync();
    }

    /// <summary>
    /// Binding port 0 lets the OS pick a free loopback port, which is released when the listener is
    /// disposed and then reused by the SMTP server.
    /// </summary>
    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    [Fact]
    public async Task Admin_browses_the_directory_and_saves_the_settings_the_signup_then_reads()
    {
        // The plain API host: no CustomerRegistration settings but those the admin saves.
        var admin = await api.LoginAsync();
        // The admin sends the SQL connection details, and the directory routes use them to list
        // databases, objects and columns.
        var connection = new { server = sql.Server, database = sql.Database, user = sql.User, password = sql.Password, trustServerCertificate = true };
        var databases = await (await admin.PostAsJsonAsync(Admin + "/databases", connection)).Content.ReadFromJsonAsync<string[]>();
        Assert.Contains(sql.Database, databases!);
        // Saving the connection lets the objects and columns routes that follow browse that
        // database.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync(Admin + "/connection", connection)).StatusCode);
        var objects = await admin.GetFromJsonAsync<JsonElement>(Admin + "/objects");
        Assert.Contains(objects.EnumerateArray(), o => o.GetProperty("schema").GetString() == "dbo"
            && o.GetProperty("name").GetString() == "customers" && o.GetProperty("kind").GetString() == "View");
        var columns = await (await admin.PostAsJsonAsync(Admin + "/columns", new { source = "dbo.customers" })).Content.ReadFromJsonAsync<JsonElement>();
        // The view's columns come back in the order the view selects them.
        Assert.Equal(["tax_id", "name", "number", "email"], columns.EnumerateArray().Select(c => c.GetProperty("name").GetString()));

        var settings = new { enabled = true, view = "dbo.customers", taxIdColumn = "tax_id", nameColumn = "name",
            numberColumn = "number", emailColumn = "email", customerGroupId = _group };
        var saved = await admin.PutAsJsonAsync(Admin, settings);
        Assert.Equal("settings_saved", (await saved.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
        // An anonymous client of the plain host finds the customer, so the public lookup reads the
        // settings the admin just saved. Here "B12345678" matches the stored 'b-1234 5678'.
        var lookup = await (await api.CreateClient().PostAsJsonAsync(Public + "/lookup", new { taxId = "B12345678" })).DataAsync();
        Assert.True(lookup.GetProperty("found").GetBoolean());
    }

    [Fact]
    public async Task Customer_finds_itself_by_tax_id_gets_the_code_by_mail_signs_up_and_is_linked()
    {
        var client = _host.CreateClient();
        const string taxId = "B12345678";
        // Padding, lowercase, a dash and a space in the tax id still find the customer, the same
        // as "B12345678".
        var lookup = await (await client.PostAsJsonAsync(Public + "/lookup", new { taxId = " b-1234 5678 " })).DataAsync();
        Assert.True(lookup.GetProperty("found").GetBoolean());
        var challengeId = (await (await client.PostAsJsonAsync(Public + "/send-code", new { taxId })).DataAsync())
            .GetProperty("challengeId").GetString();
        // Exactly one mail is sent, to the address in the view's email column.
        var mail = Assert.Single(_mails);
        Assert.Equal("anna@acme.example", mail.To.Mailboxes.Single().Address);
        // The code is taken as the first standalone six-digit number in the mail's text body.
        var code = Regex.Match(mail.TextBody, @"\b\d{6}\b").Value;

        // The challenge id and the mailed code together verify the customer, and the answer
        // carries the number from the view.
        var verified = await (await client.PostAsJsonAsync(Public + "/verify-code", new { taxId, challengeId, code })).DataAsync();
        Assert.Equal("C-1001", verified.GetProperty("number").GetString());
        var signup = await client.PostAsJsonAsync(Public + "/signup",
            new { taxId, challengeId, code, userName = "acme", password = "Acme-Signup-1!" });
        Assert.Equal(HttpStatusCode.Created, signup.StatusCode);

        // The customer signs in with the directory's email address, not with the chosen user name
        // "acme".
        var customer = await _host.LoginAsync("anna@acme.example", "Acme-Signup-1!");
        var session = await customer.GetFromJsonAsync<JsonElement>("/api/customer-session");
        // The session shows the customer number, so the new account is linked to the directory
        // row.
        Assert.Equal("C-1001", session.GetProperty("details").GetProperty("customerNumber").GetString());
    }

    [Fact]
    public async Task An_unknown_tax_id_is_not_found_and_no_code_is_mailed()
    {
        var client = _host.CreateClient();
        var lookup = await (await client.PostAsJsonAsync(Public + "/lookup", new { taxId = "Z00000000" })).DataAsync();
        Assert.False(lookup.GetProperty("found").GetBoolean());
        // An unknown tax id gets 404 from send-code, and no mail reaches the queue.
        var sent = await client.PostAsJsonAsync(Public + "/send-code", new { taxId = "Z00000000" });
        Assert.Equal(HttpStatusCode.NotFound, sent.StatusCode);
        Assert.Empty(_mails);
    }
}
