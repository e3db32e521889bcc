/*
 * Builds the texts, in Spanish or English, that the setup upload shows: progress lines, a
 * confirmation of what will change before anything is sent, a note when nothing needs uploading, a
 * failure line and a final summary of results. Confirmation and NothingToDo work from planned
 * SetupSyncItem entries and share Header, UpToDate and Skipped. Summary works from SetupSyncResult
 * outcomes. Long lists are cut after a fixed number of names and end with an "and N more" entry.
 * Every method is static and no state is kept between calls.
 */
namespace SyviRa.Admin.Services;

/// <summary>
/// What the server setup synchronization reports: what it is about to do, and what it did.
/// </summary>
public static class SetupSyncReport
{
    /// <summary>
    /// Cap on names per list in the confirmation texts; Summary uses its own cap of 30 per section.
    /// </summary>
    private const int MaxNames = 15;

    public static string Checking(bool spanish) =>
        spanish ? "Comprobando tablas y plantillas en el servidor…" : "Checking tables and templates on the server…";

    /// <summary>
    /// index and count are inserted as given, e.g. 3 and 12 give "3/12", with no range check.
    /// </summary>
    public static string Uploading(int index, int count, string name, bool spanish) =>
        spanish ? $"Subiendo tablas y plantillas {index}/{count}: {name}…" : $"Uploading tables and templates {index}/{count}: {name}…";

    /// <summary>
    /// What is about to happen, before anything is changed on the server.
    /// </summary>
    public static string Confirmation(IReadOnlyList<SetupSyncItem> items, RemoteServerSettings server, string backupFolder, bool spanish)
    {
        var text = Header(items, server.Server, spanish);

        // The first four lists split tables by create or update and by whether they link to SQL
        // Server; the last two split templates by create or update. A list with no matching items
        // writes nothing. Items with any other action appear only in the later up-to-date and
        // skipped parts.
        List(text, items, i => i.Kind == SetupSyncKind.Table && i.Action == SetupSyncAction.Create && !i.LinksSql,
            spanish ? "Tablas que se crearán" : "Tables to create", spanish);
        List(text, items, i => i.Kind == SetupSyncKind.Table && i.Action == SetupSyncAction.Update && !i.LinksSql,
            spanish ? "Tablas cuyas filas se sustituirán" : "Tables whose rows will be replaced", spanish);
        List(text, items, i => i.Kind == SetupSyncKind.Table && i.Action == SetupSyncAction.Create && i.LinksSql,
            spanish ? "Tablas que se crearán vinculadas a SQL Server" : "Tables to create linked to SQL Server", spanish);
        List(text, items, i => i.Kind == SetupSyncKind.Table && i.Action == SetupSyncAction.Update && i.LinksSql,
            spanish ? "Tablas que se vincularán a SQL Server en el servidor" : "Tables to link to SQL Server on the server", spanish);
        List(text, items, i => i.Kind == SetupSyncKind.Template && i.Action == SetupSyncAction.Create,
            spanish ? "Plantillas que se crearán" : "Templates to create", spanish);
        List(text, items, i => i.Kind == SetupSyncKind.Template && i.Action == SetupSyncAction.Update,
            spanish ? "Plantillas que se actualizarán" : "Templates to update", spanish);

        UpToDate(text, items, spanish);
        Skipped(text, items, spanish);

        text.AppendLine();

        // Only linked items with work count here; Distinct makes each connection name appear once,
        // so three tables on one connection name it a single time.
        var linked = items.Where(i => i.HasWork && i.LinksSql).ToList();
        if (linked.Count > 0)
        {
            // Spanish names use «» and English names curly quotes, matching Label.
            var connections = string.Join(", ", linked.Select(i => i.SqlConnectionName).Distinct().Select(n => spanish ? $"«{n}»" : $"“{n}”"));

            text.AppendLine(spanish
                ? $"· Las tablas vinculadas se enlazan en el servidor a la misma tabla de SQL Server con la conexión guardada {connections}: su usuario y su contraseña se envían al servidor, que debe poder conectarse a ese SQL Server. Sus filas se leerán de allí."
                : $"· Linked tables are linked on the server to the same SQL Server table with the saved connection {connections}: its user and password are sent to the server, which must be able to reach that SQL Server. Their rows will be read from there.");
        }

        // The backup note appears when any item is an update, including updates that are also
        // listed as partly left alone.
        if (items.Any(i => i.Action == SetupSyncAction.Update))
        {
            text.AppendLine(spanish
                ? $"· Antes de cambiar una tabla o una plantilla del servidor se guarda una copia en {backupFolder}."
                : $"· Before a table or a template of the server is changed, a copy is saved in {backupFolder}.");
        }

        text.AppendLine(spanish
            ? "· De las tablas que ya están en el servidor solo cambian las filas o su vínculo a SQL Server. No se borra nada del servidor."
            : "· Tables already on the server only get their rows or their SQL Server link changed. Nothing is deleted on the server.");
        text.AppendLine(spanish
            ? "· Usuarios, permisos, registro de clientes, Autopilot y publicaciones no se suben."
            : "· Users, permissions, customer registration, Autopilot and publications are not uploaded.");
        // The text ends with the question itself, with no trailing line break.
        text.AppendLine().Append(spanish ? "¿Continuar?" : "Continue?");

        return text.ToString();
    }

