/*
 * Serves support data in two ways. An anonymous call returns the report URL that
 * SupportClientOptions resolves from the support and activation settings. An authenticated call
 * returns a plain-text diagnostics report with time, assembly version, environment and request ID.
 * Admins also get the tail of the newest API log, and the whole text passes through
 * DiagnosticReportSanitizer before it is returned.
 */
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SyviRa.Api.Configuration;
using SyviRa.Core.Support;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("api/support")]
public sealed class SupportController(
    IOptions<SupportClientOptions> support,
    IOptions<ActivationOptions> activation,
    Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment) : ControllerBase
{
    [HttpGet("config")]
    [AllowAnonymous]
    public IActionResult GetConfiguration() => Ok(new ApiData<string>(
        SupportClientOptions.ResolveReportUrl(
            support.Value.ReportUrl,
            activation.Value.ControlPlaneUrl)));

    [HttpGet("diagnostics")]
    [Authorize]
    public IActionResult GetDiagnostics()
    {
        StringBuilder builder = new();
        builder.AppendLine($"UTC: {DateTimeOffset.UtcNow:O}")
            .AppendLine($"API version: {typeof(SupportController).Assembly.GetName().Version}")
            .AppendLine($"Environment: {environment.EnvironmentName}")
            .AppendLine($"Request ID: {HttpContext.TraceIdentifier}");

        try
        {
            string logs = Path.Combine(AppContext.BaseDirectory, "logs");
            // The log folder is looked up beside the application binaries, and non-Admins never
            // touch the file system here.
            if (User.IsInRole("Admin") && Directory.Exists(logs))
            {
                // Picks the syvira-*.txt file with the latest write time; if there is none,
                // nothing is added.
                FileInfo? latest = new DirectoryInfo(logs)
                    .EnumerateFiles("syvira-*.txt")
                    .OrderByDescending(file => file.LastWriteTimeUtc)
                    .FirstOrDefault();
                if (latest is not null)
                    builder.AppendLine("Recent API log:")
                        .AppendLine(DiagnosticLogReader.ReadTail(latest.FullName, 80, 16_000));
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // I/O and permission errors leave a marker line and keep the rest of the report; other
            // exceptions propagate.
            builder.AppendLine("[API log unavailable]");
        }

        return Ok(new ApiData<string>(
            DiagnosticReportSanitizer.SanitizeText(builder.ToString(), 16_000)));
    }
}
