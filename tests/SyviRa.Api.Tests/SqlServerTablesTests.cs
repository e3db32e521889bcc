using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Tests;

/// <summary>
/// Lookup tables against a customer's SQL Server (the stand-in over PostgreSQL): the import dialog's
/// calls, and a lookup table linked to dbo.Parts edited live.
/// </summary>
public class SqlServerTablesTests(ApiFactory api, SqlServerFixture sql) : IClassFixture<ApiFactory>, IClassFixture<SqlServerFixture>
{
    [Fact]
    public async Task The_import_lists_databases_tables_and_columns_and_reads_the_rows()
    {
        var admin = await api.LoginAsync();
        var databases = await admin.PostAsJsonAsync("/api/lookup-table-import/databases", sql.Connection());
        Assert.Contains(sql.Database, (await databases.Content.ReadFromJsonAsync<string[]>())!);

        var tables = await (await admin.PostAsJsonAsync("/api/lookup-table-import/tables", sql.Connection())).Content.ReadFromJsonAsync<JsonElement>();
        var table = Assert.Single(tables.EnumerateArray());
        Assert.Equal(("dbo", "Parts", "BASE TABLE"), (table.GetProperty("schema").GetString(), table.GetProperty("name").GetString(),
            table.GetProperty("objectType").GetString()));

        var columns = await (await admin.PostAsJsonAsync("/api/lookup-table-import/columns", sql.Connection())).DataAsync();
        Assert.Equal(["Id", "Name", "Price"], columns.EnumerateArray().Select(c => c.GetString()));

        var import = await (await admin.PostAsJsonAsync("/api/lookup-table-import/import", sql.Connection())).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(3, import.GetProperty("rowCount").GetInt32());
        var rows = JsonNode.Parse(import.GetProperty("dataJson").GetString()!)!.AsArray();
        Assert.Equal("""{"Id":1,"Name":"Bolt","Price":1.50}""", rows.OrderBy(r => (int)r!["Id"]!).First()!.ToJsonString());
    }

    [Fact]
    public async Task A_wrong_password_gives_the_sql_login_error()
    {
        var admin = await api.LoginAsync();
        var response = await admin.PostAsJsonAsync("/api/lookup-table-import/databases", sql.Connection("not-the-password"));
        Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
        var problem = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Same(ApiTexts.SqlLoginRejected, ApiTexts.Find(problem.GetProperty("title").GetString()!));
    }

    [Fact]
    public async Task A_linked_lookup_table_writes_its_cells_and_rows_to_the_sql_table()
    {
        var admin = await api.LoginAsync();
        var import = await (await admin.PostAsJsonAsync("/api/lookup-table-import/import", sql.Connection())).Content.ReadFromJsonAsync<JsonElement>();
        var original = import.GetProperty("dataJson").GetString()!;
        var id = (await (await admin.PostAsJsonAsync("/api/lookuptables", new { name = "Parts", dataJson = original })).DataAsync())
            .GetProperty("id").GetInt32();
        var link = await (await admin.PutAsJsonAsync($"/api/lookuptables/{id}/sql/source", sql.Connection())).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(["Id"], link.GetProperty("readOnlyColumns").EnumerateArray().Select(c => c.GetString()));

        // A changed cell goes to SQL Server; the local copy is read back from it.
        var rows = JsonNode.Parse(original)!.AsArray();
        rows.Single(r => (int)r!["Id"]! == 2)!["Name"] = "Hex nut";
        var saved = await admin.PutAsJsonAsync($"/api/lookuptables/{id}/sql/data", new { originalJson = original, dataJson = rows.ToJsonString() });
        Assert.Contains("Hex nut", (await saved.DataAsync()).GetProperty("dataJson").GetString());
        Assert.Equal("Hex nut", await sql.PostgresAsync("""SELECT "Name" FROM dbo."Parts" WHERE "Id" = 2"""));

        // A cell changed on the server since it was read is not overwritten.
        await sql.PostgresAsync("""UPDATE dbo."Parts" SET "Price" = 0.20 WHERE "Id" = 3""");
        var edited = JsonNode.Parse(original)!.AsArray();
        edited.Single(r => (int)r!["Id"]! == 3)!["Price"] = 0.15m;
        var stale = await admin.PutAsJsonAsync($"/api/lookuptables/{id}/sql/data", new { originalJson = original, dataJson = edited.ToJsonString() });
        Assert.Equal(HttpStatusCode.BadRequest, stale.StatusCode);
        Assert.Same(ApiTexts.SqlCellChanged, ApiTexts.Find((await stale.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString()!));
        Assert.Equal(0.20m, await sql.PostgresAsync("""SELECT "Price" FROM dbo."Parts" WHERE "Id" = 3"""));

        // A row inserted and deleted through /rows.
        var row = new JsonObject { ["Id"] = 4, ["Name"] = "Pin", ["Price"] = 0.05m };
        (await admin.PostAsJsonAsync($"/api/lookuptables/{id}/sql/rows", new { row })).EnsureSuccessStatusCode();
        Assert.Equal("Pin", await sql.PostgresAsync("""SELECT "Name" FROM dbo."Parts" WHERE "Id" = 4"""));
        var delete = new HttpRequestMessage(HttpMethod.Delete, $"/api/lookuptables/{id}/sql/rows") { Content = JsonContent.Create(new { row = new { }, original = row }) };
        (await admin.SendAsync(delete)).EnsureSuccessStatusCode();
        Assert.Equal(3L, await sql.PostgresAsync("""SELECT count(*) FROM dbo."Parts" """));
    }
}
