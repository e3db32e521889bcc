/*
 * Loads a project and its template choice into editable fields, or starts a blank project, and
 * saves through create or update. LoadExistingProject sets ProjectId, which drives IsNew, and
 * starts the template load without awaiting it. Save creates a new project in the current
 * workspace and then reloads it as an existing one. For an existing project it updates the name
 * and description, then sends the ticked template ids unless the project is restricted.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// The Project Editor page: a project's code, name and description, and the document templates
/// it uses. A project the API did not return is created on save in the active workspace.
/// </summary>
public partial class ProjectEditorViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    private readonly ICurrentWorkspaceService _currentWorkspaceService;

    /// <summary>
    /// Each change also raises a change for IsNew, which is computed from this id.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNew))]
    private Guid? _projectId;

    [ObservableProperty]
    private string _code = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _description;

    [ObservableProperty]
    private bool _templatesRestricted;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _statusMessage;

    public ObservableCollection<ProjectDocumentTemplateRow> Templates { get; } = new();

    public bool IsNew => ProjectId is null;

    public ProjectEditorViewModel(ISyviRaApi api, ICurrentWorkspaceService currentWorkspaceService)
    {
        _api = api;
        _currentWorkspaceService = currentWorkspaceService;
    }

    public async Task LoadProjectByIdAsync(Guid projectId)
    {
        try
        {
            IsLoading = true;
            StatusMessage = null;
            var response = await _api.GetProjectByIdAsync(projectId);
            if (response.Success && response.Data != null)
                LoadExistingProject(response.Data);
            else
                StatusMessage = response.Message ?? "No se pudo cargar el proyecto";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Used both after a fetch by id and after a create, so the page ends up in its
    /// existing-project state either way.
    /// </summary>
    public void LoadExistingProject(ProjectDto project)
    {
        ProjectId = project.Id;
        Code = project.Code;
        Name = project.Name;
        Description = project.Description;
        // Not awaited, so this method returns before the rows arrive; errors of the load only
        // reach StatusMessage.
        _ = LoadTemplatesAsync(project.Id);
    }

    public void InitializeNewProject(string code, string name, string? description)
    {
        ProjectId = null;
        Code = code;
        Name = name;
        Description = description;
        // Clears rows and the restriction left from an earlier project, so a blank project starts
        // with no template choice.
        Templates.Clear();
        TemplatesRestricted = false;
    }

    private async Task LoadTemplatesAsync(Guid projectId)
    {
        // Cleared first, so a refused reply leaves no rows and keeps the earlier
        // TemplatesRestricted value.
        Templates.Clear();
        try
        {
            var response = await _api.GetProjectDocumentTemplatesAsync(projectId);
            // A refused reply sets no status message.
            if (!response.Success || response.Data == null) return;
            TemplatesRestricted = response.Data.IsRestricted;
            foreach (var template in response.Data.Templates)
                Templates.Add(new ProjectDocumentTemplateRow(template, template.IsSelected));
        }
        catch (Exception ex)
        {
            StatusMessage = $"No se pudieron cargar las plantillas: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task Save()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            StatusMessage = "El nombre es obligatorio.";
            return;
        }

        try
        {
            // Stays true across the early returns too, because the finally block clears it.
            IsLoading = true;
            StatusMessage = null;
            if (IsNew)
            {
                // The workspace is read at save time, so the project is created in whichever
                // workspace is current then.
                var workspace = _currentWorkspaceService.Current;
                if (workspace is null)
                {
                    StatusMessage = "No hay workspace activo.";
                    return;
                }

                var created = await _api.CreateProjectAsync(new CreateProjectRequest
                {
                    GroupId = workspace.Id,
                    Code = Code.Trim(),
                    Name = Name.Trim(),
                    Description = Description
                });
                if (!created.Success || created.Data == null)
                {
                    StatusMessage = created.Message ?? "No se pudo crear el proyecto";
                    return;
                }

                // Reloading sets ProjectId, so the next save is an update, and fetches the
                // template rows. The template selection is not sent in this save.
                LoadExistingProject(created.Data);
                StatusMessage = "Proyecto creado";
                return;
            }

            // Code is not in the update request, so it stays as created. A blank description is
            // sent as null, and any other is trimmed.
            var updated = await _api.UpdateProjectAsync(ProjectId!.Value, new UpdateProjectRequest
            {
                Name = Name.Trim(),
                Description = string.IsNullOrWhiteSpace(Description) ? null : Description.Trim()
            });
            if (!updated.Success)
            {
                StatusMessage = updated.Message ?? "No se pudo guardar el proyecto";
                return;
            }

            // A project limited to its own templates takes no new selection.
            if (!TemplatesRestricted && Templates.Count > 0)
            {
                // With rows loaded but none ticked, an empty id list is still sent; with no rows
                // at all, nothing is sent.
                await _api.SetProjectDocumentTemplatesAsync(ProjectId.Value, new SetProjectDocumentTemplatesRequest
                {
                    TemplateIds = Templates.Where(t => t.IsChecked).Select(t => t.Id).ToList()
                });
            }

            StatusMessage = "Proyecto guardado";
        }
        catch (Exception ex)
        {
            StatusMessage = ApiErrorMessage.From(ex) ?? $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }
}
