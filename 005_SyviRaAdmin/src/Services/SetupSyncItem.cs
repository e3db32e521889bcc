namespace SyviRa.Admin.Services;

/// <summary>The three kinds of global setups: tables, document templates and importers.</summary>
public enum SetupSyncKind { Table, Template, Importer }

/// <summary>What was done with one global setup on the server.</summary>
/// <param name="Kind">What the name is about.</param>
/// <param name="Name">The technical name.</param>
/// <param name="Outcome">What was done with it.</param>
/// <param name="Detail">An optional detail.</param>
public sealed record SetupSyncResult(SetupSyncKind Kind, string Name, SetupSyncOutcome Outcome, string? Detail = null);

/// <summary>
/// One table, template or importer, with what updating the server would mean for it.
/// </summary>
public sealed class SetupSyncItem
{
    /// <summary>
    /// Construction is internal, so the service decides kind and name while the UI only reads them.
    /// </summary>
    internal SetupSyncItem(SetupSyncKind kind, string? name) => (Kind, Name) = (kind, name);

    public SetupSyncKind Kind { get; }

    /// <summary>The technical name of the table, template or importer.</summary>
    public string? Name { get; }

    /// <summary>
    /// Starts as UpToDate; only Create and Update count as work, so any other action leaves the
    /// server copy alone.
    /// </summary>
    public SetupSyncAction Action { get; internal set; } = SetupSyncAction.UpToDate;

    public string? Reason { get; internal set; }

    /// <summary>How many server copies are kept of it.</summary>
    public int ServerCopies => Tables.Count + Templates.Count;

    /// <summary>Whether updating the server is what should be happening to it.</summary>
    public bool HasWork => Action is SetupSyncAction.Create or SetupSyncAction.Update;

    /// <summary>Whether it has an SQL source.</summary>
    public bool LinksSql => SqlSource != null;

    public string? SqlConnectionName { get; internal set; }

    public string? SqlOrigin { get; internal set; }

    internal List<RemoteTable> Tables { get; } = [];

    /// <summary>
    /// Each server template carries whether it is a copy left by an imported project package, so
    /// the flag can be shown without a second lookup.
    /// </summary>
    internal List<(RemoteTemplate Template, bool IsProjectCopy)> Templates { get; } = [];

    internal bool CreateOnServer { get; set; }

    internal Views.SqlImportConnection? SqlSource { get; set; }

    /// <summary>
    /// Init-only: the local table or template is fixed when the item is built and stays fixed while
    /// the action is worked out.
    /// </summary>
    internal Models.LookupTableDto? LocalTable { get; init; }

    internal Models.DocumentTemplateDto? LocalTemplate { get; init; }
}
