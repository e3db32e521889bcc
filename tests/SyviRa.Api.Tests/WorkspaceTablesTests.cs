/*
 * Tests the Admin endpoints for workspaces, user groups, lookup tables and SQL connection profiles
 * against one shared ApiFactory. Each test creates its own workspaces, projects and users through
 * the helpers with distinct codes and emails, so tests sharing the fixture don't collide. The
 * checks cover duplicate members and codes answering Conflict, access and membership lists that
 * drop unknown ids, a user group limiting which projects a member pages through, lookup table
 * assignments read and written under a trimmed alias, and an SQL profile whose password never
 * appears in listings or on disk.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SyviRa.Api.Tests;

/// <summary>
/// The Admin client's security and tables screens: workspaces (groups) with members and project
/// access, user groups, lookup tables assigned to projects and SQL connection profiles.
/// </summary>
public class WorkspaceTablesTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>
    /// The user is registered through the admin client with the User role, and the id comes back as
    /// a string, the form the member endpoints take.
    /// </summary>
    private static async Task<string> RegisterAsync(HttpClient admin, string email) =>
        (await (await admin.PostAsJsonAsync("/api/auth/register",
            new { email, password = "User-Pass-1!", fullName = email, role = "User" })).DataAsync())
        .GetProperty("id").GetString()!;

    /// <summary>
    /// Creation must answer Created before the id is read from the response data.
    /// </summary>
    private static async Task<Guid> NewWorkspaceAsync(HttpClient admin, string code)
    {
        var created = await admin.PostAsJsonAsync("/api/groups", new { code, name = code + " workspace" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        return (await created.DataAsync()).GetProperty("id").GetGuid();
    }

    private static async Task<Guid> NewProjectAsync(HttpClient admin, Guid groupId, string code) =>
        (await (await admin.PostAsJsonAsync("/api/projects", new { groupId, code, name = code + " name" })).DataAsync())
        .GetProperty("id").GetGuid();

    [Fact]
    public async Task A_workspace_member_sees_it_and_its_project_access_reads_back()
    {
        var admin = await api.LoginAsync();
        var workspaceId = await NewWorkspaceAsync(admin, "ws-members");
        var projectId = await NewProjectAsync(admin, workspaceId, "WSACC");
        var userId = await RegisterAsync(admin, "member@syvira.test");
        await RegisterAsync(admin, "outsider@syvira.test");

        // The first add answers Created and the identical second one Conflict, so a user cannot
        // join the same workspace twice.
        var added = await admin.PostAsJsonAsync($"/api/groups/{workspaceId}/members", new { userId });
        Assert.Equal(HttpStatusCode.Created, added.StatusCode);
        var again = await admin.PostAsJsonAsync($"/api/groups/{workspaceId}/members", new { userId });
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);

        // A member lists the workspace and opens it; a user outside it is refused.
        var member = await api.LoginAsync("member@syvira.test", "User-Pass-1!");
        var listed = await (await member.GetAsync("/api/groups")).DataAsync();
        // The member's list holds only this workspace, although other tests add workspaces to the
        // same fixture.
        Assert.Equal(["ws-members"], listed.EnumerateArray().Select(g => g.GetProperty("code").GetString()));
        var outsider = await api.LoginAsync("outsider@syvira.test", "User-Pass-1!");
        // The outsider gets Forbidden, not NotFound, for a workspace that exists.
        Assert.Equal(HttpStatusCode.Forbidden, (await outsider.GetAsync($"/api/groups/{workspaceId}")).StatusCode);

        // Unknown projects are dropped from the access list, the known one is kept with its level.
        await (await admin.PutAsJsonAsync($"/api/groups/{workspaceId}/project-access", new
        {
            items = new object[] { new { projectId, accessLevel = 1 }, new { projectId = Guid.NewGuid(), accessLevel = 1 } }
        })).DataAsync();
        // The second item in the PUT used a fresh id, so a single entry read back shows the
        // unknown project was dropped.
        var access = Assert.Single((await (await admin.GetAsync($"/api/groups/{workspaceId}/project-access")).DataAsync()).EnumerateArray());
        Assert.Equal(projectId, access.GetProperty("projectId").GetGuid());
        // The access entry is read back with the project's code as well as its id.
        Assert.Equal("WSACC", access.GetProperty("projectCode").GetString());
        Assert.Equal(1, access.GetProperty("accessLevel").GetInt32());
    }

    [Fact]
    public async Task A_user_group_gets_its_members_and_projects()
    {
        var admin = await api.LoginAsync();
        var projectId = await NewProjectAsync(admin, await NewWorkspaceAsync(admin, "ws-usergroups"), "UGPRJ");
        var userId = await RegisterAsync(admin, "customer@syvira.test");

        var created = await admin.PostAsJsonAsync("/api/usergroups", new { code = "customers", name = "Customers" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var groupId = (await created.DataAsync()).GetProperty("id").GetGuid();
        // A repeated code is refused with Conflict even though the name differs.
        var duplicate = await admin.PostAsJsonAsync("/api/usergroups", new { code = "customers", name = "Again" });
        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);

        // Unknown user and project ids are dropped rather than failing the whole list.
        var members = await (await admin.PutAsJsonAsync($"/api/usergroups/{groupId}/members",
            new { userIds = new[] { userId, userId, "no-such-user" } })).DataAsync();
        // The list names the user twice plus an unknown id, yet one member comes back, so
        // duplicates and unknown users are both dropped.
        Assert.Equal("customer@syvira.test", Assert.Single(members.EnumerateArray()).GetProperty("email").GetString());
        var projects = await (await admin.PutAsJsonAsync($"/api/usergroups/{groupId}/projects",
            new { projectIds = new[] { projectId, Guid.NewGuid() } })).DataAsync();
        var project = Assert.Single(projects.EnumerateArray());
        Assert.Equal("UGPRJ", project.GetProperty("projectCode").GetString());
        // The group name is the workspace name NewWorkspaceAsync built from the code.
        Assert.Equal("ws-usergroups workspace", project.GetProperty("groupName").GetString());

        // The member's project list pages only the group's projects: a newer one elsewhere takes no place.
        await NewProjectAsync(admin, await NewWorkspaceAsync(admin, "ws-elsewhere"), "ELSEPRJ");
        var customer = await api.LoginAsync("customer@syvira.test", "User-Pass-1!");
        // With page size 1 and ELSEPRJ created later, the single item is UGPRJ and the total is 1,
        // so the group filter is applied before paging.
        var page = await (await customer.GetAsync("/api/projects?pageSize=1")).DataAsync();
        Assert.Equal("UGPRJ", Assert.Single(page.GetProperty("items").EnumerateArray()).GetProperty("code").GetString());
        Assert.Equal(1, page.GetProperty("totalCount").GetInt32());

        // A group created without an allowlist may open every portal page.
        var group = await (await admin.GetAsync($"/api/usergroups/{groupId}")).DataAsync();
        // The count is 1 because the duplicate id collapsed into one membership.
        Assert.Equal(1, group.GetProperty("memberCount").GetInt32());
        Assert.Contains("studio", group.GetProperty("allowedPages").EnumerateArray().Select(p => p.GetString()));
    }

    [Fact]
    public async Task A_lookup_table_is_updated_and_read_by_a_project_under_its_alias()
    {
        var admin = await api.LoginAsync();
        var projectId = await NewProjectAsync(admin, await NewWorkspaceAsync(admin, "ws-tables"), "TBLPRJ");

        var created = await admin.PostAsJsonAsync("/api/lookuptables",
            new { name = "Sizes", dataJson = """[{"Size":"S","Width":10}]""" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var tableId = (await created.DataAsync()).GetProperty("id").GetInt32();
        var sameName = await admin.PostAsJsonAsync("/api/lookuptables", new { name = "Sizes", dataJson = "[]" });
        // A second table with the same name is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, sameName.StatusCode);

        const string rows = """[{"Size":"S","Width":10},{"Size":"M","Width":20}]""";
        // The update replaces the single row with two, which the project read later must return.
        await (await admin.PutAsJsonAsync($"/api/lookuptables/{tableId}", new { name = "Sizes", dataJson = rows })).DataAsync();

        // Aliases must be unique and a write right needs read.
        var clash = await admin.PutAsJsonAsync($"/api/projects/{projectId}/tables/assignments", new[]
        {
            new { lookupTableId = tableId, alias = "sizes", canRead = false, canInsert = true }
        });
        // This assignment asks for insert without read and is refused, so nothing is stored.
        Assert.Equal(HttpStatusCode.BadRequest, clash.StatusCode);
        var assigned = await admin.PutAsJsonAsync($"/api/projects/{projectId}/tables/assignments", new[]
        {
            new { lookupTableId = tableId, alias = " sizes ", canRead = true, canInsert = true }
        });
        // The alias is sent with surrounding spaces and still accepted with NoContent.
        Assert.Equal(HttpStatusCode.NoContent, assigned.StatusCode);

        var assignment = Assert.Single((await admin.GetFromJsonAsync<JsonElement>($"/api/projects/{projectId}/tables/assignments")).EnumerateArray());
        Assert.Equal(tableId, assignment.GetProperty("lookupTableId").GetInt32());
        // The alias reads back trimmed, which is the form the table endpoints below use.
        Assert.Equal("sizes", assignment.GetProperty("alias").GetString());
        Assert.True(assignment.GetProperty("canInsert").GetBoolean());

        // The project reads the updated rows under the alias, and an insert lands in the table.
        var table = await admin.GetFromJsonAsync<JsonElement>($"/api/projects/{projectId}/tables/sizes");
        // Reading under the alias returns the two rows from the update, not the one from creation.
        Assert.Equal(2, table.GetProperty("rows").GetArrayLength());
        var inserted = await admin.PostAsJsonAsync($"/api/projects/{projectId}/tables/sizes/rows",
            new { row = new { Size = "L", Width = 30 } });
        // The insert response carries all rows, three after the new one.
        Assert.Equal(3, (await inserted.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("rows").GetArrayLength());
        var stored = await (await admin.GetAsync($"/api/lookuptables/{tableId}")).DataAsync();
        // The stored table itself now contains the inserted row.
        Assert.Contains("\"L\"", stored.GetProperty("dataJson").GetString());
    }

    [Fact]
    public async Task A_sql_connection_profile_is_stored_encrypted_and_listed_without_its_password()
    {
        var admin = await api.LoginAsync();
        const string password = "Sql-Secret-Password-42";
        // The name is sent with surrounding spaces and read back trimmed below.
        var saved = await admin.PostAsJsonAsync("/api/sql-connection-profiles", new
        {
            name = " ERP ",
            connection = new { server = "sql.example.test", database = "Erp", user = "reader", password }
        });
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);

        var listed = await admin.GetStringAsync("/api/sql-connection-profiles");
        var profile = Assert.Single(JsonDocument.Parse(listed).RootElement.EnumerateArray());
        Assert.Equal("ERP", profile.GetProperty("name").GetString());
        Assert.Equal("reader", profile.GetProperty("user").GetString());
        // The raw listing text is searched, so the password appears in no field at all.
        Assert.DoesNotContain(password, listed);

        // Exactly one profile file exists under the storage's SqlConnections folder, and its text
        // does not contain the password.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(api.StoragePath, "Data", "SqlConnections")));
        Assert.DoesNotContain(password, File.ReadAllText(file));
        // Key files are present under the storage's Keys folder alongside the encrypted profile.
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(api.StoragePath, "Data", "Keys")));

        // The stored profile decrypts back to the saved connection for the form that edits it.
        var read = await admin.GetFromJsonAsync<JsonElement>("/api/sql-connection-profiles/profile?name=ERP");
        // Only this single-profile read returns the decrypted password.
        Assert.Equal(password, read.GetProperty("connection").GetProperty("password").GetString());
    }
}
