using System.IO.Compression;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Storage;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Services;
using SyviRa.Infrastructure.Repositories;

namespace SyviRa.Api.Services;

public sealed partial class ProjectPackageService
{
    /// <summary>
    /// Imports a zipped project package in three phases: stage files and resolve references with
    /// the database unchanged, replace rows in one transaction, then swap the project's directory
    /// on disk. Returns the existing project unchanged when its save reports no write.
    /// </summary>
    public async Task<Project> ImportZipAsync(Guid groupId, Stream input, string code, string userId, CancellationToken ct)
    {
        // The archive is read directly from the input stream; every entry lookup below goes
        // through this instance, so it must stay open until staging and lookup-table reads finish.
        using var zip = new ZipArchive(input, ZipArchiveMode.Read);

        var manifestEntry = zip.GetEntry("manifest.json")
            ?? throw new PackageException("The package has no manifest.json at its root.");

        Package package;
        await using (var manifestStream = manifestEntry.Open())
        {
            package = await JsonSerializer.DeserializeAsync<Package>(manifestStream, JsonDefaults.Camel, ct)
                ?? throw new PackageException("The package has no manifest.json at its root.");
        }

        // Format must match exactly; there is no range of accepted versions, so an older or newer
        // package is rejected before any lookup.
        if (package.Format != PackageFormat.CurrentFormat)
            throw new PackageException(
                $"Unsupported package format version {package.Format}; expected {PackageFormat.CurrentFormat}.");

        // Ordinal comparison, so a kind differing only in case is rejected.
        if (!string.Equals(PackageProjectSerializer.Kind, package.Kind, StringComparison.Ordinal))
            throw new PackageException($"The package is a '{package.Kind}' package, not a project.");

        ValidateProjectCode(package.Project.Code);

        // A project configures CAD engines by code (mid/sidecar) while the main row
        // points at one by id (cadEngineId). Resolve each document's sidecar by code
        // before anything is written, failing here if one is absent so the import
        // can't strand a partially-written project that was already committed.
        var cadEngineByCode = new Dictionary<string, CadEngineConfiguration>(StringComparer.Ordinal);
        foreach (var document in package.Project.Documents)
        {
            // Documents without an engine are skipped, and each engine code is resolved once even
            // when many documents share it.
            if (document.Engine is null || cadEngineByCode.ContainsKey(document.Engine.Code)) continue;

            var cadEngine = await cadEngines.FindByCodeAsync(document.Engine.Code, ct);
            if (cadEngine is null)
                throw new ConflictException(
                    $"The package references CAD engine '{document.Engine.Code}', which does not exist — " +
                    "import that package before this one.");

            cadEngineByCode[document.Engine.Code] = cadEngine;
        }

        // An existing project with the same code is an update target, resolved by
        // matching code (not id) — ids are server-assigned and generally absent,
        // so an id match could never find a re-imported project and a same-code
        // re-import would just collide on the project's unique index. Keep its
        // ModelGroupId, or every identifier in the package body changes.
        var existing = (await projects.FindAsync(candidate => candidate.Code == package.Project.Code, ct))
            .FirstOrDefault();

        // Read before anything is replaced so the prior image is still available to the cleanup
        // after the swap.
        byte[]? existingImage = null;
        if (existing is not null)
        {
            existingImage = await projects.GetImageAsync(existing.Id, ct);
            package.Project.Id = existing.Id;
            package.Project.ModelGroupId = existing.ModelGroupId;
        }

        // ToDictionary throws on a duplicate archive document id, so such a package fails here
        // before any file is staged.
        var archiveDocuments = package.Documents.ToDictionary(entry => entry.Id, StringComparer.Ordinal);

        string? priorFilesDirectory = null;
        if (existing is not null)
        {
            // Captured before the swap moves a new tree into the same location.
            priorFilesDirectory = documentFiles.DirectoryFor(existing.Id);
        }

        // ---- Phase 1: stage files on disk and resolve every entry BEFORE touching the
        // database. Missing or malformed archive entries must fail the import while the
        // project is unchanged — not strand a half-replaced tree behind a shared 409.
        var filesRoot = Path.Combine(Path.GetTempPath(), $"syvira-import-{Guid.NewGuid():N}");
        Directory.CreateDirectory(filesRoot);

        // Shared by every failure path before the tree swap; it swallows errors so a cleanup
        // failure never hides the original exception.
        void DeleteStagingRoot()
        {
            try
            {
                if (Directory.Exists(filesRoot)) Directory.Delete(filesRoot, recursive: true);
            }
            catch
            {
                // Best-effort cleanup only.
            }
        }

        // documentId -> destination filename in archive order. Every archived
        // document file (and its proxy) is persisted, not just those the current
        // package references, so older PDM-added documents survive a round trip.
        var fileNameByArchiveId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var fileManifests = new List<ProjectDocumentFiles>();

        async Task StageFileAsync(string archiveName, string archiveId)
        {
            // Keys are archive ids (and "id:proxy" for proxies), so two documents pointing at the
            // same archived file stage it once.
            if (fileNameByArchiveId.ContainsKey(archiveId)) return;

            var entry = zip.GetEntry(archiveName)
                ?? throw new PackageException($"The package is missing file '{archiveName}'.");

            // Only the entry's file name is kept, so entries in different archive folders with the
            // same name write to the same staging path, and the later copy replaces the earlier
            // one.
            var destination = Path.Combine(filesRoot, entry.Name);
            await using var sourceStream = entry.Open();
            await using var destinationStream = File.Create(destination);
            await sourceStream.CopyToAsync(destinationStream, ct);

            fileNameByArchiveId[archiveId] = entry.Name;
        }

        foreach (var (relativePath, _) in package.DataFiles)
        {
            // The image is carried separately as package.Image and is not stored as a data file.
            if (relativePath == Package.ImageFile) continue;

            // A rule-guard LookupTable lives under data/ like every other data file and
            // is restored as its own row (below), not as an opaque package data file.
            if (IsLookupTablePath(relativePath)) continue;

            var entry = zip.GetEntry(relativePath)
                ?? throw new PackageException($"The package is missing file '{relativePath}'.");

            byte[] bytes;
            await using (var entryStream = entry.Open())
            await using (var memory = new MemoryStream())
            {
                await entryStream.CopyToAsync(memory, ct);
                // Data files are held in memory and stored on the project itself, not staged to
                // disk like document files.
                bytes = memory.ToArray();
            }

            package.Project.DataFiles[relativePath] = DocumentTemplates.WithOriginalName(bytes, entry.Name);
        }

        foreach (var document in package.Project.Documents)
        {
            // A document without a bound file has nothing to stage.
            if (document.DocumentId is null) continue;

            if (!archiveDocuments.TryGetValue(document.DocumentId, out var archivedDocument))
            {
                // A dangling documentId reference: the document file is absent, so the
                // document has nothing to re-attach and restores unbound.
                document.DocumentId = null;
                continue;
            }

            await StageFileAsync(Package.DocumentFolder + archivedDocument.FileName, archivedDocument.Id);

            // A proxy is staged under its own key, so a document staged without a proxy file still
            // records no proxy name.
            if (archivedDocument.ProxyFileName is not null)
                await StageFileAsync(Package.DocumentFolder + archivedDocument.ProxyFileName, $"{archivedDocument.Id}:proxy");
        }

        foreach (var archivedDocument in package.Documents)
        {
            // Only documents whose file was staged get a manifest, so unreferenced archive entries
            // produce no row here.
            if (!fileNameByArchiveId.ContainsKey(archivedDocument.Id)) continue;

            fileManifests.Add(new ProjectDocumentFiles
            {
                DocumentId = archivedDocument.Id,
                FileName = fileNameByArchiveId[archivedDocument.Id],
                ProxyFileName = archivedDocument.ProxyFileName is not null
                    && fileNameByArchiveId.ContainsKey($"{archivedDocument.Id}:proxy")
                    ? fileNameByArchiveId[$"{archivedDocument.Id}:proxy"]
                    : null,
            });
        }

        // ---- Phase 2: one transaction over project, documents, and instances. A
        // lost save race or any row failure rolls everything back, so the shared tree
        // is untouched; the staged files are then removed (the tree's own transaction
        // leaves its file writes to the caller — here, this method). The transaction
        // is serializable on providers that support it.
        using var dataFilesScope = DocumentTemplates.ScopeDataFiles();
        // Set inside the scope so the templates read data files from this import's staging
        // directory; the scope commits only after the database commit.
        DocumentTemplates.DataFilesRoot = filesRoot;

        IDbContextTransaction transaction;
        try
        {
            // When the unit of work exposes an isolation level, that level is used; otherwise the
            // provider default applies.
            transaction = (unitOfWork as IExecutionStrategyAwareUnitOfWork)?.TransactionIsolationLevel is { } level
                ? await unitOfWork.BeginTransactionAsync(level, ct)
                : await unitOfWork.BeginTransactionAsync(ct);
        }
        catch
        {
            // A failure to begin leaves nothing written, so only the staging directory needs
            // removing.
            DeleteStagingRoot();
            throw;
        }

        var committed = false;
        try
        {
            if (existing is not null)
            {
                // Marks the existing project id on the instance repository before the save.
                instances.JustSaved = existing.Id;
                if (!await projects.SaveAsync(package.Project, ct))
                {
                    await transaction.DisposeAsync();
                    DeleteStagingRoot();
                    // The save reported no write, so nothing is replaced and the caller gets the
                    // current project.
                    return existing;
                }
            }
            else
            {
                await projects.AddAsync(package.Project, ct);
                // A new project is committed here so its id exists for the document and instance
                // rows below.
                await unitOfWork.CommitAsync(ct);
            }

            // Archive rows delete first so the documentId index stays unique while the
            // project's documents are rebuilt alongside them.
            if (existing is not null)
                foreach (var archivedDocument in await documents.FindAsync(
                             archived => archived.ProjectId == existing.Id, ct))
                {
                    // Clearing the file link before the project link keeps each archived row's
                    // documentId from clashing with rows inserted below.
                    archivedDocument.DocumentId = null; // detach the file row first
                    archivedDocument.ProjectId = null;
                    archivedDocument.IsModified = false;
                    await documents.UpdateAsync(archivedDocument, ct);
                }

            // Removes every document link of the project; the loop below re-inserts one per staged
            // document.
            await unitOfWork.RunAsync($"DELETE FROM {typeof(ProjectDocument).Name} WHERE projectId=@0", ct,
                package.Project.Id);

            // Orders start at 2 and increase by one in archive order; with three staged documents
            // they get 2, 3 and 4 and the labels "Document 2" to "Document 4".
            var order = 2;
            foreach (var archivedDocument in package.Documents)
            {
                if (!fileNameByArchiveId.ContainsKey(archivedDocument.Id)) continue;

                archivedDocument.ProjectId = package.Project.Id;
                archivedDocument.Order = order;
                archivedDocument.IsModified = false;

                await unitOfWork.RunAsync(
                    $"INSERT INTO {typeof(ProjectDocument).Name} (id,projectId,documentId," +
                    "`label`,`order`,isParent,isOpened) VALUES (@0,@1,@2,@3,@4,@5,@6)",
                    ct, Guid.NewGuid(), package.Project.Id, archivedDocument.Id,
                    $"Document {order}", order, false, false);

                order += 1;
            }

            // Group clients: remove the instances the package body no longer
            // carries (and its layout rows, which the save left untouched), then
            // replace one instance per re-added group client, keeping ModelGroupId
            // per code where the instance already exists.
            foreach (var instance in await instances.FindAsync(
                         candidate => candidate.projectId == package.Project.Id, ct))
                await instances.DeleteAsync(instance.Id, ct);
            // Layout rows are deleted by SQL because instance deletion does not remove them.
            await unitOfWork.RunAsync(
                $"DELETE FROM {typeof(ProjectGroupClientInstanceLayout).Name} WHERE projectId=@0", ct,
                package.Project.Id);

            // ToDictionary throws if two grouped instances share a code anywhere, which aborts the
            // whole transaction.
            var existingGroupIds = (await instances.ListAsync(
                    candidate => candidate.ModelGroupId != null, ct))
                .ToDictionary(instance => instance.Code, instance => instance.ModelGroupId!);

            foreach (var instance in package.Instances)
            {
                instance.projectId = package.Project.Id;
                // An instance keeps the group it already had under the same code; only new codes
                // take the target groupId.
                instance.ModelGroupId = existingGroupIds.GetValueOrDefault(instance.Code, groupId);
                await instances.AddAsync(instance, ct);
            }

            // LookupTables are directly referenced by package group instances through
            // their ruleTableId column. Always import DataFiles first, then this dedicated
            // section, and persist every instance update inside the main transaction before
            // the old data folder is deleted.
            var activeLookupTableIds = BuildRuleTableLookup(package.Instances)
                .Concat(package.RuleTableReferences)
                .Where(lookupId => !string.IsNullOrWhiteSpace(lookupId))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            // Ids compare case-insensitively everywhere below, so "T1" and "t1" name the same
            // table.
            var activeLookupTableIdSet = activeLookupTableIds.ToHashSet(StringComparer.OrdinalIgnoreCase);

            var createdLookupTableIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var assignedLookupTableContentHashes = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            var lookupTablesById = new Dictionary<string, LookupTable>(StringComparer.OrdinalIgnoreCase);
            var hashLookupTableIds = new List<string>();

            foreach (var lookupTable in package.LookupTables)
            {
                if (string.IsNullOrWhiteSpace(lookupTable.Id)) continue;

                var lookupId = lookupTable.Id.Trim();
                // Tables that no instance or reference uses are not imported.
                if (!activeLookupTableIdSet.Contains(lookupId)) continue;

                var normalizedLookupTable = CloneLookupTable(lookupTable);
                normalizedLookupTable.Id = lookupId;
                // The hash is recomputed on a clone after trimming the id, so the package's own
                // object stays unchanged.
                normalizedLookupTable.RecalculateTableHash();
                lookupTablesById[lookupId] = normalizedLookupTable;
            }

            // The package's LookupTables section is the source of truth for
            // GroupInstance.RuleTableId references. manifest.json is positional
            // and must not decide whether a referenced row is created or reused.
            foreach (var ruleTableId in activeLookupTableIds)
            {
                // A referenced id with no table in the section is left out of the lookup and is
                // not created.
                if (!lookupTablesById.TryGetValue(ruleTableId, out var lookupTable)) continue;

                var lookupEntryPath = Package.DataFolder + "LookupTables/" + ruleTableId;
                if (TryGetLookupTableEntry(zip, lookupTable, out LookupTable? archivedLookupTable, out var warnings))
                {
                    // Uses the first Guid entry only; Guid.Empty means no entry, and the draft
                    // mark is skipped.
                    var lookupEntry = lookupTable.TableEntries.OfType<Guid>().FirstOrDefault();
                    if (lookupEntry != Guid.Empty &&
                        archivedLookupTable.TableEntries.Contains(lookupEntry))
                        MarkLookupDraftSnapshot(archivedLookupTable);
                    lookupTable = await ImportLookupTableAsync(archivedLookupTable, ct);
                    lookupTablesById[ruleTableId] = lookupTable;
                    createdLookupTableIds.Add(ruleTableId);
                    assignedLookupTableContentHashes[ruleTableId] = lookupTable.ExpectedTableHash;
                    // A warning for this table's path means the archive had no row hash, so the
                    // hash is regenerated after commit.
                    if (warnings.ContainsKey(lookupEntryPath))
                        hashLookupTableIds.Add(ruleTableId);
                }
                else
                {
                    // Without an archived entry the normalized table is used as is and nothing is
                    // created.
                    lookupTablesById[ruleTableId] = lookupTable;
                }
            }

            // Reassign after LookupTables exist. DataFiles also contains
            // DataFiles/LookupTables/<id>, but that JSON file must not
            // replace the normalized rows imported from the top-level section.
            foreach (var instance in package.Instances)
            {
                AssignRuleTableId(instance, lookupTablesById);
            }

            foreach (var instance in package.Instances)
            {
                // Only instances pointing at a table created in this import get its expected hash;
                // others keep their stored hash.
                if (!string.IsNullOrWhiteSpace(instance.RuleTableId) &&
                    assignedLookupTableContentHashes.TryGetValue(instance.RuleTableId, out var assignedHash))
                {
                    instance.RuleTableContentHash = assignedHash;
                    await instances.UpdateAsync(instance, ct);
                }
            }

            await unitOfWork.CommitAsync(ct);
            committed = true;
            // Data files are committed only after the database commit succeeds, so a rollback
            // leaves the old data folder in place.
            dataFilesScope.Commit();

            // The transaction holds the database state; a failed parent transaction
            // disposal after commit must not make the API report an import failure.
            await transaction.DisposeAsync();

            // Persist generated row hashes only when the archive did not spell a LookupTable row hash.
            foreach (var lookupTableId in hashLookupTableIds)
            {
                // Runs outside the transaction; a table gone by now is skipped rather than failing
                // an import that is already committed.
                var lookupTable = await lookupTables.FindAsync(lookupTableId, ct);
                if (lookupTable is null)
                {
                    continue;
                }

                lookupTable.RecalculateTableHash();
                await lookupTables.UpdateAsync(lookupTable, ct);
            }

            // Remove only LookupTable files materialized by this import, before the
            // package staging directory is deleted. Successful scope commit also
            // removes any different data files referenced by the old project folder.
            var deduplicatedDataFilesRoot = DocumentTemplates.DataFilesRoot;
            // Deletion runs only against an absolute data root, so a relative or empty root never
            // resolves paths against the working directory.
            if (createdLookupTableIds.Count > 0 &&
                !string.IsNullOrWhiteSpace(deduplicatedDataFilesRoot) &&
                Path.IsPathRooted(deduplicatedDataFilesRoot))
            {
                foreach (var lookupTableId in createdLookupTableIds)
                {
                    var materializedPath = DocumentTemplates.AbsoluteDataFilePath(
                        $"{DocumentTemplates.LookupTablesKeyPrefix}{lookupTableId}");
                    if (string.IsNullOrWhiteSpace(materializedPath)) continue;

                    try
                    {
                        if (File.Exists(materializedPath))
                            File.Delete(materializedPath);
                    }
                    catch
                    {
                        // Best-effort cleanup only.
                    }
                }
            }
        }
        catch (Exception) when (committed)
        {
            // The database state is committed, so the file tree swap below still runs.
        }
        catch
        {
            // Duplicate groups can arrive as true concurrent requests that both enter
            // the BEGIN. With no existing row, SaveAsync cannot see a competitor's
            // savepoint insert until that insert commits. Convert that race to the
            // normal 409 so the client retries as an update.
            if (existing is null && await projects.FindByCodeAsync(package.Project.Code, ct) is { } winner
                && winner.Id != package.Project.Id)
            {
                await transaction.DisposeAsync();
                DeleteStagingRoot();

                throw new ConflictException(
                    $"Project with code '{package.Project.Code}' already exists in group '{winner.ModelGroupId}'.");
            }

            // A commit exception is ambiguous; never publish files until the
            // transaction is confirmed absent. If DB state reads as uncommitted,
            // leave it intact — the new tree is ready for a retry.
            await transaction.DisposeAsync();
            // Staging is kept only when an update's project can no longer be found, leaving the
            // tree for a retry; otherwise it is removed.
            if (existing is null || await projects.FindAsync(existing.Id, ct) is not null)
                DeleteStagingRoot();

            throw;
        }

        // ---- Phase 3: replace the project's file tree, then clean up the database's
        // on top (shared content is removed only when nothing references it, and the
        // project delete cascades). The swap is a move, not a copy, so no transient
        // second copy of a potentially gigabyte-sized tree is left on disk.
        try
        {
            var destination = documentFiles.DirectoryFor(package.Project.Id);
            var previous = Path.Combine(Path.GetTempPath(), $"syvira-import-prev-{Guid.NewGuid():N}");

            // The old tree is moved aside before the new one moves in, so the destination path is
            // free for the move.
            if (Directory.Exists(destination)) Directory.Move(destination, previous);
            try
            {
                Directory.Move(filesRoot, destination);
            }
            catch
            {
                if (Directory.Exists(previous) && !Directory.Exists(destination))
                    Directory.Move(previous, destination);
                throw;
            }
            // The old tree is deleted only after the new one is in place; a failure here leaves
            // the new tree in place and removes only staging.
            if (Directory.Exists(previous)) Directory.Delete(previous, recursive: true);
        }
        catch
        {
            DeleteStagingRoot();
            throw;
        }

        if (priorFilesDirectory is not null)
            await CleanupPriorProjectAsync(existing!.Id, priorFilesDirectory, existingImage, ct);

        if (package.Image is not null)
            package.Project.HasImage = true;

        return package.Project;
    }
}
