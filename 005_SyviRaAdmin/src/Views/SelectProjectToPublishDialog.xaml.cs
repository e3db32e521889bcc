/*
 * Lets the user choose a project through the view model's SelectedProject and reports only whether
 * a choice was confirmed, so the caller reads the chosen project from the view model it supplied.
 */
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Picks one of the workspace's unpublished projects.
/// </summary>
public partial class SelectProjectToPublishDialog : Window
{
    private readonly SelectProjectToPublishDialogViewModel _viewModel;

    public SelectProjectToPublishDialog(SelectProjectToPublishDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // With nothing selected, OK leaves the dialog open and shows no message.
        if (_viewModel.SelectedProject is not null)
        {
            DialogResult = true;
        }
    }

    public static bool ShowDialog(Window? owner, SelectProjectToPublishDialogViewModel viewModel) =>
        new SelectProjectToPublishDialog(viewModel) { Owner = owner }.ShowDialog() == true;
}
