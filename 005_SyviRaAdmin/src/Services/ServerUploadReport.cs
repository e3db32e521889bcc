/*
 * Builds the upload texts in English or, when the spanish flag is set, in Spanish: a question
 * before a plain upload, progress lines for each project, a question listing what a web sync will
 * change, and a final summary grouped by outcome. Each method only formats the values passed in
 * and stores nothing between calls. HasProblems tests a subset of the same outcomes that Summary
 * groups, so together they give the report and whether it should read as unfinished.
 */
namespace SyviRa.Admin.Services;

/// <summary>
/// The texts of the server upload: the question asked before anything is changed on the server,
/// and the report shown afterwards.
/// </summary>
public static class ServerUploadReport
{
    /// <summary>
    /// Count and names are inserted as given, so a count of zero still yields a question. The
    /// domain shown is the server's publication domain.
    /// </summary>
    public static string Confirmation(int count, string workspaceName, RemoteServerSettings server, bool spanish)
    {
        if (!spanish)
        {
            return $"{count} project(s) of workspace “{workspaceName}” will be uploaded to {server.Server}.\n\n"
                   + $"· Projects that already exist on the server are skipped unchanged.\n"
                   + $"· Projects published here will be published there with their customer and the domain {server.PublicationDomain}. "
                   + "Each publication uses a seat of your licence.\n\nContinue?";
        }

        return $"Se subirán {count} proyecto(s) del workspace «{workspaceName}» a {server.Server}.\n\n"
               + $"· Los que ya existan en el servidor se saltan sin cambiarlos.\n"
               + $"· Los que están publicados aquí se publicarán allí con su cliente y el dominio {server.PublicationDomain}. "
               + "Cada publicación ocupa una plaza de tu licencia.\n\n¿Continuar?";
    }

    /// <summary>
    /// Progress, Checking and Updating share one format. For example, index 3, count 10 and code A1
    /// give “Uploading to the server 3/10: A1…”. The index is shown as passed, so the caller
    /// decides where counting starts.
    /// </summary>
    public static string Progress(int index, int count, string code, bool spanish) =>
        spanish ? $"Subiendo al servidor {index}/{count}: {code}…" : $"Uploading to the server {index}/{count}: {code}…";

    public static string Checking(int index, int count, string code, bool spanish) =>
        spanish ? $"Comprobando la web {index}/{count}: {code}…" : $"Checking the web {index}/{count}: {code}…";

    public static string Updating(int index, int count, string code, bool spanish) =>
        spanish ? $"Actualizando la web {index}/{count}: {code}…" : $"Updating the web {index}/{count}: {code}…";

    /// <summary>
    /// Whether the wizard should say that something could not be finished: a project that failed,
    /// was uploaded or left on the server without being published, or whose assigned tables were
    /// not changed.
    /// </summary>
    public static bool HasProblems(IEnumerable<ServerUploadResult> results) =>
        results.Any(r => r.Outcome is ServerUploadOutcome.UploadedNotPublished
            or ServerUploadOutcome.UploadedPublishFailed
            or ServerUploadOutcome.PublishFailed
            or ServerUploadOutcome.Failed
            or ServerUploadOutcome.NotPublished
            or ServerUploadOutcome.TablesNotAssigned);

