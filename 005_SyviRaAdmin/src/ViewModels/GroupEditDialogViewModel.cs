/*
 * Backs a dialog for creating or editing a group, exposing its code, name and description plus two
 * observable lists of user and project items for binding. Each setter raises change notifications,
 * including ones for the derived Title and IsCodeReadOnly, so a bound view refreshes. IsValid
 * checks the required fields.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyviRa.Admin.ViewModels;

public class GroupEditDialogViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Switching mode also notifies Title and IsCodeReadOnly because both are computed from it, and
    /// in edit mode the code cannot be changed.
    /// </summary>
    private bool _isEditMode;
    public bool IsEditMode
    {
        get => _isEditMode;
        set
        {
            _isEditMode = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(IsCodeReadOnly));
        }
    }

    public bool IsCodeReadOnly => IsEditMode;
    public string Title => IsEditMode ? $"Editar grupo · {Code}" : "Nuevo grupo";

    private string _code = string.Empty;
    public string Code
    {
        get => _code;
        set
        {
            // Normalizes input: null becomes empty, the text is lowercased and spaces become
            // hyphens, so "Sales Team" is stored as "sales-team". Title is notified too because
            // the edit-mode title embeds the code.
            _code = (value ?? string.Empty).ToLowerInvariant().Replace(" ", "-");
            OnPropertyChanged();
            OnPropertyChanged(nameof(Title));
        }
    }

    private string _name = string.Empty;
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged();
        }
    }

    private string _description = string.Empty;
    public string Description
    {
        get => _description;
        set
        {
            _description = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<GroupUserItem> UserItems { get; } = [];
    public ObservableCollection<WorkspaceProjectAccessItem> ProjectItems { get; } = [];

    /// <summary>
    /// Name is always required. Code is required only when creating, because edit mode shows it
    /// read-only. Whitespace-only values fail.
    /// </summary>
    public bool IsValid()
    {
        if (string.IsNullOrWhiteSpace(Name)) return false;
        if (!IsEditMode && string.IsNullOrWhiteSpace(Code)) return false;
        return true;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
