using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Security Settings: users, workspaces and user groups, each loaded when the page opens.
/// </summary>
public partial class SecuritySettingsView : UserControl
{
    public SecuritySettingsView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is not SecuritySettingsViewModel viewModel) return;
        await viewModel.LoadUsersCommand.ExecuteAsync(null);
        await viewModel.LoadWorkspacesCommand.ExecuteAsync(null);
        await viewModel.LoadUserGroupsCommand.ExecuteAsync(null);
    }
}
