using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// The autopilot settings of the active workspace, kept by the API as a JSON text of the workspace.
/// </summary>
public partial class AutopilotSettingsViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    private readonly ICurrentWorkspaceService _currentWorkspaceService;
    private WorkspaceDto? _workspace;

    [ObservableProperty]
    private string _settingsJson = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _statusMessage;

    public AutopilotSettingsViewModel(ISyviRaApi api, ICurrentWorkspaceService currentWorkspaceService)
    {
        _api = api;
        _currentWorkspaceService = currentWorkspaceService;
    }

    [RelayCommand]
    private async Task LoadSettings()
    {
        var current = _currentWorkspaceService.Current;
        if (current is null)
        {
            StatusMessage = "No hay workspace activo.";
            return;
        }

        try
        {
            IsLoading = true;
            StatusMessage = null;
            var response = await _api.GetWorkspaceByIdAsync(current.Id);
            if (response.Success && response.Data != null)
            {
                _workspace = response.Data;
                SettingsJson = response.Data.AutopilotSettingsJson ?? string.Empty;
            }
            else
            {
                StatusMessage = response.Message ?? "No se pudo leer el workspace";
            }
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
    /// The workspace's other fields are sent as they were read, since the API replaces them with
    /// the request's.
    /// </summary>
    [RelayCommand]
    private async Task SaveSettings()
    {
        if (_workspace is null) return;
        try
        {
            IsLoading = true;
            var response = await _api.UpdateWorkspaceAsync(_workspace.Id, new UpdateWorkspaceRequest
            {
                Name = _workspace.Name,
                Description = _workspace.Description,
                WorkspacePath = _workspace.WorkspacePath,
                IconUrl = _workspace.IconUrl,
                AutopilotSettingsJson = SettingsJson
            });
            StatusMessage = response.Success ? "Configuración guardada" : response.Message ?? "No se pudo guardar";
            if (response.Success && response.Data != null) _workspace = response.Data;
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
