/*
 * Loads every template, inactive ones included, and hands creation and editing to the template
 * edit dialog. The list is reloaded whenever that dialog returns true. ToggleActiveAsync sends
 * only the active flag of one row. On a refusal or an error it reloads the list but keeps the
 * error text visible.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// The Document Templates page: every template, active or not, with creation, editing and the
/// active switch of each row.
/// </summary>
public partial class DocumentTemplatesViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;

    [ObservableProperty]
    private ObservableCollection<DocumentTemplateDto> _templates = new();

    /// <summary>
    /// A change of selection makes the Edit command check again whether it can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditTemplateCommand))]
    private DocumentTemplateDto? _selectedTemplate;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    public DocumentTemplatesViewModel(ISyviRaApi api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task Load()
    {
        try
        {
            IsLoading = true;
            ErrorMessage = null;
            var response = await _api.GetDocumentTemplatesAsync(includeInactive: true);
            // A successful reply replaces the whole collection rather than refilling it.
            if (response.Success && response.Data != null)
                Templates = new ObservableCollection<DocumentTemplateDto>(response.Data);
            else
                ErrorMessage = response.Message ?? "No se pudieron cargar las plantillas";
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error cargando las plantillas: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task NewTemplate()
    {
        // A cancelled dialog leaves the list as it is.
        if (DocumentTemplateEditDialog.Show(new DocumentTemplateEditorViewModel(_api, null)))
            await Load();
    }

    [RelayCommand(CanExecute = nameof(CanEditTemplate))]
    private async Task EditTemplate()
    {
        if (SelectedTemplate == null) return;
        if (DocumentTemplateEditDialog.Show(new DocumentTemplateEditorViewModel(_api, SelectedTemplate)))
            await Load();
    }

    private bool CanEditTemplate() => SelectedTemplate != null;

    /// <summary>
    /// Saves the active switch of one row; when the API refuses, the list is reloaded so the switch
    /// shows the stored value again.
    /// </summary>
    public async Task ToggleActiveAsync(DocumentTemplateDto template, bool isActive)
    {
        // Nothing is sent when the requested state already equals the row's state.
        if (template.IsActive == isActive) return;
        try
        {
            ErrorMessage = null;
            // Only IsActive is set in the request; the other fields keep their defaults.
            var response = await _api.UpdateDocumentTemplateAsync(template.Id, new UpdateDocumentTemplateRequest { IsActive = isActive });
            if (response.Success && response.Data != null)
            {
                // The row takes the value the API returned, not the requested one.
                template.IsActive = response.Data.IsActive;
                return;
            }

            ErrorMessage = response.Message ?? "No se pudo cambiar la plantilla";
        }
        catch (Exception ex)
        {
            ErrorMessage = $"No se pudo cambiar la plantilla: {ex.Message}";
        }

        // Load clears ErrorMessage when it starts, so the message is kept here and put back
        // afterwards.
        var message = ErrorMessage;
        await Load();
        ErrorMessage = message;
    }
}
