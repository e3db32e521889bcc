using SyviRa.Admin.Models;

namespace SyviRa.Admin.Services;

/// <summary>
/// The workspace the user works in, shared by every window and kept across restarts.
/// </summary>
public interface ICurrentWorkspaceService
{
    event EventHandler? CurrentWorkspaceChanged;
    event EventHandler? WorkspacesListChanged;

    WorkspaceDto? Current { get; }

    Task SetCurrentAsync(WorkspaceDto? workspace);
    void NotifyWorkspacesListChanged();
    Task<WorkspaceDto?> RestoreLastAsync(ISyviRaApi api);
}
