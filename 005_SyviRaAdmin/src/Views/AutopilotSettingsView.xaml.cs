/*
 * Each time the control loads, it runs the settings load command if its DataContext is an
 * AutopilotSettingsViewModel.
 */
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

public partial class AutopilotSettingsView : System.Windows.Controls.UserControl
{
    public AutopilotSettingsView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is AutopilotSettingsViewModel viewModel)
        {
            await viewModel.LoadSettingsCommand.ExecuteAsync(null);
        }
    }
}
