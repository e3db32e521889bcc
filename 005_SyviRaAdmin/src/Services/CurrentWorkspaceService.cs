/*
 * Holds the selected workspace in memory and stores its ID in a small JSON file under local
 * application data so the selection can be restored on the next start. SetCurrentAsync updates
 * memory, writes or deletes the file, then raises CurrentWorkspaceChanged. RestoreLastAsync reads
 * the stored ID, fetches the full workspace from the API and raises the same event. An older file
 * holding ActiveGroupId is read only when the new file is absent and is rewritten into the new
 * format. File errors are swallowed throughout.
 */
using System.IO;
using System.Text.Json;
using SyviRa.Admin.Models;

namespace SyviRa.Admin.Services;

public sealed class CurrentWorkspaceService : ICurrentWorkspaceService
{
    // Older builds stored the selection in "active-group.json"; it is migrated
    // to "active-workspace.json" when loaded.
    private static readonly string StatePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SyviRa",
        "active-workspace.json");

    private static readonly string LegacyStatePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SyviRa",
        "active-group.json");

    public event EventHandler? CurrentWorkspaceChanged;
    /// <summary>
    /// Raised only through NotifyWorkspacesListChanged; nothing in this class changes the list
    /// itself.
    /// </summary>
    public event EventHandler? WorkspacesListChanged;

    public WorkspaceDto? Current { get; private set; }

    public bool HasActiveWorkspace => Current is not null;

    public async Task SetCurrentAsync(WorkspaceDto? workspace)
    {
        Current = workspace;
        // The event fires only after the write finishes, and a null workspace deletes the stored
        // ID instead of writing one.
        await PersistAsync(workspace?.Id);
        CurrentWorkspaceChanged?.Invoke(this, EventArgs.Empty);
    }

    public void NotifyWorkspacesListChanged()
    {
        WorkspacesListChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Restores the active workspace (from the persisted ID, falling back to any
    /// legacy ConfigGroup pointer) so the previous session continues after restart.
    /// </summary>
    public async Task<WorkspaceDto?> RestoreLastAsync(ISyviRaApi api)
    {
        var id = await LoadStoredIdAsync();
        if (id is null)
        {
            return null;
        }

        try
        {
            var response = await api.GetWorkspaceByIdAsync(id.Value);
            // An unsuccessful response leaves Current untouched and raises no event, and the
            // stored ID is kept, so the next restart tries again.
            if (response.Success && response.Data is not null)
            {
                Current = response.Data;
                CurrentWorkspaceChanged?.Invoke(this, EventArgs.Empty);
                return Current;
            }
        }
        catch
        {
            // API not reachable or id missing - treat as no restored selection.
        }

        return null;
    }

    private static async Task PersistAsync(Guid? id)
    {
        try
        {
            var directory = Path.GetDirectoryName(StatePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Clearing deletes the file rather than writing a null ID, so LoadStoredIdAsync finds
            // no file and returns null.
            if (id is null)
            {
                if (File.Exists(StatePath))
                {
                    File.Delete(StatePath);
                }

                return;
            }

            var json = JsonSerializer.Serialize(new { ActiveWorkspaceId = id });
            await File.WriteAllTextAsync(StatePath, json);
        }
        catch
        {
            // Persisting the selection is best-effort; never block the UI.
        }
    }

    private static async Task<Guid?> LoadStoredIdAsync()
    {
        try
        {
            if (!File.Exists(StatePath) && File.Exists(LegacyStatePath))
            {
                var legacyJson = await File.ReadAllTextAsync(LegacyStatePath);
                using var legacyDoc = JsonDocument.Parse(legacyJson);

                if (legacyDoc.RootElement.TryGetProperty("ActiveGroupId", out var legacyGroup)
                    && legacyGroup.TryGetGuid(out var legacyId))
                {
                    // The new file is written before the old one is deleted, so a failed delete
                    // still leaves a usable new file and the legacy file is ignored from then on.
                    await PersistAsync(legacyId);
                    try { File.Delete(LegacyStatePath); } catch { }
                    return legacyId;
                }
            }

            if (!File.Exists(StatePath))
            {
                return null;
            }

            var json = await File.ReadAllTextAsync(StatePath);
            using var document = JsonDocument.Parse(json);

            if (document.RootElement.TryGetProperty("ActiveWorkspaceId", out var element)
                && element.TryGetGuid(out var id))
            {
                return id;
            }
        }
        catch
        {
            // Corrupt state file - ignore and start fresh.
        }

        return null;
    }
}
