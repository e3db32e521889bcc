using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using SyviRa.Api.Licensing;

namespace SyviRa.Api.Tests;

/// <summary>
/// Licensing against the licence-server stand-in (which refuses everything): activation is answered as
/// rejected, and the gate lets work through during the trial and stops it once the trial has ended.
/// </summary>
public class LicensingTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Activating_a_key_is_rejected_by_the_licence_server()
    {
        var admin = await api.LoginAsync();

        var activated = await admin.PostAsJsonAsync("/api/license/activate", new { licenseKey = "SYV-TEST-KEY" });
        var result = await activated.Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(result.GetProperty("success").GetBoolean(), result.ToString());
        Assert.Equal("rejected", result.GetProperty("error").GetString());

        // Nothing was licensed: the verdict stays in the evaluation mode.
        var status = await (await admin.GetAsync("/api/license")).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("trial", status.GetProperty("mode").GetString());
    }

    [Fact]
    public async Task The_gate_allows_work_during_the_trial_and_refuses_it_once_the_trial_has_ended()
    {
        var (projectId, _, _) = await JobQueueTests.ArrangePendingJobAsync(api, "GATE");
        var admin = await api.LoginAsync();
        var anonymous = api.CreateClient();
        var create = () => admin.PostAsJsonAsync("/api/model-instances", new { projectId, inputValues = new { Width = 100 } });

        var open = await (await anonymous.GetAsync("/api/entitlement/gate")).Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(open.GetProperty("allowed").GetBoolean(), open.ToString());
        Assert.Equal("trial", open.GetProperty("mode").GetString());
        // The gate lets the request through; the published project's missing configurator grant stops it.
        Assert.Equal((HttpStatusCode)402, (await create()).StatusCode);

        // The machine-wide trial marker says the evaluation began 31 days ago (the default trial is 30 days).
        var fingerprint = api.Services.GetRequiredService<IMachineFingerprintProvider>().GetFingerprint();
        await File.WriteAllTextAsync(Path.Combine(api.LicenceStatePath, "trial.json"), JsonSerializer.Serialize(new
        {
            Fingerprint = fingerprint,
            TrialStartUtc = DateTime.UtcNow.AddDays(-31).ToString("O")
        }));

        var closed = await (await anonymous.GetAsync("/api/entitlement/gate")).Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(closed.GetProperty("allowed").GetBoolean());
        Assert.Equal("trial_expired", closed.GetProperty("reason").GetString());
        var refused = await create();
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Contains("trial_expired", await refused.Content.ReadAsStringAsync());
    }
}
