/*
 * Runs a capture panel inside SOLIDWORKS. It signs the user in through a session store, lists
 * projects and their captured models from a Refit-based API, and for the selected model loads and
 * edits dimensions, features, custom properties, drawings and file formats. Selecting a project
 * reloads the models, and selecting a model reloads every per-model list, with the dependent
 * commands re-queried on each change. Capture actions read the live SOLIDWORKS document and post
 * results through a shared guard that receives the session-clearing callback. The
 * export-preparation tick answers pending API requests with dependency lists read from SOLIDWORKS,
 * and the same reader writes a JSON inventory file beside each model and drawing found on disk.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using SyviRa.SwAddIn.Api;
using SyviRa.SwAddIn.SolidWorks;
using SyviRa.SwAddIn.Views;
using Refit;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SwApplyHelper = SyviRa.SwAddIn.SolidWorks.SwApplyHelper;

namespace SyviRa.SwAddIn.ViewModels;

internal sealed partial class CapturePanelViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// SOLIDWORKS application behind every document query, dependency read, open, close and save in
    /// this class.
    /// </summary>
    private readonly ISldWorks _sw;
    private readonly SessionStore _session;
    private readonly ApiClientFactory _apis;
    /// <summary>
    /// Its token stops export polling and batch feature capture once cancellation is requested, and
    /// the tick handler checks it before doing any work.
    /// </summary>
    private readonly System.Threading.CancellationTokenSource _lifetime = new();
    private readonly SldWorks _swEvents;
    /// <summary>
    /// Two-second interval for export-request polling.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _exportTimer = new()
    {
        Interval = TimeSpan.FromSeconds(2)
    };
    /// <summary>
    /// Re-entrancy flag for OnExportPreparationTick. The handler is async void and awaits network
    /// calls, so a later tick can arrive while an earlier one is still running; this flag makes
    /// that tick return at once. It is reset in the finally block, so a failure never leaves
    /// polling blocked.
    /// </summary>
    private bool _preparingExport;

    /// <summary>
    /// Answers pending export-preparation requests. For each request whose documents all exist on
    /// disk, it reads every document's dependencies. It refuses the whole request if any document
    /// or dependency is open in SOLIDWORKS with unsaved changes, so the export does not read stale
    /// files. The result is either a map from document to dependency paths or an error message, and
    /// it is sent back through CompleteAsync.
    /// </summary>
    private async void OnExportPreparationTick(object? sender, EventArgs e)
    {
        // Skips the tick when a previous one is still running, when there is no token to
        // authenticate with, or when cancellation has begun.
        if (_preparingExport || _session.Token is null || _lifetime.IsCancellationRequested) return;
        _preparingExport = true;
        try
        {
            // The HTTP client is disposed at the end of the tick, so the Refit proxy built on it
            // is used only within this method.
            using var client = _apis.ExportPreparationClient();
            var api = RestService.For<IExportPreparationApi>(client);
            foreach (var request in await api.PendingAsync(_lifetime.Token))
            {
                // Checked per request, so cancellation stops the loop between requests rather than
                // after the whole batch.
                _lifetime.Token.ThrowIfCancellationRequested();
                // Requests with no paths, or with any path missing on this machine, are skipped
                // without calling CompleteAsync.
                if (request.Paths.Length == 0) continue;
                if (request.Paths.Any(p => !File.Exists(p))) continue;
                ExportPreparationResult result;
                try
                {
                    Status = "Preparando dependencias para exportar…";
                    // Keys compare case-insensitively, as Windows paths do. A document listed
                    // twice with different casing keeps only the last dependency array.
                    var results = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                    foreach (var document in request.Paths)
                    {
                        // ReadDependencyPaths throws on an unreadable or odd-length SOLIDWORKS
                        // reply. That exception lands in the catch below and becomes an error
                        // result for the whole request.
                        var dependencies = ReadDependencyPaths(document);
                        // Prepend puts the document itself first, so its own unsaved state is
                        // checked before its dependencies. GetOpenDocumentByName yields a model
                        // only for a loaded document, and GetSaveFlag is true when that document
                        // has unsaved changes.
                        foreach (var dependency in dependencies.Prepend(document))
                            if (_sw.GetOpenDocumentByName(dependency) is IModelDoc2 open && open.GetSaveFlag())
                                throw new InvalidOperationException("Guarda los cambios de este archivo en SOLIDWORKS y vuelve a pulsar Exportar proyecto: " + dependency);
                        results[document] = dependencies;
                    }
                    // A success carries the map and a null error, so the receiver tells the two
                    // cases apart by which member is set.
                    result = new(results, null);
                    Status = "Dependencias preparadas. Exportando proyecto…";
                }
                catch (Exception ex)
                {
                    // Any failure for one request, including the unsaved-changes refusal, becomes
                    // an error result instead of ending the loop, so later requests are still
                    // processed.
                    result = new(null, "No se pudo preparar la exportación: " + ex.Message);
                    Status = result.Error;
                }
                // This call sits outside the inner try. If it fails, the error escapes to the
                // outer handlers and ends the tick, and the remaining requests are left for a
                // later tick.
                await api.CompleteAsync(request.Id, result, _lifetime.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            // A 401 clears only the token and keeps the active project and base URL. Later ticks
            // then return early until the user signs in again.
            _session.Save(null, _session.ActiveProjectId, _session.BaseUrl);
            UpdateStatus();
            Status = "La sesión de Capture ha caducado o no es válida. Inicia sesión de nuevo para poder exportar.";
            AddInLog.Warn("Export preparation requires signing in again (401 Unauthorized).");
        }
        catch (Exception ex)
        {
            // Other failures are only logged; the flag is still reset, so a later tick can try
            // again.
            AddInLog.Warn("Export preparation polling failed: " + ex.Message);
        }
        finally
        {
            _preparingExport = false;
        }
    }

    /// <summary>
    /// Refreshes the active-document label and always returns 0.
    /// </summary>
    private int OnActiveDocChanged()
    {
        RefreshActiveDoc();
        return 0;
    }

    /// <summary>
    /// Same refresh as OnActiveDocChanged; it re-reads whatever document SOLIDWORKS reports as
    /// active and returns 0.
    /// </summary>
    private int OnFileOpenNotify(string fileName)
    {
        RefreshActiveDoc();
        return 0;
    }

    /// <summary>
    /// Bound lists. Each loader below clears its collection and refills it from the API for the
    /// current selection.
    /// </summary>
    public ObservableCollection<ProjectListItemDto> Projects { get; } = new();
    public ObservableCollection<CapturedModelDto> Models { get; } = new();
    public ObservableCollection<CapturedDimensionDto> Dimensions { get; } = new();
    /// <summary>
    /// One editable row per captured dimension, built from its SW name, alias, default value and
    /// unit. ApplyToModelAsync writes the row values into the model.
    /// </summary>
    public ObservableCollection<DimensionRuleItem> DimensionRules { get; } = new();
    public ObservableCollection<CapturedFeatureDto> Features { get; } = new();
    public ObservableCollection<CapturedCustomPropertyDto> CustomProperties { get; } = new();
    public ObservableCollection<CapturedDrawingDto> Drawings { get; } = new();
    /// <summary>
    /// Holds replacement models of the whole project, not of a single model.
    /// </summary>
    public ObservableCollection<CapturedReplacementModelDto> Replacements { get; } = new();
    public ObservableCollection<CapturedFileFormatDto> FileFormats { get; } = new();

    private ProjectListItemDto? _selectedProject;
    /// <summary>
    /// A change saves the new project id with the existing token and base URL, re-queries the
    /// project-dependent commands and starts a model reload. The reload reports its errors through
    /// Status.
    /// </summary>
    public ProjectListItemDto? SelectedProject
    {
        get => _selectedProject;
        set
        {
            if (Set(ref _selectedProject, value))
            {
                _session.Save(_session.Token, value?.Id, _session.BaseUrl);
                RefreshModelsCommand.RaiseCanExecuteChanged();
                AddActiveAsMasterCommand.RaiseCanExecuteChanged();
                // The task is discarded; LoadModelsAsync catches its own exceptions.
                _ = LoadModelsAsync();
            }
        }
    }

    private CapturedDimensionDto? _selectedDimension;
    public CapturedDimensionDto? SelectedDimension
    {
        get => _selectedDimension;
        set
        {
            // The delete command depends on a selection, so it is re-queried on each change.
            if (Set(ref _selectedDimension, value))
                DeleteDimensionCommand.RaiseCanExecuteChanged();
        }
    }

    private DimensionRuleItem? _selectedDimensionRule;
    public DimensionRuleItem? SelectedDimensionRule
    {
        get => _selectedDimensionRule;
        set
        {
            if (Set(ref _selectedDimensionRule, value))
                DeleteDimensionRuleCommand.RaiseCanExecuteChanged();
        }
    }

    private CapturedFeatureDto? _selectedFeature;
    public CapturedFeatureDto? SelectedFeature
    {
        get => _selectedFeature;
        set
        {
            if (Set(ref _selectedFeature, value))
                DeleteFeatureCommand.RaiseCanExecuteChanged();
        }
    }

    private CapturedCustomPropertyDto? _selectedCustomProperty;
    public CapturedCustomPropertyDto? SelectedCustomProperty
    {
        get => _selectedCustomProperty;
        set
        {
            if (Set(ref _selectedCustomProperty, value))
                DeleteCustomPropertyCommand.RaiseCanExecuteChanged();
        }
    }

    private CapturedFileFormatDto? _selectedFileFormat;
    public CapturedFileFormatDto? SelectedFileFormat
    {
        get => _selectedFileFormat;
        set
        {
            if (Set(ref _selectedFileFormat, value))
            {
                // Selecting a format resets the options editor to that format's stored JSON, or to
                // an empty object when it has none or nothing is selected. Any unsaved draft is
                // discarded.
                FileFormatOptionsDraft = value?.OptionsJson ?? "{}";
                SaveFileFormatOptionsCommand.RaiseCanExecuteChanged();
            }
        }
    }

    private string? _fileFormatOptionsDraft;
    /// <summary>
    /// Free text edited by the user. It is checked as JSON only when saved.
    /// </summary>
    public string? FileFormatOptionsDraft
    {
        get => _fileFormatOptionsDraft;
        set => Set(ref _fileFormatOptionsDraft, value);
    }

    private CapturedModelDto? _selectedModel;
    /// <summary>
    /// Every capture and per-model command depends on the selected model, so all of them are
    /// re-queried before the per-model lists reload.
    /// </summary>
    public CapturedModelDto? SelectedModel
    {
        get => _selectedModel;
        set
        {
            if (Set(ref _selectedModel, value))
            {
                CaptureSelectedCommand.RaiseCanExecuteChanged();
                CaptureFeatureCommand.RaiseCanExecuteChanged();
                ImportCustomPropertiesCommand.RaiseCanExecuteChanged();
                CaptureAllDimensionsCommand.RaiseCanExecuteChanged();
                AddDrawingCommand.RaiseCanExecuteChanged();
                AddCommonFileFormatsCommand.RaiseCanExecuteChanged();
                DeleteModelCommand.RaiseCanExecuteChanged();
                ApplyToModelCommand.RaiseCanExecuteChanged();
                _ = LoadAllForModelAsync();
            }
        }
    }

    /// <summary>
    /// Loads the five per-model lists one after another. Each loader catches its own errors, so a
    /// failing list does not stop the lists after it from loading.
    /// </summary>
    private async Task LoadAllForModelAsync()
    {
        await LoadDimensionsAsync();
        await LoadFeaturesAsync();
        await LoadCustomPropertiesAsync();
        await LoadDrawingsAsync();
        await LoadFileFormatsAsync();
    }

    /// <summary>
    /// The last document that was read successfully. It is kept when a later read returns null, so
    /// the label and the master and drawing actions still refer to that earlier document.
    /// </summary>
    private ActiveDocInfo? _lastActiveDoc;

    private string? _activeDocLabel;
    public string? ActiveDocLabel
    {
        get => _activeDocLabel;
        private set => Set(ref _activeDocLabel, value);
    }

    private string? _status;
    /// <summary>
    /// Single user-facing message line. Every operation reports its outcome here, and only this
    /// class can set it.
    /// </summary>
    public string? Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    public RelayCommand LoginCommand { get; }
    public RelayCommand RefreshProjectsCommand { get; }
    public RelayCommand NewProjectCommand { get; }
    public RelayCommand RefreshModelsCommand { get; }
    public RelayCommand AddActiveAsMasterCommand { get; }
    public RelayCommand CaptureSelectedCommand { get; }
    public RelayCommand DeleteDimensionCommand { get; }
    public RelayCommand DeleteDimensionRuleCommand { get; }
    public RelayCommand DeleteModelCommand { get; }
    private bool _isCapturingFeatures;

    /// <summary>
    /// Busy flag shared by single and batch feature capture. Toggling it re-queries the feature
    /// commands, so any CanExecute that reads it is re-evaluated.
    /// </summary>
    public bool IsCapturingFeatures
    {
        get => _isCapturingFeatures;
        private set
        {
            if (!Set(ref _isCapturingFeatures, value)) return;
            CaptureFeatureCommand.RaiseCanExecuteChanged();
            CaptureAllFeaturesCommand.RaiseCanExecuteChanged();
            DeleteFeatureCommand.RaiseCanExecuteChanged();
        }
    }

    public RelayCommand CaptureFeatureCommand { get; }
    public RelayCommand CaptureAllFeaturesCommand { get; }
    public RelayCommand ImportCustomPropertiesCommand { get; }
    public RelayCommand DeleteFeatureCommand { get; }
    public RelayCommand DeleteCustomPropertyCommand { get; }
    public RelayCommand CaptureAllDimensionsCommand { get; }
    public RelayCommand AddDrawingCommand { get; }
    public RelayCommand AddCommonFileFormatsCommand { get; }
    public RelayCommand SaveFileFormatOptionsCommand { get; }
    public RelayCommand RefreshActiveDocCommand { get; }
    public RelayCommand ApplyToModelCommand { get; }
    public RelayCommand OpenModelCommand { get; }

    /// <summary>
    /// Derived from the token, so UpdateStatus raises its change notification.
    /// </summary>
    public bool IsLoggedIn => _session.Token is not null;

    /// <summary>
    /// Reads the active SOLIDWORKS document and builds a label such as 'Documento SW activo:
    /// bracket.sldprt [Part] · cfg: Default'. A null read keeps the previous document, so
    /// '(ninguno)' appears only until some document has been read.
    /// </summary>
    public void RefreshActiveDoc()
    {
        var info = SwActiveDocHelper.TryRead(_sw);
        if (info is not null) _lastActiveDoc = info;
        ActiveDocLabel = _lastActiveDoc is null
            ? "Documento SW activo: (ninguno)"
            : $"Documento SW activo: {_lastActiveDoc.DisplayName} [{_lastActiveDoc.DocumentType}]" +
              (_lastActiveDoc.Configuration != null ? " · cfg: " + _lastActiveDoc.Configuration : "");
        // Adding the active document as master depends on that document, so the command is
        // re-queried.
        AddActiveAsMasterCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Chooses the status by priority: a missing token first, then a missing project, otherwise the
    /// active project's code and name. It then re-queries the session-dependent commands and raises
    /// IsLoggedIn.
    /// </summary>
    private void UpdateStatus()
    {
        if (_session.Token is null)
            Status = "Sin sesión. Pulsa 'Login'.";
        else if (SelectedProject is null)
            Status = "Selecciona o crea un proyecto.";
        else
            Status = $"Proyecto activo: {SelectedProject.Code} — {SelectedProject.Name}";

        foreach (var c in new[] { LoginCommand, RefreshProjectsCommand, NewProjectCommand, RefreshModelsCommand, AddActiveAsMasterCommand, CaptureSelectedCommand })
            c.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(IsLoggedIn));
    }

    /// <summary>
    /// With no project selected, the list is only cleared.
    /// </summary>
    private async Task LoadReplacementsAsync()
    {
        Replacements.Clear();
        if (SelectedProject is null) return;
        try
        {
            var resp = await _apis.Captures().GetReplacementModelsAsync(SelectedProject.Id);
            if (resp.Data is not null)
                foreach (var c in resp.Data) Replacements.Add(c);
        }
        catch (Exception ex) { Status = "Error replacements: " + ex.Message; }
    }

    /// <summary>
    /// Clears first, so a missing project or model leaves an empty list instead of rows left over
    /// from the previous model.
    /// </summary>
    private async Task LoadFeaturesAsync()
    {
        Features.Clear();
        if (SelectedProject is null || SelectedModel is null) return;
        try
        {
            var resp = await _apis.Captures().GetFeaturesAsync(SelectedProject.Id, SelectedModel.Id);
            if (resp.Data is not null) foreach (var f in resp.Data) Features.Add(f);
        }
        catch (Exception ex) { Status = "Error features: " + ex.Message; }
    }

    private async Task LoadCustomPropertiesAsync()
    {
        CustomProperties.Clear();
        if (SelectedProject is null || SelectedModel is null) return;
        try
        {
            var resp = await _apis.Captures().GetCustomPropertiesAsync(SelectedProject.Id, SelectedModel.Id);
            if (resp.Data is not null) foreach (var p in resp.Data) CustomProperties.Add(p);
        }
        catch (Exception ex) { Status = "Error custom props: " + ex.Message; }
    }

    /// <summary>
    /// Besides listing drawings, rewrites each drawing's dependency inventory.
    /// TryWriteDependencyInventory quietly returns false for relative or missing paths, so only
    /// drawings present on this machine get a file.
    /// </summary>
    private async Task LoadDrawingsAsync()
    {
        Drawings.Clear();
        if (SelectedProject is null || SelectedModel is null) return;
        try
        {
            var resp = await _apis.Captures().GetDrawingsAsync(SelectedProject.Id, SelectedModel.Id);
            if (resp.Data is not null)
                foreach (var d in resp.Data)
                {
                    Drawings.Add(d);
                    TryWriteDependencyInventory(d.RelativePath);
                }
        }
        catch (Exception ex) { Status = "Error drawings: " + ex.Message; }
    }

    private async Task LoadFileFormatsAsync()
    {
        FileFormats.Clear();
        if (SelectedProject is null || SelectedModel is null) return;
        try
        {
            var resp = await _apis.Captures().GetFileFormatsAsync(SelectedProject.Id, SelectedModel.Id);
            if (resp.Data is not null) foreach (var f in resp.Data) FileFormats.Add(f);
        }
        catch (Exception ex) { Status = "Error file formats: " + ex.Message; }
    }

    /// <summary>
    /// A blank draft is saved as '{}'. Any other draft is trimmed and must parse as JSON before it
    /// is sent. For example, ' {"dpi":300} ' is sent as '{"dpi":300}', while '{dpi:300}' stops with
    /// a status message.
    /// </summary>
    private async Task SaveFileFormatOptionsAsync()
    {
        if (SelectedProject is null || SelectedFileFormat is null) return;
        var draft = string.IsNullOrWhiteSpace(FileFormatOptionsDraft)
            ? "{}"
            : FileFormatOptionsDraft.Trim();
        try
        {
            // Parsed only as a check: the document is disposed at once, and the trimmed text is
            // what gets sent.
            using (System.Text.Json.JsonDocument.Parse(draft)) { }
        }
        catch (System.Text.Json.JsonException)
        {
            Status = "Las opciones no son JSON válido.";
            return;
        }
        try
        {
            var request = new UpdateCapturedFileFormatDto(null, draft);
            var resp = await _apis.Captures().UpdateFileFormatAsync(SelectedProject.Id, SelectedFileFormat.Id, request);
            if (resp.Data is not null)
            {
                // Replaces the row in place, so the list keeps its order, then re-selects the
                // server copy. Through the SelectedFileFormat setter, that also resets the draft
                // to the saved options.
                var index = FileFormats.IndexOf(SelectedFileFormat);
                if (index >= 0) FileFormats[index] = resp.Data;
                SelectedFileFormat = resp.Data;
                Status = "Opciones de " + resp.Data.Format + " guardadas.";
            }
        }
        catch (Exception ex)
        {
            Status = "Error guardando opciones: " + ex.Message;
        }
    }

    /// <summary>
    /// Hands a capture action to CaptureActionGuard together with the token and whether a project
    /// and model are selected. Warnings go to ShowCaptureWarning. The last callback clears the
    /// stored token, keeping project and base URL, and refreshes the status. The Core methods
    /// rethrow 401 ApiExceptions instead of handling them.
    /// </summary>
    private Task RunCaptureAsync(Func<Task> capture)
    {
        return CaptureActionGuard.RunAsync(
            _session.Token,
            SelectedProject is not null,
            SelectedModel is not null,
            capture,
            ShowCaptureWarning,
            () =>
            {
                _session.Save(null, _session.ActiveProjectId, _session.BaseUrl);
                UpdateStatus();
            });
    }

    /// <summary>
    /// Reports the message three ways: the status line, the add-in log and a modal warning box that
    /// blocks until dismissed.
    /// </summary>
    private void ShowCaptureWarning(string message)
    {
        Status = message;
        AddInLog.Warn(message);
        System.Windows.MessageBox.Show(
            message,
            "SyviRa Capture",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Warning);
    }

    /// <summary>
    /// The busy flag blocks a second single capture, and makes the batch capture return at once,
    /// while this one runs. The finally clears it even when the guard throws.
    /// </summary>
    private async Task CaptureFeatureAsync()
    {
        if (IsCapturingFeatures) return;
        IsCapturingFeatures = true;
        try
        {
            await RunCaptureAsync(CaptureFeatureCoreAsync);
        }
        finally
        {
            IsCapturingFeatures = false;
        }
    }

    /// <summary>
    /// Captures the feature selected in SOLIDWORKS. A hole-wizard feature already captured under
    /// the same SW name, ignoring case, is updated instead of created. Its new parameters take the
    /// aliases of matching stored parameters, so aliases already in use keep their names. Any other
    /// feature is created with its SW name as its alias.
    /// </summary>
    private async Task CaptureFeatureCoreAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var info = SolidWorks.SwFeatureHelper.TryReadSelectedFeature(_sw);
        if (info is null)
        {
            Status = FeatureCaptureText.Current["Select"];
            return;
        }
        try
        {
            var existing = Features.FirstOrDefault(f =>
                f.CapturedModelId == SelectedModel.Id &&
                f.SwName.Equals(info.SwName, StringComparison.OrdinalIgnoreCase));
            if (existing is not null && existing.FeatureType == "HoleWzd" && info.OperationOptions is not null)
            {
                foreach (var parameter in info.OperationOptions.Parameters)
                {
                    var representative = existing.OperationOptions?.Parameters.FirstOrDefault(p => p.Key.Equals(parameter.Key, StringComparison.OrdinalIgnoreCase));
                    // A stored parameter's alias is reused when its key matches. Otherwise the
                    // alias is built from the feature alias and the key; for example, feature
                    // 'Hole1' with a new key 'Depth' gives 'Hole1.Depth'.
                    parameter.Alias = representative?.Alias ?? existing.Alias + "." + parameter.Key;
                }
                // Keeps the existing default suppression state; only the operation options change.
                var resp = await _apis.Captures().UpdateFeatureDefaultAsync(SelectedProject.Id, existing.Id, new UpdateFeatureDefaultRequest(existing.DefaultSuppressed, info.OperationOptions));
                if (resp.Data is not null)
                {
                    var index = Features.IndexOf(existing);
                    Features[index] = resp.Data;
                    SelectedFeature = resp.Data;
                    Status = FeatureCaptureText.Current["Updated"] + resp.Data.Alias;
                }
                else Status = FeatureCaptureText.Current["UpdateError"];
                // Returning here means a captured hole-wizard feature never reaches
                // CreateFeatureAsync.
                return;
            }
            // Every other case takes this path, including a non-hole feature already in the list.
            // The SW name is used both as name and alias.
            var dto = new CreateCapturedFeatureDto(
                SelectedModel.Id,
                info.SwName,
                info.SwName,
                info.FeatureType,
                info.IsSuppressed,
                info.OperationOptions);
            var r = await _apis.Captures().CreateFeatureAsync(SelectedProject.Id, dto);
            if (r.Data is not null)
            {
                Features.Add(r.Data);
                Status = "Feature: " + r.Data.Alias;
            }
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized) { throw; }
        catch (ApiException ex) { Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}"; }
        catch (Exception ex) { Status = "Error: " + ex.Message; }
    }

    private Task CaptureAllFeaturesAsync()
    {
        return RunCaptureAsync(CaptureAllFeaturesCoreAsync);
    }

    /// <summary>
    /// Captures every feature of the active part or assembly in one batch. The project, model and
    /// clients are copied into locals, so the whole run and its callbacks keep targeting them even
    /// if the user changes the selection. It validates the active document against the selected
    /// model, loads the server's feature inventory, then lets FeatureCaptureBatch create each
    /// feature.
    /// </summary>
    private async Task CaptureAllFeaturesCoreAsync()
    {
        // Returns at once while a single feature capture is running.
        if (IsCapturingFeatures || SelectedProject is null || SelectedModel is null) return;
        var text = FeatureCaptureText.Current;
        var selectedProject = SelectedProject;
        var selectedModel = SelectedModel;
        var captures = _apis.Captures();
        var projects = _apis.Projects();
        IsCapturingFeatures = true;
        try
        {
            var doc = _sw.ActiveDoc as IModelDoc2;
            if (doc is null) { Status = text["Activate"]; return; }
            // Here GetType is the SOLIDWORKS document-type method returning an int, not
            // Object.GetType. Drawings and every other type are refused.
            if (doc.GetType() is not ((int)swDocumentTypes_e.swDocPART or (int)swDocumentTypes_e.swDocASSEMBLY)) { Status = text["DocumentType"]; return; }

            var path = doc.GetPathName();
            var configuration = doc.ConfigurationManager?.ActiveConfiguration?.Name;
            var enumeration = SwFeatureHelper.EnumerateAllFeatures(doc);
            var project = await projects.GetProjectByIdAsync(selectedProject.Id, _lifetime.Token);
            // Compares the active path and configuration with the selected model's, given the
            // project's models folder. Any non-null message stops the run before anything is sent.
            var validationError = FeatureCaptureContext.Validate(path, configuration, selectedModel.RelativePath, selectedModel.Configuration, project.Data?.ModelsPath);
            if (validationError is not null) { Status = validationError; return; }
            var inventory = await captures.GetFeaturesAsync(selectedProject.Id, selectedModel.Id, _lifetime.Token);
            // A failed inventory read throws, and the catch below reports it; the batch receives
            // this inventory to count features that already exist.
            if (!inventory.Success || inventory.Data is null) throw new InvalidOperationException(inventory.Message ?? text["Inventory"]);
            Status = text.Format("Sending", enumeration.Features.Count);

            var result = await FeatureCaptureBatch.RunAsync(
                selectedProject.Id,
                selectedModel.Id,
                enumeration.Features,
                inventory.Data,
                (projectId, request, ct) => captures.CreateFeatureAsync(projectId, request, ct),
                captured =>
                {
                    // Adds a created feature to the visible list only while the same project and
                    // model are still selected and no row has that SW name. A mid-run selection
                    // change therefore never mixes features into another model's list.
                    if (SelectedProject?.Id == selectedProject.Id && SelectedModel?.Id == selectedModel.Id && !Features.Any(f => f.CapturedModelId == selectedModel.Id && f.SwName.Equals(captured.SwName, StringComparison.OrdinalIgnoreCase)))
                    {
                        Features.Add(captured);
                    }
                },
                AddInLog.Warn,
                _lifetime.Token,
                async (swName, ct) =>
                {
                    var refreshed = await captures.GetFeaturesAsync(selectedProject.Id, selectedModel.Id, ct);
                    if (!refreshed.Success || refreshed.Data is null) throw new InvalidOperationException(text["Inventory"]);
                    return refreshed.Data.Any(f => f.CapturedModelId == selectedModel.Id && f.SwName.Equals(swName, StringComparison.OrdinalIgnoreCase));
                });

            // The failed count adds the batch failures to the features the enumeration could not
            // read; for example, 2 and 1 report 3. The pending text is appended only when Pending
            // is above zero.
            var summary = string.Concat(text.Format("Summary", selectedModel.DisplayName, result.Added, result.Existing, result.Failed + enumeration.Failed, enumeration.Excluded), result.Pending > 0 ? text.Format("Pending", result.Pending) : string.Empty, ".");
            Status = text[result.Interrupted ? "Interrupted" : "Finished"] + summary;
            AddInLog.Info(Status);
            // The batch reports a 401 as a flag, not an exception, so the session is cleared here
            // and the summary so far is shown in the warning.
            if (result.Unauthorized)
            {
                _session.Save(null, _session.ActiveProjectId, _session.BaseUrl);
                UpdateStatus();
                ShowCaptureWarning(summary + " La sesión de SyviRa Capture ha caducado o no es válida. Pulsa Login e inicia sesión de nuevo antes de capturar.");
            }
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized) { throw; }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { Status = text["Cancelled"]; }
        catch (Exception ex)
        {
            Status = text["Error"] + ex.Message;
            AddInLog.Warn(Status);
        }
        finally
        {
            IsCapturingFeatures = false;
        }
    }

    /// <summary>
    /// Posts every custom property of the active document, one call each, and does not go through
    /// RunCaptureAsync. The alias is the SW name, with the configuration appended for
    /// configuration-specific properties; for example, 'Material' in 'Default' becomes
    /// 'Material_Default'. All values are sent as Text. A property whose call fails is not counted,
    /// so two failures out of five show '3/5'.
    /// </summary>
    private async Task ImportCustomPropertiesAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var props = SwCustomPropertyHelper.EnumerateAll(_sw);
        if (props.Count == 0) { Status = "No hay custom properties en el doc activo."; return; }
        int added = 0;
        foreach (var p in props)
        {
            try
            {
                var alias = string.IsNullOrEmpty(p.Configuration)
                    ? p.SwName
                    : p.SwName + "_" + p.Configuration;
                var dto = new CreateCapturedCustomPropertyDto(
                    SelectedModel.Id,
                    p.SwName,
                    alias,
                    p.Configuration,
                    "Text",
                    p.Value);
                var r = await _apis.Captures().CreateCustomPropertyAsync(SelectedProject.Id, dto);
                if (r.Data is not null) { CustomProperties.Add(r.Data); added++; }
            }
            catch { }
        }
        Status = $"{added}/{props.Count} custom properties capturadas.";
    }

    /// <summary>
    /// Registers the active drawing for the selected model and prefers the cached _lastActiveDoc.
    /// An unsaved drawing is sent with a placeholder path such as 'unsaved/Draw1.slddrw'. Its empty
    /// FullPath is not rooted, so no inventory file is written for it.
    /// </summary>
    private async Task AddActiveDrawingAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var info = _lastActiveDoc ?? SwActiveDocHelper.TryRead(_sw);
        if (info is null || info.DocumentType != "Drawing")
        {
            Status = "Abre un .SLDDRW como documento activo en SolidWorks."; return;
        }
        try
        {
            var dto = new CreateCapturedDrawingDto(
                SelectedModel.Id,
                string.IsNullOrEmpty(info.FullPath) ? "unsaved/" + info.DisplayName + ".slddrw" : info.FullPath,
                info.DisplayName,
                null,
                true,
                false);
            var r = await _apis.Captures().CreateDrawingAsync(SelectedProject.Id, dto);
            if (r.Data is not null)
            {
                TryWriteDependencyInventory(info.FullPath);
                Drawings.Add(r.Data); Status = "Drawing: " + r.Data.DisplayName;
            }
        }
        catch (ApiException ex) { Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}"; }
        catch (Exception ex) { Status = "Error: " + ex.Message; }
    }

    /// <summary>
    /// Creates six enabled formats with empty options, one call each. Failures are skipped
    /// silently, so two failures show '4/6'.
    /// </summary>
    private async Task AddCommonFileFormatsAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var common = new[] { "STEP", "DXF", "PDF", "IGES", "STL", "Parasolid" };
        int added = 0;
        foreach (var f in common)
        {
            try
            {
                var dto = new CreateCapturedFileFormatDto(
                    SelectedModel.Id,
                    f,
                    true,
                    "{}");
                var r = await _apis.Captures().CreateFileFormatAsync(SelectedProject.Id, dto);
                if (r.Data is not null) { FileFormats.Add(r.Data); added++; }
            }
            catch { }
        }
        Status = $"{added}/{common.Length} formatos añadidos.";
    }

    /// <summary>
    /// Loads only the first page, of up to 100 projects. The list is cleared only after the call
    /// returns, so a failed request keeps the previous list. When nothing is selected, the project
    /// id stored in the session is restored, and that selection starts the model reload.
    /// </summary>
    private async Task LoadProjectsAsync()
    {
        try
        {
            var resp = await _apis.Projects().GetProjectsAsync(1, 100);
            Projects.Clear();
            if (resp.Data?.Items is not null)
                foreach (var p in resp.Data.Items) Projects.Add(p);
            if (SelectedProject is null && _session.ActiveProjectId is not null)
                SelectedProject = Projects.FirstOrDefault(p => p.Id == _session.ActiveProjectId);
            Status = $"{Projects.Count} proyecto(s) disponibles.";
        }
        catch (Exception ex) { Status = "Error listando proyectos: " + ex.Message; }
    }

    /// <summary>
    /// Clears models and dimensions, lists the project's models and rewrites each model's inventory
    /// file as it goes. When nothing is selected, it picks the first master model, or else the
    /// first model, and that selection loads the per-model lists.
    /// </summary>
    private async Task LoadModelsAsync()
    {
        Models.Clear();
        Dimensions.Clear();
        if (SelectedProject is null) return;
        try
        {
            var resp = await _apis.Captures().GetModelsAsync(SelectedProject.Id);
            if (resp.Data is not null)
            {
                foreach (var m in resp.Data)
                {
                    Models.Add(m);
                    TryWriteDependencyInventory(m.RelativePath);
                }
            }
            if (SelectedModel is null && Models.Count > 0)
                SelectedModel = Models.FirstOrDefault(m => m.IsMaster) ?? Models[0];
        }
        catch (Exception ex) { Status = "Error cargando modelos: " + ex.Message; }
    }

    /// <summary>
    /// Rewrites the dependency inventory of every file the project references: each model, each
    /// model's drawings and every replacement-model path, deduplicated ignoring case. Any list the
    /// API fails to return throws before a file is written. The status lists failed paths in their
    /// stored form.
    /// </summary>
    private async Task RefreshProjectInventoriesAsync()
    {
        if (SelectedProject is null) return;
        var projectId = SelectedProject.Id;
        try
        {
            var project = (await _apis.Projects().GetProjectByIdAsync(projectId)).Data;
            var models = (await _apis.Captures().GetModelsAsync(projectId)).Data
                ?? throw new InvalidOperationException("No se pudieron cargar los modelos.");
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var model in models)
            {
                paths.Add(model.RelativePath);
                foreach (var drawing in (await _apis.Captures().GetDrawingsAsync(projectId, model.Id)).Data ?? throw new InvalidOperationException("No se pudieron cargar los planos."))
                    paths.Add(drawing.RelativePath);
            }
            foreach (var replacement in (await _apis.Captures().GetReplacementModelsAsync(projectId)).Data ?? throw new InvalidOperationException("No se pudieron cargar los modelos de sustitución."))
                foreach (var path in replacement.Paths) paths.Add(path);
            var failed = new List<string>();
            foreach (var path in paths)
            {
                // Rooted paths are used as they are. A relative path is joined to the models
                // folder when one is set, e.g. 'parts\a.sldprt' under 'D:\Proj' becomes
                // 'D:\Proj\parts\a.sldprt'. With no folder it stays relative, and
                // TryWriteDependencyInventory then returns false for it.
                var absolute = Path.IsPathRooted(path) ? path : string.IsNullOrWhiteSpace(project?.ModelsPath) ? path : Path.Combine(project.ModelsPath, path);
                if (!TryWriteDependencyInventory(absolute)) failed.Add(path);
            }
            // The model reload writes inventories again, for models whose stored path is rooted.
            await LoadModelsAsync();
            Status = failed.Count == 0 ? $"Dependencias actualizadas: {paths.Count} archivo(s). Ya puedes exportar el proyecto." : "No se pudieron actualizar las dependencias: " + string.Join(", ", failed) + ". Comprueba las rutas y los permisos de escritura.";
        }
        catch (Exception ex) { Status = "Error actualizando dependencias: " + ex.Message; }
    }

    /// <summary>
    /// Writes the document's dependency list next to it as
    /// "&lt;path&gt;.syvira-dependencies.json", for example
    /// "C:\m\a.sldprt.syvira-dependencies.json". It returns false without writing when the path
    /// is null, not rooted or missing.
    /// </summary>
    private bool TryWriteDependencyInventory(string? path)
    {
        if (!Path.IsPathRooted(path) || !File.Exists(path)) return false;
        try
        {
            // Stores a JSON array of the paths from ReadDependencyPaths and overwrites any earlier
            // inventory file.
            File.WriteAllText(path + ".syvira-dependencies.json", System.Text.Json.JsonSerializer.Serialize(ReadDependencyPaths(path)));
            return true;
        }
        catch (Exception ex)
        {
            // Errors from reading the dependencies and from writing the file are both logged and
            // reported as false, never thrown.
            AddInLog.Warn($"Could not inventory project dependencies for '{path}': {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Asks SOLIDWORKS for the document's dependencies, which arrive as a flat array. Only the
    /// items at odd indexes are kept, so [a, p0, b, p1] yields [p0, p1]. A null reply means no
    /// dependencies; any other non-string reply, or an odd length, throws.
    /// </summary>
    private string[] ReadDependencyPaths(string path)
    {
        var result = _sw.GetDocumentDependencies2(path, true, false, false);
        if (result is not null and not string[]) throw new InvalidOperationException("SOLIDWORKS no pudo leer las dependencias de " + path);
        var pairs = result as string[] ?? Array.Empty<string>();
        if (pairs.Length % 2 != 0) throw new InvalidOperationException("SOLIDWORKS devolvió dependencias incompletas para " + path);
        var dependencies = new List<string>();
        // Walks up from the document's folder to the nearest ".syvira-sources.json". The first
        // one found applies, and with none found paths are kept as returned.
        var documentDirectory = Path.GetDirectoryName(path)!;
        var context = new DirectoryInfo(documentDirectory);
        while (context is not null && !File.Exists(Path.Combine(context.FullName, ".syvira-sources.json"))) context = context.Parent;
        // The sources file is a JSON object mapping a dependency path to a path relative to the
        // folder that holds it, and keys match ignoring case. With no file found the map is empty.
        // Malformed JSON in a found file throws.
        var sources = context is null ? new Dictionary<string, string>() : new Dictionary<string, string>(System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(context.FullName, ".syvira-sources.json"))) ?? new(), StringComparer.OrdinalIgnoreCase);
        for (var index = 1; index < pairs.Length; index += 2)
        {
            var dependency = pairs[index];
            // For example, a sources file in 'D:\P' mapping 'C:\old\b.sldprt' to 'lib\b.sldprt'
            // turns that dependency into 'D:\P\lib\b.sldprt'. Unmapped paths stay unchanged.
            if (context is not null && sources.TryGetValue(dependency, out var relative)) dependency = Path.Combine(context.FullName, relative);
            dependencies.Add(dependency);
        }
        return dependencies.ToArray();
    }

    /// <summary>
    /// Rebuilds the dimensions and their rules together, one rule per dimension, so the two lists
    /// stay in step.
    /// </summary>
    private async Task LoadDimensionsAsync()
    {
        Dimensions.Clear();
        DimensionRules.Clear();
        if (SelectedProject is null || SelectedModel is null) return;
        try
        {
            var resp = await _apis.Captures().GetDimensionsAsync(SelectedProject.Id, SelectedModel.Id);
            if (resp.Data is not null)
            {
                foreach (var d in resp.Data)
                {
                    Dimensions.Add(d);
                    DimensionRules.Add(new DimensionRuleItem(d.SwName, d.Alias, d.DefaultValue, d.Unit));
                }
            }
        }
        catch (Exception ex) { Status = "Error cargando dimensiones: " + ex.Message; }
    }

    /// <summary>
    /// Runs synchronously despite the Task return. It writes each rule's value to the dimension
    /// with the same SW name and reports the applied count plus any names that could not be
    /// resolved, e.g. '3 aplicadas. Sin resolver: A, B'.
    /// </summary>
    private Task ApplyToModelAsync()
    {
        if (DimensionRules.Count == 0) { Status = "No hay dimensiones cargadas."; return Task.CompletedTask; }
        // Values come from the rules, so the user's edits there are applied, not the captured
        // defaults.
        var values = DimensionRules.Select(r => (r.SwName, r.Value));
        var (applied, missing) = SwApplyHelper.ApplyDimensions(_sw, values);
        Status = missing.Count == 0
            ? $"✓ {applied} dimensión(es) aplicadas al modelo."
            : $"{applied} aplicadas. Sin resolver: {string.Join(", ", missing)}";
        return Task.CompletedTask;
    }

    /// <summary>
    /// Registers the active document as the project's master model. A part is saved into the
    /// project's models folder, falling back to a ProgramFiles path built from the project code.
    /// Its Title summary field is set to the new base name, and it is closed and reopened from
    /// disk. Assemblies and drawings are copied with their references and need the models folder to
    /// be set. In both cases the saved path is then created as a master model and selected.
    /// </summary>
    private async Task AddActiveAsMasterAsync()
    {
        if (SelectedProject is null) return;
        AddInLog.Info("AddActiveAsMaster: inicio");

        // Prefers the cached document, so this registers the last document read even when
        // SOLIDWORKS currently reports none.
        var info = _lastActiveDoc ?? SwActiveDocHelper.TryRead(_sw);
        if (info is null)
        {
            Status = "Abre primero un documento en SolidWorks.";
            AddInLog.Warn("AddActiveAsMaster: _lastActiveDoc y TryRead devolvieron null");
            return;
        }
        AddInLog.Info($"AddActiveAsMaster: doc={info.DisplayName} path='{info.FullPath}' type={info.DocumentType}");

        // An unsaved document has no file to save from, so it is refused.
        if (string.IsNullOrEmpty(info.FullPath))
        {
            Status = "Guarda el documento en SolidWorks antes de añadirlo como master.";
            AddInLog.Warn("AddActiveAsMaster: FullPath vacío, doc no guardado");
            return;
        }

        try
        {
            if (info.DocumentType == "Part")
            {
                AddInLog.Info($"AddActiveAsMaster: consultando proyecto {SelectedProject.Id}");
                var proyectoResponse = await _apis.Projects().GetProjectByIdAsync(SelectedProject.Id);
                AddInLog.Info($"AddActiveAsMaster: ModelsPath='{proyectoResponse.Data?.ModelsPath ?? "(null)"}'");

                // Only the part branch has this fallback; the assembly branch stops when the
                // folder is missing.
                var modelsPath = proyectoResponse.Data?.ModelsPath
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        "SyviRa", "Projects", SelectedProject.Code);
                var fileName = Path.GetFileName(info.FullPath);

                // When the document already lives in the models folder, strip any trailing
                // "_<ProjCode>" (repeatable) from its base name.
                var docDir = Path.GetFullPath(Path.GetDirectoryName(info.FullPath)!)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var modelsDir = Path.GetFullPath(modelsPath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var baseName = Path.GetFileNameWithoutExtension(fileName);
                var suffix   = "_" + SelectedProject.Code;
                if (string.Equals(docDir, modelsDir, StringComparison.OrdinalIgnoreCase))
                {
                    // For example, with code 'P01' inside the models folder, 'bracket_P01_P01'
                    // becomes 'bracket'. The length check stops a name that is exactly '_P01' from
                    // becoming empty.
                    while (baseName.Length > suffix.Length && baseName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                        baseName = baseName[..^suffix.Length];
                    fileName = baseName + Path.GetExtension(fileName);
                }
                // Outside the models folder the original file name is kept.
                var destPath = Path.Combine(modelsPath, fileName);
                AddInLog.Info($"AddActiveAsMaster: destPath='{destPath}'");

                Status = $"Guardando como {destPath}...";
                // SaveAsRename returns an error text or null. On an error nothing is registered.
                var error = SwActiveDocHelper.SaveAsRename(_sw, destPath);
                if (error is not null)
                {
                    Status = $"Error al guardar: {error}";
                    AddInLog.Error($"AddActiveAsMaster: SaveAsRename falló → {error}");
                    System.Windows.MessageBox.Show(error, "Error al registrar master", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                // Ponemos el Title del resumen de documento (SummaryInfo) al mismo nombre que el archivo.
                var newBaseName = Path.GetFileNameWithoutExtension(destPath);
                // Applied to the document SOLIDWORKS reports as active after the save-as.
                if (_sw.ActiveDoc is IModelDoc2 renamedDoc)
                {
                    try
                    {
                        renamedDoc.set_SummaryInfo((int)swSummInfoField_e.swSumInfoTitle, newBaseName);
                        int errs = 0, warns = 0;
                        // Saved silently, so the new title is on disk before the close and reopen
                        // below. A failure here is only logged.
                        renamedDoc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errs, ref warns);
                        AddInLog.Info($"AddActiveAsMaster: SummaryInfo.Title='{newBaseName}' Save3 err={errs}");
                    }
                    catch (Exception ex) { AddInLog.Warn($"AddActiveAsMaster: error actualizando SummaryInfo.Title: {ex.Message}"); }
                }

                // Cerrar y reabrir el documento guardado para que SW lo vuelva a leer desde disco.
                try
                {
                    var activeDoc = _sw.ActiveDoc as IModelDoc2;
                    if (activeDoc != null)
                    {
                        AddInLog.Info($"AddActiveAsMaster: cerrando '{activeDoc.GetTitle()}'");
                        _sw.CloseDoc(activeDoc.GetTitle());
                    }
                    int openErrs = 0, openWarns = 0;
                    // Reopened as a part in the original configuration. Open errors are only
                    // logged, and registration still goes ahead.
                    _sw.OpenDoc6(destPath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                        info.Configuration ?? string.Empty, ref openErrs, ref openWarns);
                    AddInLog.Info($"AddActiveAsMaster: reabrierto err={openErrs}");
                }
                catch (Exception ex) { AddInLog.Warn($"AddActiveAsMaster: error en close/reopen (no fatal): {ex.Message}"); }

                // Registration runs even when the title update or the reopen failed, because both
                // steps only log their errors.
                await RegistrarMasterEnApiAsync(destPath, fileName);
            }
            else
            {
                // Assembly/Drawing: guardamos el master y sus referencias en el directorio de modelos.
                var proyectoResponse = await _apis.Projects().GetProjectByIdAsync(SelectedProject.Id);
                var modelsPath = proyectoResponse.Data?.ModelsPath;
                // Unlike the part branch, there is no default folder here.
                if (!proyectoResponse.Success || string.IsNullOrWhiteSpace(modelsPath))
                {
                    Status = "No se pudo obtener la carpeta de modelos del proyecto.";
                    return;
                }
                // Keeps the original file name; no project-code suffix is stripped in this branch.
                var destPath = Path.Combine(modelsPath, Path.GetFileName(info.FullPath));
                Status = $"Guardando master y referencias en {modelsPath}...";
                var saveAsError = SwActiveDocHelper.SaveReferencedMaster(_sw, info.FullPath, destPath);
                if (saveAsError is not null)
                {
                    Status = saveAsError;
                    AddInLog.Error($"AddActiveAsMaster: {saveAsError}");
                    System.Windows.MessageBox.Show(saveAsError, "Error al registrar master", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
                await RegistrarMasterEnApiAsync(destPath, Path.GetFileName(destPath));
            }
        }
        catch (ApiException ex)
        {
            // The response body goes only to the log; the status line shows just the code and
            // reason.
            var msg = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase} — {ex.Content}";
            Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}";
            AddInLog.Error("AddActiveAsMaster: " + msg);
        }
        catch (Exception ex)
        {
            Status = "Error: " + ex.Message;
            AddInLog.Error("AddActiveAsMaster: excepción inesperada", ex);
        }

        // Local helper that uses the outer info and SelectedProject. It posts the absolute saved
        // path as RelativePath for a master model, reloads the models and selects the new one. If
        // the new model is not in the reloaded list, the current selection is kept.
        async Task RegistrarMasterEnApiAsync(string registeredPath, string registeredFileName)
        {
            AddInLog.Info($"AddActiveAsMaster: registrando en API path='{registeredPath}'");
            var dto = new CreateCapturedModelDto(
                RelativePath: registeredPath,
                DisplayName: registeredFileName,
                Configuration: info.Configuration,
                DocumentType: info.DocumentType,
                IsMaster: true);

            var resp = await _apis.Captures().CreateModelAsync(SelectedProject.Id, dto);
            if (resp.Data is not null)
            {
                AddInLog.Info($"AddActiveAsMaster: registrado modelId={resp.Data.Id}");
                await LoadModelsAsync();
                SelectedModel = Models.FirstOrDefault(m => m.Id == resp.Data.Id) ?? SelectedModel;
                Status = $"✓ '{registeredFileName}' registrado. Ya puedes capturar cotas.";
                System.Windows.MessageBox.Show(
                    $"El modelo se ha registrado:\n{registeredPath}\n\nYa puedes capturar cotas desde este documento.",
                    "Modelo registrado",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
            else
            {
                var apiMsg = resp.Message ?? "Error al registrar el modelo en la API.";
                Status = apiMsg;
                AddInLog.Error($"AddActiveAsMaster: API rechazó → {apiMsg}");
            }
        }
    }

    /// <summary>
    /// Opens the selected model in SOLIDWORKS. A rooted stored path is used as is. Otherwise the
    /// project is fetched and the path joined to its models folder, e.g. 'a.sldasm' under 'D:\Proj'
    /// gives 'D:\Proj\a.sldasm'. Unknown document types open as parts, and after a silent open the
    /// document is activated with a rebuild.
    /// </summary>
    private async Task OpenSelectedModelAsync()
    {
        if (SelectedModel is null) return;
        var path = SelectedModel.RelativePath;

        // A relative path is resolved against the project models folder when one is set.
        var project = Path.IsPathRooted(path) || SelectedProject is null ? null : (await _apis.Projects().GetProjectByIdAsync(SelectedProject.Id)).Data;
        if (!string.IsNullOrWhiteSpace(project?.ModelsPath)) path = Path.Combine(project.ModelsPath, path);
        if (!System.IO.File.Exists(path))
        {
            Status = $"Archivo no encontrado: {path}";
            AddInLog.Warn($"OpenModel: no existe '{path}'");
            return;
        }

        int docType = SelectedModel.DocumentType switch
        {
            "Assembly" => (int)swDocumentTypes_e.swDocASSEMBLY,
            "Drawing"  => (int)swDocumentTypes_e.swDocDRAWING,
            _          => (int)swDocumentTypes_e.swDocPART
        };

        int errors = 0, warnings = 0;
        AddInLog.Info($"OpenModel: abriendo '{path}'");
        var result = _sw.OpenDoc6(path, docType, (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
            SelectedModel.Configuration ?? string.Empty, ref errors, ref warnings);

        // Any nonzero error code counts as a failure, even if a document was returned.
        if (errors != 0 || result is null)
        {
            Status = $"No se pudo abrir '{SelectedModel.DisplayName}' (err={errors})";
            AddInLog.Warn($"OpenModel: OpenDoc6 errores={errors} warnings={warnings}");
            return;
        }
        var activateErrors = 0;
        // Activation errors are only logged; the status reports success either way.
        _sw.ActivateDoc3(path, false, (int)swRebuildOnActivation_e.swRebuildActiveDoc, ref activateErrors);
        AddInLog.Info($"OpenModel: ActivateDoc3 errores={activateErrors}");
        Status = $"✓ Abierto '{SelectedModel.DisplayName}'";
        AddInLog.Info($"OpenModel: OK");
    }

    private async Task CaptureSelectedAsync()
    {
        await RunCaptureAsync(CaptureSelectedCoreAsync);
    }

    /// <summary>
    /// Captures the dimension selected in SOLIDWORKS, using its SW name as the alias and its
    /// displayed value and unit. On success both the dimension list and the rule list gain a row. A
    /// 409 Conflict means the dimension was already captured and is only reported.
    /// </summary>
    private async Task CaptureSelectedCoreAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var info = SwSelectionHelper.TryReadSelectedDimension(_sw);
        if (info is null)
        {
            Status = "Selecciona una dimensión en SolidWorks antes de capturar.";
            return;
        }
        try
        {
            var dto = new CreateCapturedDimensionDto(
                SelectedModel.Id,
                info.SwName,
                info.SwName,
                info.Container,
                null,
                info.DisplayValue,
                info.DisplayUnit);
            var resp = await _apis.Captures().CreateDimensionAsync(SelectedProject.Id, dto);
            if (resp.Data is not null)
            {
                Dimensions.Add(resp.Data);
                DimensionRules.Add(new DimensionRuleItem(resp.Data.SwName, resp.Data.Alias, resp.Data.DefaultValue, resp.Data.Unit));
                // F4 shows four decimals, e.g. 12.5 shows as 12.5000.
                Status = $"Capturada: {resp.Data.Alias} = {resp.Data.DefaultValue:F4} {resp.Data.Unit}";
            }
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized) { throw; }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict)
        {
            Status = $"La dimensión '{info.SwName}' ya estaba capturada. Si quieres actualizarla, usa 'Capturar todas' para sincronizar.";
        }
        catch (ApiException ex)
        {
            Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}";
        }
        catch (Exception ex) { Status = "Error: " + ex.Message; }
    }

    private Task CaptureAllDimensionsAsync()
    {
        return RunCaptureAsync(CaptureAllDimensionsCoreAsync);
    }

    /// <summary>
    /// Sends every dimension of the active document, one call each. A 401 is rethrown and ends the
    /// run. A conflict or any other failure counts as skipped, so the 'ya existían' figure also
    /// includes errors. The status lists only nonzero counts, e.g. '5 añadidas, 2 ya existían'.
    /// </summary>
    private async Task CaptureAllDimensionsCoreAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var all = SwSelectionHelper.EnumerateAllDimensions(_sw);
        if (all.Count == 0)
        {
            Status = "No se encontraron dimensiones en el documento activo.";
            return;
        }
        Status = $"SW encontró {all.Count} dimensiones. Enviando…";
        int added = 0, skipped = 0;
        foreach (var info in all)
        {
            try
            {
                var dto = new CreateCapturedDimensionDto(
                    SelectedModel.Id,
                    info.SwName,
                    info.SwName,
                    info.Container,
                    null,
                    info.DisplayValue,
                    info.DisplayUnit);
                var resp = await _apis.Captures().CreateDimensionAsync(SelectedProject.Id, dto);
                if (resp.Data is not null)
                {
                    Dimensions.Add(resp.Data);
                    DimensionRules.Add(new DimensionRuleItem(resp.Data.SwName, resp.Data.Alias, resp.Data.DefaultValue, resp.Data.Unit));
                    added++;
                }
            }
            catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw;
            }
            catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                skipped++;
            }
            catch
            {
                skipped++;
            }
        }
        var parts = new List<string>();
        if (added > 0) parts.Add($"{added} añadidas");
        if (skipped > 0) parts.Add($"{skipped} ya existían");
        Status = $"✓ Captura completa: {string.Join(", ", parts)}. SW encontró {all.Count} dimensiones.";
    }

    /// <summary>
    /// Deletes on the server first and removes the row only afterwards, so a failed call leaves the
    /// list unchanged.
    /// </summary>
    private async Task DeleteSelectedFeatureAsync()
    {
        if (SelectedProject is null || SelectedFeature is null) return;
        var target = SelectedFeature;
        try
        {
            await _apis.Captures().DeleteFeatureAsync(SelectedProject.Id, target.Id);
            Features.Remove(target);
            SelectedFeature = null;
            Status = "Feature eliminado: " + target.Alias;
        }
        catch (ApiException ex) { Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}"; }
        catch (Exception ex) { Status = "Error eliminando feature: " + ex.Message; }
    }

    /// <summary>
    /// Same server-first order as feature deletion.
    /// </summary>
    private async Task DeleteSelectedCustomPropertyAsync()
    {
        if (SelectedProject is null || SelectedCustomProperty is null) return;
        var target = SelectedCustomProperty;
        try
        {
            await _apis.Captures().DeleteCustomPropertyAsync(SelectedProject.Id, target.Id);
            CustomProperties.Remove(target);
            SelectedCustomProperty = null;
            Status = "Custom property eliminada: " + target.Alias;
        }
        catch (ApiException ex) { Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}"; }
        catch (Exception ex) { Status = "Error eliminando custom property: " + ex.Message; }
    }

    /// <summary>
    /// Also removes the first rule with the same SW name, keeping the rules matched to the
    /// dimensions.
    /// </summary>
    private async Task DeleteSelectedDimensionAsync()
    {
        if (SelectedProject is null || SelectedDimension is null) return;
        var target = SelectedDimension;
        try
        {
            await _apis.Captures().DeleteDimensionAsync(SelectedProject.Id, target.Id);
            Dimensions.Remove(target);
            var ruleToRemove = DimensionRules.FirstOrDefault(r => r.SwName == target.SwName);
            if (ruleToRemove is not null) DimensionRules.Remove(ruleToRemove);
            SelectedDimension = null;
            Status = "Eliminada: " + target.Alias;
        }
        catch (ApiException ex)
        {
            Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}";
        }
        catch (Exception ex)
        {
            Status = "Error eliminando: " + ex.Message;
        }
    }

    /// <summary>
    /// Deletes a rule through its dimension, matched by SW name. A rule with no matching dimension
    /// exists only locally and is removed without an API call. Otherwise the dimension is deleted
    /// on the server before both rows are removed.
    /// </summary>
    private async Task DeleteSelectedDimensionRuleAsync()
    {
        if (SelectedProject is null || SelectedDimensionRule is null) return;
        var target = SelectedDimensionRule;

        var dim = Dimensions.FirstOrDefault(d => d.SwName == target.SwName);
        if (dim is null)
        {
            DimensionRules.Remove(target);
            SelectedDimensionRule = null;
            Status = "Eliminada localmente: " + target.Alias;
            return;
        }
        try
        {
            await _apis.Captures().DeleteDimensionAsync(SelectedProject.Id, dim.Id);
            Dimensions.Remove(dim);
            DimensionRules.Remove(target);
            SelectedDimensionRule = null;
            Status = "Eliminada: " + target.Alias;
        }
        catch (ApiException ex)
        {
            Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}";
        }
        catch (Exception ex)
        {
            Status = "Error eliminando: " + ex.Message;
        }
    }

    /// <summary>
    /// After the server delete, the first remaining model is selected, which reloads its lists.
    /// With no models left, the per-model lists are cleared here as well.
    /// </summary>
    private async Task DeleteSelectedModelAsync()
    {
        if (SelectedProject is null || SelectedModel is null) return;
        var target = SelectedModel;
        try
        {
            await _apis.Captures().DeleteModelAsync(SelectedProject.Id, target.Id);
            Models.Remove(target);
            SelectedModel = Models.FirstOrDefault();
            if (SelectedModel is null)
            {
                Dimensions.Clear(); Features.Clear(); CustomProperties.Clear();
                Drawings.Clear(); FileFormats.Clear();
            }
            Status = "Modelo eliminado: " + target.DisplayName;
        }
        catch (ApiException ex)
        {
            Status = $"API {(int)ex.StatusCode}: {ex.ReasonPhrase}";
        }
        catch (Exception ex)
        {
            Status = "Error eliminando modelo: " + ex.Message;
        }
    }

    /// <summary>
    /// Shows the modal login dialog, owned by the main window when there is one. Only a confirmed
    /// dialog refreshes the status and reloads the projects.
    /// </summary>
    private async Task ShowLoginAsync()
    {
        var dlg = new LoginDialog(_session, _apis);
        var owner = System.Windows.Application.Current?.MainWindow;
        if (owner is not null) dlg.Owner = owner;
        if (dlg.ShowDialog() == true)
        {
            UpdateStatus();
            await LoadProjectsAsync();
        }
    }

    /// <summary>
    /// After a confirmed creation, reloads the projects and selects the new one by id. That
    /// selection saves the project id in the session and loads its models.
    /// </summary>
    private async Task ShowNewProjectAsync()
    {
        var dlg = new NewProjectDialog(_session, _apis);
        var owner = System.Windows.Application.Current?.MainWindow;
        if (owner is not null) dlg.Owner = owner;
        if (dlg.ShowDialog() == true && dlg.CreatedProject is not null)
        {
            await LoadProjectsAsync();
            SelectedProject = Projects.FirstOrDefault(p => p.Id == dlg.CreatedProject.Id);
            Status = "Proyecto creado: " + dlg.CreatedProject.Code;
        }
    }

    // INotifyPropertyChanged
    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string name)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    /// <summary>
    /// Stores the value and notifies only on a change, using the type's default equality, and
    /// returns whether the value changed. The setters above use that result to skip re-queries and
    /// reloads when the same value is assigned again. The caller's member name is used as the
    /// property name.
    /// </summary>
    private bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name ?? string.Empty);
        return true;
    }
}
