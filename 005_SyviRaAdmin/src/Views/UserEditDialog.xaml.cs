using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Creates or edits a user: name, password, role, flags and group memberships.
/// </summary>
public partial class UserEditDialog : Window
{
    private readonly UserEditDialogViewModel _viewModel;

    public UserEditDialog(UserEditDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    // A PasswordBox cannot be bound, so its text is copied to the view model as it is typed.
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => _viewModel.Password = PasswordBox.Password;

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.IsValid())
        {
            ErrorText.Text = _viewModel.IsEditMode
                ? "The full name is required, and a new password must be strong."
                : "Email, full name and a strong password are required.";
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        DialogResult = true;
    }

    public static bool ShowEditDialog(Window? owner, UserEditDialogViewModel viewModel) =>
        new UserEditDialog(viewModel) { Owner = owner }.ShowDialog() == true;

    public static bool ShowCreateDialog(Window? owner, UserEditDialogViewModel viewModel) =>
        new UserEditDialog(viewModel) { Owner = owner }.ShowDialog() == true;
}