    public static string NothingToDo(IReadOnlyList<SetupSyncItem> items, Uri server, bool spanish)
    {
        var text = Header(items, server, spanish);

        text.AppendLine(spanish ? "No hay nada que subir: el servidor no necesita ningún cambio." : "Nothing to upload: the server needs no change.");
        UpToDate(text, items, spanish);
        Skipped(text, items, spanish);

        // TrimEnd removes the line breaks left by the last appended part, since this text has no
        // closing question.
        return text.ToString().TrimEnd();
    }

    /// <summary>
    /// What the summary says when the server could not be asked, or could not be reached at all.
    /// </summary>
    public static string Failure(Uri server, string message, bool spanish) =>
        spanish
            ? $"Servidor: {server}\n\nNo se han podido subir las tablas y plantillas: {message}"
            : $"Server: {server}\n\nThe tables and templates could not be uploaded: {message}";

    /// <summary>
    /// Whether anything went wrong on the server, so the synchronization is to be reported afterwards.
    /// Skipped items are not problems: they are on purpose.
    /// </summary>
    public static bool HasProblems(IEnumerable<SetupSyncResult> results) => results.Any(r => r.Outcome == SetupSyncOutcome.Failed);

    /// <summary>
    /// Sections appear in a fixed order: created, updated, failed, then skipped. Up-to-date results
    /// are only counted, not named, and the backup line appears only when a non-blank folder is
    /// given.
    /// </summary>
    public static string Summary(IReadOnlyList<SetupSyncResult> results, Uri server, string backupFolder, bool spanish)
    {
        var text = new System.Text.StringBuilder();

        text.Append(spanish ? "Servidor: " : "Server: ").AppendLine(server.ToString());

        Section(SetupSyncOutcome.Created, spanish ? "Creadas" : "Created");
        Section(SetupSyncOutcome.Updated, spanish ? "Actualizadas" : "Updated");
        Section(SetupSyncOutcome.Failed, spanish ? "No se han podido subir" : "Could not be uploaded");
        Section(SetupSyncOutcome.Skipped, spanish ? "No se han tocado" : "Left alone");

        var upToDate = results.Count(r => r.Outcome == SetupSyncOutcome.UpToDate);

        if (upToDate > 0)
        {
            text.AppendLine().AppendLine(spanish ? $"Ya estaban al día: {upToDate}." : $"Already up to date: {upToDate}.");
        }

        if (!string.IsNullOrWhiteSpace(backupFolder))
        {
            text.AppendLine().Append(spanish ? "Copias de lo que había en el servidor: " : "Copies of what the server had: ").AppendLine(backupFolder);
        }

        return text.ToString().TrimEnd();

        void Section(SetupSyncOutcome outcome, string title)
        {
            // Section is a local function that appends to the shared builder; an outcome with no
            // rows is left out entirely, heading included.
            var rows = results.Where(r => r.Outcome == outcome).ToList();
            if (rows.Count == 0)
            {
                return;
            }

            text.AppendLine().Append(title).Append(" (").Append(rows.Count).AppendLine("):");

            // At most 30 rows are named; e.g. 42 failures print 30 lines and then "and 12 more".
            foreach (var r in rows.Take(30))
            {
                text.Append("  · ").Append(Label(r.Kind, r.Name, spanish));
                if (!string.IsNullOrWhiteSpace(r.Detail))
                {
                    text.Append(": ").Append(r.Detail);
                }
                text.AppendLine();
            }

            if (rows.Count > 30)
            {
                text.Append("  · ").AppendLine(More(rows.Count - 30, spanish));
            }
        }
    }

