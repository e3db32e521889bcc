/*
 * Writes one workspace group as a ZIP archive to the caller's stream. It loads the group, its
 * projects ordered by code and its lookup tables ordered by name, then builds a JSON manifest from
 * them. Each project is exported through ProjectPackageService into a temporary file and copied
 * into the archive. The manifest is written last, and limits on size and project count are checked
 * before and during the writing.
 */
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyviRa.Api.Localization;
using SyviRa.Core.Configuration;
using SyviRa.Core.DTOs;
using SyviRa.Core.Entities;
using SyviRa.Core.Models;
using SyviRa.Documents;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Services;

/// <summary>项目工作空间导出。导出包含工作空间定义、查找表与各项目的导出包。</summary>
public sealed class WorkspacePackageService(AppDbContext db, IOptions<StorageOptions> storage, ProjectExportPreparation preparation)
{
    /// <summary>导出工作空间包到输出流（ZIP 内含 workspace.json 与 projects/{序号}.msproject.zip）。</summary>
    public async Task ExportAsync(Guid id, Stream output, CancellationToken ct)
    {
        // A missing group throws KeyNotFoundException before anything is written to the output.
        var group = await db.Groups
            .AsNoTracking()
            .SingleOrDefaultAsync(g => g.Id == id, ct)
            ?? throw new KeyNotFoundException(ApiTexts.WorkspaceNotFound.Original());
        var projects = await db.Projects
            .AsNoTracking()
            .Where(p => p.GroupId == id)
            .OrderBy(p => p.Code)
            .Select(p => new { p.Id, p.Code, p.Name })
            .ToListAsync(ct);
        var lookups = await db.LookupTables
            .AsNoTracking()
            .Where(t => t.GroupId == id)
            .OrderBy(t => t.Name)
            .Select(t => new LookupExchange(t.Name, t.Description, t.DataJson))
            .ToListAsync(ct);

        // Package paths use the 1-based index padded to four digits, so the third project becomes
        // projects/0003.msproject.zip; the loop rebuilds the same path from the same ordered list.
        var manifest = new WorkspaceExchange(
            "syvira-workspace",
            1,
            new WorkspaceMeta(group.Code, group.Name, group.Description),
            lookups,
            projects.Select((p, index) => new WorkspaceProjectEntry(
                p.Code,
                p.Name,
                $"projects/{index + 1:D4}.msproject.zip")));
        var manifestBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
            manifest, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        // The manifest may be at most 16777216 bytes, and there must be fewer than 20000 projects.
        if (manifestBytes.Length > 16777216 || projects.Count >= 20000)
        {
            throw new InvalidDataException(ApiTexts.WorkspaceLimits.Original());
        }

        // The running total covers the manifest plus each project's temporary file and is capped
        // at 1073741824 bytes.
        long total = manifestBytes.Length;
        using (var archive = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true))
        {
            for (var index = 0; index < projects.Count; index++)
            {
                ct.ThrowIfCancellationRequested();
                // Each project goes to a uniquely named temporary file first, so its length can be
                // checked before it is added to the archive.
                var temp = Path.Combine(Path.GetTempPath(), $"syvira-workspace-project-{Guid.NewGuid():N}");
                try
                {
                    await using (var projectOutput = File.Create(temp))
                    {
                        // A new ProjectPackageService is made for each project, sharing this
                        // context, options and preparation.
                        await new ProjectPackageService(db, storage, preparation).ExportAsync(projects[index].Id, projectOutput, ct);
                    }

                    total += new FileInfo(temp).Length;
                    if (total > 1073741824L)
                    {
                        throw new InvalidDataException(ApiTexts.WorkspacePackageTooLarge.Original());
                    }

                    await using var entry = archive.CreateEntry(
                        $"projects/{index + 1:D4}.msproject.zip", CompressionLevel.NoCompression).Open();
                    await using var source = File.OpenRead(temp);
                    await source.CopyToAsync(entry, ct);
                }
                catch (Exception ex) when (ex is InvalidDataException or IOException or System.Text.Json.JsonException)
                {
                    // Errors are rethrown with the project's code, including the size-limit
                    // exception thrown just above.
                    throw new InvalidDataException(ApiTexts.WorkspaceProjectExportFailed.Original(projects[index].Code, ex.Message), ex);
                }
                finally
                {
                    // The temporary file is deleted whether the export succeeded or failed.
                    File.Delete(temp);
                }
            }

            // leaveOpen keeps the caller's stream open after the archive is disposed.
            await using var manifestEntry = archive.CreateEntry("workspace.json").Open();
            await manifestEntry.WriteAsync(manifestBytes, ct);
        }
    }
}
