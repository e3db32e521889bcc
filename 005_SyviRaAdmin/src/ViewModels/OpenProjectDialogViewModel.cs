/*
 * Lists the active workspace's projects for a picker dialog, opens the chosen one, and deletes
 * projects behind confirmation prompts. LoadAsync reads the workspace from the current-workspace
 * service, asks for page 1 of up to 200 projects, and fills Projects with the most recently
 * updated first. OpenAsync fetches the full project for the selected item's id; on success it
 * stores the project and raises DialogResult as true. DeleteAsync first tries a non-forced delete,
 * and a Conflict response leads to a second prompt and a forced delete. All three operations share
 * IsLoading and ErrorMessage and reset them when they start; for delete, that happens only after
 * the user confirms.
 */
using System.Collections.ObjectModel;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using Refit;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// ViewModel for the "Open Project" dialog. Lists every project that
/// belongs to the currently-loaded workspace (looked up from
/// <see cref="ICurrentWorkspaceService"/>) and lets the user pick one.
/// Returns the full <see cref="ProjectDto"/> via <see cref="OpenedProject"/>
/// and flips <see cref="DialogResult"/> to <c>true</c> so the View's
/// <c>ShowDialog</c> gets a determinate close signal.
/// </summary>
public partial class OpenProjectDialogViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    private readonly ICurrentWorkspaceService _currentWorkspaceService;

    public OpenProjectDialogViewModel(ISyviRaApi api, ICurrentWorkspaceService currentWorkspaceService)
    {
        _api = api;
        _currentWorkspaceService = currentWorkspaceService;
    }

    public ObservableCollection<ProjectListItemDto> Projects { get; } = new();

    /// <summary>
    /// Each change of selection re-evaluates CanOpen for OpenCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenCommand))]
    private ProjectListItemDto? selectedProject;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string? errorMessage;

    public ProjectDto? OpenedProject { get; private set; }
    public bool DialogResult { get; private set; }

    /// <summary>
    /// Loads the workspace's project list. Called from the View via <c>Loaded</c>.
    /// Pulls the workspace from <see cref="ICurrentWorkspaceService"/> — the
    /// dialog itself doesn't ask for one.
    /// </summary>
    public async Task LoadAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var currentWorkspace = _currentWorkspaceService.Current;
            // With no active workspace, the method returns before any API call, the list keeps its
            // old items, and the finally block still clears IsLoading.
            if (currentWorkspace is null)
            {
                ErrorMessage = "No workspace is currently active. Please open a workspace first.";
                return;
            }

            // Only the first page is requested, so a workspace with more than 200 projects shows
            // just 200 of them.
            var result = await _api.GetProjectsAsync(currentWorkspace.Id, 1, 200);

            // Projects.Clear runs only after this check, so a failed response leaves the previous
            // list in place.
            if (!result.Success || result.Data?.Items is null)
            {
                ErrorMessage = result.Message ?? "Failed to load projects";
                return;
            }
            Projects.Clear();
            foreach (var p in result.Data.Items.OrderByDescending(p => p.UpdatedAt))
            {
                Projects.Add(p);
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task OpenAsync()
    {
        // CanOpen already disables the command when nothing is selected; this guard covers a
        // direct call.
        if (SelectedProject is null)
        {
            return;
        }

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // Each list row is a ProjectListItemDto, but the dialog's result is the ProjectDto
            // returned for that row's Id.
            var result = await _api.GetProjectByIdAsync(SelectedProject.Id);
            if (result.Success && result.Data is not null)
            {
                OpenedProject = result.Data;
                DialogResult = true;
                OnPropertyChanged(nameof(DialogResult));
            }
            else
            {
                ErrorMessage = result.Message ?? "Failed to open project";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Open is blocked while a load, an open or a delete is in progress.
    /// </summary>
    private bool CanOpen() => SelectedProject is not null && !IsLoading;

    [RelayCommand]
    private async Task DeleteAsync(ProjectListItemDto? project)
    {
        if (project is null)
        {
            return;
        }

        var confirm = System.Windows.MessageBox.Show(
            $"Delete project '{project.Name}'? This cannot be undone.",
            "Delete Project",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning);
        // Answering anything but Yes returns before IsLoading is set or any API call is made.
        if (confirm != System.Windows.MessageBoxResult.Yes)
        {
            return;
        }

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // The conflict is recorded here so the second prompt appears only after the first
            // call's exception handlers have finished.
            var hasInstances = false;
            try
            {
                // The first attempt is not forced. The project leaves the list and the selection
                // is cleared only if this call returns without throwing; a Conflict is treated as
                // "has instances", and any other API error shows its status and body.
                await _api.DeleteProjectAsync(project.Id, force: false);
                Projects.Remove(project);
                if (SelectedProject?.Id == project.Id)
                {
                    SelectedProject = null;
                }
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
                hasInstances = true;
            }
            catch (ApiException ex)
            {
                ErrorMessage = $"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}";
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }

            if (hasInstances)
            {
                var cascade = System.Windows.MessageBox.Show(
                    $"Project '{project.Name}' has model instances. Delete the project AND all its models, jobs and documents?",
                    "Delete Project",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Warning);
                // Declining leaves the project in the list, and the outer finally still clears
                // IsLoading.
                if (cascade != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }

                try
                {
                    // Any failure of the forced delete, an ApiException included, shows only its
                    // message and no status code.
                    await _api.DeleteProjectAsync(project.Id, force: true);
                    Projects.Remove(project);
                    if (SelectedProject?.Id == project.Id)
                    {
                        SelectedProject = null;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // No API call is made; the view only learns that it should close with a false result.
        DialogResult = false;
        OnPropertyChanged(nameof(DialogResult));
    }
}
