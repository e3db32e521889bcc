using SyviRa.SwAddIn.Api;
using SolidWorks.Interop.sldworks;

namespace SyviRa.SwAddIn.ViewModels;

/// <summary>
/// Start and end of the panel's view model: commands, SolidWorks events and the export preparation
/// poll.
/// </summary>
internal sealed partial class CapturePanelViewModel
{
    /// <summary>
    /// The session is already loaded, so a stored token starts the project list at once. Capture
    /// commands stay enabled without a session, project or model: their guard tells the user what is
    /// missing.
    /// </summary>
    public CapturePanelViewModel(ISldWorks sw, SessionStore session, ApiClientFactory apis)
    {
        _sw = sw;
        _session = session;
        _apis = apis;

        LoginCommand = new RelayCommand(ShowLoginAsync);
        RefreshProjectsCommand = new RelayCommand(LoadProjectsAsync, () => IsLoggedIn);
        NewProjectCommand = new RelayCommand(ShowNewProjectAsync, () => IsLoggedIn);
        RefreshModelsCommand = new RelayCommand(LoadModelsAsync, () => IsLoggedIn && SelectedProject is not null);
        RefreshDependenciesCommand = new RelayCommand(RefreshProjectInventoriesAsync);
        AddActiveAsMasterCommand = new RelayCommand(AddActiveAsMasterAsync, () => IsLoggedIn && SelectedProject is not null && _lastActiveDoc is not null);
        CaptureSelectedCommand = new RelayCommand(CaptureSelectedAsync);
        CaptureAllDimensionsCommand = new RelayCommand(CaptureAllDimensionsAsync);
        CaptureFeatureCommand = new RelayCommand(CaptureFeatureAsync, () => !IsCapturingFeatures);
        CaptureAllFeaturesCommand = new RelayCommand(CaptureAllFeaturesAsync, () => !IsCapturingFeatures);
        DeleteDimensionCommand = new RelayCommand(DeleteSelectedDimensionAsync, () => SelectedDimension is not null);
        DeleteDimensionRuleCommand = new RelayCommand(DeleteSelectedDimensionRuleAsync, () => SelectedDimensionRule is not null);
        DeleteModelCommand = new RelayCommand(DeleteSelectedModelAsync, () => SelectedModel is not null);
        DeleteFeatureCommand = new RelayCommand(DeleteSelectedFeatureAsync, () => SelectedFeature is not null && !IsCapturingFeatures);
        DeleteCustomPropertyCommand = new RelayCommand(DeleteSelectedCustomPropertyAsync, () => SelectedCustomProperty is not null);
        ImportCustomPropertiesCommand = new RelayCommand(ImportCustomPropertiesAsync, () => SelectedModel is not null);
        AddDrawingCommand = new RelayCommand(AddActiveDrawingAsync, () => SelectedModel is not null);
        AddCommonFileFormatsCommand = new RelayCommand(AddCommonFileFormatsAsync, () => SelectedModel is not null);
        SaveFileFormatOptionsCommand = new RelayCommand(SaveFileFormatOptionsAsync, () => SelectedFileFormat is not null);
        ApplyToModelCommand = new RelayCommand(ApplyToModelAsync, () => SelectedModel is not null);
        OpenModelCommand = new RelayCommand(OpenSelectedModelAsync, () => SelectedModel is not null);
        RefreshActiveDocCommand = new RelayCommand(() =>
        {
            RefreshActiveDoc();
            return Task.CompletedTask;
        });

        _swEvents = (SldWorks)sw;
        _swEvents.ActiveDocChangeNotify += OnActiveDocChanged;
        _swEvents.FileOpenNotify += OnFileOpenNotify;
        _exportTimer.Tick += OnExportPreparationTick;
        _exportTimer.Start();

        RefreshActiveDoc();
        UpdateStatus();
        if (IsLoggedIn) _ = LoadProjectsAsync();
    }

    public RelayCommand RefreshDependenciesCommand { get; }

    /// <summary>
    /// Stops the poll and the SolidWorks events and cancels work in flight. The token source is
    /// cancelled, not disposed, because running captures still read its token.
    /// </summary>
    public void Dispose()
    {
        _exportTimer.Stop();
        _exportTimer.Tick -= OnExportPreparationTick;
        _swEvents.ActiveDocChangeNotify -= OnActiveDocChanged;
        _swEvents.FileOpenNotify -= OnFileOpenNotify;
        _lifetime.Cancel();
    }
}
