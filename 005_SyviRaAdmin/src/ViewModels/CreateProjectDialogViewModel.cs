using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// ViewModel para el diálogo de creación de nuevo proyecto.
/// </summary>
public partial class CreateProjectDialogViewModel : ObservableValidator
{
	/// <summary>
	/// The pattern accepts lowercase letters; the code is uppercased only when Create succeeds, so
	/// the stored value always matches this pattern in upper case.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(CreateCommand))]
	[Required(ErrorMessage = "Project code is required")]
	[RegularExpression("^[A-Za-z0-9\\-]{3,50}$", ErrorMessage = "Code must be 3-50 letters, numbers or hyphens (will be uppercased)")]
	[NotifyDataErrorInfo]
	private string _projectCode = string.Empty;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(CreateCommand))]
	[Required(ErrorMessage = "Project name is required")]
	[StringLength(200, ErrorMessage = "Name must be between 3 and 200 characters", MinimumLength = 3)]
	[NotifyDataErrorInfo]
	private string _projectName = string.Empty;

	[ObservableProperty]
	[StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
	[NotifyDataErrorInfo]
	private string? _projectDescription;

	[ObservableProperty]
	private bool _publishAfterCreate = true;

	/// <summary>
	/// Resultado del diálogo (true si el usuario aceptó, false si canceló).
	/// </summary>
	public bool DialogResult { get; private set; } = false;

	/// <summary>
	/// Constructor que configura la validación y las propiedades.
	/// </summary>
	public CreateProjectDialogViewModel()
	{
		// Validar al cambiar propiedades
		PropertyChanged += (s, e) =>
		{
			// Every edit revalidates all three fields, so HasErrors reflects the whole form and
			// CanCreate sees errors on fields other than the one just changed.
			if (e.PropertyName == nameof(ProjectCode) ||
					e.PropertyName == nameof(ProjectName) ||
					e.PropertyName == nameof(ProjectDescription))
			{
				// A failed validation here raises ErrorsChanged but not CanExecuteChanged; only
				// code and name edits re-query CreateCommand, so a description error alone does
				// not disable the button until one of those changes.
				ValidateAllProperties();
			}
		};
	}

	/// <summary>
	/// Comando para crear el proyecto.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanCreate))]
	private void Create()
	{
		ValidateAllProperties();

		// The command can run through a binding that skipped CanCreate, so validation is repeated
		// before accepting.
		if (!HasErrors)
		{
			// Convertir código a mayúsculas
			ProjectCode = ProjectCode.ToUpperInvariant();
			DialogResult = true;
			// DialogResult has a private setter with no change notification of its own, so the
			// view learns of acceptance only through this explicit event.
			OnPropertyChanged(nameof(DialogResult));
		}
	}

	/// <summary>
	/// Determina si se puede ejecutar el comando Create.
	/// Requiere que código y nombre no estén vacíos y no haya errores de validación.
	/// </summary>
	private bool CanCreate()
	{
		return !string.IsNullOrWhiteSpace(ProjectCode) &&
					 !string.IsNullOrWhiteSpace(ProjectName) &&
					 !HasErrors;
	}

	/// <summary>
	/// Comando para cancelar la creación (cierra el diálogo sin crear proyecto).
	/// </summary>
	[RelayCommand]
	private void Cancel()
	{
		DialogResult = false;
		// Raised even when the value is already false, so a listener can close the dialog on
		// cancel.
		OnPropertyChanged(nameof(DialogResult));
	}
}
