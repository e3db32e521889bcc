/*
 * Runs the Fusion and SolidCraft engines end to end through a worker host and the in-process API.
 * Each test writes master documents under the API's storage path and inserts its projects and jobs
 * straight into the database. It then starts a worker with the engine's setting and waits for the
 * jobs, stopping the worker in a finally block before any assertion, so a failed wait never leaves
 * the host running. The Fusion test first makes the catalogue requests the Admin makes and stores
 * the resolved document set on the project before its job is arranged.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SolidWorks.Interop.StandIn;
using SyviRa.Api.Tests;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;
using SyviRa.Stubs.FusionBridge;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

/// <summary>
/// Fusion and SolidCraft projects through the worker host and the real API: the Admin's Fusion catalogue answered by
/// the bridge stand-in (stubs/FusionBridge, in process), and jobs carrying their engine and the configuration snapshot
/// the API builds, generated on the bridge and on the sc program (stubs/SolidCraft, built beside the tests).
/// </summary>
public class NativeCadJobTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Web defaults read camelCase names regardless of case, which the catalogue's documentSet JSON
    /// needs in order to bind to FusionDocumentSet.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    [Fact]
    public async Task A_Fusion_project_is_catalogued_and_generated_through_the_bridge()
    {
        var folder = Path.Combine(api.StoragePath, "hub", "Brackets");
        Directory.CreateDirectory(folder);
        // In the hub's Brackets folder: a part whose Extrude1 has Width 0.1, and a drawing that
        // references it.
        new DocumentFile { Features = [new FeatureData { Name = "Extrude1", Dimensions = { ["Width"] = 0.1 } }] }
            .Save(Path.Combine(folder, "Bracket.f3d"));
        new DocumentFile { Type = "Drawing", References = ["Bracket.f3d"] }.Save(Path.Combine(folder, "Bracket drawing.f2d"));
        var connection = Path.Combine(api.StoragePath, "fusion", "connection.json");
        // Port 0 lets the OS pick a free port. The worker is given only the connection file path,
        // the same one the bridge is created with.
        await using var bridge = FusionBridgeStandIn.Create("http://127.0.0.1:0", Path.GetDirectoryName(folder)!, connection);
        await bridge.StartAsync();
        var admin = await api.LoginAsync();
        // The project's Width variable is bound to the Width parameter and exports STEP.
        var project = await ArrangeProjectAsync("FUS", CadEngines.Fusion, "Bracket.f3d", "STEP", "Width");

        using var worker = await WorkerEndToEndTests.StartWorkerAsync(api, $"--CadEngines:Fusion:ConnectionFilePath={connection}");
        JsonElement parameters, done;
        try
        {
            // The Admin's way to a document set: the hub's projects, a project's folder, the drawing chosen.
            var projects = await CatalogAsync(admin, project, new { operation = "Projects" });
            var session = projects.GetProperty("catalog_session_id").GetGuid();
            var root = projects.GetProperty("result").GetProperty("entries")[0].GetProperty("rootFolderId").GetString();
            // The first entry of the root folder is passed to Resolve as the drawing.
            var drawings = (await CatalogAsync(admin, project, new { operation = "Folder", catalog_session_id = session, folder_id = root }))
                .GetProperty("result").GetProperty("entries");
            var resolved = await CatalogAsync(admin, project, new
            {
                operation = "Resolve", catalog_session_id = session, target = "Part",
                drawing_ids = new[] { drawings[0].GetProperty("id").GetString() }
            });
            // The resolved set gets PDF as its drawing output and is written straight to the
            // project row with ExecuteUpdateAsync; the PDF in the job's files below comes from
            // this.
            var set = resolved.GetProperty("result").GetProperty("documentSet").Deserialize<FusionDocumentSet>(Json)! with { DrawingOutputFormats = ["PDF"] };
            await api.WithDbAsync(async db => await db.Projects.Where(p => p.Id == project).ExecuteUpdateAsync(p =>
                p.SetProperty(x => x.CadFusionDocumentSetsJson, FusionDocumentSets.Serialize([set]))));
            parameters = (await CatalogAsync(admin, project, new { operation = "Parameters", target = "Part" })).GetProperty("result");
            // The job is arranged only after the set is stored, so the project row it reads
            // already holds it. The 120 input must end as 0.12 in the generated part.
            done = await WorkerEndToEndTests.FinishedAsync(admin, await ArrangeJobAsync(project, """{"Width":120}"""));
        }
        finally
        {
            await worker.StopAsync();
        }

        var width = Assert.Single(parameters.GetProperty("parameters").EnumerateArray());
        // The master's 0.1 is reported as a Width parameter of 100 mm.
        Assert.Equal(("Width", "mm", 100.0), (width.GetProperty("name").GetString(), width.GetProperty("unit").GetString(), width.GetProperty("value").GetDouble()));
        Assert.Equal((int)JobStatus.Completed, done.GetProperty("status").GetInt32());
        var files = done.GetProperty("generatedFiles").EnumerateArray().ToList();
        // Files in order: the native F3D, the STEP export and the drawing's PDF.
        Assert.Equal(["F3D", "STEP", "PDF"], files.Select(f => f.GetProperty("fileType").GetString()));
        Assert.Equal(0.12, DocumentFile.Load(files[0].GetProperty("filePath").GetString()!).Features[0].Dimensions["Width"], 9);
    }

    [Fact]
    public async Task SolidCraft_jobs_run_the_sc_program_and_a_run_that_exits_non_zero_fails_its_job()
    {
        // Both projects get the same Plate.sc master with Width 0.1 under Projects/<code>/_Models.
        foreach (var code in new[] { "SCR", "SCX" })
        {
            var models = Path.Combine(api.StoragePath, "Projects", code, "_Models");
            Directory.CreateDirectory(models);
            new DocumentFile { Features = [new FeatureData { Name = "Plate", Dimensions = { ["Width"] = 0.1 } }] }
                .Save(Path.Combine(models, "Plate.sc"));
        }

        var admin = await api.LoginAsync();
        var generated = await ArrangeJobAsync(await ArrangeProjectAsync("SCR", CadEngines.SolidCraft, "Plate.sc", "STEP,STL", "Width"), """{"Width":120}""");
        // Bound to a parameter the master does not have: sc refuses the request.
        var refused = await ArrangeJobAsync(await ArrangeProjectAsync("SCX", CadEngines.SolidCraft, "Plate.sc", "STEP", "Depth"), """{"Depth":5}""");

        // Both jobs are pending before the worker starts. CliPath points at the sc program built
        // beside the test assembly.
        using var worker = await WorkerEndToEndTests.StartWorkerAsync(api, $"--CadEngines:SolidCraft:CliPath={Path.Combine(AppContext.BaseDirectory, "sc")}");
        JsonElement done, failed;
        try
        {
            done = await WorkerEndToEndTests.FinishedAsync(admin, generated);
            failed = await WorkerEndToEndTests.FinishedAsync(admin, refused);
        }
        finally
        {
            await worker.StopAsync();
        }

        Assert.Equal((int)JobStatus.Completed, done.GetProperty("status").GetInt32());
        // Files are keyed by type and the keys sorted, so the test does not depend on the order in
        // which SolidCraft reports them.
        var files = done.GetProperty("generatedFiles").EnumerateArray().ToDictionary(f => f.GetProperty("fileType").GetString()!, f => f.GetProperty("filePath").GetString()!);
        Assert.Equal(["SC", "STEP", "STL"], files.Keys.Order());
        Assert.Equal(0.12, DocumentFile.Load(files["SC"]).Features[0].Dimensions["Width"], 9);
        Assert.Equal((int)JobStatus.Failed, failed.GetProperty("status").GetInt32());
        // The failure message carries sc's exit code and its own error text.
        Assert.Contains("(exit code 1): sc: the model has no parameter 'Depth'", failed.GetProperty("errorMessage").GetString());
    }

    /// <summary>A published project of the engine, its master and one numeric variable bound to the parameter of its name.</summary>
    private Task<Guid> ArrangeProjectAsync(string code, string engine, string master, string formats, string variable) =>
        api.WithDbAsync(async db =>
        {
            // The seeded admin is the project's creator and, through it, the instance's and the
            // job's.
            var adminId = await db.Users.Where(u => u.Email == ApiFactory.AdminEmail).Select(u => u.Id).SingleAsync();
            var project = new Project
            {
                Id = Guid.NewGuid(), Code = code, Name = code, Status = ProjectStatus.Published, CreatedBy = adminId,
                PublishedAt = DateTime.UtcNow, CadEngine = engine, CadMasterPath = master, OutputFormats = formats,
                CadParameterBindingsJson = CadConfigurationValidator.SerializeBindings([new CadParameterBinding { Variable = variable, Parameter = variable }])
            };
            // The project and its one decimal variable are saved in a single SaveChanges.
            db.AddRange(project, new Variable { Id = Guid.NewGuid(), ProjectId = project.Id, Name = variable, Label = variable, Type = VariableType.Decimal });
            await db.SaveChangesAsync();
            return project.Id;
        });

    /// <summary>
    /// An instance and its pending job as a submission leaves them once jobs carry their project's engine: the
    /// configuration snapshot is built by CadConfigurationValidator.CreateSnapshot, as the API builds it.
    /// </summary>
    private Task<Guid> ArrangeJobAsync(Guid projectId, string inputs) =>
        api.WithDbAsync(async db =>
        {
            // Read without tracking; the project serves only as input to the instance, the job and
            // the snapshot.
            var project = await db.Projects.AsNoTracking().SingleAsync(p => p.Id == projectId);
            var variables = await db.Set<Variable>().Where(v => v.ProjectId == projectId).ToListAsync();
            var instance = new ModelInstance
            {
                Id = Guid.NewGuid(), ProjectId = projectId, Code = project.Code + "-0001", Name = project.Code, CreatedBy = project.CreatedBy,
                Status = ModelInstanceStatus.Submitted, InputValuesJson = inputs, SubmittedAt = DateTime.UtcNow
            };
            // The job copies the project's code, creator and engine, and stores the serialized
            // snapshot built from the project, its variables and the inputs. The "!" states that
            // CreateSnapshot returns a value here.
            var job = new GenerationJob
            {
                Id = Guid.NewGuid(), ModelInstanceId = instance.Id, ProjectCode = project.Code, Status = JobStatus.Pending,
                InputVariablesJson = inputs, CreatedBy = project.CreatedBy, CadEngine = project.CadEngine,
                CadConfigurationJson = CadConfigurationValidator.SerializeSnapshot(CadConfigurationValidator.CreateSnapshot(project, variables, inputs, "{}")!)
            };
            db.AddRange(instance, job);
            await db.SaveChangesAsync();
            return job.Id;
        });

    /// <summary>Posts a catalogue request as the Admin does and reads it until the worker has answered it (30 s at most).</summary>
    private static async Task<JsonElement> CatalogAsync(HttpClient admin, Guid projectId, object request)
    {
        // The POST answers only with a request id; the result is then polled every 250 ms.
        var id = (await (await admin.PostAsJsonAsync($"/api/projects/{projectId}/fusion-catalog", request)).DataAsync()).GetProperty("request_id");
        // The loop has no condition: it ends by returning or by the deadline assertion throwing.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; await Task.Delay(250))
        {
            var status = await (await admin.GetAsync($"/api/projects/{projectId}/fusion-catalog/{id}")).DataAsync();
            // Any state other than Pending or Running is final. Anything but Completed fails the
            // test, with the whole status body as the message.
            if (status.GetProperty("state").GetString() is not ("Pending" or "Running"))
            {
                Assert.True(status.GetProperty("state").GetString() == "Completed", status.ToString());
                return status;
            }

            // The deadline is checked after each poll, so a request that completes just at 30 s is
            // still returned.
            Assert.True(DateTime.UtcNow < deadline, $"Catalogue request {id} is still {status.GetProperty("state")} after 30 s");
        }
    }
}
