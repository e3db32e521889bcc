/*
 * Integration tests for submitting a model instance, recalculating it and summarising the job
 * queue, run over HTTP against the ApiFactory host shared by the class. Each test seeds its own
 * project through JobQueueTests.ArrangePendingJobAsync and adjusts rows directly in the database.
 * It then calls the API as the admin and checks both the JSON answer and the stored rows.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Api.Tests;

/// <summary>
/// What submit and the job queue write on the instance and the job, and what they answer.
/// </summary>
public class GenerationTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>A draft instance of a published project, with a rule-computed variable (its pending job is left aside).</summary>
    private async Task<(Guid ProjectId, Guid InstanceId)> ArrangeDraftAsync(string code, string rule, Action<Project>? project = null)
    {
        // Starts from the submitted instance and its pending job and undoes both below, leaving a
        // draft instance with no job, ready to be submitted.
        var (projectId, instanceId, jobId) = await JobQueueTests.ArrangePendingJobAsync(api, code);
        await api.WithDbAsync(async db =>
        {
            var stored = await db.Projects.SingleAsync(p => p.Id == projectId);
            // The callback edits the tracked project entity, and the SaveChangesAsync at the end
            // writes those changes.
            project?.Invoke(stored);
            db.Variables.Add(new Variable
            {
                Id = Guid.NewGuid(), ProjectId = projectId, Name = "Width", Type = VariableType.Decimal, EvaluationOrder = 1
            });
            // EvaluationOrder 2 places Half after Width, so the rule can read Width.
            db.Variables.Add(new Variable
            {
                Id = Guid.NewGuid(), ProjectId = projectId, Name = "Half", Type = VariableType.Decimal, Expression = rule, EvaluationOrder = 2
            });
            // ExecuteUpdateAsync and ExecuteDeleteAsync run at once in the database, outside the
            // change tracker, before SaveChangesAsync writes the added variables.
            await db.ModelInstances.Where(i => i.Id == instanceId).ExecuteUpdateAsync(i => i
                .SetProperty(x => x.Status, ModelInstanceStatus.Draft).SetProperty(x => x.SubmittedAt, (DateTime?)null));
            await db.GenerationJobs.Where(j => j.Id == jobId).ExecuteDeleteAsync();
            return await db.SaveChangesAsync();
        });
        return (projectId, instanceId);
    }

    [Fact]
    public async Task A_submitted_Fusion_instance_keeps_its_computed_values_and_its_job_carries_the_engine_and_configuration()
    {
        // The seeded input is Width = 120, so the rule gives Half = 60.
        var (_, instanceId) = await ArrangeDraftAsync("FUSION", "Width / 2", p =>
        {
            p.CadEngine = CadEngines.Fusion;
            p.CadMasterPath = "plate.f3d";
            p.CadParameterBindingsJson = """[{"variable":"Half","parameter":"half","unit":"mm"}]""";
            p.OutputFormats = "STEP";
        });
        var admin = await api.LoginAsync();

        await (await admin.PostAsync($"/api/model-instances/{instanceId}/submit", null)).DataAsync();

        var instance = await (await admin.GetAsync($"/api/model-instances/{instanceId}")).DataAsync();
        Assert.Equal(JsonValueKind.String, instance.GetProperty("submittedAt").ValueKind);
        Assert.Equal(60, instance.GetProperty("computedValues").GetProperty("Half").GetDouble());
        var job = Assert.Single((await (await admin.GetAsync($"/api/jobs/model-instance/{instanceId}")).DataAsync()).EnumerateArray());
        Assert.Equal(CadEngines.Fusion, job.GetProperty("cadEngine").GetString());
        var configuration = job.GetProperty("cadConfiguration");
        // The job's configuration uses snake_case keys, unlike the camelCase of the rest of the
        // answer.
        Assert.Equal("plate.f3d", configuration.GetProperty("master_path").GetString());
        Assert.Equal("half", Assert.Single(configuration.GetProperty("parameter_bindings").EnumerateArray()).GetProperty("parameter").GetString());
    }

    [Fact]
    public async Task The_summary_counts_completed_and_failed_jobs_under_their_names()
    {
        var (_, instanceId, _) = await JobQueueTests.ArrangePendingJobAsync(api, "SUMMARY");
        await api.WithDbAsync(db =>
        {
            foreach (var status in new[] { JobStatus.Completed, JobStatus.Completed, JobStatus.Completed, JobStatus.Completed, JobStatus.Failed })
                db.GenerationJobs.Add(new GenerationJob { Id = Guid.NewGuid(), ModelInstanceId = instanceId, ProjectCode = "SUMMARY", Status = status });
            return db.SaveChangesAsync();
        });
        // Counted from the database instead of fixed numbers because other tests of this class add
        // jobs to the same store. The arranged pending job guarantees a Pending key, without which
        // the lookup below would throw.
        var counts = await api.WithDbAsync(db => db.GenerationJobs.GroupBy(j => j.Status).ToDictionaryAsync(g => g.Key, g => g.Count()));

        var summary = await (await (await api.LoginAsync()).GetAsync("/api/jobs/summary")).DataAsync();

        Assert.Equal(counts[JobStatus.Completed], summary.GetProperty("completed").GetInt32());
        // Failed jobs are reported under needsAttention.
        Assert.Equal(counts[JobStatus.Failed], summary.GetProperty("needsAttention").GetInt32());
        Assert.Equal(counts[JobStatus.Pending], summary.GetProperty("pending").GetInt32());
        Assert.Equal(counts.Values.Sum(), summary.GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task A_failed_recalculation_stores_the_rules_message()
    {
        // The rule reaches outside the variables, and the recalculation is expected to fail with a
        // message starting "Runtime error: Rule refused" rather than evaluate it.
        var (_, instanceId) = await ArrangeDraftAsync("RECALC", "Environment.GetEnvironmentVariable(\"PATH\")");
        var admin = await api.LoginAsync();

        var instance = await (await admin.PostAsJsonAsync($"/api/model-instances/{instanceId}/recalculate",
            new { inputValues = new { Width = 120 } })).DataAsync();

        Assert.Equal((int)ModelInstanceStatus.Failed, instance.GetProperty("status").GetInt32());
        Assert.StartsWith("Runtime error: Rule refused", instance.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task A_submitted_instance_is_not_recalculated()
    {
        var (_, instanceId, _) = await JobQueueTests.ArrangePendingJobAsync(api, "RECALCSUB");
        var admin = await api.LoginAsync();

        var response = await admin.PostAsJsonAsync($"/api/model-instances/{instanceId}/recalculate", new { inputValues = new { Width = 80 } });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var instance = await api.WithDbAsync(db => db.ModelInstances.SingleAsync(i => i.Id == instanceId));
        // The refusal leaves the stored input at the seeded Width of 120, not the 80 sent.
        Assert.Equal((ModelInstanceStatus.Submitted, """{"Width":120}"""), (instance.Status, instance.InputValuesJson));
    }
}
