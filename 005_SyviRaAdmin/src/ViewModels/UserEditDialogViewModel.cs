/*
 * Holds the form state of a user create/edit dialog and validates it. Role is the single stored
 * value: the two boolean role properties read and write it so that two toggles can bind to one
 * string, and OnRoleChanged re-raises both. IsValid always requires a full name. When creating, it
 * also requires an email and a strong password; when editing, it checks password strength only if
 * one is entered.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyviRa.Admin.ViewModels;

public partial class UserEditDialogViewModel : ObservableObject
{
    public bool IsUserRole
    {
        get => Role == "User";
        // Setting false is ignored, so clearing one toggle never empties Role; only selecting the
        // other role changes it.
        set { if (value) Role = "User"; }
    }

    public bool IsAdminRole
    {
        get => Role == "Admin";
        set { if (value) Role = "Admin"; }
    }

    [ObservableProperty]
    private string email = string.Empty;

    [ObservableProperty]
    private string password = string.Empty;

    [ObservableProperty]
    private string fullName = string.Empty;

    partial void OnRoleChanged(string value)
    {
        OnPropertyChanged(nameof(IsUserRole));
        OnPropertyChanged(nameof(IsAdminRole));
    }

    [ObservableProperty]
    private string role = "User";

    [ObservableProperty]
    private bool isActive = true;

    [ObservableProperty]
    private bool createsOrders = true;

    public string Title => IsEditMode ? "Editar usuario" : "Nuevo usuario";

    [ObservableProperty]
    private bool isEditMode;

    public ObservableCollection<GroupMembershipItem> GroupItems { get; } = [];

    public UserEditDialogViewModel() { }

    public bool IsValid()
    {
        if (string.IsNullOrWhiteSpace(FullName)) return false;
        if (!IsEditMode)
        {
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password)) return false;
            if (!IsPasswordStrong(Password)) return false;
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(Password) && !IsPasswordStrong(Password)) return false;
        }
        return true;
    }

    /// <summary>
    /// For example, "Abcdefg1" passes, while "abcdefg1" fails for lacking an uppercase letter.
    /// </summary>
    public static bool IsPasswordStrong(string password) =>
        password.Length >= 8
        && password.Any(char.IsUpper)
        && password.Any(char.IsLower)
        && password.Any(char.IsDigit);
}