    /// <summary>What the wizard asks before it replaces configurators and assigned tables on the server.</summary>
    public static string WebSyncConfirmation(
        IReadOnlyList<WebSyncItem> items,
        string workspaceName,
        RemoteServerSettings server,
        string backupFolder,
        bool spanish)
    {
        // The header counts every checked item, including those that could not be checked or need
        // no work.
        var text = new System.Text.StringBuilder();
        text.Append(spanish
                ? $"Comprobados {items.Count} proyecto(s) del workspace «{workspaceName}» en {server.Server}:"
                : $"Checked {items.Count} project(s) of workspace “{workspaceName}” on {server.Server}:")
            .AppendLine().AppendLine();

        // Only items with work feed the four action lists, and each list filters on its own. An
        // item whose Upload and Publish flags are both set is therefore named under both titles.
        var changing = items.Where(i => i.HasWork).ToList();
        List(changing.Where(i => i.Upload),
            spanish ? "Se subirán enteros (no están en el servidor)" : "Will be uploaded whole (not on the server)");
        List(changing.Where(i => i.UpdateConfigurator),
            spanish ? "Se actualizará su configurador" : "Their configurator will be updated");
        List(changing.Where(i => i.UpdateTables),
            spanish ? "Se sustituirán sus tablas asignadas" : "Their assigned tables will be replaced");
        List(changing.Where(i => i.Publish),
            spanish ? "Se publicarán al final" : "Will be published last");
        // An item counts as up to date only with no error, no work and no tables problem, so it
        // can never also appear in the skipped or failed lists below.
        List(items.Where(i => i.Error == null && !i.HasWork && i.TablesProblem == null),
            spanish ? "Ya están al día" : "Already up to date");
        // These items have no error but do have a tables problem, which is printed as their
        // reason. Nothing excludes them from the action lists above when they also have work.
        var skipped = items.Where(i => i.Error == null && i.TablesProblem != null).ToList();
        if (skipped.Count > 0)
        {
            text.Append(spanish ? "No se cambiarán sus tablas asignadas" : "Their assigned tables will not be changed")
                .Append(" (").Append(skipped.Count).AppendLine("):");
            foreach (var item in skipped)
            {
                text.Append("  · ").Append(item.Code).Append(": ").AppendLine(item.TablesProblem);
            }
        }

        // An item with an error is never reported as up to date or skipped. It is not filtered out
        // of the action lists if HasWork is also set.
        var failed = items.Where(i => i.Error != null).ToList();
        if (failed.Count > 0)
        {
            text.Append(spanish ? "No se han podido comprobar y no se tocarán" : "Could not be checked and will be left alone")
                .Append(" (").Append(failed.Count).AppendLine("):");
            foreach (var item in failed)
            {
                text.Append("  · ").Append(item.Code).Append(": ").AppendLine(item.Error);
            }
        }

        text.AppendLine();
        if (changing.Any(i => i.UpdateConfigurator))
        {
            text.AppendLine(spanish
                ? "· Antes de cambiar un configurador se guarda una copia del proyecto del servidor en " + backupFolder + "."
                : "· Before a configurator is changed, a copy of the server project is saved in " + backupFolder + ".");
        }

        if (changing.Any(i => i.UpdateTables))
        {
            text.AppendLine(spanish
                ? "· Las tablas asignadas apuntan a las tablas del servidor con el mismo nombre. Antes de cambiarlas se guardan las del servidor en " + backupFolder + "."
                : "· Assigned tables point at the server tables with the same name. Before they are changed, those of the server are saved in " + backupFolder + ".");
        }

        // At most one scope note is written. The configurator-only note appears when no item
        // replaces tables. The broader note appears whenever any item replaces tables, even if
        // none replaces a configurator.
        if (changing.Any(i => i.UpdateConfigurator)
            && !changing.Any(i => i.UpdateTables))
        {
            text.AppendLine(spanish
                ? "· De los proyectos que ya están en el servidor solo cambia el configurador: sus modelos, capturas y reglas no se tocan."
                : "· Projects already on the server only get their configurator replaced: their models, captures and rules are not touched.");
        }
        else if (changing.Any(i => i.UpdateTables))
        {
            text.AppendLine(spanish
                ? "· De los proyectos que ya están en el servidor solo cambian el configurador y las tablas asignadas: sus modelos, capturas y reglas no se tocan."
                : "· Projects already on the server only get their configurator and assigned tables replaced: their models, captures and rules are not touched.");
        }

        if (changing.Any(i => i.Publish))
        {
            text.AppendLine(spanish
                ? "· Se publican con su cliente y el dominio " + server.PublicationDomain + ". Cada publicación ocupa una plaza de tu licencia."
                : "· They are published with their customer and the domain " + server.PublicationDomain + ". Each publication uses a seat of your licence.");
        }

        // This local function appends to the shared builder and writes nothing for an empty
        // selection, so an action that no item takes leaves no heading. For example, codes A and B
        // give “Their configurator will be updated (2): A, B”.
        void List(IEnumerable<WebSyncItem> selected, string title)
        {
            var codes = selected.Select(i => i.Code).ToList();
            if (codes.Count == 0)
            {
                return;
            }

            text.Append(title).Append(" (").Append(codes.Count).Append("): ").AppendLine(string.Join(", ", codes));
        }

        // The closing question has no trailing line break.
        text.AppendLine().Append(spanish ? "¿Continuar?" : "Continue?");
        return text.ToString();
    }

