/*
 * Backs the model rules screen for one project at a time and picks one of two paths by the
 * project's CAD engine. For any engine other than SolidWorks, it edits a flat list of parameter
 * bindings and saves that list in a single request. For SolidWorks, it builds a tree of captured
 * models with a filterable grid of captured dimensions, and saves their default values one row at
 * a time. Fusion projects can also ask the server to read parameters from the saved master, poll
 * until that finishes, and show preview rows to pick from. A revision counter ties each capture
 * run to the current state, so a cancel or a new load makes stale runs stop touching it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Services;
using SyviRa.Admin.Models;
using SyviRa.Core.Support;
using SyviRa.Core.Cad;

namespace SyviRa.Admin.ViewModels;

public class ModelRulesViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    private ModelTreeNode? _selectedNode;
    private bool _isLoading;
    private string? _statusMessage;
    private Guid? _projectId;
    private DefaultDimensionRow? _selectedDimension;
    /// <summary>
    /// Any value other than exactly "SolidWorks" counts as native CAD, including "Fusion".
    /// </summary>
    private string _cadEngine = "SolidWorks";
    private string? _nativeMasterPath;
    /// <summary>
    /// Timeout source of the capture that is running; CancelFusionCapture cancels it.
    /// </summary>
    private CancellationTokenSource? _fusionCancellation;
    /// <summary>
    /// Server id of a capture request still being polled, kept so a cancel can tell the server to
    /// drop it.
    /// </summary>
    private Guid? _fusionRequestId;
    /// <summary>
    /// Bumped by every CancelFusionCapture; a capture run snapshots it and stops changing shared
    /// state once the two differ.
    /// </summary>
    private int _fusionRevision;
    private bool _isFusionCaptureOpen;
    private bool _isFusionCaptureBusy;
    private string? _fusionCaptureError;
    /// <summary>
    /// 0 selects Part and 1 selects Assembly, matching the order of FusionCaptureTargets.
    /// </summary>
    private int _fusionCaptureTargetIndex;
    private string? _fusionCaptureNotice;
    public string CadEngine => _cadEngine;
    public bool IsNativeCad => _cadEngine != "SolidWorks";
    public bool IsSolidWorks => !IsNativeCad;
    public string? NativeMasterPath => _nativeMasterPath;

    public ObservableCollection<CadParameterBindingDto> NativeDimensions { get; } = new();
    /// <summary>
    /// Units accepted on save; the empty string is a valid unitless choice.
    /// </summary>
    public IReadOnlyList<string> CadUnitOptions { get; } = new[] { "", "mm", "cm", "m", "in", "deg", "rad" };
    private CadParameterBindingDto? _selectedNativeDimension;

    public CadParameterBindingDto? SelectedNativeDimension
    {
        get => _selectedNativeDimension;
        set
        {
            // SetProperty returns true only on a real change, so the remove command re-checks its
            // state only then.
            if (SetProperty(ref _selectedNativeDimension, value))
                RemoveNativeDimensionCommand.NotifyCanExecuteChanged();
        }
    }

    public IRelayCommand AddNativeDimensionCommand { get; private set; } = null!;
    public IRelayCommand RemoveNativeDimensionCommand { get; private set; } = null!;

    /// <summary>
    /// Also creates the Fusion commands; the constructor must run this before any setter that
    /// notifies these commands.
    /// </summary>
    private void InitializeNativeDimensions()
    {
        InitializeFusionCapture();
        AddNativeDimensionCommand = new RelayCommand(() =>
            NativeDimensions.Add(new CadParameterBindingDto()));
        // Enabled only while a row is selected; the selection is cleared after the removal.
        RemoveNativeDimensionCommand = new RelayCommand(() =>
        {
            if (SelectedNativeDimension is not null) NativeDimensions.Remove(SelectedNativeDimension);
            SelectedNativeDimension = null;
        }, () => SelectedNativeDimension is not null);
    }

    /// <summary>
    /// Returns true when the project uses a native engine and its bindings are loaded, so
    /// LoadProjectAsync skips the SolidWorks path; a failed or empty response falls back to
    /// "SolidWorks" and returns false.
    /// </summary>
    private async Task<bool> LoadNativeDimensionsAsync(Guid projectId)
    {
        var projectResponse = await _api.GetProjectByIdAsync(projectId);
        var project = projectResponse?.Success == true ? projectResponse.Data : null;
        _cadEngine = project?.CadEngine ?? "SolidWorks";
        _nativeMasterPath = project?.CadMasterPath;
        // A Fusion assembly exists if an assembly master path is set or any document set targets
        // "Assembly".
        HasFusionAssembly = !string.IsNullOrWhiteSpace(project?.CadAssemblyMasterPath) ||
            (project?.CadFusionDocumentSets.Any(set => set.Target == "Assembly") ?? false);
        var fusionMasterExists = !string.IsNullOrWhiteSpace(project?.CadMasterPath) ||
            (project?.CadFusionDocumentSets.Any(set => set.Target == "Part") ?? false);
        // Part is the default; Assembly is preselected only when there is an assembly but no part
        // master, e.g. assembly sets only gives 1.
        FusionCaptureTargetIndex = fusionMasterExists || !HasFusionAssembly ? 0 : 1;
        // IsFusion and HasFusionAssembly raise no change of their own, so it is raised here.
        OnPropertyChanged(nameof(IsFusion));
        OnPropertyChanged(nameof(HasFusionAssembly));
        NativeDimensions.Clear();
        SelectedNativeDimension = null;
        OnPropertyChanged(nameof(CadEngine));
        OnPropertyChanged(nameof(NativeMasterPath));
        OnPropertyChanged(nameof(IsNativeCad));
        OnPropertyChanged(nameof(IsSolidWorks));
        // Past this check project is not null, because a null project leaves the engine at
        // "SolidWorks".
        if (!IsNativeCad) return false;
        // New DTOs are built, so grid edits do not change the objects inside the project response.
        foreach (var binding in project!.CadParameterBindings)
            NativeDimensions.Add(new CadParameterBindingDto
            {
                Variable = binding.Variable,
                Parameter = binding.Parameter,
                Unit = binding.Unit
            });
        StatusMessage = DesktopLanguage.Text($"{NativeDimensions.Count} parámetros de {_cadEngine}.", $"{NativeDimensions.Count} {_cadEngine} parameters.");
        return true;
    }

    /// <summary>
    /// Does nothing until a project is loaded; any validation or server error ends up in
    /// StatusMessage rather than being thrown.
    /// </summary>
    private async Task SaveNativeDimensionsAsync()
    {
        if (_projectId is not { } projectId) return;
        IsLoading = true;
        try
        {
            // Only the trimmed copies are sent; the grid rows keep their original text.
            var bindings = NativeDimensions.Select(row => new CadParameterBindingDto
            {
                Variable = row.Variable.Trim(),
                Parameter = row.Parameter.Trim(),
                Unit = row.Unit
            }).ToList();
            // One row with a blank variable or parameter, or with a unit outside CadUnitOptions
            // such as "kg", aborts the whole save before any request.
            if (bindings.Any(row => row.Variable.Length == 0 ||
                                    row.Parameter.Length == 0 ||
                                    !CadUnitOptions.Contains(row.Unit)))
                throw new InvalidOperationException(DesktopLanguage.Text("Cada parámetro requiere variable, nombre CAD y unidad admitida.", "Each parameter requires a variable, CAD name and supported unit."));

            var response = await _api.UpdateCadParameterBindingsAsync(projectId,
                new UpdateCadParameterBindingsRequest { CadEngine = _cadEngine, ParameterBindings = bindings });
            if (!response.Success)
                throw new InvalidOperationException(response.Message);
            StatusMessage = DesktopLanguage.Text("Parámetros guardados.", "Parameters saved.");
        }
        catch (Exception ex)
        {
            StatusMessage = DesktopLanguage.Text("Error: " + ex.Message, "Error: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    public ObservableCollection<DefaultDimensionRow> Dimensions        { get; } = [];
    public ObservableCollection<ModelTreeNode>       ModelTree         { get; } = [];
    /// <summary>
    /// All dimensions of every captured model; Dimensions holds the part of this list that passes
    /// the tree filter.
    /// </summary>
    private readonly List<DefaultDimensionRow>       _allRows          = [];

    private string _projectName = "(ninguno)";

    public ModelTreeNode? SelectedNode
    {
        get => _selectedNode;
        // Changing the tree selection refilters the grid.
        set { if (SetProperty(ref _selectedNode, value)) ApplyFilter(); }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public string? StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public string? ProjectName
    {
        get => _projectName;
        set => SetProperty(ref _projectName, value);
    }

    public DefaultDimensionRow? SelectedDimension
    {
        get => _selectedDimension;
        // DeleteSelectedCommand is enabled only while a dimension is selected.
        set { if (SetProperty(ref _selectedDimension, value)) DeleteSelectedCommand.NotifyCanExecuteChanged(); }
    }

    public IReadOnlyList<string> FusionCaptureTargets { get; } =
    [
        DesktopLanguage.Text("Pieza", "Part"),
        DesktopLanguage.Text("Conjunto", "Assembly")
    ];
    public ObservableCollection<FusionParameterPreviewRow> FusionParameterPreview { get; } = [];
    public string? FusionCaptureNotice
    {
        get => _fusionCaptureNotice;
        private set => SetProperty(ref _fusionCaptureNotice, value);
    }
    public bool IsFusion => CadEngine == "Fusion";
    /// <summary>
    /// Set only by LoadNativeDimensionsAsync, which raises the change by hand.
    /// </summary>
    public bool HasFusionAssembly { get; private set; }
    public bool IsFusionCaptureOpen
    {
        get => _isFusionCaptureOpen;
        private set => SetProperty(ref _isFusionCaptureOpen, value);
    }
    public bool IsFusionCaptureBusy
    {
        get => _isFusionCaptureBusy;
        private set
        {
            // Re-evaluates Apply so it stays disabled while a capture runs.
            SetProperty(ref _isFusionCaptureBusy, value);
            ApplyFusionCaptureCommand.NotifyCanExecuteChanged();
        }
    }
    public string? FusionCaptureError
    {
        get => _fusionCaptureError;
        private set => SetProperty(ref _fusionCaptureError, value);
    }
    public int FusionCaptureTargetIndex
    {
        get => _fusionCaptureTargetIndex;
        set => SetProperty(ref _fusionCaptureTargetIndex, value);
    }
    public IAsyncRelayCommand CaptureFusionParametersCommand { get; private set; } = null!;
    public IRelayCommand ApplyFusionCaptureCommand { get; private set; } = null!;
    public IRelayCommand CancelFusionCaptureCommand { get; private set; } = null!;

    private void InitializeFusionCapture()
    {
        CaptureFusionParametersCommand = new AsyncRelayCommand(CaptureFusionParametersAsync);
        // Apply needs an idle capture and at least one ticked preview row; rows report tick
        // changes through the callback passed to them.
        ApplyFusionCaptureCommand = new RelayCommand(ApplyFusionCapture, () =>
            !IsFusionCaptureBusy && FusionParameterPreview.Any(row => row.IsSelected));
        CancelFusionCaptureCommand = new RelayCommand(CancelFusionCapture);
    }

    /// <summary>
    /// Starts a server capture, polls its state, and fills the preview; every state change after an
    /// await is guarded by the revision snapshot.
    /// </summary>
    private async Task CaptureFusionParametersAsync()
    {
        // Runs only for a loaded Fusion project and not during a load.
        if (_projectId is not { } projectId || !IsFusion || IsLoading) return;
        // Stops any earlier run first; the revision is read afterwards, so this run owns the new
        // value.
        CancelFusionCapture();
        var revision = _fusionRevision;
        // The 130-second limit acts on the polling delays and the final check; the API calls
        // themselves do not receive the token.
        using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(130));
        _fusionCancellation = cancellation;
        FusionParameterPreview.Clear();
        FusionCaptureError = null;
        FusionCaptureNotice = null;
        IsFusionCaptureOpen = true;
        IsFusionCaptureBusy = true;
        try
        {
            var response = await _api.CreateFusionCatalogAsync(projectId, new CreateFusionCatalogRequest
            {
                Operation = "Parameters",
                Target = HasFusionAssembly && FusionCaptureTargetIndex == 1
                    ? "Assembly"
                    : "Part"
            });
            if (!response.Success || response.Data is null) throw new InvalidOperationException(response.Message);
            var status = response.Data;
            // If the run was cancelled while the request was being created, nobody else knows this
            // id, so the request is cancelled here.
            if (revision != _fusionRevision)
            {
                await CancelFusionRequestAsync(projectId, status.RequestId);
                return;
            }
            _fusionRequestId = status.RequestId;
            // Polls every 750 ms while the state is Pending or Running; a request that takes 2
            // seconds is polled about three times.
            while (status.State is "Pending" or "Running")
            {
                await Task.Delay(750, cancellation.Token);
                response = await _api.GetFusionCatalogAsync(projectId, status.RequestId);
                // A stale run leaves quietly; CancelFusionCapture has already asked the server to
                // drop the request.
                if (revision != _fusionRevision) return;
                if (!response.Success || response.Data is null) throw new InvalidOperationException(response.Message);
                status = response.Data;
            }
            // Catches a timeout that fired during the last status call, after the loop has ended.
            cancellation.Token.ThrowIfCancellationRequested();
            _fusionRequestId = null;
            // Any end state other than Completed with a parameter list becomes an error, using the
            // server's text when present.
            if (status.State != "Completed" || status.Result?.Parameters is null)
                throw new InvalidOperationException(status.Error ?? DesktopLanguage.Text("No se pudo capturar los parámetros.", "Could not capture parameters."));
            foreach (var parameter in status.Result.Parameters)
                FusionParameterPreview.Add(new FusionParameterPreviewRow(parameter,
                    () => ApplyFusionCaptureCommand.NotifyCanExecuteChanged()));
            if (status.Result.SkippedParameterCount > 0)
                FusionCaptureNotice = DesktopLanguage.Text(
                    $"{status.Result.SkippedParameterCount} parámetros omitidos por ser de solo lectura o no compatibles.",
                    $"{status.Result.SkippedParameterCount} read-only or unsupported parameters skipped.");
            // A completed capture with no usable parameters shows an explanation instead of an
            // empty list.
            if (FusionParameterPreview.Count == 0)
                FusionCaptureError = DesktopLanguage.Text(
                    "El master guardado no contiene parámetros numéricos editables compatibles. Revisa Modificar → Cambiar parámetros en Fusion y selecciona o prepara un master paramétrico. La captura lee parámetros existentes; no crea cotas que controlen la geometría.",
                    "The saved master has no supported editable numeric parameters. Check Modify → Change Parameters in Fusion and select or prepare a parametric master. Capture reads existing parameters; it does not create dimensions that control geometry.");
        }
        catch (Exception exception)
        {
            // Errors from stale runs are dropped; with the revision unchanged, cancellation can
            // only come from the timeout.
            if (revision == _fusionRevision)
            {
                FusionCaptureError = exception is OperationCanceledException
                    ? DesktopLanguage.Text("Fusion no respondió a tiempo. Comprueba el Worker y el complemento de Fusion.", "Fusion timed out. Check the Worker and Fusion add-in.")
                    : exception.Message;
                if (_fusionRequestId is { } requestId)
                    await CancelFusionRequestAsync(projectId, requestId);
                _fusionRequestId = null;
            }
        }
        finally
        {
            // Only the current run may clear busy, so a stale run cannot reset the state of a
            // newer one.
            if (revision == _fusionRevision)
            {
                IsFusionCaptureBusy = false;
                _fusionCancellation = null;
            }
        }
    }

    /// <summary>
    /// Replaces all bindings with the ticked parameters and keeps the variable and unit of an
    /// existing binding with the same name (ordinal match). For example, an existing Length→L in mm
    /// plus a new Width gives Length/L/mm and Width with an empty variable and the captured unit.
    /// Unticked bindings are dropped; nothing is stored until Save.
    /// </summary>
    private void ApplyFusionCapture()
    {
        // Grouping first lets duplicate parameter names in the grid collapse to their first row
        // instead of throwing in ToDictionary.
        var previous = NativeDimensions.GroupBy(row => row.Parameter, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);
        var captured = FusionParameterPreview.Where(row => row.IsSelected).Select(row =>
        {
            previous.TryGetValue(row.Parameter.Name, out var current);
            return new CadParameterBindingDto
            {
                Parameter = row.Parameter.Name,
                Variable = current?.Variable ?? string.Empty,
                Unit = current?.Unit ?? row.Parameter.Unit
            };
        }).ToList();
        NativeDimensions.Clear();
        foreach (var row in captured) NativeDimensions.Add(row);
        SelectedNativeDimension = null;
        CancelFusionCapture();
        StatusMessage = DesktopLanguage.Text(
            "Captura aplicada. Asigna las variables nuevas y pulsa Guardar para conservar los cambios.",
            "Capture applied. Assign new variables and Save to keep changes.");
    }

    /// <summary>
    /// Stops the running capture: bumps the revision, cancels its timer, asks the server to drop
    /// the request without waiting, and closes the dialog. With nothing running, it only bumps the
    /// revision and closes.
    /// </summary>
    public void CancelFusionCapture()
    {
        _fusionRevision++;
        _fusionCancellation?.Cancel();
        _fusionCancellation = null;
        if (_projectId is { } projectId && _fusionRequestId is { } requestId)
            _ = CancelFusionRequestAsync(projectId, requestId);
        _fusionRequestId = null;
        IsFusionCaptureOpen = false;
        IsFusionCaptureBusy = false;
    }

    /// <summary>
    /// Exceptions are swallowed so a failed cancel never surfaces, including from the
    /// fire-and-forget call.
    /// </summary>
    private async Task CancelFusionRequestAsync(Guid projectId, Guid id)
    {
        try { await _api.CancelFusionCatalogAsync(projectId, id); }
        catch { }
    }

    public ModelRulesViewModel(ISyviRaApi api)
    {
        _api       = api;
        SaveAllCommand       = new AsyncRelayCommand(SaveAll);
        RefreshCommand       = new AsyncRelayCommand(RefreshAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync,
            () => SelectedDimension is not null);
        InitializeNativeDimensions();
    }

    public IAsyncRelayCommand SaveAllCommand        { get; }
    public IAsyncRelayCommand RefreshCommand        { get; }
    public IAsyncRelayCommand DeleteSelectedCommand { get; }

    /// <summary>
    /// Reloads the current project under its current name; does nothing before the first load.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (_projectId is null) return;
        await LoadProjectAsync(_projectId.Value, ProjectName!);
    }

    /// <summary>
    /// Resets all state and any capture, then takes the native path or builds the SolidWorks tree.
    /// In the SolidWorks tree, a failed dimension fetch for one model gives that model zero rows
    /// instead of aborting the load.
    /// </summary>
    public async Task LoadProjectAsync(Guid projectId, string name)
    {
        CancelFusionCapture();
        _projectId = projectId;
        ProjectName = name;
        _allRows.Clear();
        Dimensions.Clear();
        ModelTree.Clear();
        StatusMessage = null;
        IsLoading = true;
        try
        {
            // The return inside try still runs finally, so IsLoading is cleared.
            if (await LoadNativeDimensionsAsync(projectId)) return;

            var response = await _api.GetCapturedModelsAsync(projectId);
            if (!response.Success || response.Data is null)
            { StatusMessage = "No se encontraron modelos capturados."; return; }

            // Masters sort first because true orders after false and the order is descending; then
            // models sort by display name.
            var models = response.Data.OrderByDescending(m => m.IsMaster).ThenBy(m => m.DisplayName).ToList();
            var root   = new ModelTreeNode(null, ProjectName!, string.Empty, false, 0);

            foreach (var model in models)
            {
                var dimResponse = await _api.GetCapturedDimensionsAsync(projectId, model.Id);
                var dims        = dimResponse.Success ? dimResponse.Data ?? [] : [];
                foreach (var d in dims)
                    _allRows.Add(new DefaultDimensionRow(d.Id, projectId, d.Alias, d.SwName,
                        d.DefaultValue, d.Unit, model.DisplayName));

                root.Children.Add(new ModelTreeNode(model.Id, model.DisplayName,
                    model.DocumentType, model.IsMaster, dims.Count));
            }

            ModelTree.Add(root);
            // The field is set directly and the change raised by hand, so the root is shown as
            // selected and the grid is filled even if the value did not change.
            _selectedNode = root;
            OnPropertyChanged(nameof(SelectedNode));
            ApplyFilter();
            StatusMessage = _allRows.Count == 0
                ? "No hay dimensiones capturadas. Usa el Add-In de SolidWorks para capturarlas."
                : $"{models.Count} modelo(s), {_allRows.Count} dimensión(es) cargadas.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error cargando: " + ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The root or no selection shows every row; a model node shows rows whose Component equals its
    /// Title, which is the model's DisplayName.
    /// </summary>
    private void ApplyFilter()
    {
        Dimensions.Clear();
        IEnumerable<DefaultDimensionRow> filtered = _allRows;
        if (_selectedNode is { IsRoot: false } node)
            filtered = _allRows.Where(r => r.Component == node.Title);
        foreach (var row in filtered) Dimensions.Add(row);
    }

    /// <summary>
    /// Deletes on the server first, so the local rows stay if the call throws; the selection is
    /// cleared either way.
    /// </summary>
    private async Task DeleteSelectedAsync()
    {
        if (_projectId is null || SelectedDimension is null) return;
        var target = SelectedDimension;
        try
        {
            IsLoading = true;
            await _api.DeleteCapturedDimensionAsync(target.ProjectId, target.Id);
            _allRows.Remove(target);
            Dimensions.Remove(target);
            var node = ModelTree[0].Children.FirstOrDefault(n => n.Title == target.Component);
            StatusMessage = $"✓ Dimensión '{target.Alias}' eliminada.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error eliminando: " + ex.Message;
        }
        finally
        {
            IsLoading      = false;
            SelectedDimension = null;
        }
    }

    /// <summary>
    /// Native projects save their bindings in one request. SolidWorks saves one request per visible
    /// row and collects failures so one error does not stop the rest: with 5 rows and 1 failure,
    /// the status reads "4 guardados. Errores: alias: message".
    /// </summary>
    private async Task SaveAll()
    {
        if (IsNativeCad) { await SaveNativeDimensionsAsync(); return; }
        // Only rows in Dimensions, meaning the current tree filter, are saved.
        if (_projectId is null || Dimensions.Count == 0) return;
        IsLoading = true;
        StatusMessage = "Guardando...";
        int saved = 0;
        var errors = new List<string>();
        foreach (var row in Dimensions)
        {
            try
            {
                await _api.UpdateDimensionDefaultAsync(row.ProjectId, row.Id,
                    new UpdateDimensionDefaultRequest { DefaultValue = row.Value });
                saved++;
            }
            catch (Exception ex)
            {
                errors.Add(row.Alias + ": " + ex.Message);
            }
        }
        IsLoading = false;
        StatusMessage = errors.Count == 0
            ? $"✓ {saved} valor(es) guardados correctamente."
            : $"{saved} guardados. Errores: {string.Join(", ", errors)}";
    }
}
