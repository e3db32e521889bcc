using SyviRa.Core.DTOs;

namespace SyviRa.Core.Models;

/// <summary>
/// The manifest (workspace.json) of a workspace package: the workspace, its lookup tables and, for
/// each project, the project package inside the ZIP.
/// </summary>
public sealed record WorkspaceExchange(
    string Format,
    int Version,
    WorkspaceMeta Workspace,
    IReadOnlyList<LookupExchange> LookupTables,
    IEnumerable<WorkspaceProjectEntry> Projects);

public sealed record WorkspaceMeta(string Code, string Name, string Description);

/// <summary>Package is the entry name of the project's package, e.g. projects/0001.msproject.zip.</summary>
public sealed record WorkspaceProjectEntry(string Code, string Name, string Package);
