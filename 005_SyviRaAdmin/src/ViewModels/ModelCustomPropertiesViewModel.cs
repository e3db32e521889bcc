/*
 * Lists the custom properties captured for one project and saves each one's default value.
 * LoadProjectAsync must run first, because it records the project id. Until then, Refresh and
 * SaveProperty do nothing. The list is refilled in place, and one status line reports an empty
 * result, a failure or a save.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// The captured custom properties of a project's models, each with its default value.
/// </summary>
public partial class ModelCustomPropertiesViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    /// <summary>
    /// Null until LoadProjectAsync runs; after that it holds the last project loaded.
    /// </summary>
    private Guid? _projectId;

    [ObservableProperty]
    private string _projectName = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _statusMessage;

    public ObservableCollection<CapturedCustomPropertyDto> Properties { get; } = new();

    public ModelCustomPropertiesViewModel(ISyviRaApi api)
    {
        _api = api;
    }

    public async Task LoadProjectAsync(Guid projectId, string projectName)
    {
        _projectId = projectId;
        ProjectName = projectName;
        // Cleared before the call, so a failed load shows an empty list rather than the previous
        // project's rows.
        Properties.Clear();
        StatusMessage = null;
        try
        {
            IsLoading = true;
            var response = await _api.GetCapturedCustomPropertiesAsync(projectId);
            if (response.Success && response.Data != null)
            {
                foreach (var property in response.Data) Properties.Add(property);
                // Reached only on a successful reply, so an empty project gets its own message,
                // apart from a failure.
                if (Properties.Count == 0) StatusMessage = "El proyecto no tiene propiedades capturadas.";
            }
            else
            {
                StatusMessage = response.Message ?? "No se pudieron cargar las propiedades";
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

    [RelayCommand]
    private async Task Refresh()
    {
        // Reloads the same project with the name already shown.
        if (_projectId is { } id) await LoadProjectAsync(id, ProjectName);
    }

    /// <summary>Saves the default value of one property.</summary>
    [RelayCommand]
    private async Task SaveProperty(CapturedCustomPropertyDto? property)
    {
        if (property is null || _projectId is null) return;
        try
        {
            // Only DefaultValue is sent, read from the row object as the view edited it.
            var response = await _api.UpdateCustomPropertyDefaultAsync(_projectId.Value, property.Id,
                new UpdateCustomPropertyDefaultRequest { DefaultValue = property.DefaultValue });
            StatusMessage = response.Success ? $"{property.Alias} guardada" : response.Message ?? "No se pudo guardar";
        }
        catch (Exception ex)
        {
            StatusMessage = ApiErrorMessage.From(ex) ?? $"Error: {ex.Message}";
        }
    }
}
