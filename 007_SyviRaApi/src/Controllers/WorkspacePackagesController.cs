/*
 * Exports one group's workspace package as a zip download for admins, writing it through
 * WorkspacePackageService into a uniquely named temp file and then streaming that file back. Each
 * failure path deletes the temp file: KeyNotFoundException gives 404, invalid data, I/O or JSON
 * errors give 400 with the translated exception message, and anything else is rethrown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Configuration;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Exportación de paquetes del espacio de trabajo desde el panel.
/// </summary>
[ApiController]
[Route("api/groups")]
[Authorize(Roles = "Admin")]
public sealed class WorkspacePackagesController : LocalizedControllerBase
{
    private readonly AppDbContext db;
    private readonly IOptions<StorageOptions> storage;
    private readonly ProjectExportPreparation preparation;

    public WorkspacePackagesController(AppDbContext db, IOptions<StorageOptions> storage,
        ProjectExportPreparation preparation)
    {
        this.db = db; this.storage = storage; this.preparation = preparation;
    }

    /// <summary>
    /// Exporta a temporal para poder transmitirlo en streaming sin cargar todo el paquete
    /// en memoria.
    /// </summary>
    [HttpGet("{id:guid}/package")]
    public async Task<IActionResult> Export(Guid id, CancellationToken ct)
    {
        // The "N" Guid format adds 32 hex digits without hyphens, so concurrent exports get
        // distinct paths.
        var path = Path.Combine(Path.GetTempPath(), "syvira-workspace-export-" + Guid.NewGuid().ToString("N"));
        try
        {
            await using (var output = System.IO.File.Create(path))
                await new WorkspacePackageService(db, storage, preparation).ExportAsync(id, output, ct);
            // The write stream is already closed by the await using block; DeleteOnClose removes
            // the temp file once the response has disposed this stream.
            var content = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
                81920, FileOptions.DeleteOnClose);
            return File(content, "application/zip", "workspace-" + id + ".msworkspace.zip");
        }
        catch (KeyNotFoundException)
        {
            System.IO.File.Delete(path); return NotFound();
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or System.Text.Json.JsonException)
        {
            System.IO.File.Delete(path);
            return BadRequest(ApiResponse<object>.ErrorResult(Translate(ex.Message)));
        }
        catch
        {
            System.IO.File.Delete(path);
            throw;
        }
    }

}
