using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// The sign-in window shown at start; it closes with a true result once the view model reports a
/// successful login.
/// </summary>
public partial class LoginWindow : Window
{
    private readonly LoginViewModel _viewModel;

    public LoginWindow(LoginViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.LoginSuccessful += (_, _) => DialogResult = true;
        Loaded += async (_, _) =>
        {
            await viewModel.LoadSavedCredentialsAsync();
            PasswordBox.Password = viewModel.Password;
        };
    }

    // A PasswordBox cannot be bound, so its text is copied to the view model as it is typed.
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => _viewModel.Password = PasswordBox.Password;
}
