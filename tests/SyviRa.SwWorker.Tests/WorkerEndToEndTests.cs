using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using SolidWorks.Interop.StandIn;
using SyviRa.Api.Tests;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

/// <summary>
/// The worker host as Program builds it, signed in as a Worker account to the real API (ApiFactory on the test
/// PostgreSQL) and driving the SolidWorks stand-in: it takes the pending jobs, generates them from the project's
/// masters and reports each outcome to the API.
/// </summary>
public class WorkerEndToEndTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    private const string WorkerPassword = "Worker-Pass-1!";

    [Fact]
    public async Task The_worker_generates_a_job_from_its_master_and_fails_the_one_whose_master_is_missing()
    {
        var admin = await api.LoginAsync();
        var generated = await ArrangeJobAsync(api, "E2E", """{"D1@Boss-Extrude1":120}""");
        var missing = await ArrangeJobAsync(api, "NOFILE", "{}");
        // The part master in the stand-in's document form, where the worker looks for the project's masters.
        var models = Path.Combine(api.StoragePath, "Projects", "E2E", "_Models");
        Directory.CreateDirectory(models);
        new DocumentFile { Type = "Part", Features = [new FeatureData { Name = "Boss-Extrude1", Dimensions = { ["D1"] = 0.1 } }] }
            .Save(Path.Combine(models, "E2E.SLDPRT"));

        using var worker = await StartWorkerAsync(api);
        JsonElement done, failed;
        try
        {
            done = await FinishedAsync(admin, generated);
            failed = await FinishedAsync(admin, missing);
        }
        finally
        {
            await worker.StopAsync();
        }

        Assert.Equal((int)JobStatus.Completed, done.GetProperty("status").GetInt32());
        var files = done.GetProperty("generatedFiles").EnumerateArray().ToList();
        Assert.Equal(["SLDPRT", "STEP"], files.Select(f => f.GetProperty("fileType").GetString()));
        Assert.All(files, f => Assert.True(new FileInfo(f.GetProperty("filePath").GetString()!) is { Exists: true, Length: > 0 }));
        // The part holds the job's value (120 mm) in place of the master's 100 mm.
        var part = DocumentFile.Load(files[0].GetProperty("filePath").GetString()!);
        Assert.Equal(0.12, part.Features[0].Dimensions["D1"], 9);

        Assert.Equal((int)JobStatus.Failed, failed.GetProperty("status").GetInt32());
        Assert.Contains("does not exist", failed.GetProperty("errorMessage").GetString());
        Assert.Contains(Path.Combine("NOFILE", "_Models", "NOFILE.SLDPRT"), failed.GetProperty("errorMessage").GetString());
    }

    /// <summary>
    /// A Worker account (also Admin: the worker reads any instance and the project's captures, which the API keeps to
    /// administrators) and the worker host as Program builds it, signed in with it and started; settings go after the
    /// test's own.
    /// </summary>
    internal static async Task<IHost> StartWorkerAsync(ApiFactory api, params string[] settings)
    {
        var admin = await api.LoginAsync();
        var workerEmail = $"worker-{Guid.NewGuid():N}@syvira.test";
        var workerUser = await (await admin.PostAsJsonAsync("/api/auth/register",
            new { email = workerEmail, password = WorkerPassword, fullName = "SolidWorks worker", role = "Worker" })).DataAsync();
        await (await admin.PutAsJsonAsync($"/api/auth/users/{workerUser.GetProperty("id").GetString()}",
            new { fullName = "SolidWorks worker", isActive = true, roles = new[] { "Worker", "Admin" } })).DataAsync();

        var builder = Host.CreateApplicationBuilder([
            "--SyviRaApi:BaseUrl=http://localhost", $"--SyviRaApi:Username={workerEmail}", $"--SyviRaApi:Password={WorkerPassword}",
            $"--Storage:RootPath={api.StoragePath}", "--JobPolling:IntervalSeconds=1", .. settings]);
        WorkerHost.Configure(builder);
        // The API's clients reach the in-process API through its test server; the Fusion bridge's client goes over the network.
        builder.Services.ConfigureAll<HttpClientFactoryOptions>(http =>
            http.HttpMessageHandlerBuilderActions.Add(handlers => handlers.PrimaryHandler = api.Server.CreateHandler()));
        builder.Services.Configure<HttpClientFactoryOptions>(nameof(FusionCadEngine), http =>
            http.HttpMessageHandlerBuilderActions.Add(handlers => handlers.PrimaryHandler = new SocketsHttpHandler()));
        var worker = builder.Build();
        await worker.StartAsync();
        return worker;
    }

    /// <summary>
    /// A published project with its part master registered, one instance and its pending job, inserted as the
    /// publish (licence reservation), the add-in's capture and the instance's submission would have left them.
    /// </summary>
    internal static Task<Guid> ArrangeJobAsync(ApiFactory api, string code, string inputs) =>
        api.WithDbAsync(async db =>
        {
            var adminId = await db.Users.Where(u => u.Email == ApiFactory.AdminEmail).Select(u => u.Id).SingleAsync();
            var project = new Project
            {
                Id = Guid.NewGuid(), Code = code, Name = code, Status = ProjectStatus.Published, CreatedBy = adminId,
                PublishedAt = DateTime.UtcNow, GeneratePart = true, OutputFormats = "STEP"
            };
            var master = new CapturedModel
            {
                Id = Guid.NewGuid(), ProjectId = project.Id, RelativePath = code + ".SLDPRT", DisplayName = code,
                DocumentType = "Part", IsMaster = true, CreatedBy = adminId
            };
            var instance = new ModelInstance
            {
                Id = Guid.NewGuid(), ProjectId = project.Id, Code = code + "-0001", Name = code, CreatedBy = adminId,
                Status = ModelInstanceStatus.Submitted, InputValuesJson = inputs, SubmittedAt = DateTime.UtcNow
            };
            var job = new GenerationJob
            {
                Id = Guid.NewGuid(), ModelInstanceId = instance.Id, ProjectCode = code, Status = JobStatus.Pending,
                InputVariablesJson = inputs, CreatedBy = adminId
            };
            db.AddRange(project, master, instance, job);
            await db.SaveChangesAsync();
            return job.Id;
        });

    /// <summary>The job as the API shows it once it has left Pending and Running (60 s at most).</summary>
    internal static async Task<JsonElement> FinishedAsync(HttpClient admin, Guid jobId)
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            var job = await (await admin.GetAsync($"/api/jobs/{jobId}")).DataAsync();
            if (job.GetProperty("status").GetInt32() is not ((int)JobStatus.Pending or (int)JobStatus.Running))
            {
                return job;
            }

            Assert.True(DateTime.UtcNow < deadline, $"Job {jobId} is still {job.GetProperty("status")} after 60 s");
            await Task.Delay(250);
        }
    }
}
