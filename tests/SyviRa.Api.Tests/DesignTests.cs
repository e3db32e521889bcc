using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace SyviRa.Api.Tests;

/// <summary>
/// The design jobs of the Admin client and the add-in: a project, its variables and rules, and the
/// captured model and dimensions they drive.
/// </summary>
public class DesignTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Shared by the other test classes. It uses the first group and expects 201, so each call
    /// needs a code not yet used in that factory's database.
    /// </summary>
    internal static async Task<(HttpClient Client, Guid ProjectId)> NewProjectAsync(ApiFactory api, string code)
    {
        var client = await api.LoginAsync();
        var groupId = await api.WithDbAsync(db => db.Groups.Select(g => g.Id).FirstAsync());
        var created = await client.PostAsJsonAsync("/api/projects", new { groupId, code, name = code + " name" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        return (client, (await created.DataAsync()).GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task Project_variables_are_evaluated_by_the_rule_engine()
    {
        var (client, projectId) = await NewProjectAsync(api, "VARS");
        await (await client.PostAsJsonAsync($"/api/projects/{projectId}/variables",
            new { name = "Width", label = "Width", type = 2, defaultValue = "120", evaluationOrder = 0 })).DataAsync();
        await (await client.PostAsJsonAsync($"/api/projects/{projectId}/variables",
            new { name = "Half", label = "Half", type = 2, expression = "Width / 2", evaluationOrder = 1 })).DataAsync();

        // A second variable with an existing name is refused with 409.
        var duplicate = await client.PostAsJsonAsync($"/api/projects/{projectId}/variables",
            new { name = "Width", label = "Again", type = 2 });
        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);

        // The Admin client's variables screen: the stored expressions, evaluated with inputs.
        var variables = (await (await client.GetAsync($"/api/projects/{projectId}/variables")).DataAsync())
            .EnumerateArray().ToList();
        // Returned in evaluation order.
        Assert.Equal(["Width", "Half"], variables.Select(v => v.GetProperty("name").GetString()));
        // Only variables with an expression become rules. Width has just a default, so it goes in
        // as an input.
        var rules = variables.Where(v => v.GetProperty("expression").ValueKind == JsonValueKind.String)
            .ToDictionary(v => v.GetProperty("name").GetString()!, v => v.GetProperty("expression").GetString()!);

        var evaluated = await client.PostAsJsonAsync("/api/rules/evaluate",
            new { rules, inputs = new Dictionary<string, object> { ["Width"] = 120 } });
        var result = await evaluated.Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(result.GetProperty("isSuccess").GetBoolean(), result.ToString());
        // Half = 120 / 2 = 60.
        Assert.Equal(60, result.GetProperty("results").GetProperty("Half").GetDouble());
    }

    [Fact]
    public async Task A_captured_model_and_dimension_read_back_and_its_rule_is_tested()
    {
        var (client, projectId) = await NewProjectAsync(api, "CAPT");
        await (await client.PostAsJsonAsync($"/api/projects/{projectId}/variables",
            new { name = "Length", label = "Length", type = 2, defaultValue = "250" })).DataAsync();
        // One minute back absorbs clock difference between the test process and the stored
        // timestamps.
        var before = DateTime.UtcNow.AddMinutes(-1);

        var model = await (await client.PostAsJsonAsync($"/api/projects/{projectId}/captures/models", new
        {
            relativePath = "Parts/plate.sldprt",
            displayName = "Plate",
            documentType = "Part",
            isMaster = true
        })).DataAsync();
        var modelId = model.GetProperty("id").GetGuid();

        var dimension = await (await client.PostAsJsonAsync($"/api/projects/{projectId}/captures/dimensions", new
        {
            capturedModelId = modelId,
            swName = "D1@Sketch1",
            alias = "PlateLength",
            unit = "mm",
            defaultValue = 100.0
        })).DataAsync();
        var dimensionId = dimension.GetProperty("id").GetGuid();

        var master = await (await client.GetAsync($"/api/projects/{projectId}/captures/models/master?documentType=Part")).DataAsync();
        Assert.Equal(modelId, master.GetProperty("id").GetGuid());
        var models = await (await client.GetAsync($"/api/projects/{projectId}/captures/models")).DataAsync();
        // The single model counts the one dimension just captured.
        Assert.Equal(1, models[0].GetProperty("dimensionsCount").GetInt32());
        Assert.True(models[0].GetProperty("createdAt").GetDateTime() > before);
        var dimensions = await (await client.GetAsync($"/api/projects/{projectId}/captures/dimensions?modelId={modelId}")).DataAsync();
        Assert.Equal("D1@Sketch1", Assert.Single(dimensions.EnumerateArray()).GetProperty("swName").GetString());
        Assert.True(dimensions[0].GetProperty("createdAt").GetDateTime() > before);

        await (await client.PutAsJsonAsync($"/api/projects/{projectId}/dimension-rules/{dimensionId}",
            new { expression = "Length * 2" })).DataAsync();
        // An empty body makes the test use the variables' defaults.
        var tested = await (await client.PostAsJsonAsync($"/api/projects/{projectId}/dimension-rules/test", new { })).DataAsync();
        // Results are keyed by the dimension alias: Length 250 * 2 = 500, returned as a string.
        Assert.Equal("500", tested.GetProperty("results").GetProperty("PlateLength").GetString());
    }
}
