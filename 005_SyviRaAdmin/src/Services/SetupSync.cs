using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SyviRa.Admin.Models;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.Services;

/// <summary>
/// Mira las tablas y plantillas de las soluciones que se crearon en este equipo y que todavía están en el
/// servidor, y dice cuáles, distintas — por el contenido, no por la fecha — se pueden subir para que el servidor
/// quede igual que este equipo, con una copia de lo que se va a sustituir. Es lo de después de montar o modificar
/// algo y antes de hacer la copia de seguridad: así queda en la copia lo que se viene usando.
/// </summary>
public sealed partial class SetupSync(RemoteServerClient remote, ISyviRaApi local, bool spanish)
{
    private List<SqlProfileSummary>? _profiles;
    private readonly Dictionary<string, SqlConnectionProfile> _loadedProfiles = new(StringComparer.Ordinal);

    /// <summary>Compara este equipo con el servidor sin cambiar nada.</summary>
    public async Task<IReadOnlyList<SetupSyncItem>> CheckAsync(CancellationToken ct = default)
    {
        var items = new List<SetupSyncItem>();
        items.AddRange(await CheckTablesAsync(ct));
        items.AddRange(await CheckTemplatesAsync(ct));
        return items;
    }

    /// <summary>
    /// Las tablas no se buscan por id — los ids no se repiten entre una instalación y otra — sino por el
    /// nombre al pie de la letra, que en este producto es el identificador que vale: el de los parámetros con los que
    /// se muestra, el del origen de SQL Server, los catálogos y la ficha pública. Si la tabla tiene origen de SQL
    /// Server en este equipo se compara dónde apunta: cuando apunta a otro, el servidor tiene que leer de ese mismo
    /// origen y no se copian datos.
    /// </summary>
    private async Task<List<SetupSyncItem>> CheckTablesAsync(CancellationToken ct)
    {
        var mine = Data(await local.GetAllLookupTablesAsync(), spanish
            ? "No se han podido leer las tablas de este equipo." : "Could not read the tables of this computer.");
        var onServer = await remote.GetTablesAsync(ct);
        var items = new List<SetupSyncItem>();

        // Grouping uses ordinal names but the list is shown in culture order ignoring case;
        // "Clientes" and "clientes" are separate items.
        foreach (var group in mine.GroupBy(t => t.Name, StringComparer.Ordinal).OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
        {
            var table = group.First();
            var item = new SetupSyncItem(SetupSyncKind.Table, group.Key) { LocalTable = table };
            items.Add(item);

            // Duplicate local names are skipped because it is not known which one the server copy
            // should match.
            if (group.Count() > 1)
            {
                Skip(item, spanish ? "hay varias tablas con este nombre en este equipo" : "several tables have this name on this computer");
                continue;
            }
            try
            {
                // Server copies are matched by the exact, case-sensitive name.
                await CheckTableAsync(item, table, onServer.Where(t => t.Name == table.Name).ToList(), ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Copies gathered before the failure are cleared so a skipped item never carries
                // work into ApplyAsync.
                item.Tables.Clear();
                Skip(item, (spanish ? "no se ha podido comprobar: " : "could not be checked: ") + ex.Message);
            }
        }
        return items;
    }

    private async Task CheckTableAsync(SetupSyncItem item, LookupTableDto table, List<RemoteTable> copies, CancellationToken ct)
    {
        var source = await local.GetTableSqlSourceAsync(table.Id);
        if (source.Linked)
        {
            await CheckLinkedTableAsync(item, source, copies, ct);
            return;
        }

        // Copies are compared by JSON content, not by text or date, so reformatting alone does not
        // cause an upload.
        var differing = copies.Where(c => !SameJson(c.DataJson, table.DataJson)).ToList();
        // Ya está igual que en este equipo: no hay nada que subir aunque en el servidor haya más copias.
        if (copies.Count > 0 && differing.Count == 0)
        {
            return;
        }

        // Nunca se escribe en una copia que está vinculada a SQL Server: lo que entró viene de la base de datos del
        // cliente y se guardó con un identificador propio suyo, y empujarle las filas de este equipo lo deja sin
        // vínculo con eso.
        if (copies.Count == 0)
        {
            item.Action = SetupSyncAction.Create;
            return;
        }
        var linkedThere = 0;
        foreach (var copy in differing)
        {
            // Each differing copy costs one server round trip; linked copies are counted but never
            // added to Tables, so they are never written.
            if (await remote.IsTableLinkedToSqlAsync(copy.Id, ct)) { linkedThere++; }
            else { item.Tables.Add(copy); }
        }
        var because = spanish ? "está vinculada a SQL Server en el servidor y no se escribe en esa base de datos" : "it is linked to SQL Server on the server and that database is not written";
        // Every differing copy is linked on the server, so nothing would be written and the item
        // is skipped.
        if (item.Tables.Count == 0)
        {
            Skip(item, because);
            return;
        }
        item.Action = SetupSyncAction.Update;
        if (linkedThere > 0)
        {
            item.Reason = spanish ? $"{linkedThere} copia(s) del servidor se quedan como están: {because}"
                : $"{linkedThere} server copy(ies) are left as they are: {because}";
        }
    }

    /// <summary>
    /// Las tablas vinculadas llevan en este equipo el origen hasta su servidor de SQL Server. Por eso el origen es lo
    /// que manda: si la copia en el servidor apunta a otro SQL Server se le deja como está; si no, se busca en las
    /// conexiones guardadas en este equipo la que ya usa esta tabla y se manda solo para vincularla.
    /// </summary>
    private async Task CheckLinkedTableAsync(SetupSyncItem item, SqlTableSourceInfo source, List<RemoteTable> copies, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(source.Server) || string.IsNullOrWhiteSpace(source.Table))
        {
            Skip(item, spanish ? "está vinculada a SQL Server, pero este equipo no ha devuelto su origen"
                : "it is linked to SQL Server, but this computer did not return its origin");
            return;
        }
        // Shown in the result detail, e.g. "srv01/Ventas/dbo.Clientes"; with no schema the dot is
        // left out, giving "srv01/Ventas/Clientes".
        item.SqlOrigin = $"{source.Server}/{source.Database}/{(string.IsNullOrWhiteSpace(source.Schema) ? "" : source.Schema + ".")}{source.Table}";
        if (IsThisComputer(source.Server))
        {
            Skip(item, spanish ? $"está vinculada al SQL Server de este mismo equipo («{source.Server}»), que desde el servidor sería otro: vincúlala allí a mano"
                : $"it is linked to the SQL Server of this very computer (“{source.Server}”), which would be another one from the server: link it there by hand");
            return;
        }

        var unlinked = new List<RemoteTable>();
        var elsewhere = 0;
        foreach (var copy in copies)
        {
            var there = await remote.GetTableSqlSourceAsync(copy.Id, ct);
            if (!there.Linked) { unlinked.Add(copy); }
            else if (!SameOrigin(there, source)) { elsewhere++; }
        }
        var elsewhereText = spanish ? "en el servidor ya está vinculada a otro origen de SQL Server y no se cambia"
            : "on the server it is already linked to another SQL Server origin, which is not changed";
        // Every server copy is already linked: to this same origin there is nothing to do, to
        // another origin it is skipped. Unlinked copies are updated even if other copies are
        // linked elsewhere.
        if (copies.Count > 0 && unlinked.Count == 0)
        {
            if (elsewhere > 0) { Skip(item, elsewhereText); }
            return;
        }

        // The connection is looked up only once there is something to create or link, so a missing
        // saved connection does not skip a table that is already linked correctly.
        var (connection, name, problem) = await FindConnectionAsync(source);
        if (connection == null)
        {
            Skip(item, problem!);
            return;
        }
        item.SqlSource = connection;
        item.SqlConnectionName = name;
        if (copies.Count == 0)
        {
            item.Action = SetupSyncAction.Create;
            return;
        }
        item.Tables.AddRange(unlinked);
        item.Action = SetupSyncAction.Update;
        if (elsewhere > 0)
        {
            item.Reason = spanish ? $"{elsewhere} copia(s) del servidor se quedan como están: {elsewhereText}"
                : $"{elsewhere} server copy(ies) are left as they are: {elsewhereText}";
        }
    }

    /// <summary>
    /// Busca, entre las conexiones guardadas en este equipo, la que esta tabla usa: la del mismo servidor de SQL
    /// Server. Solo cuenta la del servidor que tiene la tabla; si no hay ninguna, tiene que ser el propio usuario
    /// quien la guarde.
    /// </summary>
    private async Task<(SqlImportConnection? connection, string? name, string? problem)> FindConnectionAsync(SqlTableSourceInfo source)
    {
        // Profiles are read once per SetupSync and reused by every table; a null answer becomes an
        // empty list, which leads to the "no saved connection" message.
        _profiles ??= await local.GetSqlProfilesAsync() ?? [];
        var candidates = new List<SqlConnectionProfile>();
        foreach (var summary in _profiles.Where(p => SameText(p.Server?.Trim(), source.Server?.Trim(), true)))
        {
            // Full profiles are cached by name so tables sharing one server load each profile only
            // once.
            if (!_loadedProfiles.TryGetValue(summary.Name, out var profile))
            {
                _loadedProfiles[summary.Name] = profile = await local.GetSqlProfileAsync(summary.Name);
            }
            candidates.Add(profile);
        }
        if (candidates.Count == 0)
        {
            return (null, null, spanish
                ? $"no hay ninguna conexión guardada en este equipo para el SQL Server «{source.Server}». En Workspace Tables abre la tabla, pulsa «Origen SQL…», guarda la conexión con un nombre en «Conexiones guardadas» y vuelve a subir"
                : $"there is no saved connection on this computer for the SQL Server “{source.Server}”. In Workspace Tables open the table, click “SQL source…”, save the connection with a name under “Saved connections” and upload again");
        }
        // La de la misma base de datos, si la hay. Si las que quedan no comparten credenciales, el problema se dice y
        // el usuario deja solo la buena: la copia viaja al servidor y allí se usa, así que no es sitio para resolver
        // una duda.
        var sameBase = candidates.Where(p => SameText(p.Connection.Database, source.Database, true)).ToList();
        // If no profile matches the database, every profile for the server is used; its
        // credentials are taken but Database comes from the table's own origin.
        var pool = sameBase.Count > 0 ? sameBase : candidates;
        // The check is over the credentials only; profiles that differ only in Encrypt or
        // TrustServerCertificate pass, and the first by name wins.
        if (pool.Select(p => (p.Connection.IntegratedSecurity, p.Connection.User, p.Connection.Password)).Distinct().Count() > 1)
        {
            return (null, null, spanish
                ? $"hay varias conexiones guardadas para «{source.Server}» con credenciales distintas: deja solo la buena"
                : $"several saved connections for “{source.Server}” have different credentials: keep only the right one");
        }
        // Sorting by name makes the choice the same on every run when several profiles share the
        // same credentials.
        var chosen = pool.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).First();
        var connection = new SqlImportConnection
        {
            Server = source.Server!.Trim(),
            Database = source.Database ?? string.Empty,
            User = chosen.Connection.User,
            Password = chosen.Connection.Password,
            IntegratedSecurity = chosen.Connection.IntegratedSecurity,
            Encrypt = chosen.Connection.Encrypt,
            TrustServerCertificate = chosen.Connection.TrustServerCertificate,
            Schema = source.Schema ?? string.Empty,
            Table = source.Table!,
        };
        return (connection, chosen.Name, null);
    }

