using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace SyviRa.Api.Tests;

/// <summary>The web folder (Storage:WebPath): the published portal and the projects' configurator bundles.</summary>
public class PortalTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    private static ByteArrayContent Zip(params (string Name, string Text)[] files)
    {
        using var buffer = new MemoryStream();
        // leaveOpen keeps the buffer usable; the archive is disposed before ToArray so the zip is
        // complete.
        using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (name, text) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        return new ByteArrayContent(buffer.ToArray());
    }

    /// <summary>
    /// The server reads the archive from the "file" form field.
    /// </summary>
    private static MultipartFormDataContent Upload(ByteArrayContent zip) => new() { { zip, "file", "site.zip" } };

    [Fact]
    public async Task The_portal_and_a_project_bundle_are_served_as_static_files_but_not_the_bundle_sources()
    {
        // The tests' web folder lies under the storage path, where bundle sources are written
        // directly below.
        var web = Path.Combine(api.StoragePath, "web");
        var client = await api.LoginAsync();

        var published = await client.PostAsync("/api/portal-deployment", Upload(Zip(("index.html", "<h1>Portal</h1>"), ("assets/app.js", "start()"))));
        Assert.Equal(HttpStatusCode.OK, published.StatusCode);
        Assert.Equal("<h1>Portal</h1>", await client.GetStringAsync("/"));
        Assert.Equal("start()", await client.GetStringAsync("/assets/app.js"));
        // A portal may not write into the folders the site keeps for other content.
        var intruding = await client.PostAsync("/api/portal-deployment", Upload(Zip(("index.html", "x"), ("bundles/WEB/index.html", "x"))));
        // The whole upload is refused when any entry falls under a reserved folder such as
        // bundles/.
        Assert.Equal(HttpStatusCode.BadRequest, intruding.StatusCode);

        var groupId = await api.WithDbAsync(db => db.Groups.Where(g => g.Code == "default").Select(g => g.Id).SingleAsync());
        var projectId = (await (await client.PostAsJsonAsync("/api/projects", new { groupId, code = "WEB", name = "Web" })).DataAsync())
            .GetProperty("id").GetGuid();
        // A project's bundle is served under /bundles/ followed by the project code.
        await (await client.PostAsync($"/api/projects/{projectId}/bundle", Upload(Zip(("index.html", "<h1>Configurator</h1>"))))).DataAsync();
        Assert.Equal("<h1>Configurator</h1>", await client.GetStringAsync("/bundles/WEB/index.html"));

        // The bundle's source mirror lies beside it on disk and is never served.
        var source = Path.Combine(web, "bundles", "WEB", "src", "app.ts");
        Directory.CreateDirectory(Path.GetDirectoryName(source)!);
        // Written straight to disk, so the 404 below comes from the serving rule and not from a
        // missing file.
        await File.WriteAllTextAsync(source, "export const secret = 1;");
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/bundles/WEB/src/app.ts")).StatusCode);
    }
}
