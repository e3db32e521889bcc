using System.IO;
using System.Text.Json;
using SyviRa.Admin.Models;

namespace SyviRa.Admin.Services;

/// <summary>
/// Compares this computer's projects with the remote server and applies the chosen changes:
/// uploads of new projects, configurator updates, table assignments and publications.
/// </summary>
public sealed class WebSync : IDisposable
{
    private readonly RemoteServerClient _remote;

    private readonly Func<Guid, CancellationToken, Task<ProjectDto>> _loadLocalProject;

    private readonly Func<Guid, string, CancellationToken, Task> _exportLocalPackage;

    private readonly string? _localBundlesRoot;

    private readonly bool _spanish;

    private readonly ISyviRaApi? _localApi;

    private readonly List<string> _temporaryFiles = new();

    private Dictionary<int, LookupTableDto>? _localTables;

    private List<RemoteTable>? _serverTables;

    public WebSync(
        RemoteServerClient remote,
        Func<Guid, CancellationToken, Task<ProjectDto>> loadLocalProject,
        Func<Guid, string, CancellationToken, Task> exportLocalPackage,
        string? localBundlesRoot,
        bool spanish,
        ISyviRaApi? localApi = null)
    {
        _remote = remote;
        _loadLocalProject = loadLocalProject;
        _exportLocalPackage = exportLocalPackage;
        _localBundlesRoot = localBundlesRoot;
        _spanish = spanish;
        _localApi = localApi;
    }

