using SyviRa.Admin.Models;

namespace SyviRa.Admin.Services;

/// <summary>
/// One project's upload and publish state. The flags and server data are set inside this assembly;
/// the view only reads them.
/// </summary>
public sealed class WebSyncItem
{
    public WebSyncItem(ProjectListItemDto project) => Project = project;

    public ProjectListItemDto Project { get; }

    public string Code => Project.Code;

    public ProjectDto? Local { get; internal set; }

    public RemoteProject? Remote { get; internal set; }

    /// <summary>
    /// Whether this project is to be registered in the server.
    /// </summary>
    public bool Upload { get; internal set; }

    public bool UpdateConfigurator { get; internal set; }

    public bool UpdateTables { get; internal set; }

    /// <summary>
    /// Why the tables are not to be synchronized, when that is the case; <see langword="null"/> when they are.
    /// </summary>
    public string? TablesProblem { get; internal set; }

    public bool Publish { get; internal set; }

    /// <summary>
    /// What is wrong with publishing this project; <see langword="null"/> when nothing is.
    /// </summary>
    public string? Error { get; internal set; }

    /// <summary>
    /// A project with an error has no work, whatever its flags say. TablesProblem does not affect
    /// this.
    /// </summary>
    public bool HasWork => Error is null && (Upload || UpdateConfigurator || UpdateTables || Publish);

    internal ConfiguratorBundle? Bundle { get; set; }

    internal string? PackagePath { get; set; }

    /// <summary>
    /// Assignments and ServerAssignments are kept in separate lists, so the local set can be
    /// compared with what the server has.
    /// </summary>
    internal List<ProjectTableAssignment>? Assignments { get; set; }

    internal List<ProjectTableAssignment>? ServerAssignments { get; set; }
}
