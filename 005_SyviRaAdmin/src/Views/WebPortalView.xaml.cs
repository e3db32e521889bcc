using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Web Portal: the server uploads go to, the web source and the portal package.
/// </summary>
public partial class WebPortalView : UserControl
{
    public WebPortalView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is WebPortalViewModel viewModel)
        {
            await viewModel.LoadCommand.ExecuteAsync(null);
            PasswordBox.Clear();
        }
    }

    // A PasswordBox cannot be bound, so its text is copied to the view model as it is typed.
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is WebPortalViewModel viewModel)
        {
            viewModel.Password = PasswordBox.Password;
        }
    }
}
