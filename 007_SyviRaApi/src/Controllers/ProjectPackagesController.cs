/*
 * Exports a project to a zip package and imports a package into a workspace, creating a new
 * ProjectPackageService for each request. Export builds the whole package in a temporary file
 * first, so a failure can still become a 404 or 400 before any bytes are streamed. Imports are run
 * one at a time within the process. Expected data errors become 400 responses with translated
 * messages.
 */
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Configuration;
using SyviRa.Infrastructure.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Full download/upload of a project as a single .msproject.zip package.
/// </summary>
[ApiController]
[Route("api/projects")]
[Authorize(Roles = "Admin")]
public sealed class ProjectPackagesController(
    AppDbContext db,
    IOptions<StorageOptions> storage,
    ILogger<ProjectPackagesController> logger,
    ProjectExportPreparation preparation) : Localization.LocalizedControllerBase
{
    /// <summary>
    /// 1 GiB, which is 1,073,741,824 bytes, serves as both the request limit and the multipart
    /// limit for imports.
    /// </summary>
    private const long MaxPackageBytes = 1024L * 1024 * 1024;

    /// <summary>
    /// Static with a count of 1, so all requests in the process share it and only one import runs
    /// at a time.
    /// </summary>
    private static readonly SemaphoreSlim ImportLock = new(1, 1);

    [HttpGet("{id:guid}/package")]
    public async Task<IActionResult> Export(Guid id, CancellationToken ct)
    {
        // The "N" format gives 32 hex digits with no hyphens, so each export gets its own temp
        // file.
        var path = Path.Combine(Path.GetTempPath(),
            "syvira-export-" + Guid.NewGuid().ToString("N"));
        try
        {
            // This using block closes the file before it is reopened for reading, so the package
            // is fully written first.
            await using (var output = System.IO.File.Create(path))
                await new ProjectPackageService(db, storage, preparation)
                    .ExportAsync(id, output, ct);
            // DeleteOnClose removes the temp file when the response disposes this stream, so a
            // successful export needs no explicit cleanup.
            var artifact = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
                81920, FileOptions.DeleteOnClose);
            return File(artifact, "application/zip", $"project-{id}.msproject.zip");
        }
        catch (KeyNotFoundException)
        {
            // On failure no stream has been handed out, so each catch deletes the temp file
            // itself.
            System.IO.File.Delete(path);
            return NotFound();
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException
            or System.Text.Json.JsonException)
        {
            System.IO.File.Delete(path);
            return BadRequest(ApiResponse<object>.ErrorResult(Translate(ex.Message), null));
        }
        catch
        {
            System.IO.File.Delete(path);
            // Unexpected exceptions are rethrown only after the temp file has been removed.
            throw;
        }
    }

    /// <summary>Imports a package into a selected workspace.</summary>
    [HttpPost("import-package")]
    [RequestSizeLimit(MaxPackageBytes)]
    [RequestFormLimits(MultipartBodyLengthLimit = MaxPackageBytes)]
    public async Task<IActionResult> Import(IFormFile file, [FromForm] Guid groupId,
        [FromForm] string? code, CancellationToken ct)
    {
        // Only empty uploads are checked here; oversized ones are refused by the request limits.
        if (file.Length == 0)
            return BadRequest(ApiResponse<object>.ErrorResult(
                Text(ApiTexts.NoPackageUploaded), null));
        // The lock is acquired before the try, so a cancelled wait never releases a slot it did
        // not take.
        await ImportLock.WaitAsync(ct);
        try
        {
            await using var input = file.OpenReadStream();
            // Import passes null for the export preparation. The user id comes from the
            // NameIdentifier claim and may be null.
            var project = await new ProjectPackageService(db, storage, null).ImportAsync(
                input, groupId, code,
                User.FindFirstValue(ClaimTypes.NameIdentifier), ct);
            logger.LogInformation("Imported project package {ProjectId} into workspace {GroupId}",
                project.Id, groupId);
            return Ok(ApiResponse<object>.SuccessResult(new
            {
                project.Id,
                project.Code,
                project.Name,
            }, null));
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException
            or System.Text.Json.JsonException or ArgumentException or OverflowException)
        {
            // Argument and overflow errors are treated as bad package content, and their messages
            // are translated for the client.
            return BadRequest(ApiResponse<object>.ErrorResult(Translate(ex.Message), null));
        }
        catch (DbUpdateException ex)
        {
            // Database constraint failures are logged as warnings and answered with a generic
            // conflict message instead of the exception text.
            logger.LogWarning(ex, "Project package violates destination data constraints");
            return BadRequest(ApiResponse<object>.ErrorResult(
                Text(ApiTexts.PackageConflictsOrInvalid), null));
        }
        finally { ImportLock.Release(); }
    }
}
