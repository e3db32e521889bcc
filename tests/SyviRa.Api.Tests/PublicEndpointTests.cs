using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SyviRa.Api.Tests;

/// <summary>
/// Customer self-signup, the support report and the source notice. The report reads the newest log file beside
/// the API, which every host in this process writes, so these run alone, after the parallel classes.
/// </summary>
[Collection(nameof(PublicEndpointTests))]
public class PublicEndpointTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task A_registration_request_with_an_empty_field_is_refused_and_a_complete_one_waits_for_the_settings()
    {
        var client = api.CreateClient();
        var empty = await client.PostAsJsonAsync("/api/customer-registration/signup",
            new { taxId = "B12345678", challengeId = "c", code = "123456", userName = "", password = "Secret-1" });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Contains("UserName", await empty.Content.ReadAsStringAsync());

        // Registration is off until the Admin enables it with a customer group.
        var complete = await client.PostAsJsonAsync("/api/customer-registration/lookup", new { taxId = "B12345678" });
        Assert.Equal(HttpStatusCode.ServiceUnavailable, complete.StatusCode);
    }

    [Fact]
    public async Task The_support_report_carries_the_recent_log_with_its_secrets_left_out()
    {
        var client = await api.LoginAsync();
        // Lines in the API's own log (logs/syvira-<date>.txt beside it), which the report reads.
        var log = api.Services.GetRequiredService<ILogger<PublicEndpointTests>>();
        log.LogInformation("Connection opened: Server=db;User Id=sa;Password=Pa55word!;");
        log.LogInformation("Authorization: Bearer eyJhbGciOiJIUzI1NiJ9.eyJzdWIiOiJhZG1pbiJ9.c2lnbmF0dXJl");
        log.LogInformation("Job 42 finished");
        var report = (await (await client.GetAsync("/api/support/diagnostics")).DataAsync()).GetString()!;
        Assert.Contains("Job 42 finished", report);
        Assert.Contains("Password=[redacted]", report);
        Assert.DoesNotContain("Pa55word!", report);
        Assert.DoesNotContain("eyJzdWIiOiJhZG1pbiJ9", report);

        Assert.Equal(HttpStatusCode.Unauthorized, (await api.CreateClient().GetAsync("/api/support/diagnostics")).StatusCode);
    }

    [Fact]
    public async Task The_source_notice_answers_without_sign_in()
    {
        var source = await api.CreateClient().GetFromJsonAsync<JsonElement>("/about/source");
        Assert.Equal("AGPL-3.0-or-later", source.GetProperty("license").GetString());
        Assert.False(string.IsNullOrEmpty(source.GetProperty("displayVersion").GetString()));
    }
}

[CollectionDefinition(nameof(PublicEndpointTests), DisableParallelization = true)]
public class PublicEndpointTestsCollection;
