/*
 * Keeps an observable list of lookup tables in sync with the API through load, create, edit and
 * delete commands. Each command sets IsLoading, clears both messages, calls the API and reports
 * the outcome through ErrorMessage or SuccessMessage. Every DTO the API returns gets its Origin
 * label from LoadOriginAsync before it enters Tables or replaces an entry. The public async
 * helpers report API failures by throwing InvalidOperationException rather than by setting
 * ErrorMessage, so their callers must catch. SelectedTable decides whether edit and delete can
 * run.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.ViewModels;

public partial class LookupTablesViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;

    /// <summary>
    /// Load replaces the whole collection. EditTable and DeleteTable find entries by reference,
    /// while ConfigureSqlSourceAsync and SaveTableDataAsync match them by Id.
    /// </summary>
    [ObservableProperty] private ObservableCollection<LookupTableDto> tables = new();
    /// <summary>
    /// Each change of selection re-evaluates the edit and delete commands, so both stay disabled
    /// while nothing is selected.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditTableCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteTableCommand))]
    private LookupTableDto? selectedTable;
    [ObservableProperty] private bool isLoading;
    [ObservableProperty] private string? errorMessage;
    [ObservableProperty] private string? successMessage;

    public LookupTablesViewModel(ISyviRaApi api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task LoadTables()
    {
        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;

            var response = await _api.GetAllLookupTablesAsync();
            if (response.Success && response.Data != null)
            {
                // Origins are fetched in parallel before the collection is built, so rows show
                // their labels from the start. LoadOriginAsync swallows its own errors, so one
                // failing lookup does not fail the whole WhenAll.
                await Task.WhenAll(response.Data.Select(LoadOriginAsync));
                Tables = new ObservableCollection<LookupTableDto>(response.Data);
            }
            else
            {
                ErrorMessage = response.Message ?? "Failed to load lookup tables";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error loading lookup tables: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task CreateTable()
    {
        var dialogVm = new LookupTableEditDialogViewModel { IsEditMode = false, Api = _api };
        // A cancelled dialog returns before any API call, and the previous messages stay on
        // screen.
        if (!LookupTableEditDialog.ShowDialog(Application.Current.MainWindow, dialogVm))
            return;

        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;

            // Blank input is normalised before sending. A whitespace-only description becomes
            // null, and whitespace-only data becomes "[]", an empty JSON array.
            var request = new CreateLookupTableRequest
            {
                SqlSource = dialogVm.SqlSource,
                Name = dialogVm.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(dialogVm.Description) ? null : dialogVm.Description.Trim(),
                DataJson = string.IsNullOrWhiteSpace(dialogVm.DataJson) ? "[]" : dialogVm.DataJson.Trim()
            };

            var response = await _api.CreateLookupTableAsync(request);
            if (response.Success && response.Data != null)
            {
                await LoadOriginAsync(response.Data);
                Tables.Add(response.Data);
                SelectedTable = response.Data;
                SuccessMessage = "Tabla creada correctamente";
            }
            else
            {
                ErrorMessage = response.Message ?? "Error al crear la tabla";
            }
        }
        catch (Refit.ApiException ex)
        {
            // Refit HTTP errors get the import dialog's formatted message. Any other exception
            // falls to the generic handler below.
            ErrorMessage = SqlTableImportDialog.ImportFailureMessage(ex);
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error al crear la tabla: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanEditTable))]
    private async Task EditTable()
    {
        if (SelectedTable == null) return;

        var dialogVm = new LookupTableEditDialogViewModel
        {
            IsEditMode = true,
            Api = _api,
            Name = SelectedTable.Name,
            Description = SelectedTable.Description ?? string.Empty,
            DataJson = SelectedTable.DataJson
        };
        if (!LookupTableEditDialog.ShowDialog(Application.Current.MainWindow, dialogVm))
            return;

        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;

            var request = new UpdateLookupTableRequest
            {
                SqlSource = dialogVm.SqlSource,
                Name = dialogVm.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(dialogVm.Description) ? null : dialogVm.Description.Trim(),
                DataJson = string.IsNullOrWhiteSpace(dialogVm.DataJson) ? "[]" : dialogVm.DataJson.Trim()
            };

            // The Id is read from SelectedTable after the dialog closes, so it is the table that
            // was selected when the user confirmed.
            var response = await _api.UpdateLookupTableAsync(SelectedTable.Id, request);
            if (response.Success && response.Data != null)
            {
                await LoadOriginAsync(response.Data);
                // The entry is found by reference. If the old instance is no longer in Tables, the
                // index is -1: the list is left unchanged, but the selection still moves to the
                // new DTO.
                var index = Tables.IndexOf(SelectedTable);
                if (index >= 0) Tables[index] = response.Data;
                SelectedTable = response.Data;
                SuccessMessage = "Tabla actualizada correctamente";
            }
            else
            {
                ErrorMessage = response.Message ?? "Error al actualizar la tabla";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error al actualizar la tabla: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Throws on an unsuccessful or empty response instead of returning null, so callers always
    /// receive a DTO or an exception.
    /// </summary>
    public async Task<LookupTableDto> LoadLiveTableAsync(int id)
    {
        var response = await _api.GetLiveTableAsync(id);
        if (!response.Success || response.Data == null)
            throw new InvalidOperationException(response.Message ?? "No se ha podido actualizar la tabla SQL.");
        return response.Data;
    }

    public Task<SqlTableSourceInfo> GetSqlSourceAsync(LookupTableDto table) => _api.GetTableSqlSourceAsync(table.Id);

    public async Task<string> ConfigureSqlSourceAsync(LookupTableDto table)
    {
        var dialog = new SqlTableImportDialog(_api) { Owner = Application.Current.MainWindow };
        // Switches the import dialog to source-selection mode before it is shown. If the dialog is
        // closed without a true result, no API call is made.
        dialog.UseAsSourceSelector();
        if (!dialog.ShowDialog().GetValueOrDefault())
            return "No se ha cambiado el origen SQL.";

        try
        {
            var source = await _api.LinkTableSqlSourceAsync(table.Id, dialog.SelectedConnection!);
            // Refreshes the label on the table that was passed in. The label is then copied onto
            // the Tables entry with the same Id, which may be a different object.
            await LoadOriginAsync(table);
            var loaded = Tables.FirstOrDefault(item => item.Id == table.Id);
            if (loaded is not null) loaded.Origin = table.Origin;
            return $"Origen SQL: {source.Server} · {source.Database} · {source.Schema}.{source.Table}";
        }
        catch (Refit.ApiException ex)
        {
            throw new InvalidOperationException(SqlTableImportDialog.ImportFailureMessage(ex));
        }
    }

    public async Task<string> SaveTableDataAsync(LookupTableDto table, string json)
    {
        try
        {
            // The request carries both the table's current DataJson and the new json.
            var response = await _api.SaveTableSqlDataAsync(table.Id, new SqlTableEditRequest(table.DataJson, json));
            if (!response.Success || response.Data == null)
                throw new InvalidOperationException(response.Message ?? "La API no ha confirmado el guardado.");
            // Updates the caller's object in place and then swaps the list entry for the response
            // DTO. Origin is carried over because the save response's label is not reloaded here.
            table.DataJson = response.Data.DataJson;
            table.UpdatedAt = response.Data.UpdatedAt;
            response.Data.Origin = table.Origin;
            // The Id lookup uses a List copy, because ObservableCollection has no FindIndex.
            var index = Tables.ToList().FindIndex(item => item.Id == table.Id);
            if (index >= 0) { Tables[index] = response.Data; SelectedTable = response.Data; }
            return response.Data.DataJson;
        }
        catch (Refit.ApiException ex)
        {
            try
            {
                // If the error body is JSON with a "message" property, that text becomes the
                // thrown message. That InvalidOperationException is not a JsonException, so it
                // escapes the inner catch. A null body ("{}"), a body without "message" or a body
                // that is not JSON falls through to the HTTP-status message.
                using var document = System.Text.Json.JsonDocument.Parse(ex.Content ?? "{}");
                if (document.RootElement.TryGetProperty("message", out var message))
                    throw new InvalidOperationException(message.GetString());
            }
            catch (System.Text.Json.JsonException) { }
            throw new InvalidOperationException($"No se ha guardado (HTTP {(int)ex.StatusCode}). Actualiza también el componente API del instalador.");
        }
    }

    private async Task LoadOriginAsync(LookupTableDto table)
    {
        try
        {
            var source = await _api.GetTableSqlSourceAsync(table.Id);
            // Blank parts are dropped before joining. For example, Database "A", Schema "" and
            // Table "B" give "SQL · A.B", and an unlinked source gives "Manual".
            table.Origin = source.Linked
                ? "SQL · " + string.Join('.', new[] { source.Database, source.Schema, source.Table }.Where(value => !string.IsNullOrWhiteSpace(value)))
                : "Manual";
        }
        catch { table.Origin = "Origen no disponible"; }
    }

    private bool CanEditTable() => SelectedTable != null;

    [RelayCommand(CanExecute = nameof(CanDeleteTable))]
    private async Task DeleteTable()
    {
        if (SelectedTable == null) return;

        // Deletion needs explicit confirmation, and any answer other than Yes returns without
        // calling the API.
        var result = MessageBox.Show(
            $"¿Eliminar la tabla '{SelectedTable.Name}'? Esta acción no se puede deshacer.",
            "Confirmar eliminación",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (result != MessageBoxResult.Yes) return;

        try
        {
            IsLoading = true;
            ErrorMessage = null;
            SuccessMessage = null;

            var response = await _api.DeleteLookupTableAsync(SelectedTable.Id);
            if (response.Success)
            {
                // Removal is by reference, so the selected instance must be the one held in
                // Tables.
                Tables.Remove(SelectedTable);
                SelectedTable = null;
                SuccessMessage = "Tabla eliminada correctamente";
            }
            else
            {
                ErrorMessage = response.Message ?? "Error al eliminar la tabla";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error al eliminar la tabla: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private bool CanDeleteTable() => SelectedTable != null;
}
