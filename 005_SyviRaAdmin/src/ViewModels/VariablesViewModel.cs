/*
 * Backs an editable grid of a project's variables, which the view model loads, edits, saves,
 * creates, deletes and test-evaluates through the injected API. Each VariableRow wraps one
 * VariableDto and records its own changes in IsDirty, which the batch save uses to decide what to
 * send. LoadProjectAsync must run first: it sets the project id that every command except the rule
 * test needs, and until then those commands return without doing anything. IsLoading and
 * StatusMessage are shared by all commands and are reset at the start of each one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;
using Refit;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// Fila de la tabla de variables. Implementa <see cref="INotifyPropertyChanged"/> (no ObservableObject)
/// y lleva su propio dirty-flag para las columnas editables en línea.
/// </summary>
public sealed class VariableRow : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields for the editable columns; the constructor writes them directly, so a freshly
    /// built row raises no notifications and starts clean.
    /// </summary>
    private string? _label;
    private string? _description;
    private int _type;
    private string? _defaultValue;
    private string? _expression;
    private bool _isRequired;

    /// <summary>
    /// Id is the key passed to the update and delete calls; Name, IsReadOnly and EvaluationOrder
    /// are fixed once the row is built.
    /// </summary>
    public Guid Id { get; }
    public Guid ProjectId { get; }

    /// <summary>Identificador estable de la variable; no editable.</summary>
    public string Name { get; }

    public bool IsReadOnly { get; }

    /// <summary>
    /// Not editable in the row, but sent back unchanged in every update request so the server keeps
    /// the same order.
    /// </summary>
    public int EvaluationOrder { get; }

    /// <summary>Versión optimista (última lectura del servidor); se refresca tras cada guardado OK.</summary>
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Each editable setter works the same way: it acts only on a real change, stores the value,
    /// notifies the column, then sets IsDirty and notifies it. No original value is kept, so
    /// editing "A" to "B" and back to "A" still leaves the row dirty.
    /// </summary>
    public string? Label
    {
        get => _label;
        set { if (_label != value) { _label = value; OnPropertyChanged(nameof(Label)); IsDirty = true; OnPropertyChanged(nameof(IsDirty)); } }
    }

    public string? Description
    {
        get => _description;
        set { if (_description != value) { _description = value; OnPropertyChanged(nameof(Description)); IsDirty = true; OnPropertyChanged(nameof(IsDirty)); } }
    }

    /// <summary>
    /// The type is an int code compared by value; an equal code leaves the row clean.
    /// </summary>
    public int Type
    {
        get => _type;
        set { if (_type != value) { _type = value; OnPropertyChanged(nameof(Type)); IsDirty = true; OnPropertyChanged(nameof(IsDirty)); } }
    }

    public string? DefaultValue
    {
        get => _defaultValue;
        set { if (_defaultValue != value) { _defaultValue = value; OnPropertyChanged(nameof(DefaultValue)); IsDirty = true; OnPropertyChanged(nameof(IsDirty)); } }
    }

    public string? Expression
    {
        get => _expression;
        set { if (_expression != value) { _expression = value; OnPropertyChanged(nameof(Expression)); IsDirty = true; OnPropertyChanged(nameof(IsDirty)); } }
    }

    public bool IsRequired
    {
        get => _isRequired;
        set { if (_isRequired != value) { _isRequired = value; OnPropertyChanged(nameof(IsRequired)); IsDirty = true; OnPropertyChanged(nameof(IsDirty)); } }
    }

    /// <summary>
    /// The setters can only turn this on; ClearDirty is the only way back to false.
    /// </summary>
    public bool IsDirty { get; private set; }

    /// <summary>
    /// The values are assigned to fields rather than through the properties, so building a row
    /// never marks it dirty.
    /// </summary>
    public VariableRow(VariableDto dto)
    {
        Id = dto.Id;
        ProjectId = dto.ProjectId;
        Name = dto.Name;
        IsReadOnly = dto.IsReadOnly;
        EvaluationOrder = dto.EvaluationOrder;
        UpdatedAt = dto.UpdatedAt;

        _label = dto.Label;
        _description = dto.Description;
        _type = dto.Type;
        _defaultValue = dto.DefaultValue;
        _expression = dto.Expression;
        _isRequired = dto.IsRequired;
    }

    /// <summary>Tras conflicto optimista: adopta la versión del servidor sin marcar dirty.</summary>
    public void ApplyServerState(VariableDto dto)
    {
        // Going through the setters raises PropertyChanged for each value that differs, which
        // refreshes the grid, but it also marks the row dirty. The ClearDirty call at the end
        // undoes that; without it, a row that lost a conflict would be resent with the server's
        // values on the next save.
        Label = dto.Label;
        Description = dto.Description;
        Type = dto.Type;
        DefaultValue = dto.DefaultValue;
        Expression = dto.Expression;
        IsRequired = dto.IsRequired;
        // UpdatedAt raises no notification; it only serves as the stamp sent back as
        // ExpectedUpdatedAt.
        UpdatedAt = dto.UpdatedAt;
        ClearDirty();
    }

    public void ClearDirty()
    {
        IsDirty = false;
        OnPropertyChanged(nameof(IsDirty));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

/// <summary>
/// Variables de un proyecto: tabla editable inline (Label, Description, Type, DefaultValue, Expression,
/// IsRequired) con guardado por lote, alta/baja de variables y probeo de la fórmula en vivo
/// usando los valores por defecto de cada variable como inputs.
/// </summary>
public class VariablesViewModel : ObservableObject
{
    /// <summary>
    /// Every server call in this view model goes through this client.
    /// </summary>
    private readonly ISyviRaApi _api;

    /// <summary>
    /// The same collection instance lives as long as the view model; reloads clear and refill it,
    /// so bindings to it stay valid.
    /// </summary>
    public ObservableCollection<VariableRow> Variables { get; } = new();

    public IAsyncRelayCommand SaveAllCommand { get; }
    public IAsyncRelayCommand RefreshCommand { get; }
    public IAsyncRelayCommand AddVariableCommand { get; }
    public IAsyncRelayCommand<VariableRow> DeleteVariableCommand { get; }
    public IAsyncRelayCommand TestRulesCommand { get; }

    private bool _isLoading;
    public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

    private string? _statusMessage;
    public string? StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

    /// <summary>
    /// Stays null until LoadProjectAsync runs, and the refresh, save, add and delete commands check
    /// it first.
    /// </summary>
    private Guid? _projectId;
    private string _projectName = "(ninguno)";
    public string ProjectName { get => _projectName; set => SetProperty(ref _projectName, value); }

    private VariableRow? _selectedVariable;
    public VariableRow? SelectedVariable { get => _selectedVariable; set => SetProperty(ref _selectedVariable, value); }

    private string _testResult = "(ninguno)";
    public string TestResult { get => _testResult; set => SetProperty(ref _testResult, value); }

    private bool _testHasError;
    public bool TestHasError { get => _testHasError; set => SetProperty(ref _testHasError, value); }

    public VariablesViewModel(ISyviRaApi api)
    {
        _api = api;

        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddVariableCommand = new AsyncRelayCommand(AddVariableAsync);
        // Built with a nullable parameter, so a null command argument reaches the method's own
        // null guard.
        DeleteVariableCommand = new AsyncRelayCommand<VariableRow?>(DeleteVariableAsync);
        TestRulesCommand = new AsyncRelayCommand(TestRulesAsync);
    }

    /// <summary>
    /// The name is set before the reload so the header updates even if the load then fails.
    /// </summary>
    public async Task LoadProjectAsync(Guid projectId, string projectName)
    {
        _projectId = projectId;
        ProjectName = projectName;
        await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        if (_projectId is null) return;

        IsLoading = true;
        StatusMessage = null;
        try
        {
            // The list is cleared only after this call returns. An exception keeps the old rows,
            // while an unsuccessful response empties the list. Either way a successful reload
            // replaces every row, so unsaved edits are lost.
            var response = await _api.GetVariablesAsync(_projectId.Value);

            Variables.Clear();
            if (response.Success && response.Data is not null)
            {
                foreach (var dto in response.Data)
                {
                    Variables.Add(new VariableRow(dto));
                }

                StatusMessage = $"{Variables.Count} variable(s) cargada(s).";
            }
            else
            {
                StatusMessage = response.Message ?? "Error al cargar variables.";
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
    /// Guarda solo las filas dirty, una PUT por variable. Cada PUT
    /// usa la versión optimista: si otra sesión cambió la variable mientras editabas, la API responde
    /// 409 con la versión actual; entonces adoptamos esa versión en la fila (perdiendo nuestro cambio)
    /// y lo reportamos como conflicto aparte del resumen, para que el usuario pueda reintentar.
    /// </summary>
    private async Task SaveAllAsync()
    {
        // Without a loaded project, nothing is saved and no message is shown.
        if (_projectId is null) return;

        IsLoading = true;
        StatusMessage = null;

        // Per-run counters. Errors counts both unsuccessful responses and exceptions other than
        // 409; conflicts counts only 409 responses.
        int saved = 0;
        int errors = 0;
        int conflicts = 0;
        try
        {
            // Rows are saved one at a time, each request awaited in turn. The loop does not add or
            // remove rows, so the lazy filter over the collection stays valid.
            foreach (var row in Variables.Where(r => r.IsDirty))
            {
                try
                {
                    // Sends the row's current values together with the last stamp it read, so the
                    // server can detect a concurrent change.
                    var request = new UpdateVariableRequest
                    {
                        Label = row.Label,
                        Description = row.Description,
                        Type = row.Type,
                        DefaultValue = row.DefaultValue,
                        Expression = row.Expression,
                        IsRequired = row.IsRequired,
                        EvaluationOrder = row.EvaluationOrder,
                        ExpectedUpdatedAt = row.UpdatedAt
                    };

                    var response = await _api.UpdateVariableAsync(_projectId.Value, row.Id, request);
                    if (response.Success)
                    {
                        // La API devuelve la variable actualizada; su UpdatedAt nuevo vale para la
                        // siguiente edición.
                        if (response.Data is not null) row.UpdatedAt = response.Data.UpdatedAt;
                        // A row is cleared only here; failed and errored rows stay dirty, so the
                        // next save retries them.
                        row.ClearDirty();
                        saved++;
                    }
                    else
                    {
                        errors++;
                    }
                }
                catch (ApiException apiEx) when (apiEx.StatusCode == HttpStatusCode.Conflict)
                {
                    conflicts++;
                    try
                    {
                        // The body is parsed by hand, so matching is made case-insensitive; a
                        // lowercase "data" then maps to Data.
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        // Null content becomes an empty string, which the deserializer rejects by
                        // throwing; the inner catch absorbs that.
                        var conflict = JsonSerializer.Deserialize<SyviRaApiResponse<VariableDto>>(apiEx.Content ?? string.Empty, options);
                        // The conflict has already been counted even if no server state could be
                        // applied.
                        if (conflict?.Data is not null) row.ApplyServerState(conflict.Data);
                    }
                    catch
                    {
                        // El cuerpo del 409 no se pudo leer: la fila queda dirty.
                    }
                }
                catch
                {
                    // Any other failure, such as a network error, is counted and the loop moves on
                    // to the next row.
                    errors++;
                }
            }

            // Example: three dirty rows where one saves, one conflicts and one fails gives "1
            // guardada(s), 1 cambiaron …, 1 error(es)."
            if (conflicts > 0)
            {
                StatusMessage = $"{saved} guardada(s), {conflicts} cambiaron por otra sesión mientras editabas (se recargó la versión del servidor), {errors} error(es).";
            }
            else
            {
                // With no dirty rows, this reports "0 variable(s) guardada(s)."
                StatusMessage = errors == 0
                    ? $"{saved} variable(s) guardada(s)."
                    : $"{saved} guardada(s), {errors} error(es).";
            }
        }
        finally
        {
            // There is no outer catch because each row's failures are absorbed inside the loop.
            IsLoading = false;
        }
    }

    private async Task AddVariableAsync()
    {
        if (_projectId is null) return;

        // The dialog opens before any loading state is set; a result of false or null returns with
        // nothing changed.
        var dialog = new AddVariableDialog();
        if (dialog.ShowDialog() != true) return;

        IsLoading = true;
        StatusMessage = null;
        try
        {
            // EvaluationOrder is the current row count, so a project with 4 rows gives the new
            // variable 4, whatever orders the existing rows hold.
            var request = new CreateVariableRequest
            {
                Name = dialog.VariableName,
                Label = dialog.VariableLabel,
                Type = dialog.VariableType,
                DefaultValue = dialog.VariableDefaultValue,
                Expression = dialog.VariableExpression,
                IsRequired = dialog.VariableIsRequired,
                EvaluationOrder = Variables.Count
            };

            var response = await _api.CreateVariableAsync(_projectId.Value, request);
            if (response.Success && response.Data is not null)
            {
                // The created row is appended without a reload, so unsaved edits in the other rows
                // are kept.
                Variables.Add(new VariableRow(response.Data));
                StatusMessage = $"Variable '{response.Data.Name}' creada.";
            }
            else
            {
                StatusMessage = response.Message ?? "Error al crear variable.";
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

    private async Task DeleteVariableAsync(VariableRow? row)
    {
        if (row is null || _projectId is null) return;

        IsLoading = true;
        StatusMessage = null;
        try
        {
            // The call's result is not inspected; the row is removed locally only when the call
            // does not throw.
            await _api.DeleteVariableAsync(_projectId.Value, row.Id);

            Variables.Remove(row);
            StatusMessage = $"Variable '{row.Name}' eliminada.";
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
    /// Prueba las fórmulas EN VIVO con los valores actualmente escritos en la grid (no los del último
    /// guardado). Las variables con expresión van como reglas; las demás aportan su DefaultValue como
    /// input, parseado como número si lo es.
    /// </summary>
    private async Task TestRulesAsync()
    {
        var rules = new Dictionary<string, string>();
        var inputs = new Dictionary<string, object?>();

        // Reads the grid's current values, dirty or not, so a test can run without saving first.
        foreach (var v in Variables)
        {
            // The expression takes precedence: a variable that has both an expression and a
            // default is sent only as a rule, never as an input.
            if (!string.IsNullOrWhiteSpace(v.Expression))
            {
                // Keys are variable names; if two rows shared a name, the later row would
                // overwrite the earlier one.
                rules[v.Name] = v.Expression!;
            }
            else if (!string.IsNullOrWhiteSpace(v.DefaultValue))
            {
                // Numeric text is sent as a double using invariant-culture parsing, anything
                // else as the raw string. "12" goes as 12.0, while "abc" stays "abc". Blank
                // defaults are left out entirely.
                inputs[v.Name] = double.TryParse(v.DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : v.DefaultValue;
            }
        }

        // This check runs before any call, so IsLoading is never set when there is nothing to
        // test.
        if (rules.Count == 0)
        {
            TestHasError = true;
            TestResult = "Ninguna variable tiene expresión. Escribe una para poder probarla.";
            return;
        }

        // The request carries no project id, so this runs whether or not a project is loaded.
        try
        {
            IsLoading = true;
            var result = await _api.EvaluateRulesAsync(new RuleEvaluationRequest { Rules = rules, Inputs = inputs });
            if (result.IsSuccess)
            {
                TestHasError = false;
                // Each result becomes one line of the form "name = value".
                TestResult = string.Join(Environment.NewLine, result.Results.Select(kv => $"{kv.Key} = {kv.Value}"));
            }
            else
            {
                TestHasError = true;
                // On failure, each error is listed on its own line, prefixed by the name of the
                // variable it belongs to.
                TestResult = string.Join(Environment.NewLine, result.Errors.Select(e => $"{e.VariableName}: {e.Message}"));
            }
        }
        catch (Exception ex)
        {
            // Exceptions are shown in the test panel rather than in StatusMessage.
            TestHasError = true;
            TestResult = $"Error al probar: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }
}
