/*
 * Shows a modal workspace picker over its view model, which loads the list and decides when to
 * close; the window copies the view model's DialogResult into its own, and the static ShowDialog
 * returns OpenedWorkspace only after a true result.
 */
using System.Windows;
using System.Windows.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Lists the user's workspaces and opens the chosen one.
/// </summary>
public partial class OpenWorkspaceDialog : Window
{
    private readonly OpenWorkspaceDialogViewModel _viewModel;

    public OpenWorkspaceDialog(OpenWorkspaceDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // Loading begins after the window is loaded, so the window shows at once and the list
        // fills when LoadAsync finishes.
        Loaded += async (_, _) => await viewModel.LoadAsync();
        viewModel.PropertyChanged += (_, e) =>
        {
            // A DialogResult change raised before the window is loaded is ignored, since WPF
            // throws when DialogResult is set on a window not shown modally.
            if (e.PropertyName == nameof(OpenWorkspaceDialogViewModel.DialogResult) && IsLoaded)
            {
                DialogResult = viewModel.DialogResult;
            }
        };
    }

    private void WorkspaceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (_viewModel.OpenCommand.CanExecute(null))
        {
            _viewModel.OpenCommand.Execute(null);
        }
    }

    /// <summary>The opened workspace, or null when the dialog was cancelled.</summary>
    public static WorkspaceDto? ShowDialog(Window? owner, OpenWorkspaceDialogViewModel viewModel)
    {
        var dialog = new OpenWorkspaceDialog(viewModel) { Owner = owner };
        return dialog.ShowDialog() == true ? viewModel.OpenedWorkspace : null;
    }
}