    private static bool SameOrigin(RemoteSqlSource there, SqlTableSourceInfo here) =>
        SameText(there.Server?.Trim(), here.Server?.Trim(), true)
        && SameText(there.Database, here.Database, true)
        && SameText(there.Schema, here.Schema, true)
        && SameText(there.Table, here.Table, true);

    /// <summary>
    /// Si el SQL Server de la tabla es el de este mismo equipo. Eso no se copia al otro: el servidor de las soluciones
    /// es remoto, y ahí «este equipo» sería otro, así que queda para vincularla a mano allí.
    /// </summary>
    public static bool IsThisComputer(string server)
    {
        var host = server.Trim();
        // Strips the "tcp:" prefix, then the instance name and port, e.g.
        // "tcp:localhost\SQLEXPRESS,1433" becomes "localhost".
        if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) { host = host[4..]; }
        host = host.Split('\\', ',')[0].Trim().ToLowerInvariant();
        // An empty host also counts as this computer, so a server name of only an instance such as
        // "\SQLEXPRESS" is not sent to the remote server.
        return host is "." or "localhost" or "127.0.0.1" or "(localdb)" or "(local)" or "::1" or "[::1]" or "";
    }

    /// <summary>
    /// Las plantillas se casan por el nombre, y de paso se busca entre las copias que el paquete de un proyecto deja
    /// en el servidor con « [origen-xxxxxxxx]»: de esas se dice aparte, porque son lo que queda de los proyectos
    /// importados, no estas plantillas.
    /// </summary>
    private async Task<List<SetupSyncItem>> CheckTemplatesAsync(CancellationToken ct)
    {
        var mine = Data(await local.GetDocumentTemplatesAsync(true), spanish
            ? "No se han podido leer las plantillas de este equipo." : "Could not read the templates of this computer.");
        var onServer = await remote.GetTemplatesAsync(ct);
        var localNames = mine.Select(t => t.Name).ToHashSet(StringComparer.Ordinal);
        var items = new List<SetupSyncItem>();

        foreach (var group in mine.GroupBy(t => t.Name, StringComparer.Ordinal).OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
        {
            var template = group.First();
            var item = new SetupSyncItem(SetupSyncKind.Template, group.Key) { LocalTemplate = template };
            items.Add(item);

            if (group.Count() > 1)
            {
                Skip(item, spanish ? "hay varias plantillas con este nombre en este equipo" : "several templates have this name on this computer");
                continue;
            }
            // El .docx de Word solo viaja dentro del paquete de un proyecto.
            if (template.Format == DocumentTypes.Docx)
            {
                Skip(item, spanish ? "es de Word: su archivo .docx solo viaja dentro del paquete de un proyecto"
                    : "it is a Word template: its .docx file only travels inside a project package");
                continue;
            }
            CheckTemplate(item, template, onServer, localNames);
        }
        return items;
    }

    private void CheckTemplate(SetupSyncItem item, DocumentTemplateDto template, List<RemoteTemplate> onServer, HashSet<string> localNames)
    {
        // Matching is by exact ordinal name; if the same-named server template has another type or
        // format the whole item is skipped, including its project copies.
        var existing = onServer.FirstOrDefault(t => t.Name == template.Name);
        if (existing != null && (existing.Type != template.Type || existing.Format != template.Format))
        {
            Skip(item, spanish ? "en el servidor hay una plantilla con este nombre de otro tipo o formato"
                : "the server has a template with this name of another type or format");
            return;
        }
        // Server templates whose name also exists locally are left out, so a local template whose
        // name looks like a project copy is handled by its own item and never updated twice.
        var copies = onServer.Where(t => t.Type == template.Type && t.Format == template.Format
            && !localNames.Contains(t.Name) && IsProjectCopy(t.Name, template.Name)).ToList();

        item.CreateOnServer = existing == null;
        if (existing != null && !SameTemplate(existing, template, copy: false))
        {
            item.Templates.Add((existing, false));
        }
        // Project copies are compared with copy: true, so differences in IsActive or DisplayOrder
        // alone never mark them for update.
        item.Templates.AddRange(copies.Where(c => !SameTemplate(c, template, copy: true)).Select(c => (c, true)));
        item.Action = item.CreateOnServer ? SetupSyncAction.Create
            : item.Templates.Count > 0 ? SetupSyncAction.Update : SetupSyncAction.UpToDate;
    }

    // -----------------------------------------------------------------------------------------------------
    // Aplicar
    // -----------------------------------------------------------------------------------------------------

    /// <see cref="SetupSyncResult"/> sigue el orden en que está la tabla y añade al final lo que no hacía falta o
    /// se saltó. Nada borra nunca en el servidor: un cambio que sale mal se declara, con las copias que ya se
    /// hubieran cambiado, y se sigue con lo siguiente.
    public async Task<IReadOnlyList<SetupSyncResult>> ApplyAsync(IReadOnlyList<SetupSyncItem> items, string backupFolder,
        Action<int, int, string>? progress = null, CancellationToken ct = default)
    {
        var results = new List<SetupSyncResult>();
        // Only items with HasWork are applied; the progress index starts at 1 so the last call
        // reports count of count.
        var work = items.Where(a => a.HasWork).ToList();
        for (var i = 0; i < work.Count; i++)
        {
            var item = work[i];
            progress?.Invoke(i + 1, work.Count, item.Name);
            // Counts copies already changed so a failure can report how far the item got; creation
            // does not count.
            var done = 0;
            try
            {
                if (item.Kind == SetupSyncKind.Table)
                {
                    await ApplyTableAsync(item, backupFolder, () => done++, ct);
                }
                else
                {
                    await ApplyTemplateAsync(item, backupFolder, () => done++, ct);
                }
                results.Add(new SetupSyncResult(item.Kind, item.Name, item.Action == SetupSyncAction.Create ? SetupSyncOutcome.Created : SetupSyncOutcome.Updated, Detail(item)));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A failure stops this item only; the loop goes on with the next one. Cancellation
                // is not caught and ends the whole run.
                var partial = done > 0 ? spanish ? $"Ya se habían cambiado {done} de {item.ServerCopies} copias. " : $"{done} of {item.ServerCopies} copies had been changed. " : string.Empty;
                results.Add(new SetupSyncResult(item.Kind, item.Name, SetupSyncOutcome.Failed, partial + ex.Message));
            }
        }
        results.AddRange(items.Where(b => b.Action == SetupSyncAction.Skip)
            .Select(e => new SetupSyncResult(e.Kind, e.Name, SetupSyncOutcome.Skipped, e.Reason)));
        results.AddRange(items.Where(b => b.Action == SetupSyncAction.UpToDate)
            .Select(e => new SetupSyncResult(e.Kind, e.Name, SetupSyncOutcome.UpToDate, null)));
        return results;
    }

    private async Task ApplyTableAsync(SetupSyncItem item, string backupFolder, Action changed, CancellationToken ct)
    {
        var table = item.LocalTable!;
        // Tablas vinculadas a un SQL Server: se crean vinculadas, con el origen de este equipo, para que lean la base
        // de datos del cliente con su conexión en vez de quedarse con esta copia fija.
        if (item.Action == SetupSyncAction.Create)
        {
            await remote.CreateTableAsync(table.Name, table.Description, table.DataJson, item.SqlSource, ct);
            return;
        }
        foreach (var copy in item.Tables)
        {
            // The backup is written before each change; if it fails, Backup throws and that copy
            // and the ones after it are not touched.
            Backup(backupFolder, "tables", copy.Name, copy.Id.ToString(), copy.Json);
            if (item.SqlSource != null)
            {
                // Vincular no escribe en la tabla de SQL Server: no se le mandan las filas.
                await remote.LinkTableToSqlAsync(copy.Id, item.SqlSource, ct);
            }
            else
            {
                // Both the server's current rows and the local rows are sent.
                await remote.SaveTableRowsAsync(copy.Id, copy.DataJson, table.DataJson, ct);
            }
            changed();
        }
    }

    private async Task ApplyTemplateAsync(SetupSyncItem item, string backupFolder, Action changed, CancellationToken ct)
    {
        var template = item.LocalTemplate!;
        if (item.CreateOnServer)
        {
            var id = await remote.CreateTemplateAsync(template.Name, template.Description, template.Type, template.Format,
                template.TemplateContent ?? string.Empty, template.Category, template.DisplayOrder, ct);
            // Creation takes no active flag, so an inactive template needs a second call; if that
            // call fails the item is reported as failed although the template was already created.
            if (!template.IsActive)
            {
                await remote.UpdateTemplateAsync(id, null, null, null, isActive: false, null, ct);
            }
        }
        foreach (var (copy, isProjectCopy) in item.Templates)
        {
            // Template ids are cut to the first eight hex digits of the "N" form, so two copies
            // with the same name and the same first eight digits would write to the same backup
            // file.
            Backup(backupFolder, "templates", copy.Name, copy.Id.ToString("N")[..8], copy.Json);
            await remote.UpdateTemplateAsync(copy.Id, template.Description ?? string.Empty, template.TemplateContent ?? string.Empty,
                template.Category ?? string.Empty,
                isActive: isProjectCopy ? null : template.IsActive,
                displayOrder: isProjectCopy ? null : template.DisplayOrder, ct);
            changed();
        }
    }

    private string? Detail(SetupSyncItem item)
    {
        // For templates only project copies are counted; the same-named template is not mentioned
        // as a copy.
        var copies = item.Kind == SetupSyncKind.Template ? item.Templates.Count(t => t.IsProjectCopy) : item.Tables.Count;
        List<string> parts = [];
        if (item.Kind == SetupSyncKind.Table && copies > 1)
        {
            parts.Add(spanish ? $"{copies} copias en el servidor" : $"{copies} copies on the server");
        }
        if (item.Kind == SetupSyncKind.Template && copies > 0)
        {
            parts.Add(spanish ? $"también {copies} copia(s) de proyectos importados" : $"also {copies} copy(ies) of imported projects");
        }
        if (item.LinksSql)
        {
            parts.Add(spanish ? $"vinculada a SQL Server {item.SqlOrigin} con la conexión «{item.SqlConnectionName}»"
                : $"linked to SQL Server {item.SqlOrigin} with the connection “{item.SqlConnectionName}”");
        }
        if (!string.IsNullOrWhiteSpace(item.Reason))
        {
            parts.Add(item.Reason!);
        }
        return parts.Count == 0 ? null : string.Join("; ", parts);
    }

    /// <summary>
    /// La copia de lo que había en el servidor antes de sustituirlo. Si no se puede guardar, no se cambia.
    /// </summary>
    private void Backup(string backupFolder, string kind, string name, string id, string json)
    {
        try
        {
            var folder = Path.Combine(backupFolder, kind);
            Directory.CreateDirectory(folder);
            // The file is written without a byte-order mark and replaces any earlier backup with
            // the same name and id.
            File.WriteAllText(Path.Combine(folder, $"{SafeFileName(name)}-{id}.json"), json, new UTF8Encoding(false));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            throw new InvalidOperationException(spanish
                ? $"No se pudo guardar la copia de «{name}» del servidor, así que no se ha cambiado. {ex.Message}"
                : $"The server copy of “{name}” could not be saved, so it was not changed. {ex.Message}", ex);
        }
    }

    private static string SafeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var chars = name.Select(c => invalid.Contains(c) ? '_' : c).ToArray();
        // Trailing dots are removed because Windows drops them from file names; e.g. "Notas."
        // becomes "Notas".
        var clean = new string(chars).Trim().TrimEnd('.');
        // A name with nothing left becomes "_" and long names are cut to 80 characters so the path
        // stays short.
        return clean.Length == 0 ? "_" : clean.Length > 80 ? clean[..80] : clean;
    }

    private static void Skip(SetupSyncItem item, string reason)
    {
        item.Action = SetupSyncAction.Skip;
        item.Reason = reason;
    }

    private static List<T> Data<T>(SyviRaApiResponse<List<T>> response, string failure)
    {
        // Both a failed answer and a successful one with no data stop the check, so a read error
        // is never taken as an empty list that would upload nothing.
        if (!response.Success || response.Data == null)
        {
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(response.Message) ? failure : $"{failure} {response.Message}");
        }
        return response.Data;
    }

    private static bool SameTemplate(RemoteTemplate server, DocumentTemplateDto local, bool copy) =>
        SameJson(server.TemplateContent, local.TemplateContent)
        && SameText(server.Description, local.Description) && SameText(server.Category, local.Category)
        && (copy || (server.IsActive == local.IsActive && server.DisplayOrder == local.DisplayOrder));

    private static bool SameText(string? a, string? b, bool ignoreCase = false) =>
        string.Equals(a ?? string.Empty, b ?? string.Empty, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    // -----------------------------------------------------------------------------------------------------
    // Helpers de dominio.
    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Las copias que el paquete de un proyecto deja en el servidor llevan el nombre de la plantilla —cortado a 130
    /// caracteres— más « [origen-xxxxxxxx]», con ocho cifras hexadecimales al final. Por eso se buscan sin
    /// conformarse con que el nombre empiece por el de aquí: «Contrato» no es «Contrato test».
    /// </summary>
    public static bool IsProjectCopy(string serverName, string localName)
    {
        // The local name is cut to 130 characters before matching, the same cut the project
        // package makes, so a 200-character name still finds its copies. The " [" is part of the
        // prefix so "Contrato" does not match "Contrato test [x-0a1b2c3d]".
        var prefix = localName[..Math.Min(localName.Length, 130)] + " [";
        return serverName.StartsWith(prefix, StringComparison.Ordinal)
            && ProjectCopySuffix().IsMatch(serverName[prefix.Length..]);
    }

    /// <summary>
    /// The rest after " [" must be some text without "]", a hyphen, exactly eight lowercase hex
    /// digits and a closing bracket at the very end, e.g. "origen-0a1b2c3d]".
    /// </summary>
    [GeneratedRegex(@"^[^\]]+-[0-9a-f]{8}\]$")]
    private static partial Regex ProjectCopySuffix();

    /// <summary>
    /// Si dos JSON dicen lo mismo el uno que el otro, sin fiarse del texto con el que vienen — una copia guardada en
    /// SQL Server Management Studio y la de aquí no escriben los espacios igual — ni del orden de las claves.
    /// </summary>
    public static bool SameJson(string? a, string? b)
    {
        // Identical text, including both null, counts as equal without parsing; it is also the
        // only way two strings that are not valid JSON can compare equal.
        if (string.Equals(a, b, StringComparison.Ordinal))
        {
            return true;
        }
        // One side empty or whitespace: equal only if both are, so an empty server copy never
        // matches a local table that has rows.
        if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
        {
            return string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b);
        }
        try
        {
            return Canonical(JsonNode.Parse(a)) == Canonical(JsonNode.Parse(b));
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Object keys are sorted with ordinal comparison but array order is kept, so [1,2] and [2,1]
    /// differ while {"a":1,"b":2} and {"b":2,"a":1} match.
    /// </summary>
    private static string Canonical(JsonNode? node) => node switch
    {
        null => "null",
        JsonObject obj => "{" + string.Join(",", obj.OrderBy(p => p.Key, StringComparer.Ordinal)
            .Select(p => JsonSerializer.Serialize(p.Key) + ":" + Canonical(p.Value))) + "}",
        JsonArray arr => "[" + string.Join(",", arr.Select(Canonical)) + "]",
        _ => node.ToJsonString(),
    };
}