    /// <summary>
    /// Sections with no results are left out. A run where everything was up to date therefore shows
    /// the server line, one section and, when a backup folder is given, its line.
    /// </summary>
    public static string Summary(IReadOnlyList<ServerUploadResult> results, Uri server, bool spanish, string? backupFolder = null)
    {
        var text = new System.Text.StringBuilder();
        // Each section opens with a line break, which leaves a blank line after the previous text.
        // If no result in it has a detail, the codes share one line, e.g. “Could not be uploaded
        // (2): A, B”. Otherwise each code gets its own bullet, and a detail follows after a colon
        // only when it is not blank.
        void Section(ServerUploadOutcome outcome, string title)
        {
            var selected = results.Where(r => r.Outcome == outcome).ToList();
            if (selected.Count == 0)
            {
                return;
            }

            text.AppendLine().Append(title).Append(" (").Append(selected.Count).Append("): ");
            if (selected.All(r => string.IsNullOrWhiteSpace(r.Detail)))
            {
                text.AppendLine(string.Join(", ", selected.Select(r => r.Code)));
                return;
            }

            text.AppendLine();
            foreach (var result in selected)
            {
                text.Append("  · ").Append(result.Code);
                if (!string.IsNullOrWhiteSpace(result.Detail))
                {
                    text.Append(": ").Append(result.Detail);
                }

                text.AppendLine();
            }
        }

        text.Append(spanish ? "Servidor: " : "Server: ").AppendLine(server.ToString());
        // The order of these calls is the order of the sections in the report. An outcome not
        // passed to Section here never appears, even when results carry it.
        Section(ServerUploadOutcome.Published, spanish ? "Subidos y publicados" : "Uploaded and published");
        Section(ServerUploadOutcome.UploadedAndPublished, spanish ? "Subidos enteros y publicados" : "Uploaded whole and published");
        Section(ServerUploadOutcome.UploadedDraft, spanish ? "Subidos como borrador" : "Uploaded as drafts");
        Section(ServerUploadOutcome.UploadedNotPublished, spanish ? "Subidos, pero sin publicar" : "Uploaded but not published");
        Section(ServerUploadOutcome.UploadedPublishFailed, spanish ? "Subidos enteros, pero no se han podido publicar" : "Uploaded whole, but could not be published");
        Section(ServerUploadOutcome.PublishFailed, spanish ? "No se han podido publicar" : "Could not be published");
        Section(ServerUploadOutcome.ConfiguratorUpdated, spanish ? "Configurador actualizado" : "Configurator updated");
        Section(ServerUploadOutcome.TablesUpdated, spanish ? "Tablas asignadas actualizadas" : "Assigned tables updated");
        Section(ServerUploadOutcome.TablesNotAssigned, spanish ? "Sin cambiar sus tablas asignadas" : "Assigned tables not changed");
        Section(ServerUploadOutcome.PublishedExisting, spanish ? "Ya estaban en el servidor y ahora están publicados" : "Already on the server, now published");
        Section(ServerUploadOutcome.NotPublished, spanish ? "Sin publicar en el servidor" : "Not published on the server");
        Section(ServerUploadOutcome.UpToDate, spanish ? "Ya estaban al día (no se han tocado)" : "Already up to date (left unchanged)");
        Section(ServerUploadOutcome.AlreadyOnServer, spanish ? "Ya estaban en el servidor (no se han tocado)" : "Already on the server (left unchanged)");
        Section(ServerUploadOutcome.Failed, spanish ? "No se han podido subir" : "Could not be uploaded");
        // A null, empty or whitespace backup folder leaves this line out.
        if (!string.IsNullOrWhiteSpace(backupFolder))
        {
            text.AppendLine().Append(spanish ? "Copias de los proyectos del servidor: " : "Copies of the server projects: ")
                .AppendLine(backupFolder);
        }

        // TrimEnd drops the line break left by the last section or the backup line.
        return text.ToString().TrimEnd();
    }
}
