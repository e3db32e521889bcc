/*
 * Edits a workspace through the bound view model and closes with true only once the view model's
 * IsValid check passes; since the static helper returns only a bool, callers read the changes from
 * that same view model.
 */
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Edits a workspace's fields and which projects it can reach.
/// </summary>
public partial class WorkspaceEditDialog : Window
{
    private readonly WorkspaceEditDialogViewModel _viewModel;

    public WorkspaceEditDialog(WorkspaceEditDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.IsValid())
        {
            // Invalid input keeps the dialog open with the error text shown.
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        DialogResult = true;
    }

    public static bool ShowDialog(Window? owner, WorkspaceEditDialogViewModel viewModel) =>
        new WorkspaceEditDialog(viewModel) { Owner = owner }.ShowDialog() == true;
}
