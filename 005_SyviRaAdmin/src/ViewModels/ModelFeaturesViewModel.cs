/*
 * Lists the features captured for one project and saves each one's default state. LoadProjectAsync
 * must run first, because it records the project id. Until then, Refresh and SaveFeature do
 * nothing. The list is refilled in place, and one status line reports an empty result, a failure
 * or a save.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// The captured features of a project's models, each with its default suppression state.
/// </summary>
public partial class ModelFeaturesViewModel : ObservableObject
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

    public ObservableCollection<CapturedFeatureDto> Features { get; } = new();

    public ModelFeaturesViewModel(ISyviRaApi api)
    {
        _api = api;
    }

    public async Task LoadProjectAsync(Guid projectId, string projectName)
    {
        _projectId = projectId;
        ProjectName = projectName;
        // Cleared before the call, so a failed load shows an empty list rather than the previous
        // project's rows.
        Features.Clear();
        StatusMessage = null;
        try
        {
            IsLoading = true;
            var response = await _api.GetCapturedFeaturesAsync(projectId);
            if (response.Success && response.Data != null)
            {
                foreach (var feature in response.Data) Features.Add(feature);
                // Reached only on a successful reply, so an empty project gets its own message,
                // apart from a failure.
                if (Features.Count == 0) StatusMessage = "El proyecto no tiene operaciones capturadas.";
            }
            else
            {
                StatusMessage = response.Message ?? "No se pudieron cargar las operaciones";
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

    /// <summary>Saves the default suppression and operation options of one feature.</summary>
    [RelayCommand]
    private async Task SaveFeature(CapturedFeatureDto? feature)
    {
        if (feature is null || _projectId is null) return;
        try
        {
            // The row's suppression flag and operation options are sent together, read from the
            // row object as the view edited it.
            var response = await _api.UpdateFeatureDefaultAsync(_projectId.Value, feature.Id, new UpdateFeatureDefaultRequest
            {
                DefaultSuppressed = feature.DefaultSuppressed,
                OperationOptions = feature.OperationOptions
            });
            StatusMessage = response.Success ? $"{feature.Alias} guardada" : response.Message ?? "No se pudo guardar";
        }
        catch (Exception ex)
        {
            StatusMessage = ApiErrorMessage.From(ex) ?? $"Error: {ex.Message}";
        }
    }
}
