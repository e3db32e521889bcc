/*
 * Backs an administration screen with three separate sections: users, workspaces and user groups.
 * Each section has its own bound collection, selected item, loading flag and pair of error and
 * success messages. Commands generated from the private methods read and write through ISyviRaApi
 * and open modal dialogs whose view models are filled here first. After a save they either replace
 * one entry in place or reload the collection and reselect the changed item by Id or Email.
 * Workspace changes are announced through ICurrentWorkspaceService, and that service's change
 * event reloads the list here unless this instance raised it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;
using Refit;
using System.Net;
using System.Text.Json;
using System.Windows;

namespace SyviRa.Admin.ViewModels;

public partial class SecuritySettingsViewModel : ObservableObject
{
    /// <summary>
    /// Single client for every backend call in this class. Loads, saves and the lookups that fill
    /// the dialogs all go through it.
    /// </summary>
    private readonly ISyviRaApi _api;
    private readonly IAuthService _authService;
    /// <summary>
    /// Shared service used in both directions: its WorkspacesListChanged event reloads this list,
    /// and this class calls NotifyWorkspacesListChanged after its own creates, edits and deletes.
    /// </summary>
    private readonly ICurrentWorkspaceService _currentWorkspaceService;
    
    /// <summary>
    /// Each successful load replaces this with a new collection instead of refilling it, so an item
    /// reference taken before a reload is no longer in it. Edits and toggles therefore replace
    /// single entries by index rather than reloading.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<UserDto> _users = new();
    
    /// <summary>
    /// Changing the selection re-queries CanExecute on the edit and delete commands, so those
    /// commands are enabled only while a user is selected.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditUserCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteUserCommand))]
    private UserDto? _selectedUser;
    
    /// <summary>
    /// Shared busy flag for the user section. Each user operation sets it inside a try block and
    /// clears it in finally, so it is reset even when a call throws.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;
    
    [ObservableProperty]
    private string? _errorMessage;
    
    /// <summary>
    /// Most user operations clear both messages when they start. An edit or create dialog that
    /// fails to load its groups writes ErrorMessage before the dialog opens.
    /// </summary>
    [ObservableProperty]
    private string? _successMessage;
    
    // Available role names to assign.
    public List<string> AvailableRoles { get; } = new() { "Admin", "Autor", "Comercial", "Cliente" };
    
    [ObservableProperty]
    private ObservableCollection<WorkspaceListItemDto> _workspaces = new();
    
    /// <summary>
    /// Same pattern as the user selection, driving the enabled state of the workspace edit and
    /// delete commands.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditWorkspaceCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteWorkspaceCommand))]
    private WorkspaceListItemDto? _selectedWorkspace;
    
    [ObservableProperty]
    private bool _isWorkspacesLoading;
    
    [ObservableProperty]
    private string? _workspacesErrorMessage;
    
    [ObservableProperty]
    private string? _workspacesSuccessMessage;

    [ObservableProperty]
    private ObservableCollection<UserGroupListItemDto> _userGroups = new();

    /// <summary>
    /// Same pattern as the other selections, driving the enabled state of the group edit and delete
    /// commands.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditUserGroupCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteUserGroupCommand))]
    private UserGroupListItemDto? _selectedUserGroup;

    [ObservableProperty]
    private bool _isUserGroupsLoading;

    [ObservableProperty]
    private string? _userGroupsErrorMessage;

    [ObservableProperty]
    private string? _userGroupsSuccessMessage;
    
    // When set, ignore one incoming WorkspacesListChanged (event we raised after create/edit/delete).
    private bool _suppressExternalReload;
    
    /// <summary>
    /// The subscription is made once, here, so every WorkspacesListChanged the service raises after
    /// construction reaches OnWorkspacesListChanged.
    /// </summary>
    public SecuritySettingsViewModel(
        ISyviRaApi api,
        IAuthService authService,
        ICurrentWorkspaceService currentWorkspaceService)
    {
        _api = api;
        _authService = authService;
        _currentWorkspaceService = currentWorkspaceService;
        // Reload when the global workspaces list changes (e.g. after a workspace is added elsewhere).
        _currentWorkspaceService.WorkspacesListChanged += OnWorkspacesListChanged;
    }
    
    /// <summary>
    /// Declared async void because it is an event handler. LoadWorkspacesAsync catches failures of
    /// the API call and reports them through WorkspacesErrorMessage, so they surface as text rather
    /// than escaping the handler.
    /// </summary>
    private async void OnWorkspacesListChanged(object? sender, EventArgs e)
    {
        // The flag is true only while this instance is inside its own NotifyWorkspacesListChanged
        // call. An echo of its own notification is ignored, while notifications raised at other
        // times reload the list.
        if (_suppressExternalReload)
            return;
        await LoadWorkspacesAsync();
    }
    
    /// <summary>
    /// Clears both messages before loading so results from an earlier operation do not linger.
    /// LoadUsersAsync does not clear them itself, because CreateUser and ToggleCreatesOrders call
    /// it and need their own messages kept.
    /// </summary>
    [RelayCommand]
    private async Task LoadUsers()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        await LoadUsersAsync();
    }
    
    private async Task LoadUsersAsync()
    {
        try
        {
            IsLoading = true;
            
            var response = await _api.GetAllUsersAsync();
            
            // The list counts as loaded only when Success is true and Data is non-null. If either
            // check fails, the diagnostic message below reports both values, for example "API
            // error: Unknown error | Success=False | Data=null".
            if (response.Success && response.Data != null)
            {
                Users = new ObservableCollection<UserDto>(response.Data);
                // An empty result is reported through ErrorMessage even though the call itself
                // succeeded.
                if (Users.Count == 0)
                    ErrorMessage = "No users found in the database.";
            }
            else
            {
                ErrorMessage = $"API error: {response.Message ?? "Unknown error"} | Success={response.Success} | Data={(response.Data == null ? "null" : "not null")}";
            }
        }
        catch (Refit.ApiException apiEx)
        {
            // Catch clauses are tried in order, so ApiException has to stay ahead of the general
            // handler. It reports the numeric and named status plus the raw response body, for
            // example "HTTP 404 NotFound: " followed by the body.
            ErrorMessage = $"HTTP {(int)apiEx.StatusCode} {apiEx.StatusCode}: {apiEx.Content}";
        }
        catch (Exception ex)
        {
            // Any other exception shows its type name and message. When there is an inner
            // exception, its message is appended after an arrow.
            ErrorMessage = $"{ex.GetType().Name}: {ex.Message}" + (ex.InnerException != null ? $" → {ex.InnerException.Message}" : "");
        }
        finally
        {
            IsLoading = false;
        }
    }
    
    [RelayCommand(CanExecute = nameof(CanEditUser))]
    private async Task EditUser()
    {
        if (SelectedUser == null)
            return;
        
        // The dialog handles a single role: "Admin" when the user's roles include it, otherwise
        // "User". For example, roles ["Autor","Admin"] give "Admin" and roles ["Comercial"] give
        // "User".
        var initialRole = SelectedUser.Roles.Contains("Admin") ? "Admin" : "User";
        var dialogVm = new UserEditDialogViewModel
        {
            IsEditMode = true,
            FullName = SelectedUser.FullName,
            IsActive = SelectedUser.IsActive,
            CreatesOrders = SelectedUser.CreatesOrders,
            Role = initialRole
        };

        // Load available groups and the user's current memberships
        var allUserGroups = new List<UserGroupListItemDto>();
        // If the memberships call fails, this stays empty and every group row starts unchecked.
        var currentMemberships = new List<UserGroupMembershipDto>();
        // Non-null means groups or memberships did not load completely. The text is shown before
        // the dialog opens and later blocks the membership save. When both calls fail without
        // throwing, the second message overwrites the first.
        string? groupsLoadError = null;
        try
        {
            var groupsResp = await _api.GetUserGroupsAsync();
            if (groupsResp.Success && groupsResp.Data != null) allUserGroups = groupsResp.Data;
            else groupsLoadError = $"No se pudieron cargar los grupos: {groupsResp.Message}";

            // Runs even if the group list failed. In that case there are no rows to check, and the
            // membership save is skipped because the error is already set.
            var membershipsResp = await _api.GetUserMembershipsAsync(SelectedUser.Id);
            // A failed membership response without an exception leaves every group unchecked and
            // sets an error, so the memberships are not saved.
            if (membershipsResp.Success && membershipsResp.Data != null) currentMemberships = membershipsResp.Data;
            else groupsLoadError = $"No se pudieron cargar los grupos del usuario: {membershipsResp.Message}";
        }
        catch (Exception ex)
        {
            // An exception from either call lands here. A group list that loaded before the
            // memberships call threw is still shown, but its rows are unchecked and are not saved.
            groupsLoadError = $"Error cargando grupos: {ex.Message}";
        }

        // Builds one row per group, checked when a membership with the same GroupId exists. For
        // example, groups A and B with a single membership for B give A unchecked and B checked.
        foreach (var g in allUserGroups)
        {
            var existing = currentMemberships.FirstOrDefault(m => m.GroupId == g.Id);
            dialogVm.GroupItems.Add(new GroupMembershipItem
            {
                GroupId = g.Id,
                GroupCode = g.Code,
                GroupName = g.Name,
                HasAccess = existing != null
            });
        }

        if (groupsLoadError != null)
            ErrorMessage = groupsLoadError;

        // If the dialog is cancelled, nothing is sent and any group loading error stays visible.
        if (!UserEditDialog.ShowEditDialog(Application.Current.MainWindow, dialogVm))
            return;
        
        try
        {
            IsLoading = true;
            // This also clears any group loading error shown before the dialog, since the save is
            // now under way.
            ErrorMessage = null;
            SuccessMessage = null;
            
            // A blank or whitespace password is sent as null rather than as text.
            var request = new UpdateUserRequest
            {
                FullName = dialogVm.FullName,
                IsActive = dialogVm.IsActive,
                CreatesOrders = dialogVm.CreatesOrders,
                NewPassword = string.IsNullOrWhiteSpace(dialogVm.Password) ? null : dialogVm.Password
            };
            
            // Replace user's roles with exactly the selected role (single-role UX)
            request.Roles = new List<string> { dialogVm.Role };
            
            var response = await _api.UpdateUserAsync(SelectedUser.Id, request);
            
            if (response.Success && response.Data != null)
            {
                // The returned user replaces the old entry at the same position, so the list keeps
                // its order without a reload. SelectedUser is then pointed at the new object so
                // the selection survives the replacement.
                var index = Users.IndexOf(SelectedUser);
                Users[index] = response.Data;
                SelectedUser = response.Data;

                // Save group memberships (checked groups = active membership)
                var membershipsRequest = new SetUserMembershipsRequest
                {
                    Memberships = dialogVm.GroupItems
                        .Where(g => g.HasAccess)
                        .Select(g => new MembershipItem { GroupId = g.GroupId })
                        .ToList()
                };
                try
                {
                    // SelectedUser has just been replaced by response.Data, which has the same Id.
                    // Only the checked groups are sent, so with none checked the list is empty. If
                    // this call fails, the user update has already been saved and only the error
                    // message is shown. It is skipped when groups or memberships failed to load.
                    if (groupsLoadError == null)
                        await _api.SetUserMembershipsAsync(SelectedUser.Id, membershipsRequest);
                }
                catch (Exception mEx)
                {
                    // Returning here skips the success message. The finally block still clears
                    // IsLoading.
                    ErrorMessage = $"Usuario actualizado pero error al guardar acceso a grupos: {mEx.Message}";
                    return;
                }

                SuccessMessage = "Usuario actualizado correctamente";
            }
            else
            {
                // A response that reports failure without throwing is formatted from its own
                // Message and Errors. For example, "Invalid data" with errors ["Email required"]
                // gives "Invalid data: Email required".
                ErrorMessage = FormatApiError(response.Message, response.Errors, "Failed to update user");
            }
        }
        catch (Refit.ApiException apiEx)
        {
            // Failed HTTP statuses surface as ApiException. ExtractApiError reads the backend's
            // message from the response body when it can.
            ErrorMessage = ExtractApiError(apiEx, "Failed to update user");
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error updating user: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }
    
    /// <summary>
    /// Backs EditUserCommand's CanExecute and is re-evaluated whenever SelectedUser changes.
    /// </summary>
    private bool CanEditUser()
    {
        return SelectedUser != null;
    }

    /// <summary>
    /// Saves <see cref="UserDto.CreatesOrders"/> from the checkbox, sending the user's other fields unchanged.
    /// Reloads the user list if the request fails so the checkbox shows the stored value again.
    /// </summary>
    [RelayCommand]
    private async Task ToggleCreatesOrders(UserDto? user)
    {
        // The user comes from the command parameter, which need not be the selected user. A null
        // parameter does nothing.
        if (user == null)
            return;

        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;

            // Copies name, active state and roles from the row object, so CreatesOrders is the
            // only value taken from the checkbox. No password is included.
            var request = new UpdateUserRequest 
            { 
                FullName = user.FullName, 
                IsActive = user.IsActive,
                Roles = user.Roles.ToList(),
                CreatesOrders = user.CreatesOrders
            };
            
            var response = await _api.UpdateUserAsync(user.Id, request);
            
            if (response.Success && response.Data != null)
            {
                // Update the user in the list - no need to reload the entire list
                var index = Users.IndexOf(user);
                // The index is checked because the row object may no longer be in Users, for
                // example after a reload replaced the collection. In that case the list is not
                // touched.
                if (index >= 0)
                {
                    Users[index] = response.Data;
                }
                
                // The toggled user becomes the selection, even if a different user was selected
                // before.
                SelectedUser = response.Data;
                
                // The message names the user by Email and states the new value returned by the
                // backend, not the one that was sent.
                SuccessMessage = response.Data.CreatesOrders
                    ? $"{response.Data.Email} crea pedidos"
                    : $"{response.Data.Email} ya no crea pedidos";
            }
            else
            {
                // Reloading makes the checkbox show the stored value again. LoadUsersAsync can
                // overwrite ErrorMessage when the list is empty or the load fails, so the save
                // error is kept in a local and written back afterwards. Both catch blocks below
                // repeat the same three steps.
                ErrorMessage = FormatApiError(response.Message, response.Errors, "No se pudo guardar «Crea pedidos»");
                var message = ErrorMessage;
                await LoadUsersAsync();
                ErrorMessage = message;
            }
        }
        catch (Refit.ApiException apiEx)
        {
            ErrorMessage = ExtractApiError(apiEx, "No se pudo guardar «Crea pedidos»");
            var message = ErrorMessage;
            await LoadUsersAsync();
            ErrorMessage = message;
        }
        catch (Exception ex)
        {
            ErrorMessage = $"No se pudo guardar «Crea pedidos»: {ex.Message}";
            var message = ErrorMessage;
            await LoadUsersAsync();
            ErrorMessage = message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanDeleteUser))]
    private async Task DeleteUser()
    {
        if (SelectedUser == null)
            return;
        
        // The confirmation box blocks until it is answered. Any answer other than Yes leaves the
        // user untouched.
        var result = MessageBox.Show(
            $"¿Estás seguro de que quieres eliminar el usuario '{SelectedUser.FullName}' ({SelectedUser.Email})?\n\nEsta acción no se puede deshacer.",
            "Eliminar usuario",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        
        if (result != MessageBoxResult.Yes)
            return;
        
        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;
            
            var response = await _api.DeleteUserAsync(SelectedUser.Id);
            
            // Only Success is checked here, since a delete has no Data that is needed.
            if (response.Success)
            {
                // Removing the entry locally avoids a reload. Clearing SelectedUser disables the
                // edit and delete commands.
                Users.Remove(SelectedUser);
                SelectedUser = null;
                SuccessMessage = "User deleted successfully";
            }
            else
            {
                ErrorMessage = FormatApiError(response.Message, response.Errors, "Failed to delete user");
            }
        }
        catch (Refit.ApiException apiEx)
        {
            ErrorMessage = ExtractApiError(apiEx, "Failed to delete user");
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error deleting user: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }
    
    private bool CanDeleteUser()
    {
        return SelectedUser != null;
    }

    // Prefers the backend's SyviRaApiResponse.Message/Errors over a generic message.
    private static string FormatApiError(string? message, List<string>? errors, string fallback)
    {
        // A blank message falls back to the given text, and any errors are appended. For example,
        // message null with errors ["a","b"] and fallback "Failed to delete user" gives "Failed to
        // delete user: a; b", while "Not allowed" with no errors gives "Not allowed".
        var text = string.IsNullOrWhiteSpace(message) ? fallback : message;
        if (errors != null && errors.Count > 0)
            text = text + ": " + string.Join("; ", errors);
        return text;
    }

    // Refit's ApiException exposes the response body via Content; an HTTP error response
    // (e.g. 409 Conflict) comes back as an ApiException whose body holds the serialized
    // SyviRaApiResponse with Message/Errors. Falls back to the status code.
    private static string ExtractApiError(Refit.ApiException apiEx, string fallback)
    {
        try
        {
            // Deserializes case-insensitively, so camelCase keys such as "message" and "errors"
            // map to Message and Errors. For example, the body {"message":"Email in
            // use","errors":[]} gives "Email in use".
            if (!string.IsNullOrWhiteSpace(apiEx.Content))
            {
                var parsed = System.Text.Json.JsonSerializer.Deserialize<Models.SyviRaApiResponse<object>>(
                    apiEx.Content,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // A body holding the JSON literal null deserializes to null and falls through to
                // the status line below.
                if (parsed != null)
                    return FormatApiError(parsed.Message, parsed.Errors, fallback);
            }
        }
        catch
        {
            // Body wasn't a SyviRaApiResponse; fall through to the generic format.
        }
        // This is reached when the body is empty, is not a SyviRaApiResponse, or is JSON null. A
        // 409 gives "HTTP 409 Conflict".
        return $"HTTP {(int)apiEx.StatusCode} {apiEx.StatusCode}";
    }
    
    /// <summary>
    /// Clears the workspace messages, then loads. LoadWorkspacesAsync keeps any messages set by a
    /// caller, as the create and edit paths rely on.
    /// </summary>
    [RelayCommand]
    private async Task LoadWorkspaces()
    {
        WorkspacesErrorMessage = null;
        WorkspacesSuccessMessage = null;
        await LoadWorkspacesAsync();
    }
    
    public async Task LoadWorkspacesAsync()
    {
        try
        {
            IsWorkspacesLoading = true;
            var response = await _api.GetWorkspacesAsync(false);
            // As with users, the list is replaced only when Success is true and Data is non-null.
            // An empty list is reported as an error message.
            if (response.Success && response.Data != null)
            {
                Workspaces = new ObservableCollection<WorkspaceListItemDto>(response.Data);
                if (Workspaces.Count == 0)
                    WorkspacesErrorMessage = "No workspaces found.";
            }
            else
            {
                // Unlike the user loader, this message leaves out the Success and Data
                // diagnostics.
                WorkspacesErrorMessage = "API error: " + (response.Message ?? "Unknown error");
            }
        }
        catch (Refit.ApiException apiEx)
        {
            WorkspacesErrorMessage = $"HTTP {(int)apiEx.StatusCode} {apiEx.StatusCode}: {apiEx.Content}";
        }
        catch (Exception ex)
        {
            // Unlike the user loader, the inner exception's message is not included.
            WorkspacesErrorMessage = $"{ex.GetType().Name}: {ex.Message}";
        }
        finally
        {
            IsWorkspacesLoading = false;
        }
    }
    
    [RelayCommand]
    private async Task CreateWorkspace()
    {
        // The dialog view model receives the API client and returns the created workspace. A null
        // result returns before any state changes.
        var dialog = new NewWorkspaceDialogViewModel(_api);
        var owner = Application.Current.MainWindow;
        var created = NewWorkspaceDialog.ShowDialog(owner, dialog);
        if (created == null)
            return;
        
        WorkspacesSuccessMessage = $"Workspace '{created.Name}' created successfully";
        WorkspacesErrorMessage = null;
        await LoadWorkspacesAsync();
        // Reselects by Id because the reload built new objects. The selection becomes null if the
        // new workspace is missing from the reloaded list.
        SelectedWorkspace = Workspaces.FirstOrDefault(g => g.Id == created.Id);
        // The flag is set only around the notify call and reset in finally, even if that call
        // throws. Since the list was just reloaded, an echo of this notification would only reload
        // it again.
        _suppressExternalReload = true;
        try { _currentWorkspaceService.NotifyWorkspacesListChanged(); }
        finally { _suppressExternalReload = false; }
    }
    
    [RelayCommand(CanExecute = nameof(CanEditWorkspace))]
    private async Task EditWorkspace()
    {
        if (SelectedWorkspace == null)
            return;
        
        // Starts from the list item's fields. Path and icon come from the full record fetched
        // below.
        var dialogVm = new WorkspaceEditDialogViewModel
        {
            Code = SelectedWorkspace.Code,
            Name = SelectedWorkspace.Name,
            Description = SelectedWorkspace.Description
        };

        // Pre-populate path and icon from the full workspace record
        try
        {
            // If this call fails or throws, path and icon stay unset in the dialog and the failure
            // is ignored.
            var wsResp = await _api.GetWorkspaceByIdAsync(SelectedWorkspace.Id);
            if (wsResp.Success && wsResp.Data != null)
            {
                dialogVm.WorkspacePath = wsResp.Data.WorkspacePath;
                dialogVm.IconUrl       = wsResp.Data.IconUrl;
            }
        }
        catch { /* optional */ }

        // Becomes true only when both the project list and the access list loaded. Otherwise the
        // access save is skipped, so rows that were left unchecked because of a failed load are
        // never written back.
        var projectAccessLoaded = false;
        // Load projects and pre-select those that have access in this workspace
        try
        {
            var allProjectsResp = await _api.GetProjectsAsync(null, 1, 1000);
            var wsAccessResp    = await _api.GetWorkspaceProjectAccessAsync(SelectedWorkspace.Id);
            // A failed or null access response becomes an empty list, so every project starts
            // unchecked.
            var wsAccess        = (wsAccessResp.Success ? wsAccessResp.Data : null) ?? new List<WorkspaceProjectAccessDto>();

            if (allProjectsResp.Success && allProjectsResp.Data?.Items != null)
            {
                projectAccessLoaded = wsAccessResp.Success;
                foreach (var proj in allProjectsResp.Data.Items)
                {
                    // For example, an access row for a project with AccessLevel 2 gives HasAccess
                    // true and level 2. A project without a row gets HasAccess false and the
                    // default level 1.
                    var access = wsAccess.FirstOrDefault(a => a.ProjectId == proj.Id);
                    dialogVm.ProjectItems.Add(new WorkspaceProjectAccessItem
                    {
                        ProjectId    = proj.Id,
                        ProjectCode  = proj.Code,
                        ProjectName  = proj.Name,
                        HasAccess    = access != null,
                        AccessLevel  = access?.AccessLevel ?? 1
                    });
                }
            }
        }
        catch { /* access loading is optional */ }

        if (!WorkspaceEditDialog.ShowDialog(Application.Current.MainWindow, dialogVm))
            return;
        
        try
        {
            IsWorkspacesLoading = true;
            WorkspacesErrorMessage = null;
            WorkspacesSuccessMessage = null;
            
            // Blank description, path and icon are sent as null. Code is not part of the update
            // request, so the dialog's code is never sent.
            var request = new UpdateWorkspaceRequest
            {
                Name = dialogVm.Name,
                Description = string.IsNullOrWhiteSpace(dialogVm.Description) ? null : dialogVm.Description,
                WorkspacePath = string.IsNullOrWhiteSpace(dialogVm.WorkspacePath) ? null : dialogVm.WorkspacePath,
                IconUrl = string.IsNullOrWhiteSpace(dialogVm.IconUrl) ? null : dialogVm.IconUrl
            };
            
            var response = await _api.UpdateWorkspaceAsync(SelectedWorkspace.Id, request);
            
            if (response.Success && response.Data != null)
            {
                // Save workspace project access (checked projects = active access)
                var accessRequest = new SetWorkspaceProjectAccessRequest
                {
                    Items = dialogVm.ProjectItems
                        .Where(p => p.HasAccess)
                        .Select(p => new WorkspaceProjectAccessEntry
                        {
                            ProjectId   = p.ProjectId,
                            AccessLevel = p.AccessLevel
                        })
                        .ToList()
                };
                try { if (projectAccessLoaded) await _api.SetWorkspaceProjectAccessAsync(SelectedWorkspace.Id, accessRequest); }
                catch { /* non-fatal */ }

                WorkspacesSuccessMessage = "Workspace updated successfully";
                await LoadWorkspacesAsync();
                // Reselects by the Id of the returned workspace, since the reload replaced the
                // collection.
                SelectedWorkspace = Workspaces.FirstOrDefault(g => g.Id == response.Data.Id);
                _suppressExternalReload = true;
                try { _currentWorkspaceService.NotifyWorkspacesListChanged(); }
                finally { _suppressExternalReload = false; }
            }
            else
            {
                WorkspacesErrorMessage = FormatApiError(response.Message, response.Errors, "Failed to update workspace");
            }
        }
        catch (Refit.ApiException apiEx)
        {
            WorkspacesErrorMessage = ExtractApiError(apiEx, "Failed to update workspace");
        }
        catch (Exception ex)
        {
            WorkspacesErrorMessage = $"Error updating workspace: {ex.Message}";
        }
        finally
        {
            IsWorkspacesLoading = false;
        }
    }
    
    /// <summary>
    /// Backs EditWorkspaceCommand's CanExecute and is re-evaluated when SelectedWorkspace changes.
    /// </summary>
    private bool CanEditWorkspace()
    {
        return SelectedWorkspace != null;
    }
    
    [RelayCommand(CanExecute = nameof(CanDeleteWorkspace))]
    private async Task DeleteWorkspace()
    {
        if (SelectedWorkspace == null)
            return;
        
        // Anything other than Yes cancels. The text warns that a workspace with projects cannot be
        // deleted, which the Conflict handler below reports.
        var result = MessageBox.Show(
            $"Delete workspace '{SelectedWorkspace.Name}'?\n\nThis will fail if the workspace still has projects.",
            "Confirm Delete",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        
        if (result != MessageBoxResult.Yes)
            return;
        
        try
        {
            IsWorkspacesLoading = true;
            WorkspacesErrorMessage = null;
            WorkspacesSuccessMessage = null;
            
            // No response body is read. Success here only means the call did not throw.
            await _api.DeleteWorkspaceAsync(SelectedWorkspace.Id, false);
            
            // Removes the entry locally instead of reloading, then notifies the service with the
            // same suppression as create and edit.
            Workspaces.Remove(SelectedWorkspace);
            SelectedWorkspace = null;
            WorkspacesSuccessMessage = "Workspace deleted successfully";
            _suppressExternalReload = true;
            try { _currentWorkspaceService.NotifyWorkspacesListChanged(); }
            finally { _suppressExternalReload = false; }
        }
        catch (Refit.ApiException apiEx) when (apiEx.StatusCode == HttpStatusCode.Conflict)
        {
            // Only a 409 matches the exception filter and gets this fixed text. Any other status
            // falls through to the next ApiException catch, which therefore has to stay after this
            // one.
            WorkspacesErrorMessage = "Cannot delete: the workspace still has projects. Delete or move them first.";
        }
        catch (Refit.ApiException apiEx)
        {
            WorkspacesErrorMessage = ExtractApiError(apiEx, "Failed to delete workspace");
        }
        catch (Exception ex)
        {
            WorkspacesErrorMessage = $"Error deleting workspace: {ex.Message}";
        }
        finally
        {
            IsWorkspacesLoading = false;
        }
    }
    
    private bool CanDeleteWorkspace()
    {
        return SelectedWorkspace != null;
    }
    
    [RelayCommand]
    private async Task CreateUser()
    {
        // Create mode. Every group is listed unchecked, since a new user has no memberships yet.
        var dialogVm = new UserEditDialogViewModel { IsEditMode = false };

        // Populate groups so admin can assign memberships on creation
        string? groupsLoadError = null;
        try
        {
            var groupsResp = await _api.GetUserGroupsAsync();
            if (groupsResp.Success && groupsResp.Data != null)
            {
                foreach (var g in groupsResp.Data)
                    dialogVm.GroupItems.Add(new GroupMembershipItem
                    {
                        GroupId = g.Id, GroupCode = g.Code, GroupName = g.Name, HasAccess = false
                    });
            }
            else
            {
                groupsLoadError = $"No se pudieron cargar los grupos: {groupsResp.Message}";
            }
        }
        catch (Exception ex)
        {
            groupsLoadError = $"Error cargando grupos: {ex.Message}";
        }

        // Shown before the dialog opens, and cleared once the save starts.
        if (groupsLoadError != null)
            ErrorMessage = groupsLoadError;

        if (!UserEditDialog.ShowCreateDialog(Application.Current.MainWindow, dialogVm))
            return;
        
        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;
            
            // Sends the role chosen in the dialog along with email, password, name and
            // CreatesOrders.
            var request = new RegisterRequest
            {
                Email = dialogVm.Email,
                Password = dialogVm.Password,
                FullName = dialogVm.FullName,
                Role = dialogVm.Role,
                CreatesOrders = dialogVm.CreatesOrders
            };
            
            var response = await _api.RegisterUserAsync(request);
            
            if (response.Success && response.Data != null)
            {
                // Assign group memberships if any were chosen
                var membershipItems = dialogVm.GroupItems.Where(g => g.HasAccess).ToList();
                // Unlike editing, memberships are sent only when at least one group is checked,
                // because a new user has none to clear. Failures here are swallowed and the user
                // stays created.
                if (membershipItems.Count > 0)
                {
                    try
                    {
                        var membershipsRequest = new SetUserMembershipsRequest
                        {
                            Memberships = membershipItems
                                .Select(g => new MembershipItem { GroupId = g.GroupId })
                                .ToList()
                        };
                        await _api.SetUserMembershipsAsync(response.Data.Id, membershipsRequest);
                    }
                    catch { /* Non-fatal: user was created; memberships can be set later */ }
                }

                SuccessMessage = "User created successfully";
                await LoadUsersAsync();
                // Reselects by Email because the reloaded collection holds new objects.
                SelectedUser = Users.FirstOrDefault(u => u.Email == request.Email);
            }
            else
            {
                ErrorMessage = FormatApiError(response.Message, response.Errors, "Failed to create user");
            }
        }
        catch (Refit.ApiException apiEx) when (apiEx.StatusCode == HttpStatusCode.Created)
        {
            // Handle case where API returns Created status but Refit can't deserialize
            SuccessMessage = "User created successfully";
            // The response body could not be read for an Id, so the new user is found by email in
            // the reloaded list. Memberships are saved only if that lookup finds the user.
            await LoadUsersAsync();
            SelectedUser = Users.FirstOrDefault(u => u.Email == dialogVm.Email);

            // Save memberships separately
            if (SelectedUser != null)
            {
                var membershipItems = dialogVm.GroupItems.Where(g => g.HasAccess).ToList();
                if (membershipItems.Count > 0)
                {
                    try
                    {
                        var membershipsRequest = new SetUserMembershipsRequest
                        {
                            Memberships = membershipItems
                                .Select(g => new MembershipItem { GroupId = g.GroupId })
                                .ToList()
                        };
                        await _api.SetUserMembershipsAsync(SelectedUser.Id, membershipsRequest);
                    }
                    catch { /* Non-fatal */ }
                }
            }
        }
        catch (Refit.ApiException apiEx)
        {
            // Any other ApiException is formatted from its body by ExtractApiError.
            ErrorMessage = ExtractApiError(apiEx, "Failed to create user");
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error creating user: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    // ------------------------------------------------------------------
    // User Groups
    // ------------------------------------------------------------------

    [RelayCommand]
    private async Task LoadUserGroups()
    {
        // Clears the group messages, then loads. LoadUserGroupsAsync keeps messages set by the
        // create and edit paths.
        UserGroupsErrorMessage = null;
        UserGroupsSuccessMessage = null;
        await LoadUserGroupsAsync();
    }

    public async System.Threading.Tasks.Task LoadUserGroupsAsync()
    {
        try
        {
            IsUserGroupsLoading = true;
            var response = await _api.GetUserGroupsAsync();
            if (response.Success && response.Data != null)
            {
                UserGroups = new ObservableCollection<UserGroupListItemDto>(response.Data);
                // An empty group list is shown as an error message that suggests creating a group.
                if (UserGroups.Count == 0)
                    UserGroupsErrorMessage = "No groups defined yet. Create one with 'New Group'.";
            }
            else
            {
                UserGroupsErrorMessage = "API error: " + (response.Message ?? "Unknown error");
            }
        }
        catch (Refit.ApiException apiEx)
        {
            UserGroupsErrorMessage = $"HTTP {(int)apiEx.StatusCode} {apiEx.StatusCode}: {apiEx.Content}";
        }
        catch (Exception ex)
        {
            UserGroupsErrorMessage = $"{ex.GetType().Name}: {ex.Message}";
        }
        finally
        {
            IsUserGroupsLoading = false;
        }
    }

    [RelayCommand]
    private async Task CreateUserGroup()
    {
        // Both candidate lists are filled with empty sets, so every user and project starts
        // unchecked. If a list fails to load, that list is simply empty in the dialog.
        var dialogVm = new GroupEditDialogViewModel { IsEditMode = false };

        // Populate all users and projects as unchecked candidates
        await PopulateUserItemsAsync(dialogVm, new System.Collections.Generic.HashSet<string>());
        await PopulateProjectItemsAsync(dialogVm, new System.Collections.Generic.HashSet<System.Guid>());

        if (!GroupEditDialog.ShowDialog(Application.Current.MainWindow, dialogVm))
            return;

        try
        {
            IsUserGroupsLoading = true;
            UserGroupsErrorMessage = null;
            UserGroupsSuccessMessage = null;

            // The code is trimmed, lower-cased invariantly and has spaces replaced by hyphens. For
            // example, " Ventas Norte " becomes "ventas-norte", while two inner spaces become two
            // hyphens. The name is only trimmed.
            var request = new CreateUserGroupRequest
            {
                Code = dialogVm.Code.Trim().ToLowerInvariant().Replace(" ", "-"),
                Name = dialogVm.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(dialogVm.Description) ? null : dialogVm.Description
            };

            var response = await _api.CreateUserGroupAsync(request);
            if (response.Success && response.Data != null)
            {
                // Assign checked users
                var selectedUserIds = dialogVm.UserItems.Where(u => u.IsMember).Select(u => u.UserId).ToList();
                // Members are sent only when some user is checked. A failure is reported, but the
                // project step still runs.
                if (selectedUserIds.Count > 0)
                {
                    try
                    {
                        await _api.SetUserGroupMembersAsync(response.Data.Id, new SetUserGroupMembersRequest { UserIds = selectedUserIds });
                    }
                    catch (Exception ex) { UserGroupsErrorMessage = $"Grupo creado pero error al asignar miembros: {ex.Message}"; }
                }

                // Assign checked projects
                var selectedProjectIds = dialogVm.ProjectItems.Where(p => p.HasAccess).Select(p => p.ProjectId).ToList();
                // Projects are sent even when none is checked. If both steps fail, the project
                // error overwrites the member error, and the success message below is set
                // alongside it.
                try
                {
                    await _api.SetUserGroupProjectsAsync(response.Data.Id, new SetUserGroupProjectsRequest { ProjectIds = selectedProjectIds });
                }
                catch (Exception ex) { UserGroupsErrorMessage = $"Grupo creado pero error al asignar proyectos: {ex.Message}"; }

                UserGroupsSuccessMessage = $"Group '{response.Data.Name}' created";
                await LoadUserGroupsAsync();
                SelectedUserGroup = UserGroups.FirstOrDefault(g => g.Id == response.Data.Id);
            }
            else
            {
                UserGroupsErrorMessage = FormatApiError(response.Message, response.Errors, "Failed to create group");
            }
        }
        catch (Refit.ApiException apiEx) when (apiEx.StatusCode == HttpStatusCode.Created)
        {
            // When a 201 surfaces as an exception, the groups are reloaded without assigning
            // members or projects and without reselecting the new group.
            UserGroupsSuccessMessage = "Group created";
            await LoadUserGroupsAsync();
        }
        catch (Refit.ApiException apiEx)
        {
            UserGroupsErrorMessage = ExtractApiError(apiEx, "Failed to create group");
        }
        catch (Exception ex)
        {
            UserGroupsErrorMessage = $"Error creating group: {ex.Message}";
        }
        finally
        {
            IsUserGroupsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanEditUserGroup))]
    private async Task EditUserGroup()
    {
        if (SelectedUserGroup == null)
            return;

        var dialogVm = new GroupEditDialogViewModel
        {
            IsEditMode  = true,
            Code        = SelectedUserGroup.Code,
            Name        = SelectedUserGroup.Name,
            Description = SelectedUserGroup.Description
        };

        // Fetch current members to pre-check in dialog
        var currentMemberIds = new System.Collections.Generic.HashSet<string>();
        var membersLoaded = false;
        try
        {
            // membersLoaded becomes true only when the members response succeeded with data, and
            // it gates the member save later.
            var membersResp = await _api.GetUserGroupMembersAsync(SelectedUserGroup.Id);
            if (membersResp.Success && membersResp.Data != null)
            {
                membersLoaded = true;
                foreach (var m in membersResp.Data)
                    currentMemberIds.Add(m.UserId);
            }
        }
        catch { /* Proceed with empty member set */ }

        // Users whose Id is in the fetched set start checked.
        await PopulateUserItemsAsync(dialogVm, currentMemberIds);

        // Fetch current project assignments
        var currentProjectIds = new System.Collections.Generic.HashSet<System.Guid>();
        try
        {
            // If this call fails, the project set stays empty and every project starts unchecked.
            var projectsResp = await _api.GetUserGroupProjectsAsync(SelectedUserGroup.Id);
            if (projectsResp.Success && projectsResp.Data != null)
                foreach (var p in projectsResp.Data)
                    currentProjectIds.Add(p.ProjectId);
        }
        catch { /* Proceed with empty project set */ }

        await PopulateProjectItemsAsync(dialogVm, currentProjectIds);

        if (!GroupEditDialog.ShowDialog(Application.Current.MainWindow, dialogVm))
            return;

        try
        {
            IsUserGroupsLoading = true;
            UserGroupsErrorMessage = null;
            UserGroupsSuccessMessage = null;

            var request = new UpdateUserGroupRequest
            {
                Name        = dialogVm.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(dialogVm.Description) ? null : dialogVm.Description
            };

            var response = await _api.UpdateUserGroupAsync(SelectedUserGroup.Id, request);
            if (response.Success && response.Data != null)
            {
                // Update members
                var selectedUserIds = dialogVm.UserItems.Where(u => u.IsMember).Select(u => u.UserId).ToList();
                try
                {
                    // Members are saved only if the current members loaded and the user list
                    // produced rows. Otherwise every row would be unchecked and an empty list
                    // would be sent.
                    if (membersLoaded && dialogVm.UserItems.Count > 0)
                        await _api.SetUserGroupMembersAsync(SelectedUserGroup.Id, new SetUserGroupMembersRequest { UserIds = selectedUserIds });
                }
                catch (Exception ex) { UserGroupsErrorMessage = $"Grupo actualizado pero error al guardar miembros: {ex.Message}"; return; }

                // Update projects
                var selectedProjectIds = dialogVm.ProjectItems.Where(p => p.HasAccess).Select(p => p.ProjectId).ToList();
                // Runs whenever the group update succeeded and the member step did not return
                // early.
                try
                {
                    await _api.SetUserGroupProjectsAsync(SelectedUserGroup.Id, new SetUserGroupProjectsRequest { ProjectIds = selectedProjectIds });
                }
                catch (Exception ex) { UserGroupsErrorMessage = $"Grupo actualizado pero error al guardar proyectos: {ex.Message}"; return; }

                UserGroupsSuccessMessage = "Group updated";
                // Reloads and reselects by the returned Id, since the reload replaced the
                // collection.
                await LoadUserGroupsAsync();
                SelectedUserGroup = UserGroups.FirstOrDefault(g => g.Id == response.Data.Id);
            }
            else
            {
                UserGroupsErrorMessage = FormatApiError(response.Message, response.Errors, "Failed to update group");
            }
        }
        catch (Refit.ApiException apiEx)
        {
            UserGroupsErrorMessage = ExtractApiError(apiEx, "Failed to update group");
        }
        catch (Exception ex)
        {
            UserGroupsErrorMessage = $"Error updating group: {ex.Message}";
        }
        finally
        {
            IsUserGroupsLoading = false;
        }
    }

    /// <summary>
    /// Backs EditUserGroupCommand's CanExecute and is re-evaluated when SelectedUserGroup changes.
    /// </summary>
    private bool CanEditUserGroup() => SelectedUserGroup != null;

    [RelayCommand(CanExecute = nameof(CanDeleteUserGroup))]
    private async Task DeleteUserGroup()
    {
        if (SelectedUserGroup == null)
            return;

        var result = MessageBox.Show(
            $"Delete group '{SelectedUserGroup.Name}'?\n\nMembers will lose membership but their user accounts remain.",
            "Confirm Delete",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (result != MessageBoxResult.Yes)
            return;

        try
        {
            IsUserGroupsLoading = true;
            UserGroupsErrorMessage = null;
            UserGroupsSuccessMessage = null;

            // No response body is read. The group is removed locally only if this call does not
            // throw.
            await _api.DeleteUserGroupAsync(SelectedUserGroup.Id);

            // Unlike workspace deletes, no service notification follows a group delete.
            UserGroups.Remove(SelectedUserGroup);
            SelectedUserGroup = null;
            UserGroupsSuccessMessage = "Group deleted";
        }
        catch (Refit.ApiException apiEx)
        {
            UserGroupsErrorMessage = ExtractApiError(apiEx, "Failed to delete group");
        }
        catch (Exception ex)
        {
            UserGroupsErrorMessage = $"Error deleting group: {ex.Message}";
        }
        finally
        {
            IsUserGroupsLoading = false;
        }
    }

    private bool CanDeleteUserGroup() => SelectedUserGroup != null;

    // Loads all users and marks those in currentMemberIds as IsMember=true.
    private async System.Threading.Tasks.Task PopulateUserItemsAsync(
        GroupEditDialogViewModel dialogVm,
        System.Collections.Generic.HashSet<string> currentMemberIds)
    {
        try
        {
            // Users are ordered by FullName, or by Email when FullName is null. The shown name
            // falls back to Email when FullName is blank. Membership is matched on the user Id
            // string.
            var usersResp = await _api.GetAllUsersAsync();
            if (usersResp.Success && usersResp.Data != null)
            {
                foreach (var u in usersResp.Data.OrderBy(u => u.FullName ?? u.Email))
                {
                    dialogVm.UserItems.Add(new GroupUserItem
                    {
                        UserId   = u.Id,
                        Email    = u.Email,
                        FullName = string.IsNullOrWhiteSpace(u.FullName) ? u.Email : u.FullName,
                        IsMember = currentMemberIds.Contains(u.Id)
                    });
                }
            }
        }
        catch { /* Dialog will show empty list on failure */ }
    }

    // Loads all projects and marks those in currentProjectIds as HasAccess=true.
    private async System.Threading.Tasks.Task PopulateProjectItemsAsync(
        GroupEditDialogViewModel dialogVm,
        System.Collections.Generic.HashSet<System.Guid> currentProjectIds)
    {
        try
        {
            // Projects come from a single GetProjectsAsync call and are ordered by Name. A row is
            // checked when its Guid is in currentProjectIds. AccessLevel is left at the item's
            // default, unlike in the workspace dialog.
            var projectsResp = await _api.GetProjectsAsync(null, 1, 1000);
            if (projectsResp.Success && projectsResp.Data?.Items != null)
            {
                foreach (var p in projectsResp.Data.Items.OrderBy(p => p.Name))
                {
                    dialogVm.ProjectItems.Add(new WorkspaceProjectAccessItem
                    {
                        ProjectId    = p.Id,
                        ProjectCode  = p.Code,
                        ProjectName  = p.Name,
                        HasAccess    = currentProjectIds.Contains(p.Id)
                    });
                }
            }
        }
        catch { /* Dialog will show empty list on failure */ }
    }
}
