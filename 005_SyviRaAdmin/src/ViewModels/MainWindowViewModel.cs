using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// ViewModel for the main window.
/// Manages the tree navigation and content area view switching.
/// </summary>
public partial class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// Project names that are only meaningful once a project has been opened — their data is loaded
    /// by <see cref="NavigateToNode"/> through <c>SelectedProject ?? _lastOpenedProject</c>. When
    /// the user picks a project in the editor tree those nodes must follow the selection instead of
    /// continuing to show the project that happened to be opened first.
    /// </summary>
    private static readonly HashSet<string> ProjectDependentNodes = new()
    {
        "Model Dimensions", "Model Features", "Model Custom Properties",
        "Variables", "Model Rules", "Project Editor", "Model Specification"
    };

    private readonly INavigationService _navigationService;
    private readonly IServiceProvider _serviceProvider;
    private readonly ICurrentWorkspaceService _currentWorkspaceService;
    private readonly ISyviRaApi _api;

    [ObservableProperty]
    private StageNode? selectedNode;

    [ObservableProperty]
    private object? currentView;

    [ObservableProperty]
    private string version = "v0.1.0-phase5";

    [ObservableProperty]
    private string currentWorkspace = "(none)";

    [ObservableProperty]
    private string currentProject = "(none)";

    [ObservableProperty]
    private string currentUser = "—";

    [ObservableProperty]
    private string serverStatus = "API offline";

    [ObservableProperty]
    private bool isApiOnline;

    [ObservableProperty]
    private bool isWebOnline;

    [ObservableProperty]
    private bool isWorkerOnline;

    [ObservableProperty]
    private bool isSidebarVisible = true;

    // Control whether tree nodes are enabled (only after the user has opened or created a workspace).
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateProjectCommand))]
    [NotifyCanExecuteChangedFor(nameof(ImportProjectPackageCommand))]
    [NotifyCanExecuteChangedFor(nameof(OpenProjectCommand))]
    [NotifyCanExecuteChangedFor(nameof(CloseWorkspaceCommand))]
    private bool isTreeEnabled;
    /// <summary>Workspace currently chosen in the content browser. Kept separate from the persisted
    /// <see cref="ICurrentWorkspaceService.Current"/> because a user can browse another workspace
    /// without switching to it.</summary>
    [ObservableProperty]
    private WorkspaceListItemDto? selectedWorkspace;

    /// <summary>Project highlighted in the content browser, if any.</summary>
    [ObservableProperty]
    private ProjectListItemDto? selectedProject;

    /// <summary>Most recently opened project — used by the tree-level project views (Model Features,
    /// Model Rules, Variables, Project Editor…) when no project is currently selected.</summary>
    private ProjectListItemDto? _lastOpenedProject;
    /// <summary>
    /// True only while this class assigns SelectedWorkspace itself. OnSelectedWorkspaceChanged runs
    /// synchronously inside that assignment and returns early. Mirroring the persisted workspace
    /// therefore never starts ActivateWorkspaceAsync again, which would persist it a second time
    /// and reload the projects.
    /// </summary>
    private bool _suppressWorkspaceSelectionEvent;
    /// <summary>
    /// Projects with this status are left out of the batch publish, together with those whose
    /// publication is already active.
    /// </summary>
    private const int ArchivedProjectStatus = 2;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PublishWorkspaceProjectsCommand))]
    private bool isWorkspacePublishRunning;

    /// <summary>
    /// One flag covers uploads, web synchronization and the setup upload, so none of them can start
    /// while another is running.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UploadProjectToServerCommand))]
    [NotifyCanExecuteChangedFor(nameof(UploadWorkspaceToServerCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncProjectToWebCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncWorkspaceToWebCommand))]
    [NotifyCanExecuteChangedFor(nameof(UploadSetupToServerCommand))]
    private bool isServerUploadRunning;

    /// <summary>The three stages of the SyviRa methodology.</summary>
    public ObservableCollection<StageNode> Stages { get; }

    /// <summary>
    /// Workspaces owned by the current user — the content-browser "row 1" list.
    /// Refreshed at startup and whenever a workspace is created/opened.
    /// </summary>
    public ObservableCollection<WorkspaceListItemDto> Workspaces { get; } = new();

    /// <summary>
    /// Projects of the workspace highlighted in <see cref="Workspaces"/> — the content-browser
    /// "row 2" list, one project per tile with its most recent activity date.
    /// </summary>
    public ObservableCollection<ProjectListItemDto> Projects { get; } = new();

    /// <summary>
    /// Progress line for server work. Every server operation resets it to empty in its finally
    /// block.
    /// </summary>
    [ObservableProperty]
    private string serverUploadStatus = string.Empty;

    /// <summary>
    /// Constructor with dependency injection.
    /// </summary>
    public MainWindowViewModel(
        INavigationService navigationService,
        IServiceProvider serviceProvider,
        ICurrentWorkspaceService currentWorkspaceService,
        ISyviRaApi api)
    {
        _navigationService = navigationService;
        _serviceProvider = serviceProvider;
        _currentWorkspaceService = currentWorkspaceService;
        _api = api;

        _navigationService.CurrentViewChanged += OnNavigationViewChanged;
        _currentWorkspaceService.CurrentWorkspaceChanged += OnCurrentWorkspaceChanged;
        _currentWorkspaceService.WorkspacesListChanged += OnWorkspacesListChanged;

        // Initialize navigation tree structure
        Stages = new ObservableCollection<StageNode>
        {
            new StageNode("Home", "house", isFolder: false),
            new StageNode("Help", "help", isFolder: false),
            new StageNode("Stage 1: Workspace Setup", "group", new[]
            {
                new StageNode("Security Settings", "shield", isFolder: false),
                new StageNode("Customer Registration", "group", isFolder: false),
                new StageNode("Workspace Tables", "table", isFolder: false),
                new StageNode("Document Templates", "page_white_text", isFolder: false),
                new StageNode("Autopilot Settings", "cog", isFolder: false),
                new StageNode("Published Apps", "application_xp_terminal", isFolder: false)
            }, true),
            new StageNode("Stage 2: Models", "page_white_text", new[]
            {
                new StageNode("Model Specification", "application_form_magnify", isFolder: false),
                new StageNode("Generation Jobs", "table_lightning", isFolder: false),
                new StageNode("Model Dimensions", "cog", isFolder: false),
                new StageNode("Model Features", "cog", isFolder: false),
                new StageNode("Model Custom Properties", "application_view_list", isFolder: false),
                new StageNode("Variables", "script", isFolder: false),
                new StageNode("Model Rules", "chart_line", isFolder: false),
                new StageNode("Web Portal", "world", isFolder: false)
            }, true),
            new StageNode("Stage 3: Apps", "application", new[]
            {
                new StageNode("Project Editor", "page_edit", isFolder: false)
            }, true)
        };
    }

    /// <summary>
    /// Asynchronously initialize (load sequence, refresh navigator view, reflect current workspace).
    /// </summary>
    public async Task InitializeAsync()
    {
        // The persisted workspace is restored first so ApplyCurrentWorkspace enables the tree. The
        // workspace list is loaded next and selects it. Projects come last because they depend on
        // the current workspace.
        await _currentWorkspaceService.RestoreLastAsync(_api);
        ApplyCurrentWorkspace();
        await RefreshWorkspacesAsync();
        await RefreshProjectsAsync();
        NavigateToNode("Home");
    }

    private void OnNavigationViewChanged(object? sender, object? newView) => CurrentView = newView;

    private void OnCurrentWorkspaceChanged(object? sender, EventArgs e) => ApplyCurrentWorkspace();

    /// <summary>
    /// async void matches the event signature. RefreshWorkspacesAsync catches every exception, so
    /// nothing escapes the handler.
    /// </summary>
    private async void OnWorkspacesListChanged(object? sender, EventArgs e) => await RefreshWorkspacesAsync();

    private void ApplyCurrentWorkspace()
    {
        var current = _currentWorkspaceService.Current;
        CurrentWorkspace = current?.Name ?? "(none)";
        IsTreeEnabled = current is not null;

        // Tree-less (no workspace) -> clear selection
        if (current is null)
        {
            // Without a workspace the tree is disabled, so the view, the node selection and the
            // project row are all emptied.
            _navigationService.ClearView();
            SelectedNode = null;
            Projects.Clear();
        }

        // Keep the workspace selector in step with the persisted workspace without treating the
        // synchronization as another request from the user.
        var workspaceItem = current is null
            ? null
            : Workspaces.FirstOrDefault(x => x.Id == current.Id);
        // Only a different instance is assigned. Before the workspace list is loaded, as during
        // InitializeAsync, workspaceItem is null, and RefreshWorkspacesAsync selects the item
        // afterwards.
        if (!ReferenceEquals(SelectedWorkspace, workspaceItem))
        {
            _suppressWorkspaceSelectionEvent = true;
            SelectedWorkspace = workspaceItem;
            _suppressWorkspaceSelectionEvent = false;
        }

        // Asks WPF to re-query commands that rely on CommandManager. The generated relay commands
        // are refreshed through NotifyCanExecuteChangedFor on IsTreeEnabled.
        CommandManager.InvalidateRequerySuggested();
    }

    private async Task ActivateWorkspaceAsync(WorkspaceListItemDto? listItem)
    {
        // A null selection is handled as closing the workspace.
        if (listItem is null)
        {
            await _currentWorkspaceService.SetCurrentAsync(null);
            ApplyCurrentWorkspace();
            CurrentProject = "(none)";
            return;
        }

        try
        {
            // The persisted workspace is the full object used by project dialogs and Web Portal.
            var response = await _api.GetWorkspaceByIdAsync(listItem.Id);
            // Only a successful fetch changes the persisted workspace. An unsuccessful response
            // changes nothing and shows no message.
            if (response.Success && response.Data != null)
            {
                if (_currentWorkspaceService.Current?.Id != response.Data.Id)
                {
                    // Projects belong to one workspace, so the previous workspace's project is dropped.
                    _lastOpenedProject = null;
                    SelectedProject = null;
                    CurrentProject = "(none)";
                }
                await _currentWorkspaceService.SetCurrentAsync(response.Data);
                ApplyCurrentWorkspace();
                await RefreshProjectsAsync();
            }
        }
        catch (Refit.ApiException ex)
        {
            MessageBox.Show($"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}",
                "Open Workspace", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Populate the top row of the content browser from GET /api/v1/workspaces — the
    /// workspaces owned by this user.
    /// </summary>
    private async Task RefreshWorkspacesAsync()
    {
        try
        {
            // recent: false lists every workspace, not only the most recently updated ones.
            var response = await _api.GetWorkspacesAsync(recent: false);
            if (!response.Success || response.Data == null) return;

            // The list is cleared only after a successful response, so an offline or failed call
            // keeps the previous workspaces on screen.
            Workspaces.Clear();
            foreach (var workspace in response.Data.OrderBy(g => g.Name))
            {
                Workspaces.Add(workspace);
            }

            // Keep the browser in step with the workspace already chosen elsewhere
            // (the navigator tree or a previous "Open workspace").
            var active = _currentWorkspaceService.Current;
            if (active is not null)
            {
                // The flag is raised around this assignment for the same reason as in
                // ApplyCurrentWorkspace: re-selecting the active workspace after a reload is not a
                // user request to open it. With no current workspace the selection is left
                // untouched.
                _suppressWorkspaceSelectionEvent = true;
                SelectedWorkspace = Workspaces.FirstOrDefault(x => x.Id == active.Id);
                _suppressWorkspaceSelectionEvent = false;
            }
        }
        catch
        {
            // API offline — the header indicator already reports the connection state.
        }
    }

    /// <summary>
    /// Populate the second row of the content browser from GET /api/v1/projects filtered by the
    /// highlighted workspace, using the endpoint's pagination. Each project carries its most
    /// recent activity date (UpdatedAt) so the tile can show it.
    /// </summary>
    private async Task RefreshProjectsAsync()
    {
        // Cleared before the workspace check, so closing the workspace or a failed request leaves
        // the project row empty. It never goes on showing the previous workspace's projects.
        Projects.Clear();
        var groupId = _currentWorkspaceService.Current?.Id;
        if (groupId is null) return; // tree-less: projects only exist once a workspace is open

        try
        {
            // Only the first page, at most 200 projects, is read. Tiles are ordered with the most
            // recent UpdatedAt first.
            var response = await _api.GetProjectsAsync(groupId: groupId.Value, pageNumber: 1, pageSize: 200);
            if (response.Success && response.Data?.Items != null)
            {
                foreach (var project in response.Data.Items.OrderByDescending(p => p.UpdatedAt))
                {
                    Projects.Add(project);
                }
            }
        }
        catch
        {
            // API offline — the header indicator already reports the connection state.
        }
    }

    partial void OnSelectedNodeChanged(StageNode? value)
    {
        if (value == null)
        {
            _navigationService.ClearView();
            return;
        }

        // Navigate based on node name
        NavigateToNode(value.Name);
    }

    partial void OnSelectedWorkspaceChanged(WorkspaceListItemDto? value)
    {
        if (_suppressWorkspaceSelectionEvent) return;
        // Not awaited, since a property-change hook cannot wait. API errors are shown by
        // ActivateWorkspaceAsync itself.
        _ = ActivateWorkspaceAsync(value);
    }

    partial void OnSelectedProjectChanged(ProjectListItemDto? value)
    {
        // Re-navigating rebuilds the current project view so it loads the newly selected project.
        // A cleared selection leaves the view as it is, and other nodes ignore the change.
        if (value is null || SelectedNode is null) return;
        if (ProjectDependentNodes.Contains(SelectedNode.Name))
        {
            NavigateToNode(SelectedNode.Name);
        }
    }

    private void NavigateToNode(string nodeName)
    {
        switch (nodeName)
        {
            case "Home":
                // Home receives NavigateToNode so its links can open tree nodes by name.
                var homeView = new HomeView(NavigateToNode, CurrentUser);
                _navigationService.NavigateTo(homeView);
                break;

            case "Help":
                var authService = _serviceProvider.GetRequiredService<IAuthService>();
                var apiStatusService = _serviceProvider.GetRequiredService<IApiStatusService>();
                var helpViewModel = new HelpViewModel(authService, apiStatusService, NavigateToNode);
                var helpView = new HelpView
                {
                    DataContext = helpViewModel
                };
                _navigationService.NavigateTo(helpView);
                break;

            case "Stage 1: Workspace Setup":
                var stage1Overview = new Stage1OverviewView();
                _navigationService.NavigateTo(stage1Overview);
                break;

            case "Stage 2: Models":
                var stage2Overview = new Stage2OverviewView();
                _navigationService.NavigateTo(stage2Overview);
                break;

            case "Stage 3: Apps":
                var stage3Overview = new Stage3OverviewView();
                _navigationService.NavigateTo(stage3Overview);
                break;

            case "Security Settings":
                var securityVm = _serviceProvider.GetRequiredService<SecuritySettingsViewModel>();
                var securityView = new SecuritySettingsView { DataContext = securityVm };
                _navigationService.NavigateTo(securityView);
                break;

            case "Customer Registration":
                var customerView = new CustomerRegistrationView(_api);
                _navigationService.NavigateTo(customerView);
                break;

            case "Workspace Tables":
                var lookupVm = _serviceProvider.GetRequiredService<LookupTablesViewModel>();
                var lookupView = new LookupTablesView { DataContext = lookupVm };
                _navigationService.NavigateTo(lookupView);
                break;

            case "Document Templates":
                var docVm = _serviceProvider.GetRequiredService<DocumentTemplatesViewModel>();
                var docView = new DocumentTemplatesView { DataContext = docVm };
                _navigationService.NavigateTo(docView);
                break;

            case "Autopilot Settings":
                var autopilotVm = _serviceProvider.GetRequiredService<AutopilotSettingsViewModel>();
                var autopilotView = new AutopilotSettingsView { DataContext = autopilotVm };
                _navigationService.NavigateTo(autopilotView);
                break;

            case "Published Apps":
                var publishedVm = _serviceProvider.GetRequiredService<PublishedAppsViewModel>();
                var publishedView = new PublishedAppsView { DataContext = publishedVm };
                _navigationService.NavigateTo(publishedView);
                break;

            case "Model Specification":
                var explorerVm = _serviceProvider.GetRequiredService<ModelInstanceExplorerViewModel>();
                var explorerView = new ModelInstanceExplorerView { DataContext = explorerVm };
                _navigationService.NavigateTo(explorerView);
                break;

            case "Generation Jobs":
                var jobsVm = _serviceProvider.GetRequiredService<JobsViewModel>();
                var jobsView = new JobsView { DataContext = jobsVm };
                _navigationService.NavigateTo(jobsView);
                break;

            case "Model Dimensions":
                var modelRulesVm = _serviceProvider.GetRequiredService<ModelRulesViewModel>();
                var modelRulesView = new ModelRulesView { DataContext = modelRulesVm };
                // The view is shown first and its project load starts without being awaited.
                // Nothing is loaded when no project has been selected or opened.
                _navigationService.NavigateTo(modelRulesView);
                // The editor follows the project whose model is being explored (the clicked card);
                // only fall back to the last opened project when this view is reached from the tree.
                if ((SelectedProject ?? _lastOpenedProject) is { } modelRulesProject)
                    modelRulesVm.LoadProjectAsync(modelRulesProject.Id, modelRulesProject.Name);
                break;

            case "Model Features":
                var modelFeaturesVm = _serviceProvider.GetRequiredService<ModelFeaturesViewModel>();
                var modelFeaturesView = new ModelFeaturesView { DataContext = modelFeaturesVm };
                _navigationService.NavigateTo(modelFeaturesView);
                if ((SelectedProject ?? _lastOpenedProject) is { } modelFeaturesProject)
                    modelFeaturesVm.LoadProjectAsync(modelFeaturesProject.Id, modelFeaturesProject.Name);
                break;

            case "Model Custom Properties":
                var modelCustomPropertiesVm = _serviceProvider.GetRequiredService<ModelCustomPropertiesViewModel>();
                var modelCustomPropertiesView = new ModelCustomPropertiesView { DataContext = modelCustomPropertiesVm };
                _navigationService.NavigateTo(modelCustomPropertiesView);
                if ((SelectedProject ?? _lastOpenedProject) is { } modelCustomPropertiesProject)
                    modelCustomPropertiesVm.LoadProjectAsync(modelCustomPropertiesProject.Id, modelCustomPropertiesProject.Name);
                break;

            case "Variables":
                var varsVm = _serviceProvider.GetRequiredService<VariablesViewModel>();
                var varsView = new VariablesView { DataContext = varsVm };
                _navigationService.NavigateTo(varsView);
                if ((SelectedProject ?? _lastOpenedProject) is { } varsProject)
                    varsVm.LoadProjectAsync(varsProject.Id, varsProject.Name);
                break;

            case "Model Rules":
                var dimensionRulesVm = _serviceProvider.GetRequiredService<DimensionRulesViewModel>();
                var dimensionRulesView = new DimensionRulesView { DataContext = dimensionRulesVm };
                _navigationService.NavigateTo(dimensionRulesView);
                // Rules follow the project whose model is being explored.
                if ((SelectedProject ?? _lastOpenedProject) is { } dimensionRulesProject)
                    dimensionRulesVm.LoadProjectAsync(dimensionRulesProject.Id, dimensionRulesProject.Name);
                break;

            case "Web Portal":
                var webPortalVm = _serviceProvider.GetRequiredService<WebPortalViewModel>();
                var webPortalView = new WebPortalView { DataContext = webPortalVm };
                _navigationService.NavigateTo(webPortalView);
                break;

            case "Project Editor":
                var editorVm = _serviceProvider.GetRequiredService<ProjectEditorViewModel>();
                var editorView = new ProjectEditorView { DataContext = editorVm };
                _navigationService.NavigateTo(editorView);
                // An explicit project selection wins; otherwise keep the last opened one.
                if ((SelectedProject ?? _lastOpenedProject) is { } editorProject)
                    _ = editorVm.LoadProjectByIdAsync(editorProject.Id);
                break;

            // Any name without a case clears the content area.
            default:
                _navigationService.ClearView();
                break;
        }
    }

    /// <summary>
    /// File > New Workspace: create a new workspace owned by user (admin) from API and select it.
    /// </summary>
    [RelayCommand]
    private async Task NewWorkspace()
    {
        var dialogVm = _serviceProvider.GetRequiredService<NewWorkspaceDialogViewModel>();
        var workspace = NewWorkspaceDialog.ShowDialog(Application.Current.MainWindow, dialogVm);
        if (workspace is not null)
        {
            // Persist selection via current workspace service (shared across windows)
            await _currentWorkspaceService.SetCurrentAsync(workspace);
            await RefreshWorkspacesAsync();
            ApplyCurrentWorkspace();
            await RefreshProjectsAsync();
            // Listeners on the shared service are told the workspace list changed.
            _currentWorkspaceService.NotifyWorkspacesListChanged();
        }
    }

    /// <summary>
    /// File > Open Workspace: choose an existing workspace from the user's list (API) and select it.
    /// </summary>
    [RelayCommand]
    private async Task OpenWorkspace()
    {
        var dialogVm = _serviceProvider.GetRequiredService<OpenWorkspaceDialogViewModel>();
        var workspace = OpenWorkspaceDialog.ShowDialog(Application.Current.MainWindow, dialogVm);
        if (workspace is not null)
        {
            await _currentWorkspaceService.SetCurrentAsync(workspace);
            await RefreshWorkspacesAsync();
            ApplyCurrentWorkspace();
            await RefreshProjectsAsync();
        }
    }

    /// <summary>
    /// File > Close Workspace: deselect current workspace and return to tree-less mode.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCloseWorkspace))]
    private async Task CloseWorkspace()
    {
        await _currentWorkspaceService.SetCurrentAsync(null);
        ApplyCurrentWorkspace();
        CurrentProject = "(none)";
    }

    private bool CanCloseWorkspace() => IsTreeEnabled;

    /// <summary>
    /// Deletes a workspace from the content-browser list after confirmation. The API refuses the
    /// delete when the workspace still contains projects — the reason is shown to the user and the
    /// explicit force-delete (project + all its data) is offered from the same message box.
    /// </summary>
    [RelayCommand]
    private async Task DeleteWorkspace(WorkspaceListItemDto? item)
    {
        if (item is null) return;

        var confirm = MessageBox.Show(
            $"Delete workspace '{item.Name}'? This cannot be undone.\n\n" +
            "The API will reject the delete if the workspace still contains projects.",
            "Delete Workspace", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes) return;

        await TryDeleteWorkspaceAsync(item.Id, item.Name, force: false);
    }

    /// <summary>
    /// Renames a workspace from the content-browser list. Name, description, path and icon travel
    /// together in one update request because the API replaces them as a whole; only the name
    /// changes from what is currently stored.
    /// </summary>
    [RelayCommand]
    private async Task RenameWorkspace(WorkspaceListItemDto? item)
    {
        if (item is null) return;

        var newName = RenameDialog.Show(
            "Rename Workspace",
            $"New name for workspace '{item.Name}':",
            item.Name);
        // A null or blank answer, or the unchanged name, sends nothing.
        if (string.IsNullOrWhiteSpace(newName) || newName == item.Name) return;

        try
        {
            // The common dialog only carries the name; the rest must survive untouched.
            var current = (await _api.GetWorkspaceByIdAsync(item.Id)).Data
                ?? throw new InvalidOperationException("Workspace not found");

            // Only the name is trimmed. The other fields are copied unchanged from the fetched
            // workspace.
            var update = new UpdateWorkspaceRequest
            {
                Name = newName.Trim(),
                Description = current.Description,
                WorkspacePath = current.WorkspacePath,
                IconUrl = current.IconUrl
            };

            await _api.UpdateWorkspaceAsync(item.Id, update);

            // Keep the persisted selection in step when the renamed workspace is the current one.
            if (_currentWorkspaceService.Current?.Id == item.Id)
            {
                // The persisted object's name is updated in place, so the header shows the new
                // name without another fetch.
                _currentWorkspaceService.Current.Name = newName.Trim();
                ApplyCurrentWorkspace();
            }

            await RefreshWorkspacesAsync();
            _currentWorkspaceService.NotifyWorkspacesListChanged();
        }
        catch (Refit.ApiException ex)
        {
            MessageBox.Show($"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}",
                "Rename Workspace", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Rename Workspace", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task TryDeleteWorkspaceAsync(Guid workspaceId, string label, bool force)
    {
        try
        {
            // The first call is made without force. The API answers 409 when the workspace still
            // holds projects.
            await _api.DeleteWorkspaceAsync(workspaceId, force);

            // If the deleted workspace was the selected one, clear that back to root tree state
            if (_currentWorkspaceService.Current?.Id == workspaceId)
            {
                // The null workspace is persisted first, because ApplyCurrentWorkspace reads the
                // service back.
                await _currentWorkspaceService.SetCurrentAsync(null);
                ApplyCurrentWorkspace();
                CurrentProject = "(none)";
            }
            await RefreshWorkspacesAsync();
            _currentWorkspaceService.NotifyWorkspacesListChanged();
            MessageBox.Show($"Workspace '{label}' deleted successfully.", "Delete Workspace", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Refit.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict && !force)
        {
            // 409 – the workspace still contains projects. Offer the recursive force-delete
            // (project + all its data) as an explicit, confirmed second step.
            var reason = $"Workspace '{label}' still contains projects.";

            var confirmForce = MessageBox.Show(
                $"{reason}\n\nDelete the workspace AND the project with all its data?",
                "Delete Workspace", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Recurses once with force set. A second 409 no longer matches the filter above and is
            // shown as an API error.
            if (confirmForce == MessageBoxResult.Yes)
                await TryDeleteWorkspaceAsync(workspaceId, label, force: true);
        }
        catch (Refit.ApiException ex)
        {
            MessageBox.Show($"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}",
                "Delete Workspace", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Delete Workspace", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// File > Create Project: create a project in the current workspace (locked as active) and
    /// open the editor so publication can be activated right away.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCreateProject))]
    private async Task CreateProject()
    {
        // CanExecute only reflects IsTreeEnabled; this check still covers a null Current when the
        // command runs anyway.
        var workspace = _currentWorkspaceService.Current;
        if (workspace is null)
        {
            MessageBox.Show("Open or create a workspace first.", "Create Project",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var owner = Application.Current.MainWindow;

        var dialogResult = CreateProjectDialog.ShowDialog(owner);
        if (dialogResult is null) return;

        try
        {
            var request = new CreateProjectRequest
            {
                GroupId = workspace.Id,
                Code = dialogResult.ProjectCode,
                Name = dialogResult.ProjectName,
                Description = dialogResult.ProjectDescription
            };

            var response = await _api.CreateProjectAsync(request);

            if (!response.Success || response.Data == null)
            {
                MessageBox.Show(response.Message ?? "Failed to create project", "Create Project",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A null result from the publication dialog skips publishing. The project stays
            // created either way.
            if (dialogResult.PublishAfterCreate)
            {
                var publication = await ProjectPublicationDialog.ShowAsync(_api, response.Data.Id);
                if (publication is not null)
                    await _api.PublishProjectAsync(response.Data.Id, publication);
            }

            CurrentProject = $"{response.Data.Code} — {response.Data.Name}";

            await RefreshProjectsAsync();

            // Open the new project in the editor right after creation
            var openedProject = new ProjectListItemDto
            {
                Id = response.Data.Id,
                Code = response.Data.Code,
                Name = response.Data.Name,
                Description = response.Data.Description,
                Status = response.Data.Status,
                IconUrl = response.Data.IconUrl,
                Version = response.Data.Version,
                CreatedAt = response.Data.CreatedAt,
                UpdatedAt = response.Data.UpdatedAt
            };
            // _lastOpenedProject is set before SelectedProject because the selection change may
            // call NavigateToNode right away for a project-dependent node. The editor navigation
            // below then replaces that view.
            _lastOpenedProject = openedProject;
            SelectedProject = openedProject;
            var editorVm = _serviceProvider.GetRequiredService<ProjectEditorViewModel>();
            // Loaded from the create response, so the editor needs no further fetch.
            editorVm.LoadExistingProject(response.Data);
            var editorView = new ProjectEditorView { DataContext = editorVm };
            _navigationService.NavigateTo(editorView);
        }
        catch (Refit.ApiException ex)
        {
            MessageBox.Show($"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}",
                "Create Project", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Create Project", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private bool CanCreateProject() => IsTreeEnabled;

    /// <summary>Imports one SyviRa project package into the active workspace.</summary>
    [RelayCommand(CanExecute = nameof(CanCreateProject))]
    private async Task ImportProjectPackage()
    {
        var workspace = _currentWorkspaceService.Current;
        if (workspace is null) return;
        await ImportProjectPackageIntoWorkspaceAsync(workspace.Id, workspace.Name);
    }

    /// <summary>Imports one SyviRa project package into the workspace highlighted in the browser.</summary>
    [RelayCommand]
    private async Task ImportProjectIntoWorkspace(WorkspaceListItemDto? workspace)
    {
        if (workspace is null) return;
        await ImportProjectPackageIntoWorkspaceAsync(workspace.Id, workspace.Name);
    }

    private async Task ImportProjectPackageIntoWorkspaceAsync(Guid workspaceId, string workspaceName)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "SyviRa project (*.msproject.zip)|*.msproject.zip|ZIP (*.zip)|*.zip",
            Title = (IsSpanish ? "Importar proyecto en " : "Import project into ") + workspaceName
        };
        if (dialog.ShowDialog(Application.Current.MainWindow) != true) return;

        try
        {
            // The file stays open until the request has completed; await using closes it
            // afterwards, also on failure.
            await using var stream = File.OpenRead(dialog.FileName);
            var part = new Refit.StreamPart(
                stream,
                Path.GetFileName(dialog.FileName),
                "application/zip");
            var packages = _serviceProvider.GetRequiredService<IProjectPackagesApi>();
            var response = await packages.ImportProjectPackageAsync(part, workspaceId.ToString(), string.Empty);
            if (!response.Success)
                throw new InvalidOperationException(response.Message);

            await RefreshProjectsAsync();
            MessageBox.Show(IsSpanish ? "Proyecto importado como borrador." : "Project imported as a draft.");
        }
        catch (Refit.ApiException ex)
        {
            var message = IsSpanish ? "No se pudo importar el proyecto." : "Could not import the project.";
            try
            {
                // A string "message" property in the API's JSON error body replaces the default
                // text. A missing body is parsed as an empty object, and a body that is not JSON
                // keeps the default.
                using var doc = System.Text.Json.JsonDocument.Parse(ex.Content ?? "{}");
                if (doc.RootElement.TryGetProperty("message", out var value)
                    && value.ValueKind == System.Text.Json.JsonValueKind.String)
                    message = value.GetString() ?? message;
            }
            catch (System.Text.Json.JsonException)
            {
            }
            MessageBox.Show(message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Saves a complete executable ZIP containing every project of the workspace and its data.
    /// </summary>
    [RelayCommand]
    private async Task ExportWorkspacePackage(WorkspaceListItemDto? targetWorkspace)
    {
        // The card's workspace wins over the browser selection.
        var workspace = targetWorkspace ?? SelectedWorkspace;
        if (workspace is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona un workspace primero." : "Select a workspace first.");
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "SyviRa workspace (*.msworkspace.zip)|*.msworkspace.zip",
            FileName = workspace.Code + ".msworkspace.zip"
        };
        if (dialog.ShowDialog(Application.Current.MainWindow) != true) return;

        // The download goes to a uniquely named file next to the target and replaces the target
        // only once it is complete. A failed export therefore leaves any existing package at that
        // path intact. The finally block deletes the temporary file whenever it is still there,
        // including after a failure.
        var temporary = dialog.FileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            var packages = _serviceProvider.GetRequiredService<IProjectPackagesApi>();
            using var response = await packages.ExportWorkspacePackageAsync(workspace.Id);
            if (!response.IsSuccessStatusCode)
            {
                var message = IsSpanish
                    ? "No se pudo exportar el workspace."
                    : "Could not export the workspace.";
                try
                {
                    // The body is read as text only for a failed status, with the same "message"
                    // extraction as for imports.
                    using var doc = System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                    if (doc.RootElement.TryGetProperty("message", out var value)
                        && value.ValueKind == System.Text.Json.JsonValueKind.String)
                        message = value.GetString() ?? message;
                }
                catch (System.Text.Json.JsonException)
                {
                }
                throw new InvalidOperationException(message);
            }

            // The output stream is closed at the end of this block, before File.Move below. A file
            // still open for writing could not be moved over the target.
            await using (var output = File.Create(temporary))
                await response.Content.CopyToAsync(output);

            File.Move(temporary, dialog.FileName, overwrite: true);
            MessageBox.Show(
                (IsSpanish ? "Workspace exportado en:\n" : "Workspace exported to:\n") + dialog.FileName,
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    /// <summary>
    /// Picks a workspace image and uploads it as the workspace's icon.
    /// </summary>
    [RelayCommand]
    private async Task ChooseWorkspaceImage(WorkspaceListItemDto? workspace)
    {
        if (workspace is null) return;

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Images (*.png;*.jpg;*.jpeg;*.gif)|*.png;*.jpg;*.jpeg;*.gif"
        };
        if (dialog.ShowDialog(Application.Current.MainWindow) != true) return;

        try
        {
            using var input = File.OpenRead(dialog.FileName);
            // Only .png and .gif are mapped explicitly. Every other extension, including .jpg and
            // .jpeg from the filter, is sent as image/jpeg.
            var contentType = Path.GetExtension(dialog.FileName).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".gif" => "image/gif",
                _ => "image/jpeg"
            };
            var part = new Refit.StreamPart(input, Path.GetFileName(dialog.FileName), contentType);
            var response = await _api.UploadWorkspaceIconAsync(workspace.Id, part);
            if (!response.Success)
                throw new InvalidOperationException(response.Message);

            // The list is reloaded here so the new icon shows. Other listeners on the service are
            // told the workspace list changed.
            await RefreshWorkspacesAsync();
            _currentWorkspaceService.NotifyWorkspacesListChanged();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Saves a complete executable ZIP of the project's model, annotations and attached files.
    /// </summary>
    [RelayCommand]
    private async Task ExportProjectPackage(ProjectListItemDto? targetProject)
    {
        // The card's project is used first, then the browser selection, then the last opened
        // project.
        var project = targetProject ?? SelectedProject ?? _lastOpenedProject;
        if (project is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona o abre un proyecto primero." : "Select or open a project first.");
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "SyviRa project (*.msproject.zip)|*.msproject.zip",
            FileName = project.Code + ".msproject.zip"
        };
        if (dialog.ShowDialog(Application.Current.MainWindow) != true) return;

        // Same scheme as the workspace export: write a uniquely named temporary file, move it over
        // the chosen path only after the whole download, and delete it in finally if it is still
        // there.
        var temporary = dialog.FileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await DownloadProjectPackageAsync(project.Id, temporary);

            File.Move(temporary, dialog.FileName, overwrite: true);
            MessageBox.Show(
                (IsSpanish ? "Proyecto exportado en:\n" : "Project exported to:\n") + dialog.FileName,
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    /// <summary>
    /// File > Open Project: choose an existing project (API) within the current workspace and select it.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCreateProject))]
    private async Task OpenProject()
    {
        var workspace = _currentWorkspaceService.Current;
        if (workspace is null)
        {
            MessageBox.Show("Open or create a workspace first.", "Open Project",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var owner = Application.Current.MainWindow;

        var dialogVm = _serviceProvider.GetRequiredService<OpenProjectDialogViewModel>();
        var project = OpenProjectDialog.ShowDialog(owner, dialogVm);
        if (project is not null)
        {
            CurrentProject = $"{project.Code} — {project.Name}";
            var openedProject = new ProjectListItemDto
            {
                Id = project.Id,
                Code = project.Code,
                Name = project.Name,
                Description = project.Description ?? string.Empty,
                Status = project.Status,
                IconUrl = project.IconUrl,
                Version = project.Version,
                CreatedAt = project.CreatedAt,
                UpdatedAt = project.UpdatedAt
            };
            // Same order as after creating a project: the fallback is set before the selection
            // that may re-navigate, and the editor view is shown last.
            _lastOpenedProject = openedProject;
            SelectedProject = openedProject;
            var editorVm = _serviceProvider.GetRequiredService<ProjectEditorViewModel>();
            editorVm.LoadExistingProject(project);
            var editorView = new ProjectEditorView { DataContext = editorVm };
            _navigationService.NavigateTo(editorView);
        }
    }

    /// <summary>
    /// File > Close Project: close the currently opened project (clear project context).
    /// </summary>
    [RelayCommand]
    private void CloseProject()
    {
        // Only the header and the content view are cleared. SelectedProject and _lastOpenedProject
        // are kept, so project views opened from the tree afterwards still load that project.
        CurrentProject = "(none)";
        _navigationService.ClearView();
    }

    /// <summary>
    /// Clicking a project card selects the project and opens it in the editor.
    /// </summary>
    [RelayCommand]
    private async Task OpenProjectFromList(ProjectListItemDto? item)
    {
        if (item is null) return;

        CurrentProject = $"{item.Code} — {item.Name}";
        // Recorded before the fetch, so the tree views follow this project even if loading the
        // editor fails.
        _lastOpenedProject = item;
        SelectedProject = item;

        try
        {
            var response = await _api.GetProjectByIdAsync(item.Id);
            var editorVm = _serviceProvider.GetRequiredService<ProjectEditorViewModel>();
            if (response.Success && response.Data != null)
            {
                editorVm.LoadExistingProject(response.Data);
            }
            else
            {
                // When the API does not return the project, the editor is initialised as a new
                // project from the card's code, name and description.
                editorVm.InitializeNewProject(item.Code, item.Name, item.Description);
            }
            var editorView = new ProjectEditorView { DataContext = editorVm };
            _navigationService.NavigateTo(editorView);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Open Project", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Project > Delete project: confirms, deletes the project through the API and refreshes the
    /// content-browser row. When the API refuses because the project still has model instances,
    /// the force-delete is offered as a second, confirmed step.
    /// </summary>
    [RelayCommand]
    private async Task DeleteProject(ProjectListItemDto? item)
    {
        if (item is null) return;

        var confirm = System.Windows.MessageBox.Show(
            $"Delete project '{item.Name}'? This cannot be undone.",
            "Delete Project",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning);
        if (confirm != System.Windows.MessageBoxResult.Yes) return;

        try
        {
            // The first delete is sent without force. A 409 means the project still has model
            // instances.
            await _api.DeleteProjectAsync(item.Id);
            await RefreshProjectsAsync();
            MessageBox.Show($"Project '{item.Name}' deleted successfully.", "Delete Project", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Refit.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict)
        {
            // 409 – the project still has model instances. Offer the recursive force-delete
            // (project + all its models/jobs/data) as an explicit, confirmed second step.
            var confirmForce = System.Windows.MessageBox.Show(
                $"Project '{item.Name}' has model instances. Delete the project AND all its models, jobs and documents?",
                "Delete Project",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Warning);
            // Declining the second question ends here without a message.
            if (confirmForce != System.Windows.MessageBoxResult.Yes) return;

            try
            {
                await _api.DeleteProjectAsync(item.Id, force: true);
                await RefreshProjectsAsync();
                MessageBox.Show($"Project '{item.Name}' and all its models deleted.", "Delete Project", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exForce)
            {
                MessageBox.Show(exForce.Message, "Delete Project", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Refit.ApiException ex)
        {
            MessageBox.Show($"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}", "Delete Project", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Delete Project", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private bool CanPublishWorkspaceProjects() => !IsWorkspacePublishRunning;

    /// <summary>
    /// Publishes every draft project found in the highlighted workspace, one after another, from
    /// the content browser.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPublishWorkspaceProjects))]
    private async Task PublishWorkspaceProjects(WorkspaceListItemDto? targetWorkspace)
    {
        var workspace = targetWorkspace ?? SelectedWorkspace;
        if (workspace is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona un workspace primero." : "Select a workspace first.");
            return;
        }

        List<ProjectListItemDto> projects;
        try
        {
            // Read from the API rather than from Projects, because the target may not be the
            // current workspace. Only the first page of up to 200 projects is considered.
            var response = await _api.GetProjectsAsync(groupId: workspace.Id, pageNumber: 1, pageSize: 200);
            if (!response.Success)
                throw new InvalidOperationException(response.Message);
            // A successful response without data is treated as a workspace with no projects.
            projects = response.Data?.Items ?? new List<ProjectListItemDto>();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Publishing an already-published project would simply fail, so only drafts are published.
        var pending = projects
            .Where(p => !p.PublicationActive && p.Status != ArchivedProjectStatus)
            .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Nothing is asked or published when no project qualifies. A workspace with no projects at
        // all gets its own message.
        if (pending.Count == 0)
        {
            MessageBox.Show(projects.Count == 0
                    ? (IsSpanish ? "Este workspace no tiene proyectos." : "This workspace has no projects.")
                    : (IsSpanish ? $"Todos los proyectos de «{workspace.Name}» ya están publicados."
                                 : $"All projects in \"{workspace.Name}\" are already published."),
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The publication settings are asked for once for all pending projects (no project id,
        // their count and the workspace name) and the same request is sent for every project in
        // the loop.
        var publication = await ProjectPublicationDialog.ShowAsync(
            _api, null, pending.Count, workspace.Name);
        if (publication is null) return;

        var published = new List<string>();
        var failed = new List<string>();
        var notAttempted = new List<string>();
        var quotaExhausted = false;

        // Disables PublishWorkspaceProjectsCommand through its CanExecute, so a second batch
        // cannot start while this one awaits. The finally block re-enables it and restores the
        // cursor even if the loop throws.
        IsWorkspacePublishRunning = true;
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            foreach (var project in pending)
            {
                if (quotaExhausted)
                {
                    notAttempted.Add(project.Name);
                    continue;
                }

                var publishResult = await PublishProjectForBatchAsync(project.Id, publication);
                if (publishResult.Succeeded) published.Add(project.Name);
                else failed.Add($"{project.Name}: {publishResult.Reason}");
                // Assigned after every attempt. Once true, the loop only adds the remaining names
                // to notAttempted and makes no further calls, so it cannot turn false again.
                quotaExhausted = publishResult.QuotaExhausted;
            }
        }
        finally
        {
            Mouse.OverrideCursor = null;
            IsWorkspacePublishRunning = false;
        }

        await RefreshProjectsAsync();

        // Counted from the list read before publishing. Projects published by this run appear only
        // under Published, not here as well.
        var alreadyPublished = projects.Count(p => p.PublicationActive);
        MessageBox.Show(PublishAllSummary(workspace.Name, published, failed, notAttempted, alreadyPublished),
            "SyviRa", MessageBoxButton.OK,
            failed.Count == 0 ? MessageBoxImage.Information : MessageBoxImage.Warning);
    }

    /// <summary>
    /// Publishes a single project and reports a short reason when it did not come out published.
    /// This never throws: the batch keeps going after a failed project and reports the reason in
    /// its summary instead of one message box per error.
    /// </summary>
    private async Task<(bool Succeeded, string Reason, bool QuotaExhausted)> PublishProjectForBatchAsync(
        Guid projectId, PublishProjectRequest publication)
    {
        try
        {
            var response = await _api.PublishProjectAsync(projectId, publication);
            // A successful response is not enough on its own: the returned project must report
            // PublicationActive. Otherwise the API's message, or a default reason, is recorded.
            if (response.Success && response.Data?.PublicationActive == true)
                return (true, string.Empty, false);

            return (
                false,
                response.Message ?? (IsSpanish ? "no se ha activado la publicación" : "publication not activated"),
                false);
        }
        catch (Refit.ApiException ex)
        {
            // The reason is taken from a string "message" property of the JSON error body. A
            // missing body is parsed as an empty object, and a body that is not JSON keeps this
            // default text.
            var message = IsSpanish ? "no se pudo publicar" : "could not publish";
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(ex.Content ?? "{}");
                if (doc.RootElement.TryGetProperty("message", out var value)
                    && value.ValueKind == System.Text.Json.JsonValueKind.String)
                    message = value.GetString() ?? message;
            }
            catch (System.Text.Json.JsonException)
            {
            }
            // Only the publication limits are batch-ending; a project without a model or
            // user interface must not leave the next projects unpublished.
            return (false, message, ex.StatusCode == System.Net.HttpStatusCode.Conflict);
        }
        catch (Exception ex)
        {
            return (false, ex.Message, false);
        }
    }

    private string PublishAllSummary(string workspaceName, List<string> published, List<string> failed,
        List<string> notAttempted, int alreadyPublished)
    {
        var lines = new System.Text.StringBuilder();
        lines.AppendLine(IsSpanish
            ? $"Publicación de «{workspaceName}»"
            : $"Publishing \"{workspaceName}\"");
        lines.AppendLine();
        lines.AppendLine(IsSpanish ? $"Publicados: {published.Count}" : $"Published: {published.Count}");
        foreach (var name in published) lines.AppendLine($"  • {name}");
        if (alreadyPublished > 0)
            lines.AppendLine(IsSpanish ? $"Ya estaban publicados: {alreadyPublished}" : $"Already published: {alreadyPublished}");
        if (failed.Count > 0)
        {
            lines.AppendLine();
            lines.AppendLine(IsSpanish ? $"No publicados: {failed.Count}" : $"Not published: {failed.Count}");
            foreach (var reason in failed) lines.AppendLine($"  • {reason}");
        }
        if (notAttempted.Count > 0)
        {
            lines.AppendLine();
            lines.AppendLine(IsSpanish
                ? $"Se ha agotado el cupo. Quedan sin publicar: {notAttempted.Count}"
                : $"The quota ran out. Left unpublished: {notAttempted.Count}");
            foreach (var name in notAttempted) lines.AppendLine($"  • {name}");
        }
        // TrimEnd drops the trailing line break left by the last AppendLine.
        return lines.ToString().TrimEnd();
    }

    private bool CanUploadToServer() => !IsServerUploadRunning;

    /// <summary>
    /// A timestamped folder under LocalApplicationData for the objects an upload replaces on the
    /// server. Nothing is written until the first replaced object is found.
    /// </summary>
    private static string NewServerBackupFolder(RemoteServerSettings server) =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SyviRa", "server-backups",
            $"{server.Server.Host}-{server.Server.Port}",
            DateTime.Now.ToString("yyyyMMdd-HHmmss"));

    /// <summary>
    /// Builds the project package from the local API and uploads it to the server configured on
    /// the Web Portal page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUploadToServer))]
    private async Task UploadProjectToServer(ProjectListItemDto? targetProject)
    {
        // The project is uploaded under the current workspace's code, name and description.
        var project = targetProject ?? SelectedProject;
        if (project is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona un proyecto primero." : "Select a project first.");
            return;
        }

        var workspace = _currentWorkspaceService.Current;
        // Without a current workspace the command ends without a message.
        if (workspace is null) return;

        await UploadToServerAsync(
            workspace.Code, workspace.Name, workspace.Description,
            new[] { project });
    }

    [RelayCommand(CanExecute = nameof(CanUploadToServer))]
    private async Task UploadWorkspaceToServer(WorkspaceListItemDto? targetWorkspace)
    {
        var workspace = targetWorkspace ?? SelectedWorkspace;
        if (workspace is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona un workspace primero." : "Select a workspace first.");
            return;
        }

        // Every project is passed on, drafts and archived ones included. Null means an error or an
        // empty workspace was already reported.
        var projects = await LoadWorkspaceProjectsAsync(workspace);
        if (projects is null) return;

        await UploadToServerAsync(workspace.Code, workspace.Name, workspace.Description, projects);
    }

    /// <summary>
    /// The workspace's projects with their states, shared by the upload and the web synchronization.
    /// Returns null (after telling the user why) when there is nothing to work on.
    /// </summary>
    private async Task<List<ProjectListItemDto>?> LoadWorkspaceProjectsAsync(WorkspaceListItemDto workspace)
    {
        List<ProjectListItemDto> projects;
        try
        {
            var response = await _api.GetProjectsAsync(groupId: workspace.Id, pageNumber: 1, pageSize: 200);
            if (!response.Success)
                throw new InvalidOperationException(response.Message);
            projects = response.Data?.Items ?? new List<ProjectListItemDto>();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyviRa", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }

        if (projects.Count == 0)
        {
            MessageBox.Show(IsSpanish ? "Este workspace no tiene proyectos." : "This workspace has no projects.",
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }
        return projects;
    }

    /// <summary>
    /// The saved server, or null with an explanation when there is nothing valid to upload to.
    /// </summary>
    private async Task<RemoteServerSettings?> LoadRemoteServerAsync()
    {
        var settingsService = _serviceProvider.GetRequiredService<ISettingsService>();
        var server = RemoteServerSettings.From(await settingsService.LoadAsync());
        if (server is null)
        {
            MessageBox.Show(IsSpanish
                    ? "Configura la dirección, el usuario y la contraseña del servidor en Web Portal → Publicación en servidor."
                    : "Set the server address, user and password in Web Portal → Server publication.",
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }

        // A loopback address is refused because the upload would target this same computer.
        if (server.Server.IsLoopback)
        {
            MessageBox.Show(IsSpanish
                    ? "El servidor configurado en Web Portal es este mismo equipo. Indica la dirección del servidor de destino."
                    : "The server set in Web Portal is this computer. Enter the address of the destination server.",
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }

        return server;
    }

    private async Task UploadToServerAsync(
        string workspaceCode, string workspaceName, string? workspaceDescription,
        IReadOnlyList<ProjectListItemDto> projects)
    {
        var server = await LoadRemoteServerAsync();
        if (server is null) return;

        // Nothing contacts the server until the user confirms.
        if (MessageBox.Show(
                ServerUploadReport.Confirmation(projects.Count, workspaceName, server, IsSpanish),
                "SyviRa", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

        var results = new List<ServerUploadResult>();
        IsServerUploadRunning = true;
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            using var remote = new RemoteServerClient(server.Server);
            // Login and the list of server project codes happen once per batch, before any project
            // is touched.
            await remote.LoginAsync(server.Email, server.Password);

            // Only the codes are needed, to recognise projects already held on the server.
            var onServer = await remote.GetProjectCodesAsync();
            // Filled by the callback passed to UploadProjectAsync on the first project that is
            // actually imported, then reused. When every project is already on the server, the
            // workspace is never created or looked up there.
            Guid? remoteWorkspaceId = null;

            // Progress is one-based: the third of 10 projects is shown as 3 of 10.
            for (var index = 0; index < projects.Count; index++)
            {
                var project = projects[index];
                ServerUploadStatus = ServerUploadReport.Progress(index + 1, projects.Count, project.Code, IsSpanish);

                // Projects are matched by code only. A code already held by the server is skipped,
                // never replaced.
                if (onServer.Contains(project.Code))
                {
                    results.Add(new ServerUploadResult(project.Code, ServerUploadOutcome.AlreadyOnServer));
                    continue;
                }

                var result = await UploadProjectAsync(remote, project, server, async () =>
                    remoteWorkspaceId ??= await remote.EnsureWorkspaceAsync(
                        workspaceCode, workspaceName, workspaceDescription), workspaceName);
                results.Add(result);

                // Drafts and projects uploaded but not published count as present too. A later
                // project with the same code in this batch is then reported as already on the
                // server instead of being imported twice.
                if (result.Outcome != ServerUploadOutcome.Failed)
                    onServer.Add(project.Code);
            }
        }
        catch (Exception ex)
        {
            // An exception here, a failed login included, ends the whole loop. The results
            // collected so far are kept and followed by one "Server" failure entry.
            results.Add(new ServerUploadResult(IsSpanish ? "Servidor" : "Server", ServerUploadOutcome.Failed, ex.Message));
        }
        finally
        {
            ServerUploadStatus = string.Empty;
            Mouse.OverrideCursor = null;
            IsServerUploadRunning = false;
        }

        MessageBox.Show(
            ServerUploadReport.Summary(results, server.Server, IsSpanish),
            "SyviRa", MessageBoxButton.OK,
            ServerUploadReport.HasProblems(results) ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }

    /// <summary>
    /// One project: upload its package, then publish it on the server when it is published here.
    /// Any other project stays a draft on the server.
    /// </summary>
    private async Task<ServerUploadResult> UploadProjectAsync(
        RemoteServerClient remote, ProjectListItemDto project, RemoteServerSettings server,
        Func<Task<Guid>> remoteWorkspace, string workspaceName)
    {
        // A new temporary name per project, so one upload never reads another's package.
        var package = Path.Combine(Path.GetTempPath(), $"syvira-upload-{Guid.NewGuid():N}.msproject.zip");
        try
        {
            var localResponse = await _api.GetProjectByIdAsync(project.Id);
            if (!localResponse.Success || localResponse.Data is null)
                throw new InvalidOperationException(localResponse.Message);
            var local = localResponse.Data;

            // Called only after the local project was read successfully, so a project that cannot
            // be read here never causes the remote workspace to be created.
            var workspaceId = await remoteWorkspace();
            await DownloadProjectPackageAsync(project.Id, package);
            var remoteProjectId = await remote.ImportProjectAsync(package, workspaceId);

            // Only a locally published project goes on to publishing on the server. Every other
            // status is imported and stays a draft there.
            if (local.Status != ProjectStatusAdmin.Published)
                return new ServerUploadResult(project.Code, ServerUploadOutcome.UploadedDraft);

            // Publishing is caught separately, so the project still counts as uploaded. The result
            // is UploadedNotPublished with the reason, not Failed.
            try
            {
                await remote.PublishProjectAsync(remoteProjectId,
                    RemoteServerSettings.PublicationCustomer(local.PublishedCustomerName, workspaceName),
                    server.PublicationDomain);
                return new ServerUploadResult(project.Code, ServerUploadOutcome.Published);
            }
            catch (Exception ex)
            {
                // A working model with a live address beats an imported project that fails silently.
                return new ServerUploadResult(project.Code, ServerUploadOutcome.UploadedNotPublished, ex.Message);
            }
        }
        catch (Exception ex)
        {
            // A failure while reading the local project, downloading or importing is reported for
            // this project only. The batch goes on with the next one.
            return new ServerUploadResult(project.Code, ServerUploadOutcome.Failed, ex.Message);
        }
        finally
        {
            // Errors while deleting the temporary package are swallowed so they cannot replace the
            // result already returned.
            try { if (File.Exists(package)) File.Delete(package); }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    private async Task DownloadProjectPackageAsync(Guid projectId, string path)
    {
        var packages = _serviceProvider.GetRequiredService<IProjectPackagesApi>();
        using var response = await packages.ExportProjectPackageAsync(projectId);
        if (!response.IsSuccessStatusCode)
        {
            var message = IsSpanish ? "No se pudo exportar el proyecto." : "Could not export the project.";
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                if (doc.RootElement.TryGetProperty("message", out var value)
                    && value.ValueKind == System.Text.Json.JsonValueKind.String)
                    message = value.GetString() ?? message;
            }
            catch (System.Text.Json.JsonException)
            {
            }
            throw new InvalidOperationException(message);
        }
        // Declared with await using at method scope, so the file is flushed and closed when this
        // method returns. Callers can then move or upload it.
        await using var output = File.Create(path);
        await response.Content.CopyToAsync(output);
    }

    /// <summary>
    /// Makes the server's platform tables and documents match this computer's. What would change
    /// is shown first and applied only after confirmation; replaced objects are kept in a local
    /// backup folder.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUploadToServer))]
    private async Task UploadSetupToServer()
    {
        var server = await LoadRemoteServerAsync();
        if (server is null) return;

        // Named before anything is done, and the same name is still there afterwards.
        var backupFolder = NewServerBackupFolder(server);

        // The backup folder name ends in the local time to the second. Two runs against the same
        // host and port within one second share a folder.
        IReadOnlyList<SetupSyncResult>? results = null;
        string? failure = null;

        IsServerUploadRunning = true;
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            using var remote = new RemoteServerClient(server.Server);
            ServerUploadStatus = SetupSyncReport.Checking(IsSpanish);
            await remote.LoginAsync(server.Email, server.Password);

            var sync = new SetupSync(remote, _api, IsSpanish);
            var plan = await sync.CheckAsync();

            // The busy cursor and status are cleared before the confirmation box, so the user is
            // not shown a busy state while deciding. The cursor is set again only after Yes.
            ServerUploadStatus = string.Empty;
            Mouse.OverrideCursor = null;

            if (!plan.Any(item => item.HasWork))
            {
                MessageBox.Show(SetupSyncReport.NothingToDo(plan, server.Server, IsSpanish),
                    "SyviRa", MessageBoxButton.OK, MessageBoxImage.Information);
                // Returning here, or on No below, still runs the finally block. Results stays
                // null, so no summary is shown.
                return;
            }

            if (MessageBox.Show(SetupSyncReport.Confirmation(plan, server, backupFolder, IsSpanish),
                    "SyviRa", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            Mouse.OverrideCursor = Cursors.Wait;
            results = await sync.ApplyAsync(plan, backupFolder,
                (index, count, name) =>
                    ServerUploadStatus = SetupSyncReport.Uploading(index, count, name, IsSpanish));
        }
        catch (Exception ex)
        {
            failure = ex.Message;
        }
        finally
        {
            ServerUploadStatus = string.Empty;
            Mouse.OverrideCursor = null;
            IsServerUploadRunning = false;
        }

        if (failure is not null)
        {
            MessageBox.Show(SetupSyncReport.Failure(server.Server, failure, IsSpanish),
                "SyviRa", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Null when nothing needed doing or the user declined; those cases already showed their
        // own message or none.
        if (results is null) return;

        // An empty backup folder is not reported as if there were something to review in it.
        var replaced = Directory.Exists(backupFolder) && Directory.EnumerateFileSystemEntries(backupFolder).Any();

        // The backup folder is mentioned only when it exists and holds at least one file or
        // subfolder. It is created only when the first replaced object is found.
        MessageBox.Show(SetupSyncReport.Summary(results, server.Server, replaced ? backupFolder : null, IsSpanish),
            "SyviRa", MessageBoxButton.OK,
            SetupSyncReport.HasProblems(results) ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }

    /// <summary>
    /// Synchronizes the selected project of the current workspace with the server configured on
    /// the Web Portal page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUploadToServer))]
    private async Task SyncProjectToWeb(ProjectListItemDto? targetProject)
    {
        var project = targetProject ?? SelectedProject;
        if (project is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona un proyecto primero." : "Select a project first.");
            return;
        }

        var workspace = _currentWorkspaceService.Current;
        if (workspace is null) return;

        await SyncToWebAsync(workspace.Code, workspace.Name, workspace.Description,
            new[] { project });
    }

    [RelayCommand(CanExecute = nameof(CanUploadToServer))]
    private async Task SyncWorkspaceToWeb(WorkspaceListItemDto? targetWorkspace)
    {
        var workspace = targetWorkspace ?? SelectedWorkspace;
        if (workspace is null)
        {
            MessageBox.Show(IsSpanish ? "Selecciona un workspace primero." : "Select a workspace first.");
            return;
        }

        var projects = await LoadWorkspaceProjectsAsync(workspace);
        if (projects is null) return;

        await SyncToWebAsync(workspace.Code, workspace.Name, workspace.Description, projects);
    }

    private async Task SyncToWebAsync(
        string workspaceCode, string workspaceName, string? workspaceDescription,
        IReadOnlyList<ProjectListItemDto> projects)
    {
        var server = await LoadRemoteServerAsync();
        if (server is null) return;

        // Named before anything is done, and the same name is still there afterwards.
        var backupFolder = NewServerBackupFolder(server);

        var results = new List<ServerUploadResult>();
        IsServerUploadRunning = true;
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            using var remote = new RemoteServerClient(server.Server);
            // Neither reader uses the cancellation token. Both adapt existing methods to the
            // delegate shapes WebSync takes.
            Func<Guid, CancellationToken, Task<ProjectDto>> localProject = LoadLocalProjectAsync;
            var download = (Guid id, string path, CancellationToken _) => DownloadProjectPackageAsync(id, path);
            // Null when the storage configuration cannot be read or has neither path set.
            var localRoot = await LocalBundlesRootAsync();

            using var sync = new WebSync(remote, localProject, download, localRoot, IsSpanish, _api);
            await remote.LoginAsync(server.Email, server.Password);

            // Look at the server first.
            var plan = await sync.CheckAsync(projects,
                (index, count, code) => ServerUploadStatus = ServerUploadReport.Checking(index, count, code, IsSpanish));

            // The question is asked only when the plan has work. Otherwise ApplyAsync runs
            // straight away over the plan without confirmation.
            if (plan.Any(item => item.HasWork))
            {
                ServerUploadStatus = string.Empty;
                Mouse.OverrideCursor = null;
                if (MessageBox.Show(
                        ServerUploadReport.WebSyncConfirmation(plan, workspaceName, server, backupFolder, IsSpanish),
                        "SyviRa", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                Mouse.OverrideCursor = Cursors.Wait;
            }

            // The remote workspace is ensured lazily, at most once per synchronization, and only
            // if ApplyAsync calls the callback.
            Guid? remoteWorkspaceId = null;
            var remoteWorkspace = async () => remoteWorkspaceId ??= await remote.EnsureWorkspaceAsync(
                workspaceCode, workspaceName, workspaceDescription);

            // Each model is published for its own customer, or else for the workspace.
            var customer = (WebSyncItem item) =>
                RemoteServerSettings.PublicationCustomer(item.Local?.PublishedCustomerName, workspaceName);
            results.AddRange(await sync.ApplyAsync(plan, remoteWorkspace, customer, server.PublicationDomain,
                backupFolder,
                (index, count, code) => ServerUploadStatus = ServerUploadReport.Updating(index, count, code, IsSpanish)));
        }
        catch (Exception ex)
        {
            results.Add(new ServerUploadResult(IsSpanish ? "Servidor" : "Server", ServerUploadOutcome.Failed, ex.Message));
        }
        finally
        {
            ServerUploadStatus = string.Empty;
            Mouse.OverrideCursor = null;
            IsServerUploadRunning = false;
        }

        // An empty folder is not listed as if there were something to review in it.
        var replaced = Directory.Exists(backupFolder) && Directory.EnumerateFiles(backupFolder).Any();

        // Here only files directly inside the folder count. Subfolders alone do not make it
        // reported.
        MessageBox.Show(
            ServerUploadReport.Summary(results, server.Server, IsSpanish, replaced ? backupFolder : null),
            "SyviRa", MessageBoxButton.OK,
            ServerUploadReport.HasProblems(results) ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }

    /// <summary>The local API's answer for one project — the synchronization's reader.</summary>
    private async Task<ProjectDto> LoadLocalProjectAsync(Guid projectId, CancellationToken ct)
    {
        var response = await _api.GetProjectByIdAsync(projectId);
        if (!response.Success || response.Data is null)
            throw new InvalidOperationException(response.Message);
        return response.Data;
    }

    /// <summary>
    /// Where this computer keeps the packages it activated, read from the API's storage
    /// configuration. Null when there is nothing there to compare against.
    /// </summary>
    private async Task<string?> LocalBundlesRootAsync()
    {
        try
        {
            var storage = await _api.GetStorageConfigAsync();
            // Null only when both paths are blank. Otherwise both are passed on, and either one
            // may still be blank.
            return string.IsNullOrWhiteSpace(storage.RootPath) && string.IsNullOrWhiteSpace(storage.WebPath)
                ? null
                : ConfiguratorBundle.LocalBundlesRoot(storage.WebPath, storage.RootPath);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Shows the licence window.
    /// </summary>
    [RelayCommand]
    private void OpenLicense()
    {
        var dialog = new LicenseWindow(_api, IsSpanish)
        {
            Owner = Application.Current.MainWindow
        };
        dialog.ShowDialog();
    }

    /// <summary>
    /// Language: switch the whole GUI between Spanish and English; the choice is kept on disk.
    /// </summary>
    [RelayCommand]
    private void ToggleLanguage() => IsSpanish = !IsSpanish;

    /// <summary>
    /// Whether the GUI is shown in Spanish.
    /// </summary>
    public bool IsSpanish
    {
        get => _isSpanish;
        set
        {
            // SetProperty returns false for an unchanged value, so the language is stored and the
            // label refreshed only on a real change.
            if (SetProperty(ref _isSpanish, value))
            {
                LanguageService.SetLanguage(value);
                // LanguageButtonLabel is computed from _isSpanish and has no setter to raise this
                // itself.
                OnPropertyChanged(nameof(LanguageButtonLabel));
            }
        }
    }
    /// <summary>
    /// Initialised on the field directly, so the setter, and with it SetLanguage, does not run at
    /// construction.
    /// </summary>
    private bool _isSpanish = LanguageService.IsSpanish;

    /// <summary>
    /// What the language button offers to switch to.
    /// </summary>
    public string LanguageButtonLabel => _isSpanish ? "English" : "Español";
}
