using SolidWorks.Interop.StandIn;
using SyviRa.Api.Tests;
using SyviRa.Core.Entities;
using static SyviRa.SwWorker.Tests.WorkerEndToEndTests;

namespace SyviRa.SwWorker.Tests;

/// <summary>
/// The worker host in SolidWorks SimulationMode: it opens the project's generic template, writes nothing, and still
/// refuses a job that makes no SolidWorks document.
/// </summary>
public class SimulationModeTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task A_simulated_part_job_completes_without_files_on_disk_and_one_without_a_document_fails()
    {
        var part = await ArrangeJobAsync(api, "SIM", """{"D1@Boss-Extrude1":120}""");
        var none = await ArrangeJobAsync(api, "SIMNONE", """{"__format_part":false}""");
        // In simulation every part comes from the template of the project's models folder.
        var models = Path.Combine(api.StoragePath, "Projects", "SIM", "_Models");
        Directory.CreateDirectory(models);
        new DocumentFile { Type = "Part", Features = [new FeatureData { Name = "Boss-Extrude1", Dimensions = { ["D1"] = 0.1 } }] }
            .Save(Path.Combine(models, "template.SLDPRT"));
        var admin = await api.LoginAsync();

        using (var worker = await StartWorkerAsync(api, "--SolidWorks:SimulationMode=true"))
        {
            try
            {
                var done = await FinishedAsync(admin, part);
                Assert.Equal((int)JobStatus.Completed, done.GetProperty("status").GetInt32());
                var file = Assert.Single(done.GetProperty("generatedFiles").EnumerateArray());
                Assert.Equal("SLDPRT", file.GetProperty("fileType").GetString());
                Assert.False(File.Exists(file.GetProperty("filePath").GetString()));

                var failed = await FinishedAsync(admin, none);
                Assert.Equal((int)JobStatus.Failed, failed.GetProperty("status").GetInt32());
                Assert.Contains("No SolidWorks document was generated", failed.GetProperty("errorMessage").GetString());
            }
            finally
            {
                await worker.StopAsync();
            }
        }
    }
}
