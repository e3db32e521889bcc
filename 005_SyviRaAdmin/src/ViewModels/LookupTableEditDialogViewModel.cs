/*
 * Backs the dialog that creates or edits a lookup table, raising change notifications by hand.
 * Name and IsEditMode also notify the computed Title, so the header follows edits. DataJson starts
 * as an empty JSON array, and IsValid requires only a non-blank Name. SqlSource and Api are plain
 * settable properties with no notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.ViewModels;

public class LookupTableEditDialogViewModel : INotifyPropertyChanged
{
    public SqlImportConnection? SqlSource { get; set; }
    public ISyviRaApi? Api { get; set; }

    private string _name = string.Empty;
    private string _description = string.Empty;
    private string _dataJson = "[]";
    private bool _isEditMode;

    public bool IsEditMode
    {
        get => _isEditMode;
        // Notifies even when the value is unchanged, and always notifies Title as well.
        set { _isEditMode = value; OnPropertyChanged(nameof(IsEditMode)); OnPropertyChanged(nameof(Title)); }
    }

    /// <summary>
    /// With edit mode on and Name "Ventas", this yields "Editar tabla · Ventas".
    /// </summary>
    public string Title => IsEditMode ? $"Editar tabla · {Name}" : "Nueva tabla";

    public string Name
    {
        get => _name;
        set { _name = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(Title)); }
    }

    public string Description
    {
        get => _description;
        set { _description = value; OnPropertyChanged(nameof(Description)); }
    }

    public string DataJson
    {
        get => _dataJson;
        set { _dataJson = value; OnPropertyChanged(nameof(DataJson)); }
    }

    public bool IsValid()
    {
        if (string.IsNullOrWhiteSpace(Name))
            return false;
        return true;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName would supply the caller's name, but every setter here passes nameof
    /// explicitly.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
