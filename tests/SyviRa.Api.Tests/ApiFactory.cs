using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SyviRa.Api.Configuration;
using SyviRa.Api.Licensing;
using Npgsql;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Tests;

/// <summary>
/// The real API (Program) on the test PostgreSQL: a fresh, uniquely named database and a temporary
/// storage folder per factory, both removed on dispose. Shared by the API test classes
/// (IClassFixture&lt;ApiFactory&gt;). The licence server is the stand-in (stubs/LicenseServer), started on a free
/// port of 127.0.0.1; the licence gate keeps its state files (license-state.json, trial.json) in the storage folder.
/// </summary>
public sealed class ApiFactory : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string AdminEmail = DatabaseStartup.AdminEmail;
    public const string AdminPassword = "Test-Admin-1!";

    internal static readonly string PostgresServer =
        Environment.GetEnvironmentVariable("SYVIRA_TEST_POSTGRES") is { Length: > 0 } value
            ? value
            : "Host=127.0.0.1;Port=55432;Username=syvira;Password=syvira";
    private readonly string _database = "syvira_api_test_" + Guid.NewGuid().ToString("N");

    public string StoragePath { get; } = Path.Combine(Path.GetTempPath(), "syvira-api-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>The folder of the licence gate's own state and trial files.</summary>
    public string LicenceStatePath => Path.Combine(StoragePath, "licence");

    private WebApplication? _licenceServer;

    public string ConnectionString => new NpgsqlConnectionStringBuilder(PostgresServer) { Database = _database }.ConnectionString;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = ConnectionString,
            ["Storage:RootPath"] = StoragePath,
            ["Storage:WebPath"] = Path.Combine(StoragePath, "web"),
            ["Seed:AdminPassword"] = AdminPassword,
            ["Activation:ControlPlaneUrl"] = _licenceServer?.Urls.First()
        }));
        builder.ConfigureTestServices(services => services.AddSingleton<ILicenseGate>(sp => new LicenseGate(
            sp.GetRequiredService<IOptions<ActivationOptions>>().Value, sp.GetRequiredService<IMachineFingerprintProvider>(),
            sp.GetRequiredService<ILogger<LicenseGate>>(), LicenceStatePath, LicenceStatePath, () => DateTime.UtcNow)));
    }

    /// <summary>Runs code against the API's own database context (arranging state, reading ids).</summary>
    public async Task<T> WithDbAsync<T>(Func<AppDbContext, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    async Task IAsyncLifetime.InitializeAsync()
    {
        _licenceServer = SyviRa.Stubs.LicenseServer.LicenseServerStandIn.Create("http://127.0.0.1:0");
        await _licenceServer.StartAsync();
    }

    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    private bool _dropped;

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        if (_dropped) return;
        _dropped = true;
        if (_licenceServer is not null) await _licenceServer.DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PostgresServer) { Database = "postgres" }.ConnectionString))
        {
            await connection.OpenAsync();
            await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)", connection);
            await drop.ExecuteNonQueryAsync();
        }
        if (Directory.Exists(StoragePath)) Directory.Delete(StoragePath, recursive: true);
    }
}

public static class HttpJson
{
    /// <summary>A client of the host signed in as the given user (the admin by default).</summary>
    public static async Task<HttpClient> LoginAsync(this WebApplicationFactory<Program> host,
        string email = ApiFactory.AdminEmail, string password = ApiFactory.AdminPassword)
    {
        var client = host.CreateClient();
        var response = await client.PostAsJsonAsync("/api/auth/login", new { email, password });
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
            "Bearer", body.GetProperty("data").GetProperty("accessToken").GetString());
        return client;
    }

    /// <summary>The "data" of an ApiResponse envelope, after checking the status code.</summary>
    public static async Task<JsonElement> DataAsync(this HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {text}");
        return JsonDocument.Parse(text).RootElement.GetProperty("data");
    }
}
