/*
 * Integration tests of the worker-facing job API and of the documents a job produces.
 * ArrangePendingJobAsync writes a published project, a submitted instance and its pending job
 * straight to the database, and WorkerAsync registers and logs in a fresh worker account.
 * PostAsync sends each job command with an X-Execution-Id header; the tests show that a different
 * id is refused with 409 once a job is started. Tests drive start, heartbeat, complete and fail as
 * a worker and read the results back as the admin or from the database. Docx and DocxText build
 * and read a minimal Word package.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Api.Tests;

/// <summary>
/// The configurator runtime: the job queue as the worker drives it, a document generated for a model
/// instance, and an instance refused for a project that is not published.
/// </summary>
public class JobQueueTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>
    /// A published project with one instance and its pending job, inserted as the publish (licence
    /// reservation) and instance creation would have left them.
    /// </summary>
    internal static Task<(Guid ProjectId, Guid InstanceId, Guid JobId)> ArrangePendingJobAsync(ApiFactory api, string code) =>
        api.WithDbAsync(async db =>
        {
            // The admin seeded by ApiFactory creates all three rows; SingleAsync throws if that
            // account is missing.
            var adminId = await db.Users.Where(u => u.Email == ApiFactory.AdminEmail).Select(u => u.Id).SingleAsync();
            var project = new Project
            {
                Id = Guid.NewGuid(), Code = code, Name = code, Status = ProjectStatus.Published,
                CreatedBy = adminId, PublishedAt = DateTime.UtcNow
            };
            // The instance code is the project code plus -0001, such as QUEUE-0001, and the input
            // is always Width = 120, which later assertions rely on.
            var instance = new ModelInstance
            {
                Id = Guid.NewGuid(), ProjectId = project.Id, Code = code + "-0001", Name = code + " instance",
                Status = ModelInstanceStatus.Submitted, InputValuesJson = """{"Width":120}""", CreatedBy = adminId,
                SubmittedAt = DateTime.UtcNow
            };
            // The job copies the instance's input JSON, as instance creation leaves it.
            var job = new GenerationJob
            {
                Id = Guid.NewGuid(), ModelInstanceId = instance.Id, ProjectCode = code, Status = JobStatus.Pending,
                InputVariablesJson = instance.InputValuesJson, CreatedBy = adminId
            };
            db.AddRange(project, instance, job);
            await db.SaveChangesAsync();
            return (project.Id, instance.Id, job.Id);
        });

    internal static async Task<HttpClient> WorkerAsync(ApiFactory api)
    {
        var admin = await api.LoginAsync();
        // A new address on every call, so repeated calls within one fixture never register the
        // same account twice.
        var email = $"worker-{Guid.NewGuid():N}@syvira.test";
        await (await admin.PostAsJsonAsync("/api/auth/register",
            new { email, password = "Worker-Pass-1!", fullName = "Worker", role = "Worker" })).DataAsync();
        return await api.LoginAsync(email, "Worker-Pass-1!");
    }

    internal static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, Guid executionId, object? body = null)
    {
        // A null body sends no content at all.
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = body is null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-Execution-Id", executionId.ToString());
        return client.SendAsync(request);
    }

    [Fact]
    public async Task A_worker_takes_a_pending_job_heartbeats_and_completes_it_with_its_files()
    {
        var (_, instanceId, jobId) = await ArrangePendingJobAsync(api, "QUEUE");
        var worker = await WorkerAsync(api);

        // Only membership is checked, since other tests of the class leave pending jobs in the
        // same store.
        var pending = await (await worker.GetAsync("/api/jobs/pending?limit=10")).DataAsync();
        Assert.Contains(jobId, pending.EnumerateArray().Select(j => j.GetProperty("id").GetGuid()));

        var execution = Guid.NewGuid();
        var started = await (await PostAsync(worker, $"/api/jobs/{jobId}/start", execution)).DataAsync();
        Assert.Equal((int)JobStatus.Running, started.GetProperty("status").GetInt32());
        // The job is taken: another run (or another worker) cannot start it again.
        Assert.Equal(HttpStatusCode.Conflict, (await PostAsync(worker, $"/api/jobs/{jobId}/start", Guid.NewGuid())).StatusCode);

        // A heartbeat counts only from the execution that started the job: the same id gets 204,
        // any other id gets 409.
        Assert.Equal(HttpStatusCode.NoContent, (await PostAsync(worker, $"/api/jobs/{jobId}/heartbeat", execution)).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await PostAsync(worker, $"/api/jobs/{jobId}/heartbeat", Guid.NewGuid())).StatusCode);

        // The file is written under the API's storage path so the completed job points at a real
        // file; the documents created on completion are expected in this same folder.
        var output = Path.Combine(api.StoragePath, "output", "QUEUE-0001");
        Directory.CreateDirectory(output);
        var part = Path.Combine(output, "QUEUE-0001.SLDPRT");
        await File.WriteAllTextAsync(part, "part");
        // Completion is sent with the starting execution id and reports the file with its size in
        // bytes, the four characters of "part".
        var completed = await (await PostAsync(worker, $"/api/jobs/{jobId}/complete", execution, new
        {
            generatedFiles = new[] { new { fileName = "QUEUE-0001.SLDPRT", filePath = part, fileType = "SLDPRT", fileSizeBytes = 4 } },
            calculatedVariables = new Dictionary<string, object> { ["Half"] = 60 }
        })).DataAsync();
        Assert.Equal((int)JobStatus.Completed, completed.GetProperty("status").GetInt32());

        var admin = await api.LoginAsync();
        var job = await (await admin.GetAsync($"/api/jobs/{jobId}")).DataAsync();
        Assert.Equal(part, Assert.Single(job.GetProperty("generatedFiles").EnumerateArray()).GetProperty("filePath").GetString());
        Assert.Equal(JsonValueKind.String, job.GetProperty("completedAt").ValueKind);
        var instance = await api.WithDbAsync(db => db.ModelInstances.SingleAsync(i => i.Id == instanceId));
        Assert.Equal(ModelInstanceStatus.Completed, instance.Status);
        Assert.True(instance.CompletedAt >= instance.GenerationStartedAt);
        // Completion writes the instance's documents (the seeded PDF templates) beside the job's files.
        var documents = await (await admin.GetAsync($"/api/model-instances/{instanceId}/documents")).DataAsync();
        Assert.NotEmpty(documents.EnumerateArray());
        Assert.All(documents.EnumerateArray(), d => Assert.StartsWith(output, d.GetProperty("filePath").GetString()));
    }

    [Fact]
    public async Task Two_templates_of_one_name_and_format_write_two_documents()
    {
        var (projectId, instanceId, jobId) = await ArrangePendingJobAsync(api, "TWIN");
        var admin = await api.LoginAsync();
        // Both names become the file name "Specsheet".
        foreach (var name in new[] { "Specsheet", "Spec/sheet" })
        {
            // Each template is created through the API and then linked to the project directly in
            // the database.
            var template = await (await admin.PostAsJsonAsync("/api/documents/templates", new
            {
                name, description = name, type = (int)DocumentType.Quote, format = (int)DocumentFormat.PDF
            })).DataAsync();
            await api.WithDbAsync(db =>
            {
                db.ProjectDocumentTemplates.Add(new ProjectDocumentTemplate { ProjectId = projectId, DocumentTemplateId = template.GetProperty("id").GetGuid() });
                return db.SaveChangesAsync();
            });
        }
        var worker = await WorkerAsync(api);
        var execution = Guid.NewGuid();
        await (await PostAsync(worker, $"/api/jobs/{jobId}/start", execution)).DataAsync();

        // A completion with no files and no variables still writes the project's documents.
        await (await PostAsync(worker, $"/api/jobs/{jobId}/complete", execution,
            new { generatedFiles = Array.Empty<object>(), calculatedVariables = new { } })).DataAsync();

        var documents = await (await admin.GetAsync($"/api/model-instances/{instanceId}/documents")).DataAsync();
        var paths = documents.EnumerateArray().Select(d => d.GetProperty("filePath").GetString()).ToList();
        // Two distinct paths that exist on disk: the second document got its own file name instead
        // of overwriting the first.
        Assert.Equal(2, paths.Distinct().Count(File.Exists));
    }

    [Fact]
    public async Task A_failed_job_keeps_its_reason_names_its_project_and_instance_and_cannot_be_finished_again()
    {
        var (projectId, instanceId, jobId) = await ArrangePendingJobAsync(api, "FAIL");
        var worker = await WorkerAsync(api);
        var execution = Guid.NewGuid();
        await (await PostAsync(worker, $"/api/jobs/{jobId}/start", execution)).DataAsync();

        // Fail uses the same execution id as start, and its answer carries the project and
        // instance codes and the input variables.
        var failed = await (await PostAsync(worker, $"/api/jobs/{jobId}/fail", execution,
            new { errorMessage = "Master model not found" })).DataAsync();
        Assert.Equal((int)JobStatus.Failed, failed.GetProperty("status").GetInt32());
        Assert.Equal(("FAIL", "FAIL-0001"), (failed.GetProperty("projectCode").GetString(), failed.GetProperty("instanceCode").GetString()));
        Assert.Equal(120, failed.GetProperty("inputVariables").GetProperty("Width").GetInt32());
        // After a failure even the owning execution cannot complete the job and gets 409.
        Assert.Equal(HttpStatusCode.Conflict, (await PostAsync(worker, $"/api/jobs/{jobId}/complete", execution,
            new { generatedFiles = Array.Empty<object>(), calculatedVariables = new { } })).StatusCode);

        var job = await (await (await api.LoginAsync()).GetAsync($"/api/jobs/{jobId}")).DataAsync();
        Assert.Equal("Master model not found", job.GetProperty("errorMessage").GetString());
        Assert.Equal((projectId, "FAIL-0001"), (job.GetProperty("projectId").GetGuid(), job.GetProperty("instanceCode").GetString()));
        var instance = await api.WithDbAsync(db => db.ModelInstances.SingleAsync(i => i.Id == instanceId));
        Assert.Equal(ModelInstanceStatus.Failed, instance.Status);
    }

    [Fact]
    public async Task A_docx_template_fills_in_the_model_instance()
    {
        var (_, instanceId, _) = await ArrangePendingJobAsync(api, "DOCX");
        var admin = await api.LoginAsync();
        var template = await (await admin.PostAsJsonAsync("/api/documents/templates", new
        {
            name = "Offer letter", description = "Word offer", type = (int)DocumentType.Quote, format = (int)DocumentFormat.DOCX
        })).DataAsync();
        var templateId = template.GetProperty("id").GetGuid();

        // The .docx file travels inside a project package; its import leaves the path on the template.
        var path = Path.Combine(api.StoragePath, "offer.docx");
        // The placeholders name the instance code and the Width input, so the expected text
        // contains DOCX-0001 and 120.
        await File.WriteAllBytesAsync(path, Docx("Offer for {ModelInstance.Code}, width {Input.Width} mm"));
        await api.WithDbAsync(db => db.DocumentTemplates.Where(t => t.Id == templateId)
            .ExecuteUpdateAsync(t => t.SetProperty(x => x.DocxFilePath, path)));

        var generated = await admin.PostAsJsonAsync($"/api/documents/model-instances/{instanceId}/generate", new { templateId });
        Assert.Equal(HttpStatusCode.OK, generated.StatusCode);
        Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            generated.Content.Headers.ContentType?.MediaType);
        // The check reads the raw document XML, so the filled sentence must stay in one text run
        // to match.
        Assert.Contains("Offer for DOCX-0001, width 120 mm", DocxText(await generated.Content.ReadAsByteArrayAsync()));
    }

    [Fact]
    public async Task A_model_instance_for_an_unpublished_project_is_refused()
    {
        var admin = await api.LoginAsync();
        // Any existing group will do; the project created through the API is not published.
        var groupId = await api.WithDbAsync(db => db.Groups.Select(g => g.Id).FirstAsync());
        var project = await (await admin.PostAsJsonAsync("/api/projects", new { groupId, code = "DRAFT", name = "Draft" })).DataAsync();

        var created = await admin.PostAsJsonAsync("/api/model-instances",
            new { projectId = project.GetProperty("id").GetGuid(), inputValues = new { Width = 100 } });
        // The instance is refused with 400 and nothing is stored for the project.
        Assert.Equal(HttpStatusCode.BadRequest, created.StatusCode);
        Assert.False(await api.WithDbAsync(db => db.ModelInstances.AnyAsync(i => i.Project.Code == "DRAFT")));
    }

    /// <summary>A one-paragraph Word document (the three parts a .docx needs).</summary>
    private static byte[] Docx(string text)
    {
        // The archive writes into this stream, and leaveOpen keeps the stream usable after the
        // archive is disposed.
        using var stream = new MemoryStream();
        // The inner block must end, which writes the archive's central directory, before ToArray
        // copies the bytes.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            void Add(string name, string xml)
            {
                // UTF-8 without a byte-order mark, matching the encoding the XML declarations
                // state.
                using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                writer.Write(xml);
            }
            Add("[Content_Types].xml", """<?xml version="1.0" encoding="UTF-8"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>""");
            Add("_rels/.rels", """<?xml version="1.0" encoding="UTF-8"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>""");
            // The text is inserted into the XML unescaped, so it must not contain characters XML
            // reserves.
            Add("word/document.xml", $"""<?xml version="1.0" encoding="UTF-8"?><w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body><w:p><w:r><w:t>{text}</w:t></w:r></w:p></w:body></w:document>""");
        }
        return stream.ToArray();
    }

    private static string DocxText(byte[] docx)
    {
        // Reads the main part back as raw XML; if word/document.xml is missing, the null-forgiving
        // access throws.
        using var zip = new ZipArchive(new MemoryStream(docx));
        using var reader = new StreamReader(zip.GetEntry("word/document.xml")!.Open());
        return reader.ReadToEnd();
    }
}
