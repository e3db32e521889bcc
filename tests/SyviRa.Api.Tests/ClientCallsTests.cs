/*
 * Replays requests in the shape the Admin client and the add-in send them, against the shared
 * ApiFactory. Where no route can make the needed state, the tests arrange it in the database or on
 * disk. One test runs a project export concurrently with the add-in's side of the export
 * preparation: it polls the preparation queue and answers a request while the export waits for
 * that answer.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.Services;
using SyviRa.Core.Entities;

namespace SyviRa.Api.Tests;

/// <summary>
/// Calls of the Admin client and the add-in as they send them: recovering stuck jobs, saving a
/// project's name and description, and an export preparation the add-in could not do.
/// </summary>
public class ClientCallsTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task The_administrator_recovers_a_stuck_running_job()
    {
        // ArrangePendingJobAsync leaves a pending job and returns its id as the third value.
        var (_, _, jobId) = await JobQueueTests.ArrangePendingJobAsync(api, "STUCK");
        // The job is set to Running, locked two hours ago, directly in the database, because no
        // route puts a job in that state.
        await api.WithDbAsync(db => db.GenerationJobs.Where(j => j.Id == jobId).ExecuteUpdateAsync(j => j
            .SetProperty(x => x.Status, JobStatus.Running).SetProperty(x => x.LockedAt, DateTime.UtcNow.AddHours(-2))));

        var admin = await api.LoginAsync();
        // Locked 120 minutes ago against a 30-minute timeout, the job counts as stuck. The data is
        // the number recovered, here 1.
        var recovered = await (await admin.PostAsync("/api/jobs/recover-stuck?timeoutMinutes=30", null)).DataAsync();
        Assert.Equal(1, recovered.GetInt32());
    }

    [Fact]
    public async Task Saving_a_project_with_name_and_description_only_keeps_its_models_and_output_paths()
    {
        var (client, projectId) = await DesignTests.NewProjectAsync(api, "PATHS");
        // The models path the server gave the new project is read back, so it can be compared
        // after the rename.
        var modelsPath = (await (await client.GetAsync($"/api/projects/{projectId}")).DataAsync()).GetProperty("modelsPath").GetString();
        // The output path is set to /srv/out first, so there is a non-null value that the null
        // update must keep.
        await (await client.PutAsJsonAsync($"/api/projects/{projectId}",
            new { name = "Paths", modelsPath, outputPath = "/srv/out" })).DataAsync();

        // The Admin's project editor sends the name and description; the paths go as null.
        var saved = await (await client.PutAsJsonAsync($"/api/projects/{projectId}",
            new { name = "Renamed", description = (string?)null, modelsPath = (string?)null, outputPath = (string?)null })).DataAsync();
        Assert.Equal("Renamed", saved.GetProperty("name").GetString());
        // Null paths leave the stored models and output paths unchanged instead of clearing them.
        Assert.Equal(modelsPath, saved.GetProperty("modelsPath").GetString());
        Assert.Equal("/srv/out", saved.GetProperty("outputPath").GetString());
    }

    [Fact]
    public async Task An_export_preparation_the_add_in_could_not_do_fails_the_export_with_its_message()
    {
        var (client, projectId) = await DesignTests.NewProjectAsync(api, "PREP");
        // The master part is registered as a captured model, with its path relative to the
        // project's models folder.
        await (await client.PostAsJsonAsync($"/api/projects/{projectId}/captures/models",
            new { relativePath = "Parts/plate.sldprt", displayName = "Plate", documentType = "Part", isMaster = true })).DataAsync();
        var modelsPath = await api.WithDbAsync(db => db.Projects.Where(p => p.Id == projectId).Select(p => p.ModelsPath!).SingleAsync());
        // The master file is written on disk under the models path, where the export looks for it.
        Directory.CreateDirectory(Path.Combine(modelsPath, "Parts"));
        // No dependency inventory beside the master: the export asks the add-in to prepare it.
        await File.WriteAllTextAsync(Path.Combine(modelsPath, "Parts", "plate.sldprt"), "plate master");

        // The export is started without awaiting it, because it waits until the add-in answers its
        // preparation request.
        var export = client.GetAsync($"/api/projects/{projectId}/package");
        ProjectExportPreparation.Request[]? pending = null;
        // The queue is polled until a preparation request shows up or the export has already
        // ended. In the second case pending is empty, and Assert.Single fails.
        while (!export.IsCompleted && pending is not { Length: > 0 })
            pending = await client.GetFromJsonAsync<ProjectExportPreparation.Request[]>("/api/project-export-preparation");

        // The request is answered with an error and no dependencies. The route returns 204, and
        // the error goes on to the waiting export.
        var completed = await client.PostAsJsonAsync($"/api/project-export-preparation/{Assert.Single(pending!).Id}",
            new { dependencies = (object?)null, error = "Save the changes to plate.sldprt first" });
        Assert.Equal(HttpStatusCode.NoContent, completed.StatusCode);
        var answer = await export;
        // The export ends with 400, and its body carries the add-in's error message.
        Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
        Assert.Contains("Save the changes to plate.sldprt first", await answer.Content.ReadAsStringAsync());
    }
}
