/*
 * Tests export a project or a workspace as a zip package from the shared installation and import
 * it into a second, freshly initialized ApiFactory that has its own empty database and storage.
 * CapturedProjectAsync builds the source project through the API, then writes the master file and
 * its dependency file straight into the project's models folder so the export has a file to carry.
 * PostPackageAsync sends a package as a multipart form and returns the raw response, ImportAsync
 * unwraps its data, and AssertImportedAsync reads the imported project back piece by piece. The
 * size-limit test assembles its own oversized package from a real export and checks that nothing
 * was created or unpacked.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;

namespace SyviRa.Api.Tests;

/// <summary>
/// Project and workspace packages: exported from one installation, imported into another (a second
/// factory, so an empty database and storage).
/// </summary>
public class PackageTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>A project with a variable and a captured master with a dimension and its rule, and the master's file.</summary>
    private static async Task<Guid> CapturedProjectAsync(ApiFactory factory, HttpClient client, Guid groupId, string code)
    {
        // Every later call in this helper is scoped to the project id read from this response.
        var created = await client.PostAsJsonAsync("/api/projects", new { groupId, code, name = code + " name" });
        var projectId = (await created.DataAsync()).GetProperty("id").GetGuid();
        // The variable's name, Length, is the one the rule expression below refers to.
        await (await client.PostAsJsonAsync($"/api/projects/{projectId}/variables",
            new { name = "Length", label = "Length", type = 2, defaultValue = "250" })).DataAsync();
        // The model is flagged as master, and its relative path is the same path the file is
        // written to further down, so capture and file match in the package.
        var modelId = (await (await client.PostAsJsonAsync($"/api/projects/{projectId}/captures/models",
            new { relativePath = "Parts/plate.sldprt", displayName = "Plate", documentType = "Part", isMaster = true })).DataAsync())
            .GetProperty("id").GetGuid();
        // The alias given here is the one AssertImportedAsync expects on the imported rule.
        var dimensionId = (await (await client.PostAsJsonAsync($"/api/projects/{projectId}/captures/dimensions",
            new { capturedModelId = modelId, swName = "D1@Sketch1", alias = "PlateLength", unit = "mm", defaultValue = 100.0 })).DataAsync())
            .GetProperty("id").GetGuid();
        // The rule ties the dimension to the Length variable; AssertImportedAsync checks that this
        // exact expression survives the import.
        await (await client.PutAsJsonAsync($"/api/projects/{projectId}/dimension-rules/{dimensionId}", new { expression = "Length * 2" })).DataAsync();

        // The add-in saves the master and its dependency inventory beside it.
        var modelsPath = await factory.WithDbAsync(db => db.Projects.Where(p => p.Id == projectId).Select(p => p.ModelsPath!).SingleAsync());
        // The models path comes from the database because the file is written on disk rather than
        // uploaded through the API.
        var master = Path.Combine(modelsPath, "Parts", "plate.sldprt");
        // A new project may not have a Parts folder yet, and CreateDirectory does nothing if it
        // already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(master)!);
        await File.WriteAllTextAsync(master, "plate master");
        // The dependency inventory sits next to the master under the same name plus a suffix and
        // holds an empty JSON array.
        await File.WriteAllTextAsync(master + ".syvira-dependencies.json", "[]");
        return projectId;
    }

    /// <summary>
    /// Successful imports are unwrapped here; the size-limit test calls PostPackageAsync directly
    /// so it can inspect a refusal status.
    /// </summary>
    internal static async Task<JsonElement> ImportAsync(HttpClient client, byte[] package, Guid groupId, string code = "") =>
        await (await PostPackageAsync(client, package, groupId, code)).DataAsync();

    private static async Task<HttpResponseMessage> PostPackageAsync(HttpClient client, byte[] package, Guid groupId, string code)
    {
        // The Admin sends an empty code: the package's own code is kept.
        using var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(package), "file", "project.msproject.zip" },
            { new StringContent(groupId.ToString()), "groupId" },
            { new StringContent(code), "code" }
        };
        // The form is disposed only after PostAsync has completed, so its content is still alive
        // while it is sent.
        return await client.PostAsync("/api/projects/import-package", form);
    }

    /// <summary>
    /// All reads go through the given client, so passing the target's client proves the data exists
    /// in the importing installation, not the source.
    /// </summary>
    private static async Task AssertImportedAsync(HttpClient client, Guid projectId, string code)
    {
        var project = await (await client.GetAsync($"/api/projects/{projectId}")).DataAsync();
        Assert.Equal(code, project.GetProperty("code").GetString());
        var variables = await (await client.GetAsync($"/api/projects/{projectId}/variables")).DataAsync();
        // Assert.Single also fails if the import created the variable twice.
        Assert.Equal("Length", Assert.Single(variables.EnumerateArray()).GetProperty("name").GetString());
        var model = Assert.Single((await (await client.GetAsync($"/api/projects/{projectId}/captures/models")).DataAsync()).EnumerateArray());
        Assert.Equal("Parts/plate.sldprt", model.GetProperty("relativePath").GetString());
        var rule = Assert.Single((await (await client.GetAsync($"/api/projects/{projectId}/dimension-rules")).DataAsync()).EnumerateArray());
        Assert.Equal("PlateLength", rule.GetProperty("alias").GetString());
        Assert.Equal("Length * 2", rule.GetProperty("expression").GetString());
    }

    /// <summary>
    /// The factory is initialized by hand because it is not a class fixture; each caller disposes
    /// it with await using.
    /// </summary>
    private static async Task<ApiFactory> EmptyInstallationAsync()
    {
        var target = new ApiFactory();
        await ((IAsyncLifetime)target).InitializeAsync();
        return target;
    }

    [Fact]
    public async Task A_project_package_brings_the_project_its_variables_captures_and_files_into_another_installation()
    {
        var client = await api.LoginAsync();
        // The default group is found by its code and receives the source project.
        var groupId = await api.WithDbAsync(db => db.Groups.Where(g => g.Code == "default").Select(g => g.Id).SingleAsync());
        var projectId = await CapturedProjectAsync(api, client, groupId, "PKG");

        var export = await client.GetAsync($"/api/projects/{projectId}/package");
        // The response body becomes the assertion message, so a failed export shows the server's
        // error text.
        Assert.True(export.IsSuccessStatusCode, await export.Content.ReadAsStringAsync());
        var package = await export.Content.ReadAsByteArrayAsync();

        await using var target = await EmptyInstallationAsync();
        var targetClient = await target.LoginAsync();
        var targetGroup = await target.WithDbAsync(db => db.Groups.Where(g => g.Code == "default").Select(g => g.Id).SingleAsync());
        // The target must start without the code, otherwise the later checks could pass on data
        // that was already there.
        Assert.False(await target.WithDbAsync(db => db.Projects.AnyAsync(p => p.Code == "PKG")));

        var imported = await ImportAsync(targetClient, package, targetGroup);
        var importedId = imported.GetProperty("id").GetGuid();
        await AssertImportedAsync(targetClient, importedId, "PKG");
        var modelsPath = await target.WithDbAsync(db => db.Projects.Where(p => p.Id == importedId).Select(p => p.ModelsPath!).SingleAsync());
        // The file content written by CapturedProjectAsync must arrive under the target's own
        // models path.
        Assert.Equal("plate master", await File.ReadAllTextAsync(Path.Combine(modelsPath, "Parts", "plate.sldprt")));

        // The same package again under another code: a second project with keys of its own.
        var copy = await ImportAsync(targetClient, package, targetGroup, "PKG-COPY");
        // Importing the same bytes a second time under PKG-COPY must succeed and read back with
        // the new code.
        await AssertImportedAsync(targetClient, copy.GetProperty("id").GetGuid(), "PKG-COPY");
    }

    [Fact]
    public async Task A_package_whose_files_unpack_past_the_size_limit_is_refused_before_any_is_unpacked()
    {
        var client = await api.LoginAsync();
        var groupId = await api.WithDbAsync(db => db.Groups.Where(g => g.Code == "default").Select(g => g.Id).SingleAsync());
        var projectId = await CapturedProjectAsync(api, client, groupId, "PKGBIG");
        // The real export is reopened as an archive so its entries can be copied into a larger
        // package.
        using var exported = new ZipArchive(await (await client.GetAsync($"/api/projects/{projectId}/package")).Content.ReadAsStreamAsync());

        // The exported package plus one model file of 1 GiB and a byte of zeros, a few MB compressed.
        var package = new MemoryStream();
        // The stream is left open so it is still readable after the archive is disposed, which is
        // when the archive finishes writing.
        using (var archive = new ZipArchive(package, ZipArchiveMode.Create, true))
        {
            foreach (var entry in exported.Entries)
            {
                // Each entry is copied under its full name, keeping the exported layout intact.
                await using var target = archive.CreateEntry(entry.FullName).Open();
                await using var source = entry.Open();
                await source.CopyToAsync(target);
            }
            await using var large = archive.CreateEntry("models/Parts/large.bin", CompressionLevel.Fastest).Open();
            // A 1 MiB buffer written 1024 times gives 1,073,741,824 bytes; the extra single byte
            // makes 1,073,741,825, just past 1 GiB, while the zeros compress to a small upload.
            var zeros = new byte[1 << 20];
            for (var i = 0; i < 1024; i++) await large.WriteAsync(zeros);
            await large.WriteAsync(zeros.AsMemory(0, 1));
        }

        var response = await PostPackageAsync(client, package.ToArray(), groupId, "PKGBIG-COPY");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // No project may exist under the requested code after the refusal.
        Assert.False(await api.WithDbAsync(db => db.Projects.AnyAsync(p => p.Code == "PKGBIG-COPY")));
        // No large.bin anywhere under storage shows the refusal happened before any entry was
        // written out.
        Assert.Empty(Directory.EnumerateFiles(api.StoragePath, "large.bin", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task A_workspace_package_holds_its_tables_and_each_project_package()
    {
        var client = await api.LoginAsync();
        // The workspace and one lookup table are added straight to the database rather than
        // through the API.
        var group = new Group { Id = Guid.NewGuid(), Code = "WS", Name = "Workspace", Description = "Packaged" };
        await api.WithDbAsync(async db =>
        {
            db.Groups.Add(group);
            db.LookupTables.Add(new LookupTable { GroupId = group.Id, Name = "Sizes", DataJson = "[{\"Size\":1}]" });
            return await db.SaveChangesAsync();
        });
        await CapturedProjectAsync(api, client, group.Id, "WSPRJ");

        var export = await client.GetAsync($"/api/groups/{group.Id}/package");
        Assert.True(export.IsSuccessStatusCode, await export.Content.ReadAsStringAsync());
        using var archive = new ZipArchive(new MemoryStream(await export.Content.ReadAsByteArrayAsync()));
        // The workspace.json manifest carries the workspace, its lookup tables and one entry per
        // project.
        var manifest = JsonDocument.Parse(archive.GetEntry("workspace.json")!.Open()).RootElement;
        Assert.Equal("WS", manifest.GetProperty("Workspace").GetProperty("Code").GetString());
        Assert.Equal("Sizes", Assert.Single(manifest.GetProperty("LookupTables").EnumerateArray()).GetProperty("Name").GetString());
        var entry = Assert.Single(manifest.GetProperty("Projects").EnumerateArray());
        Assert.Equal("WSPRJ", entry.GetProperty("Code").GetString());

        // Its project package imports like one exported alone.
        using var projectPackage = new MemoryStream();
        // The project entry's Package property names another entry in the same archive; that inner
        // package is copied out and imported into an empty installation.
        await archive.GetEntry(entry.GetProperty("Package").GetString()!)!.Open().CopyToAsync(projectPackage);
        await using var target = await EmptyInstallationAsync();
        var targetClient = await target.LoginAsync();
        var targetGroup = await target.WithDbAsync(db => db.Groups.Where(g => g.Code == "default").Select(g => g.Id).SingleAsync());
        var imported = await ImportAsync(targetClient, projectPackage.ToArray(), targetGroup);
        await AssertImportedAsync(targetClient, imported.GetProperty("id").GetGuid(), "WSPRJ");

        // Exporting a group id that does not exist answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/groups/{Guid.NewGuid()}/package")).StatusCode);
    }
}
