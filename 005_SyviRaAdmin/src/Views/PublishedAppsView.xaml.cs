using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Published Apps: the workspace's published projects and the publication quota.
/// </summary>
public partial class PublishedAppsView : UserControl
{
    public PublishedAppsView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is PublishedAppsViewModel viewModel && viewModel.LoadAppsCommand.CanExecute(null))
        {
            viewModel.LoadAppsCommand.Execute(null);
        }
    }
}