    private static System.Text.StringBuilder Header(IReadOnlyList<SetupSyncItem> items, Uri server, bool spanish)
    {
        // Counts include every item of that kind whatever its action, so the header reports all
        // checked items, not only those with work.
        var tables = items.Count(i => i.Kind == SetupSyncKind.Table);
        var templates = items.Count(i => i.Kind == SetupSyncKind.Template);

        return new System.Text.StringBuilder().Append(spanish
                ? $"Comprobadas {tables} tabla(s) y {templates} plantilla(s) de este equipo en {server}:"
                : $"Checked {tables} table(s) and {templates} template(s) of this computer on {server}:").AppendLine().AppendLine();
    }

    private static void List(System.Text.StringBuilder text, IReadOnlyList<SetupSyncItem> items, Func<SetupSyncItem, bool> filter, string title, bool spanish)
    {
        var rows = items.Where(filter).ToList();
        if (rows.Count == 0)
        {
            return;
        }

        // Items present on the server more than once show their copy count, e.g. "Orders (2
        // copies)". The count in the title stays the full row count even when names are cut at
        // MaxNames.
        var names = rows.Take(MaxNames).Select(i => i.ServerCopies > 1
            ? (spanish ? $"{i.Name} ({i.ServerCopies} copias)" : $"{i.Name} ({i.ServerCopies} copies)")
            : i.Name).ToList();

        if (rows.Count > MaxNames)
        {
            names.Add(More(rows.Count - MaxNames, spanish));
        }

        text.Append(title).Append(" (").Append(rows.Count).Append("): ").AppendLine(string.Join(", ", names));
    }

    private static void UpToDate(System.Text.StringBuilder text, IReadOnlyList<SetupSyncItem> items, bool spanish)
    {
        var tables = items.Count(i => i.Kind == SetupSyncKind.Table && i.Action == SetupSyncAction.UpToDate);
        var templates = items.Count(i => i.Kind == SetupSyncKind.Template && i.Action == SetupSyncAction.UpToDate);

        // Nothing is written when neither kind is up to date; otherwise both counts are shown,
        // even one that is zero.
        if (tables + templates == 0)
        {
            return;
        }

        text.AppendLine(spanish ? $"Ya están al día: {tables} tabla(s) y {templates} plantilla(s)." : $"Already up to date: {tables} table(s) and {templates} template(s).");
    }

    private static void Skipped(System.Text.StringBuilder text, IReadOnlyList<SetupSyncItem> items, bool spanish)
    {
        // Besides skipped items, updates with a non-blank Reason are listed, since part of their
        // work is left undone; the Reason follows the label.
        var skipped = items.Where(i => i.Action == SetupSyncAction.Skip || (i.Action == SetupSyncAction.Update && !string.IsNullOrWhiteSpace(i.Reason))).ToList();
        if (skipped.Count == 0)
        {
            return;
        }

        text.AppendLine().AppendLine(spanish ? "No se tocarán, o no del todo:" : "Left alone, entirely or in part:");

        foreach (var item in skipped.Take(MaxNames))
        {
            text.Append("  · ").Append(Label(item.Kind, item.Name, spanish)).Append(": ").AppendLine(item.Reason);
        }

        if (skipped.Count > MaxNames)
        {
            text.Append("  · ").AppendLine(More(skipped.Count - MaxNames, spanish));
        }
    }

    /// <summary>
    /// Any kind other than Table is labelled as a template.
    /// </summary>
    private static string Label(SetupSyncKind kind, string name, bool spanish) => kind != SetupSyncKind.Table
        ? (spanish ? $"Plantilla «{name}»" : $"Template “{name}”")
        : (spanish ? $"Tabla «{name}»" : $"Table “{name}”");

    /// <summary>
    /// count is the number of items not named, e.g. 20 rows with MaxNames 15 gives "and 5 more".
    /// </summary>
    private static string More(int count, bool spanish) => spanish ? $"y {count} más" : $"and {count} more";
}