    /// <summary>
    /// Classifies every project of the local workspace against the server, one after another.
    /// A failure of one project is reported in its item instead of aborting the whole sync;
    /// cancellation stops for all.
    /// </summary>
    public async Task<IReadOnlyList<WebSyncItem>> CheckAsync(
        IReadOnlyList<ProjectListItemDto> projects,
        Action<int, int, string>? progress = null,
        CancellationToken ct = default)
    {
        // Server projects are keyed by code, and each local project is matched by its code alone.
        Dictionary<string, RemoteProject> onServer = await _remote.GetProjectsAsync(ct);

        List<WebSyncItem> items = new();
        // The item is added before it is checked, so a project whose check throws still appears in
        // the results with its error.
        for (int i = 0; i < projects.Count; i++)
        {
            WebSyncItem item = new(projects[i]);
            items.Add(item);
            progress?.Invoke(i + 1, projects.Count, item.Code);
            try
            {
                await CheckAsync(item, onServer, ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                item.Error = ex.Message;
                // Clearing every decision means a project that failed its check never takes part
                // in ApplyAsync.
                item.Upload = item.UpdateConfigurator = item.UpdateTables = item.Publish = false;
            }
        }
        return items;
    }

    private async Task CheckAsync(WebSyncItem item, IReadOnlyDictionary<string, RemoteProject> onServer, CancellationToken ct)
    {
        ProjectDto local = item.Local = await _loadLocalProject(item.Project.Id, ct);
        // Publication is only proposed for projects already marked as published on this computer.
        bool publish = local.Status == ProjectStatusAdmin.Published;

        if (!onServer.TryGetValue(item.Code, out RemoteProject? server))
        {
            item.Upload = true;
            item.Publish = publish;
            // A new project is exported now, and ApplyAsync uploads the package later. The file is
            // tracked in _temporaryFiles until Dispose.
            item.PackagePath = await ExportAsync(item.Project.Id, ct);
            return;
        }

        item.Remote = server;
        // A project already published on the server is not published again, even when it is also
        // published locally.
        item.Publish = publish && server.Status != ProjectStatusAdmin.Published;

        // Tables are only compared when a local API was given. A failure here is kept in
        // TablesProblem, so the configurator check below still runs.
        if (_localApi is not null)
        {
            try
            {
                await CheckTablesAsync(item, _localApi, server, ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                item.UpdateTables = false;
                item.TablesProblem = (_spanish ? "no se han podido comprobar sus tablas asignadas: " : "its assigned tables could not be checked: ") + ex.Message;
            }
        }

        // A project with no local bundle address is never compared or queued for a configurator
        // update.
        if (string.IsNullOrWhiteSpace(local.BundleUrl))
        {
            return;
        }

        ConfiguratorBundle bundle = await LoadLocalBundleAsync(item, ct);
        string serverBundle = await _remote.GetBundleUrlAsync(server.Id, ct);
        string? serverDirectory = ConfiguratorBundle.ServerDirectory(serverBundle);
        // a bundle address without a server folder cannot be compared, so the configurator is
        // treated as changed and queued like a new one
        if (serverDirectory is null
            || await bundle.DiffersFromAsync((path, token) => _remote.GetFileAsync(serverDirectory + path, token), ct))
        {
            item.UpdateConfigurator = true;
            item.Bundle = bundle;
        }
    }

    /// <summary>
    /// Compares the project's table assignments with the server's, translated to the server's
    /// tables by name.
    /// </summary>
    private async Task CheckTablesAsync(WebSyncItem item, ISyviRaApi api, RemoteProject server, CancellationToken ct)
    {
        // A null answer from the local API counts as no assignments.
        List<ProjectTableAssignment> mine = await api.GetProjectTableAssignmentsAsync(item.Project.Id) ?? new List<ProjectTableAssignment>();
        List<ProjectTableAssignment> theirs = await _remote.GetTableAssignmentsAsync(server.Id, ct);
        // With no assignments on either side there is nothing to align, and the table lists are
        // not fetched.
        if (mine.Count == 0 && theirs.Count == 0)
        {
            return;
        }

        // Both table lists are fetched once per WebSync and reused for every project of the run. A
        // change to tables during the run is therefore not seen.
        if (_localTables == null)
        {
            SyviRaApiResponse<List<LookupTableDto>> response = await api.GetAllLookupTablesAsync();
            if (!response.Success || response.Data == null)
            {
                throw new InvalidOperationException(response.Message ?? (_spanish ? "No se han podido leer las tablas de este equipo." : "Could not read the tables of this computer."));
            }
            // Duplicate ids would make ToDictionary throw, which CheckAsync reports as this
            // project's tables problem.
            _localTables = response.Data.ToDictionary(t => t.Id);
        }
        _serverTables ??= await _remote.GetTablesAsync(ct);
        Dictionary<int, RemoteTable> serverById = _serverTables.ToDictionary(t => t.Id);

        // A local table matches the server table of the same name: preferably one the server's
        // project already uses, otherwise the oldest one.
        List<RemoteTable> placed = theirs.Select(a => serverById.GetValueOrDefault(a.LookupTableId)).OfType<RemoteTable>().ToList();
        // Desired assignments carry server table ids, so they can be compared with and sent to the
        // server directly.
        List<ProjectTableAssignment> desired = new();
        List<string> missing = new();
        foreach (ProjectTableAssignment assignment in mine)
        {
            if (!_localTables.TryGetValue(assignment.LookupTableId, out LookupTableDto? table))
            {
                // An assignment pointing to a table unknown here throws. The caller turns this
                // into TablesProblem rather than Error.
                throw new InvalidOperationException(_spanish ? $"la tabla del alias «{assignment.Alias}» no está en este equipo" : $"the table of alias \u201c{assignment.Alias}\u201d is not on this computer");
            }
            // When several server tables share a name, the one the project already uses wins, so
            // an existing assignment is not moved to another copy.
            RemoteTable? remote = placed.FirstOrDefault(t => t.Name == table.Name)
                ?? _serverTables.Where(t => t.Name == table.Name).OrderBy(t => t.Id).FirstOrDefault();
            if (remote == null)
            {
                missing.Add(table.Name);
                continue;
            }
            // Rights, alias and record columns come from the local assignment; only the table id
            // is replaced.
            desired.Add(Assigned(assignment, remote.Id));
        }
        // Missing names are listed once each. For example, two aliases on a missing table "Prices"
        // produce a single «Prices».
        if (missing.Count > 0)
        {
            item.TablesProblem = _spanish
                ? $"faltan en el servidor las tablas {string.Join(", ", missing.Distinct().Select(n => $"«{n}»"))}: súbelas antes con Subir tablas y plantillas al servidor..."
                : $"the server lacks the tables {string.Join(", ", missing.Distinct().Select(n => $"“{n}”"))}: upload them first with Upload tables and templates to the server...";
            // Any missing table blocks the whole assignment, so the server never gets a partial
            // list.
            return;
        }
        // Two local tables with the same name resolve to one server id, so sending both would
        // merge them.
        if (mine.Zip(desired, (m, d) => (Local: m.LookupTableId, Server: d.LookupTableId)).Distinct().GroupBy(p => p.Server).Any(g => g.Count() > 1))
        {
            item.TablesProblem = _spanish ? "dos de sus alias usan tablas con el mismo nombre, que en el servidor serían la misma" : "two of its aliases use tables with the same name, which would be the same one on the server";

            return;
        }
        // Nothing is queued when the server already holds the same assignments.
        if (SameAssignments(desired, theirs))
        {
            return;
        }

        item.UpdateTables = true;
        item.Assignments = desired;
        // The server's current list is kept so BackupAssignments can save it before it is
        // replaced.
        item.ServerAssignments = theirs;
    }

    /// <summary>
    /// Copies the assignment's own settings to another table, since the table is the server's
    /// rather than this computer's.
    /// </summary>
    private static ProjectTableAssignment Assigned(ProjectTableAssignment source, int tableId) => new()
    {
        LookupTableId = tableId,
        Alias = source.Alias.Trim(),
        CanRead = source.CanRead,
        CanUpdate = source.CanUpdate,
        CanInsert = source.CanInsert,
        CanDelete = source.CanDelete,
        RecordOnGenerate = source.RecordOnGenerate,
        RecordCustomerColumn = Column(source.RecordCustomerColumn),
        RecordLotColumn = Column(source.RecordLotColumn),
        RecordOutputColumn = Column(source.RecordOutputColumn),
        RecordDateColumn = Column(source.RecordDateColumn)
    };

    /// <summary>
    /// A blank or whitespace column becomes null, so "", "  " and null all compare as the same
    /// setting.
    /// </summary>
    private static string? Column(string? name) => string.IsNullOrWhiteSpace(name) ? null : name.Trim();

    /// <summary>
    /// Two lists are the same assignment when they attach the same tables with the same rights
    /// and the same record settings; the order of the list does not matter.
    /// </summary>
    private static bool SameAssignments(IReadOnlyList<ProjectTableAssignment> desired, IReadOnlyList<ProjectTableAssignment> theirs)
    {
        // A different count already means a change, which also keeps the alias lookup from hiding
        // extra server rows.
        if (desired.Count != theirs.Count)
        {
            return false;
        }
        // two aliases may share a table, so the list reaches here with one row per alias and
        // indexing it by table id would throw; by alias is what this asks anyway, not which tables
        Dictionary<string, ProjectTableAssignment> server = theirs.Select(a => Assigned(a, a.LookupTableId)).ToDictionary(a => a.Alias, StringComparer.OrdinalIgnoreCase);

        // The lookup ignores case but the check below compares aliases exactly, so a change in
        // case alone still counts as different.
        return desired.All(a => server.TryGetValue(a.Alias, out ProjectTableAssignment? b)
               && a.Alias == b.Alias
               && a.LookupTableId == b.LookupTableId
               && a.CanRead == b.CanRead
               && a.CanUpdate == b.CanUpdate
               && a.CanInsert == b.CanInsert
               && a.CanDelete == b.CanDelete
               && a.RecordOnGenerate == b.RecordOnGenerate
               && a.RecordCustomerColumn == b.RecordCustomerColumn
               && a.RecordLotColumn == b.RecordLotColumn
               && a.RecordOutputColumn == b.RecordOutputColumn
               && a.RecordDateColumn == b.RecordDateColumn);
    }

    /// <summary>
    /// Bundles of this run are folders of the workspace's extracted projects rather than a package
    /// per project. A folder that does not exist falls back to exporting one.
    /// </summary>
    private async Task<ConfiguratorBundle> LoadLocalBundleAsync(WebSyncItem item, CancellationToken ct)
    {
        if (_localBundlesRoot != null)
        {
            string folder = Path.Combine(_localBundlesRoot, item.Code);
            if (Directory.Exists(folder))
            {
                return ConfiguratorBundle.FromDirectory(folder);
            }
        }

        string package = await ExportAsync(item.Project.Id, ct);
        try
        {
            return ConfiguratorBundle.FromPackage(package);
        }
        finally
        {
            Delete(package);
        }
    }

    /// <summary>
    /// Applies the chosen decisions to the server. The upload of a new project runs first, so a
    /// publication step has the record it promotes; everything of the same project runs in
    /// sequence, and a failure does not stop the rest of the workspace.
    /// </summary>
    public async Task<IReadOnlyList<ServerUploadResult>> ApplyAsync(
        IReadOnlyList<WebSyncItem> items,
        Func<Task<Guid>> remoteWorkspace,
        Func<WebSyncItem, string> publicationCustomer,
        string publicationDomain,
        string backupFolder,
        Action<int, int, string>? progress = null,
        CancellationToken ct = default)
    {
        List<ServerUploadResult> results = new();
        // There is one progress step per queued decision, counted across the four passes below.
        int steps = items.Count(i => i.HasWork && i.Upload)
            + items.Count(i => i.HasWork && i.UpdateConfigurator)
            + items.Count(i => i.HasWork && i.UpdateTables)
            + items.Count(i => i.HasWork && i.Publish);
        int step = 0;

        // Projects whose check failed are only reported here, since their decisions were cleared.
        foreach (WebSyncItem failed in items.Where(i => i.Error != null))
        {
            results.Add(new ServerUploadResult(failed.Code, ServerUploadOutcome.Failed, failed.Error));
        }
        // Projects blocked by their tables are reported with the reason. Their configurator or
        // publication may still run if they have other work.
        foreach (WebSyncItem blocked in items.Where(i => i.Error == null && i.TablesProblem != null))
        {
            results.Add(new ServerUploadResult(blocked.Code, ServerUploadOutcome.TablesNotAssigned, blocked.TablesProblem));
        }
        foreach (WebSyncItem current in items.Where(i => i.Error == null && !i.HasWork && i.TablesProblem == null))
        {
            results.Add(new ServerUploadResult(current.Code, ServerUploadOutcome.UpToDate, null));
        }

        List<WebSyncItem> work = items.Where(i => i.HasWork).ToList();

        // Uploads run first, so the later passes find item.Remote set for new projects.
        foreach (WebSyncItem item in work.Where(i => i.Upload))
        {
            progress?.Invoke(++step, steps, item.Code);
            await RunAsync(item, results, async () =>
            {
                Guid id = await _remote.ImportProjectAsync(item.PackagePath!, await remoteWorkspace(), ct);
                // The returned id is what the configurator, tables and publication steps of a new
                // project address.
                item.Remote = new RemoteProject(id, item.Code, (int)SyviRa.Core.Enums.ProjectStatus.Draft);
                // An upload that will be published is reported by the publication step instead, so
                // each project gets one outcome for it.
                if (!item.Publish)
                {
                    results.Add(new ServerUploadResult(item.Code, ServerUploadOutcome.UploadedDraft, null));
                }
            });
        }

        foreach (WebSyncItem item in work.Where(i => i.UpdateConfigurator))
        {
            progress?.Invoke(++step, steps, item.Code);
            await RunAsync(item, results, async () =>
            {
                // The backup throws when it cannot save a copy, so the bundle is never uploaded
                // without one.
                await BackupAsync(item, backupFolder, ct);
                string zip = NewTemporaryPath(".zip");
                try
                {
                    item.Bundle!.WriteZip(zip);
                    await _remote.UploadBundleAsync(item.Remote!.Id, zip, ct);
                }
                finally
                {
                    // The zip is deleted as soon as it is sent. Dispose tries again if this delete
                    // fails.
                    Delete(zip);
                }
                results.Add(new ServerUploadResult(item.Code, ServerUploadOutcome.ConfiguratorUpdated, null));
            });
        }

        // A project whose upload or configurator step failed has Error set by RunAsync, so its
        // tables are not touched.
        foreach (WebSyncItem item in work.Where(i => i.UpdateTables && i.Error == null))
        {
            progress?.Invoke(++step, steps, item.Code);
            await RunAsync(item, results, async () =>
            {
                // This throws when the copy cannot be written, so the assignments are only
                // replaced after a backup exists.
                BackupAssignments(item, backupFolder);
                await _remote.SetTableAssignmentsAsync(item.Remote!.Id, item.Assignments!, ct);
                results.Add(new ServerUploadResult(item.Code, ServerUploadOutcome.TablesUpdated, string.Join(", ", item.Assignments!.Select(a => a.Alias))));
            });
        }

        // Publication is skipped for any project with an earlier failure.
        foreach (WebSyncItem item in work.Where(i => i.Publish && i.Error == null))
        {
            progress?.Invoke(++step, steps, item.Code);
            try
            {
                // A publish failure is reported as its own outcome rather than through RunAsync.
                // Error stays unset because no later pass depends on it.
                await _remote.PublishProjectAsync(item.Remote!.Id, publicationCustomer(item), publicationDomain, ct);
                results.Add(new ServerUploadResult(item.Code, item.Upload ? ServerUploadOutcome.UploadedAndPublished : ServerUploadOutcome.Published, null));
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                results.Add(new ServerUploadResult(item.Code, item.Upload ? ServerUploadOutcome.UploadedPublishFailed : ServerUploadOutcome.PublishFailed, ex.Message));
            }
        }

        return results;
    }

    /// <summary>
    /// Runs one step of a project. A failure is recorded in item.Error so later passes skip that
    /// project, while cancellation stops everything.
    /// </summary>
    private static async Task RunAsync(WebSyncItem item, List<ServerUploadResult> results, Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            item.Error = ex.Message;
            results.Add(new ServerUploadResult(item.Code, ServerUploadOutcome.Failed, ex.Message));
        }
    }

    /// <summary>The server's own copy of the project, kept before replacing it on the server.</summary>
    private async Task BackupAsync(WebSyncItem item, string backupFolder, CancellationToken ct)
    {
        Directory.CreateDirectory(backupFolder);
        // The backup is named by project code, so a second backup of the same project into the
        // same folder uses the same path.
        string path = Path.Combine(backupFolder, item.Code + ".msproject.zip");
        try
        {
            await _remote.DownloadProjectPackageAsync(item.Remote!.Id, path, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // nothing was backed up, so the project about to be replaced must not be replaced blind:
            // a folder that no copy was written into is removed rather than left to look like one
            try
            {
                // Only an empty folder is removed, so copies written earlier for other projects
                // are kept.
                if (!Directory.EnumerateFileSystemEntries(backupFolder).Any())
                {
                    Directory.Delete(backupFolder);
                }
            }
            catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException)
            {
                // the project is not replaced either way, so the leftover folder is only untidy
            }
            // The original exception is kept as the inner one, and its message is added to the
            // localized text.
            throw new InvalidOperationException(_spanish ? "No se pudo guardar la copia del proyecto del servidor, así que no se ha cambiado su configurador. " + ex.Message : "The copy of the server project could not be saved, so its configurator was not changed. " + ex.Message, ex);
        }
    }

    /// <summary>
    /// The server's previous table assignments, kept before installing the local ones.
    /// </summary>
    private void BackupAssignments(WebSyncItem item, string backupFolder)
    {
        try
        {
            Directory.CreateDirectory(backupFolder);

            File.WriteAllText(
                Path.Combine(backupFolder, item.Code + ".tables.json"),
                JsonSerializer.Serialize(item.ServerAssignments ?? new List<ProjectTableAssignment>(), new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true }));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            throw new InvalidOperationException(_spanish ? "No se pudo guardar la copia de las tablas asignadas del servidor, así que no se han cambiado. " + ex.Message : "The copy of the server table assignments could not be saved, so they were not changed. " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Writes the project's exchange package to a temporary file this instance deletes when disposed.
    /// </summary>
    private async Task<string> ExportAsync(Guid projectId, CancellationToken ct)
    {
        string path = NewTemporaryPath(".msproject.zip");
        await _exportLocalPackage(projectId, path, ct);
        return path;
    }

    private string NewTemporaryPath(string extension)
    {
        // A new GUID in each name keeps concurrent runs and repeated exports from overwriting each
        // other.
        string path = Path.Combine(Path.GetTempPath(), $"syvira-web-{Guid.NewGuid():N}{extension}");
        _temporaryFiles.Add(path);
        return path;
    }

    private static void Delete(string path)
    {
        try
        {
            // A path that was never written, or was deleted already, is skipped.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // a file that cannot be deleted is left behind
        }
    }

    /// <summary>
    /// Deletes the temporary files this instance wrote; a file already gone is skipped.
    /// </summary>
    public void Dispose()
    {
        foreach (string path in _temporaryFiles)
        {
            Delete(path);
        }
        // Clearing the list makes a second Dispose do nothing.
        _temporaryFiles.Clear();
    }
}
