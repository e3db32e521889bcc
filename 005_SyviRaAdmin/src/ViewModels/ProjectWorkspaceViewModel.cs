/*
 * View models and row types for a WPF admin app: grid rows for document templates and Fusion
 * design sets, the publish/edit app dialog model, the published-apps page and recent-item entries.
 * PublishedAppsViewModel reads the first 200 projects of the current workspace through ISyviRaApi
 * and turns the Published ones into PublishedAppDto rows. It refreshes the publication quota after
 * loading, publishing and unpublishing. Edit and unpublish act on SelectedApp, whose setter
 * re-queries both commands' CanExecute. FusionDocumentSetEditor calls an owner-supplied callback
 * whenever a format switch actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using SyviRa.Core.Cad;
using SyviRa.Core.Support;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SyviRa.Admin.ViewModels;

#region Entidades de Apoyo

/// <summary>
/// Plain settable data holder; its string members start as empty strings rather than null.
/// </summary>
public class ProjectVariableDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string DefaultValue { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

/// <summary>Fila del grid "Plantillas asociadas al proyecto": una plantilla del workspace + el
/// switch de asociación. La vista enlaza <see cref="IsChecked"/> con el <c>DataGridTemplateColumn</c>.</summary>
public partial class ProjectDocumentTemplateRow : ObservableObject
{
    /// <summary>
    /// Copies the template's fields once. Afterwards only IsChecked can change, and it raises
    /// change notifications through the generated property.
    /// </summary>
    public ProjectDocumentTemplateRow(ProjectDocumentTemplateDto template, bool isChecked)
    {
        Id = template.Id;
        Name = template.Name;
        FormatName = template.FormatName;
        IsActive = template.IsActive;
        int? typeCode = DocumentTypes.FromName(template.TypeName);
        // The Drawing type code marks a drawing template. If the type name is not recognised, the
        // raw name is shown as the label.
        IsDrawing = typeCode == DocumentTypes.Drawing;
        TypeLabel = typeCode.HasValue ? DocumentTypes.Label(typeCode.Value) : template.TypeName;
        IsChecked = isChecked;
    }

    public Guid Id { get; }

    public string Name { get; }

    public string TypeLabel { get; }

    public string FormatName { get; }

    public bool IsActive { get; }

    public bool IsDrawing { get; }

    /// <summary>
    /// Computed on each read from IsActive, which is fixed at construction, so it needs no change
    /// notification of its own.
    /// </summary>
    public string StatusLabel => IsActive ? DesktopLanguage.Text("Activa", "Active") : DesktopLanguage.Text("Inactiva", "Inactive");

    /// <summary>
    /// The CommunityToolkit source generator implements this partial property so that setting a
    /// different value raises PropertyChanged for IsChecked.
    /// </summary>
    [ObservableProperty]
    public partial bool IsChecked { get; set; }
}

/// <summary>Fila de diseño: nombre+versión+tipo del diseño + switches PDF/DWG. Expone
/// <see cref="Snapshot"/> para construir el <see cref="FusionDocumentSet"/> con los formatos elegidos.</summary>
public sealed class FusionDocumentSetEditor : ObservableObject
{
    /// <summary>
    /// Owner callback, run after a PDF or DWG switch changes value. SetProperty returns false when
    /// the value is the same, so assigning the current value does not call it.
    /// </summary>
    private readonly Action _changed;
    private bool _exportPdf;
    private bool _exportDwg;

    public FusionDocumentSetEditor(FusionDocumentSet set, Action changed)
    {
        DocumentSet = set;
        _changed = changed;
        // Initial switch states come from the set's format list and match the exact strings "PDF"
        // and "DWG".
        _exportPdf = set.DrawingOutputFormats.Contains("PDF");
        _exportDwg = set.DrawingOutputFormats.Contains("DWG");
    }

    public FusionDocumentSet DocumentSet { get; }

    /// <summary>
    /// Any Target other than "Part" is labelled as an assembly. For example, a Part design named
    /// Bracket at version 3 gives "Part: Bracket · v3" in English.
    /// </summary>
    public static string DesignLabel(FusionDocumentSet set) =>
        (set.Target == "Part" ? DesktopLanguage.Text("Pieza", "Part") : DesktopLanguage.Text("Conjunto", "Assembly")) + ": " + set.Design.Name + " · v" + set.Design.Version;

    public string Label => DesignLabel(DocumentSet);

    /// <summary>Lista de planos del diseño, uno por línea con su versión.</summary>
    public string DrawingSummary => string.Join(Environment.NewLine, DocumentSet.Drawings.Select(drawing => drawing.Name + " · v" + drawing.Version));

    /// <summary>
    /// The setter runs the owner callback only on a real change.
    /// </summary>
    public bool ExportPdf
    {
        get => _exportPdf;
        set { if (SetProperty(ref _exportPdf, value)) _changed(); }
    }

    public bool ExportDwg
    {
        get => _exportDwg;
        set { if (SetProperty(ref _exportDwg, value)) _changed(); }
    }

    /// <summary>FusionDocumentSet equivalente con los formatos elegidos en el editor (orden PDF
    /// antes que DWG). Si ambos switches quedan apagados, la lista de formatos queda vacía.</summary>
    public FusionDocumentSet Snapshot() => DocumentSet with { DrawingOutputFormats = new[] { ExportPdf ? "PDF" : null, ExportDwg ? "DWG" : null }.OfType<string>().ToList() };
}

#endregion

#region Diálogo Publicar/Editar App

/// <summary>
/// Hand-written INotifyPropertyChanged model for the publish/edit dialog. Title depends on both
/// IsEditMode and Name, so each of those setters also raises Title. The setters raise change events
/// even when the value is unchanged.
/// </summary>
public class PublishAppDialogViewModel : System.ComponentModel.INotifyPropertyChanged
{
	// <summary>True cuando se edita una app ya publicada, false cuando se publica un proyecto sin
	// publicar.</summary>
	private bool _isEditMode;

	/// <summary>
	/// Not notified; it identifies the project and is set once by the factory methods.
	/// </summary>
	public Guid ProjectId { get; set; }

	public bool IsEditMode
	{
		get => _isEditMode;
		set
		{
			_isEditMode = value;
			OnPropertyChanged(nameof(IsEditMode));
			OnPropertyChanged(nameof(Title));
		}
	}

	/// <summary>
	/// In edit mode the title embeds Name, for example "Editar app · Bracket". The new-app title
	/// ignores Name.
	/// </summary>
	public string Title => IsEditMode ? $"Editar app · {Name}" : "Publicar nueva app";

	private string _name = string.Empty;
	public string Name
	{
		get => _name;
		set { _name = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(Title)); }
	}

	private string _description = string.Empty;
	public string Description
	{
		get => _description;
		set
		{
			_description = value;
			OnPropertyChanged(nameof(Description));
		}
	}

	private string _version = string.Empty;
	public string Version
	{
		get => _version;
		set
		{
			_version = value;
			OnPropertyChanged(nameof(Version));
		}
	}

	/// <summary>
	/// Whitespace-only Name or Version counts as missing; Description may be empty.
	/// </summary>
	public bool IsValid() => !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Version);

	/// <summary>
	/// Proposes a version by prefixing the project version with "1.0.", so project version 4 gives
	/// "1.0.4". PublishedAppsViewModel builds its rows with the same format.
	/// </summary>
	public static PublishAppDialogViewModel FromProject(ProjectDto project)
	{
		return new PublishAppDialogViewModel
		{
			IsEditMode = false,
			ProjectId = project.Id,
			Name = project.Name,
			Description = project.Description,
			Version = $"1.0.{project.Version}"
		};
	}

	/// <summary>
	/// Starts in edit mode with the row's values. DoEditAppAsync sends only Name and Description to
	/// the API; the edited Version is kept in the local row.
	/// </summary>
	public static PublishAppDialogViewModel FromApp(PublishedAppDto app)
	{
		return new PublishAppDialogViewModel
		{
			IsEditMode = true,
			ProjectId = app.ProjectId,
			Name = app.Name,
			Description = app.Description,
			Version = app.Version
		};
	}

	public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
	/// <summary>
	/// CallerMemberName fills the name when it is omitted, but every call in this class passes the
	/// property name explicitly.
	/// </summary>
	protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
		=> PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}

#endregion

#region Página de Apps Publicadas

/// <summary>
/// ViewModel para consultar y gestionar apps publicadas del usuario
/// </summary>
public class PublishedAppsViewModel : ObservableObject
{
	private readonly ISyviRaApi _api;
	private readonly ICurrentWorkspaceService _currentWorkspaceService;

	private PublishedAppDto? _selectedApp;
	public PublishedAppDto? SelectedApp
	{
		get => _selectedApp;
		set
		{
			// Edit and unpublish availability depend on the selection, so both commands are
			// re-queried when it changes. The casts rely on the concrete command types created in
			// the constructor.
			if (SetProperty(ref _selectedApp, value))
			{
				((RelayCommand)EditAppCommand).NotifyCanExecuteChanged();
				((AsyncRelayCommand)UnpublishAppCommand).NotifyCanExecuteChanged();
			}
		}
	}

	private bool _isLoading;
	public bool IsLoading
	{
		get => _isLoading;
		set => SetProperty(ref _isLoading, value);
	}

	private string? _errorMessage;
	public string? ErrorMessage
	{
		get => _errorMessage;
		set => SetProperty(ref _errorMessage, value);
	}

	private string? _successMessage;
	public string? SuccessMessage
	{
		get => _successMessage;
		set => SetProperty(ref _successMessage, value);
	}

	/// <summary>
	/// Text shown until the first RefreshQuotaAsync replaces it.
	/// </summary>
	private string _quotaSummary = "Consultando cupo de publicaciones…";

	/// <summary>Resumen del cupo de publicaciones del workspace.</summary>
	public string QuotaSummary
	{
		get => _quotaSummary;
		private set => SetProperty(ref _quotaSummary, value);
	}

	/// <summary>
	/// Holds a link only when the last quota read reported zero remaining. RequestMoreCommand's
	/// CanExecute is just a null check on this field.
	/// </summary>
	private string? _requestMoreUrl;

	/// <summary>Abre en el navegador la página de contratación de publicaciones cuando el cupo
	/// está agotado.</summary>
	public ICommand RequestMoreCommand { get; }

	public ObservableCollection<PublishedAppDto> Apps { get; } = new();
	public ICommand LoadAppsCommand { get; }
	public ICommand PublishAppCommand { get; }
	public ICommand EditAppCommand { get; }
	public ICommand UnpublishAppCommand { get; }

	public PublishedAppsViewModel(ISyviRaApi api, ICurrentWorkspaceService currentWorkspaceService)
	{
		_api = api;
		// UseShellExecute lets the operating system open the link with its default handler. A
		// failure to start it is shown through ErrorMessage instead of propagating.
		RequestMoreCommand = new RelayCommand(() =>
		{
			try
			{
				Process.Start(new ProcessStartInfo(_requestMoreUrl!) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
			}
		}, () => _requestMoreUrl != null);
		_currentWorkspaceService = currentWorkspaceService;
		// Nothing is loaded at construction; LoadAppsCommand must run to fill Apps and the quota
		// summary.
		LoadAppsCommand = new AsyncRelayCommand(LoadApps);
		PublishAppCommand = new AsyncRelayCommand(PublishApp);
		EditAppCommand = new RelayCommand(EditApp, CanEditApp);
		UnpublishAppCommand = new AsyncRelayCommand(UnpublishApp, CanUnpublishApp);
	}

	/// <summary>
	/// The finally block clears IsLoading on every exit, including the early returns for a missing
	/// workspace or a failed response.
	/// </summary>
	private async Task LoadApps()
	{
		try
		{
			IsLoading = true;
			ErrorMessage = null;
			SuccessMessage = null;

			var workspace = _currentWorkspaceService.Current;
			if (workspace == null)
			{
				ErrorMessage = "No hay workspace activo.";
				return;
			}

			var response = await _api.GetProjectsAsync(workspace.Id, pageNumber: 1, pageSize: 200);
			if (!response.Success || response.Data == null)
			{
				ErrorMessage = response.Message ?? "Error al cargar los proyectos";
				return;
			}

			// Cupo del workspace: sólo informa y habilita el enlace para contratar más.
			await RefreshQuotaAsync();

			// Apps is cleared only after the project read succeeds, so a failed request leaves the
			// previous list on screen.
			Apps.Clear();
			// Only published projects are listed, newest first; a project with no PublishedAt
			// is ordered by UpdatedAt. Only the first 200 projects of the workspace are read.
			foreach (var project in response.Data.Items.Where(p => p.Status == ProjectStatusAdmin.Published).OrderByDescending(p => p.PublishedAt ?? p.UpdatedAt))
			{
				// Rows are rebuilt from project data. Author is left empty, and PublishedAt falls
				// back to UpdatedAt when the project has no publication date.
				Apps.Add(new PublishedAppDto
				{
					ProjectId = project.Id,
					Name = project.Name,
					Description = project.Description,
					Version = $"1.0.{project.Version}",
					Author = string.Empty,
					PublishedAt = project.PublishedAt ?? project.UpdatedAt,
					IsActive = project.PublicationActive
				});
			}
		}
		catch (Exception ex)
		{
			ErrorMessage = $"Error al cargar las apps: {ex.Message}";
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// Exceptions from the quota call are caught and turned into a fixed summary with the link
	/// cleared. A null Limit or Remaining is shown as "sin límite"; for example, Limit 5, Used 5
	/// and Remaining 0 show those numbers and enable the link.
	/// </summary>
	private async Task RefreshQuotaAsync()
	{
		try
		{
			var quota = (await _api.GetPublicationQuotaAsync()).Data;
			QuotaSummary = quota != null
				? $"Publicaciones contratadas: {quota.Limit?.ToString() ?? "sin límite"} · Usadas: {quota.Used} · Disponibles: {quota.Remaining?.ToString() ?? "sin límite"}"
				: "No se pudo consultar el cupo de publicaciones.";
			// The link is kept only when Remaining is exactly 0. A null (unlimited) or positive
			// value clears it, which disables RequestMoreCommand after the notification below.
			_requestMoreUrl = quota?.Remaining == 0 ? quota.RequestMoreUrl : null;
		}
		catch
		{
			QuotaSummary = "No se pudo consultar el cupo. Comprueba la licencia y la conexión.";
			_requestMoreUrl = null;
		}

		((RelayCommand)RequestMoreCommand).NotifyCanExecuteChanged();
	}

	private async Task PublishApp()
	{
		// Antes de abrir el diálogo de publicación hay que seleccionar un proyecto aún no
		// publicado del workspace activo.
		var workspace = _currentWorkspaceService.Current;
		// This check runs before the try block, so IsLoading and the messages are untouched when
		// there is no workspace.
		if (workspace == null)
		{
			ErrorMessage = "No hay workspace activo.";
			return;
		}

		try
		{
			IsLoading = true;
			ErrorMessage = null;
			SuccessMessage = null;

			var response = await _api.GetProjectsAsync(workspace.Id, pageNumber: 1, pageSize: 200);
			if (!response.Success || response.Data == null)
			{
				ErrorMessage = response.Message ?? "Error al cargar los proyectos";
				return;
			}

			// Any status other than Published counts as unpublished and can be offered for publishing.
			var unpublished = response.Data.Items.Where(p => p.Status != ProjectStatusAdmin.Published).ToList();
			if (unpublished.Count == 0)
			{
				ErrorMessage = "No hay proyectos sin publicar en este workspace.";
				return;
			}

			// IsLoading is cleared while the modal selection dialog is open and set again once a
			// project is picked. Cancelling either dialog returns through finally, which clears
			// it.
			IsLoading = false;
			var selectVm = new SelectProjectToPublishDialogViewModel(unpublished);
			if (!Views.SelectProjectToPublishDialog.ShowDialog(Application.Current.MainWindow, selectVm))
				return;
			if (selectVm.SelectedProject == null)
				return;

			IsLoading = true;

			// A null request means the publication dialog was left without a request, and nothing
			// is published.
			var publicationRequest = await Views.ProjectPublicationDialog.ShowAsync(_api, selectVm.SelectedProject.Id);
			if (publicationRequest == null)
				return;

			var publishResponse = await _api.PublishProjectAsync(selectVm.SelectedProject.Id, publicationRequest);
			if (!publishResponse.Success || publishResponse.Data == null)
			{
				ErrorMessage = publishResponse.Message ?? "Error al publicar el proyecto";
				return;
			}

			var published = publishResponse.Data;
			// The new row is appended without re-sorting, and its PublishedAt is the local UTC
			// time rather than a value from the response.
			Apps.Add(new PublishedAppDto
			{
				ProjectId = published.Id,
				Name = published.Name,
				Description = published.Description,
				Version = $"1.0.{published.Version}",
				Author = string.Empty,
				PublishedAt = DateTime.UtcNow,
				IsActive = published.PublicationActive
			});

			// Una publicación nueva consume cupo: refrescar el resumen tras confirmar la
			// publicación, conservando el mensaje de éxito.
			await RefreshQuotaAsync();

			SuccessMessage = $"'{published.Name}' publicada correctamente";
		}
		catch (Exception ex)
		{
			ErrorMessage = $"Error al publicar: {ex.Message}";
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// The update starts without being awaited. DoEditAppAsync catches its own exceptions and
	/// reports them through ErrorMessage.
	/// </summary>
	private void EditApp()
	{
		if (SelectedApp == null) return;

		var dialogVm = PublishAppDialogViewModel.FromApp(SelectedApp);
		var ok = Views.PublishAppDialog.ShowDialog(Application.Current.MainWindow, dialogVm);
		if (ok)
			_ = DoEditAppAsync(dialogVm);
	}

	private async Task DoEditAppAsync(PublishAppDialogViewModel vm)
	{
		if (SelectedApp == null) return;
		// The selection is captured before any await, so changes to SelectedApp during the call do
		// not redirect the update. The row is later found again by reference.
		var snapshot = SelectedApp;

		try
		{
			IsLoading = true;
			ErrorMessage = null;
			SuccessMessage = null;

			var request = new UpdateProjectRequest
			{
				Name = vm.Name.Trim(),
				Description = string.IsNullOrWhiteSpace(vm.Description) ? null : vm.Description.Trim()
			};

			var response = await _api.UpdateProjectAsync(snapshot.ProjectId, request);
			if (!response.Success || response.Data == null)
			{
				ErrorMessage = response.Message ?? "Error al actualizar la app";
				return;
			}

			// If the row has left Apps meanwhile, for example through a reload, IndexOf returns
			// -1. The list is then left as is, but the success message is still set.
			var index = Apps.IndexOf(snapshot);
			if (index >= 0)
			{
				// The row is replaced rather than mutated so that the collection raises a change
				// the grid can see. SelectedApp is then pointed at the new instance because the
				// old one is no longer in Apps.
				Apps[index] = new PublishedAppDto
				{
					ProjectId = response.Data.Id,
					Name = response.Data.Name,
					Description = response.Data.Description,
					Version = vm.Version.Trim(),
					Author = snapshot.Author,
					PublishedAt = snapshot.PublishedAt,
					IsActive = snapshot.IsActive
				};
				SelectedApp = Apps[index];
			}

			SuccessMessage = $"'{response.Data.Name}' actualizada correctamente";
		}
		catch (Exception ex)
		{
			ErrorMessage = $"Error al actualizar: {ex.Message}";
		}
		finally
		{
			IsLoading = false;
		}
	}

	private bool CanEditApp() => SelectedApp != null;

	private async Task UnpublishApp()
	{
		if (SelectedApp == null) return;

		// Runs on the calling thread as a blocking modal prompt; any answer other than Yes cancels
		// before any API call.
		var confirm = MessageBox.Show(
			$"¿Despublicar '{SelectedApp.Name}'? El proyecto volverá al estado borrador.",
			"Confirmar despublicación",
			MessageBoxButton.YesNo,
			MessageBoxImage.Warning);
		if (confirm != MessageBoxResult.Yes) return;

		var snapshot = SelectedApp;

		try
		{
			IsLoading = true;
			ErrorMessage = null;
			SuccessMessage = null;

			var response = await _api.UnpublishProjectAsync(snapshot.ProjectId);
			// Only Success is checked here, since the response data is not used.
			if (!response.Success)
			{
				ErrorMessage = response.Message ?? "Error al despublicar la app";
				return;
			}

			// The row is removed by reference. Clearing SelectedApp then disables edit and
			// unpublish.
			Apps.Remove(snapshot);
			SelectedApp = null;

			// Despublicar libera cupo: refrescar el resumen tras confirmar la baja, conservando
			// el mensaje de éxito.
			await RefreshQuotaAsync();

			SuccessMessage = "App despublicada correctamente";
		}
		catch (Exception ex)
		{
			ErrorMessage = $"Error al despublicar: {ex.Message}";
		}
		finally
		{
			IsLoading = false;
		}
	}

	private bool CanUnpublishApp() => SelectedApp != null;
}

/// <summary>
/// Row model filled by this view model. The Version it shows is formatted locally, not read from a
/// server field.
/// </summary>
public class PublishedAppDto
{
	public Guid ProjectId { get; set; }
	public string Name { get; set; } = string.Empty;
	public string Description { get; set; } = string.Empty;
	public string Version { get; set; } = string.Empty;
	public string Author { get; set; } = string.Empty;
	public DateTime PublishedAt { get; set; }
	public bool IsActive { get; set; }
}

#endregion

#region Navegador interno (modelo de árbol)

/// <summary>
/// Immutable recents entry. An item with a ProjectId counts as a project even if a GroupId is also
/// set. It counts as a group only with a GroupId and no ProjectId, and with neither it is neither.
/// </summary>
public sealed class RecentItem
{
	public string Title { get; }
	public string Subtitle { get; }
	public string IconName { get; }
	/// <summary>
	/// Built from IconName, so "folder" gives "/Resources/icons/folder.png".
	/// </summary>
	public string IconPath => "/Resources/icons/" + IconName + ".png";
	public Guid? GroupId { get; }
	public Guid? ProjectId { get; }

	public bool IsGroup => GroupId.HasValue && !ProjectId.HasValue;
	public bool IsProject => ProjectId.HasValue;

	public RecentItem(string title, string subtitle, string iconName, Guid? groupId = null, Guid? projectId = null)
	{
		Title = title;
		Subtitle = subtitle;
		IconName = iconName;
		GroupId = groupId;
		ProjectId = projectId;
	}
}
#endregion
