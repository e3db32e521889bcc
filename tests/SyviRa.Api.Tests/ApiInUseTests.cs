/*
 * Drives the API as a new user would, through the shared ApiFactory and its one database. Each
 * test signs in through LoginAsync or DesignTests.NewProjectAsync and makes its own project under
 * its own code, so the tests can share that database. Each test sends real HTTP requests and
 * checks both status codes and envelope bodies. Where a test needs state that no route sets up,
 * such as a group id or a lookup table, it arranges it directly through WithDbAsync.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.Localization;
using SyviRa.Core.Entities;

namespace SyviRa.Api.Tests;

/// <summary>
/// What a new user meets through the API: the rule test's numbers, a stale variable edit, invalid CAD
/// settings, texts for an English client and a package's table record settings
/// (the API log in the support report: PublicEndpointTests).
/// </summary>
public class ApiInUseTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task The_rule_test_divides_whole_numbers_as_an_instance_does()
    {
        var client = await api.LoginAsync();
        // With Depth = 100, the rule "Depth / 3" has to come back as the whole number 33. The raw
        // JSON text is compared, so 33.333333333333336 or 33.0 would both fail.
        var evaluated = await client.PostAsJsonAsync("/api/rules/evaluate",
            new { rules = new Dictionary<string, string> { ["Third"] = "Depth / 3" }, inputs = new Dictionary<string, object> { ["Depth"] = 100 } });
        var result = await evaluated.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("33", result.GetProperty("results").GetProperty("Third").GetRawText());
    }

    [Fact]
    public async Task A_stale_variable_edit_is_refused_with_the_current_version()
    {
        // NewProjectAsync returns a signed-in client together with the id of a fresh project.
        var (client, projectId) = await DesignTests.NewProjectAsync(api, "EDIT");
        // The create answer carries the variable's id and its updatedAt, which later edits send
        // back as expectedUpdatedAt.
        var created = await (await client.PostAsJsonAsync($"/api/projects/{projectId}/variables",
            new { name = "Width", label = "Width", type = 2, defaultValue = "120" })).DataAsync();
        var url = $"/api/projects/{projectId}/variables/{created.GetProperty("id").GetGuid()}";
        // The time the create answered is finer than PostgreSQL keeps; it still matches the stored one.
        var read = created.GetProperty("updatedAt").GetString();
        // This first edit sends the version it read. DataAsync asserts success, and the stored
        // updatedAt moves on.
        await (await client.PutAsJsonAsync(url, new { label = "Width (mm)", type = 2, expectedUpdatedAt = read })).DataAsync();

        // This edit reuses the same, now outdated, timestamp, so the server must answer 409
        // Conflict instead of overwriting the label.
        var stale = await client.PutAsJsonAsync(url, new { label = "Width (in)", type = 2, expectedUpdatedAt = read });
        Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
        // The body of the conflict holds the record as it now stands, with the label written by
        // the first edit.
        var current = await stale.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Width (mm)", current.GetProperty("data").GetProperty("label").GetString());
    }

    [Fact]
    public async Task Invalid_cad_settings_are_refused_with_their_message()
    {
        var (client, projectId) = await DesignTests.NewProjectAsync(api, "FEET");
        // The create body needs some group id. The first group in the database is used, because
        // the request is meant to fail on the engine.
        var groupId = await api.WithDbAsync(db => db.Groups.Select(g => g.Id).FirstAsync());
        // "Catia" is not an accepted CAD engine, so the create is refused with 400 and a message
        // naming the unsupported engine.
        var created = await client.PostAsJsonAsync("/api/projects", new { groupId, code = "CATIA", name = "Catia", cadEngine = "Catia" });
        Assert.Equal(HttpStatusCode.BadRequest, created.StatusCode);
        Assert.Contains("Unsupported CAD engine", await created.Content.ReadAsStringAsync());

        // A parameter binding in feet is refused, and the message states which units are allowed.
        var updated = await client.PutAsJsonAsync($"/api/projects/{projectId}",
            new { name = "Feet", cadParameterBindings = new[] { new { variable = "Width", parameter = "D1", unit = "ft" } } });
        Assert.Equal(HttpStatusCode.BadRequest, updated.StatusCode);
        Assert.Contains("CAD parameter units must be", await updated.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task An_english_client_gets_a_text_written_in_spanish_in_english()
    {
        var (client, projectId) = await DesignTests.NewProjectAsync(api, "ENGLISH");
        using var request = new HttpRequestMessage(HttpMethod.Post, $"/api/projects/{projectId}/fusion-catalog")
        {
            Content = JsonContent.Create(new { operation = "Parameters", target = "Part" })
        };
        // The Accept-Language header "en" selects the English variant of the API text that is
        // returned.
        request.Headers.AcceptLanguage.ParseAdd("en");
        // The project made by NewProjectAsync is refused on the fusion-catalog route, and the
        // message must be exactly ApiTexts.FusionEngineRequired.English.
        var response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(ApiTexts.FusionEngineRequired.English, body.GetProperty("message").GetString());
    }

    [Fact]
    public async Task A_project_package_keeps_its_table_record_settings()
    {
        var (client, projectId) = await DesignTests.NewProjectAsync(api, "REC");
        // SingleAsync throws unless exactly one project matches. GroupId!.Value requires the
        // project to have a group.
        var groupId = await api.WithDbAsync(db => db.Projects.Where(p => p.Id == projectId).Select(p => p.GroupId!.Value).SingleAsync());
        var table = new LookupTable { GroupId = groupId, Name = "Orders" };
        // The lookup table is written straight to the database, and its Id is read only after
        // SaveChangesAsync.
        await api.WithDbAsync(db => { db.LookupTables.Add(table); return db.SaveChangesAsync(); });
        // The table is assigned to the project with record-on-generate and its lot and date
        // columns, and the route answers 204 No Content.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"/api/projects/{projectId}/tables/assignments", new[]
        {
            new { lookupTableId = table.Id, alias = "Orders", canRead = true, recordOnGenerate = true, recordLotColumn = "Lot", recordDateColumn = "Date" }
        })).StatusCode);

        var export = await client.GetAsync($"/api/projects/{projectId}/package");
        Assert.True(export.IsSuccessStatusCode, await export.Content.ReadAsStringAsync());
        // The exported package bytes are imported into the same group under the new code REC-COPY.
        var imported = await PackageTests.ImportAsync(client, await export.Content.ReadAsByteArrayAsync(), groupId, "REC-COPY");
        // Assert.Single requires exactly one table assignment on the imported project. That
        // assignment must keep all three record settings.
        var assignment = Assert.Single((await client.GetFromJsonAsync<JsonElement>(
            $"/api/projects/{imported.GetProperty("id").GetGuid()}/tables/assignments")).EnumerateArray());
        Assert.True(assignment.GetProperty("recordOnGenerate").GetBoolean());
        Assert.Equal(("Lot", "Date"), (assignment.GetProperty("recordLotColumn").GetString(), assignment.GetProperty("recordDateColumn").GetString()));
    }
}
