using System.Windows;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Asks for a new workspace; the view model creates it through the API.
/// </summary>
public partial class NewWorkspaceDialog : Window
{
    public NewWorkspaceDialog(NewWorkspaceDialogViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // The view model reports acceptance or cancellation through DialogResult.
        viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(NewWorkspaceDialogViewModel.DialogResult) && IsLoaded)
            {
                DialogResult = viewModel.DialogResult;
            }
        };
    }

    /// <summary>The created workspace, or null when nothing was created.</summary>
    public static WorkspaceDto? ShowDialog(Window? owner, NewWorkspaceDialogViewModel viewModel)
    {
        var dialog = new NewWorkspaceDialog(viewModel) { Owner = owner };
        return dialog.ShowDialog() == true ? viewModel.CreatedWorkspace : null;
    }
}
