/*
 * Shows a modal project picker driven by its view model: loading starts once the window appears,
 * the view model's DialogResult becomes the window's own, and the static ShowDialog reads
 * OpenedProject back only after a true result.
 */
using System.Windows;
using System.Windows.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Lists the active workspace's projects and opens the chosen one.
/// </summary>
public partial class OpenProjectDialog : Window
{
    private readonly OpenProjectDialogViewModel _viewModel;

    public OpenProjectDialog(OpenProjectDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // The handler waits on LoadAsync without blocking, so the window is already visible and
        // responsive while the list fills.
        Loaded += async (_, _) => await viewModel.LoadAsync();
        viewModel.PropertyChanged += (_, e) =>
        {
            // IsLoaded keeps a change raised before the window is shown from setting DialogResult,
            // which WPF rejects with an exception outside a modal window.
            if (e.PropertyName == nameof(OpenProjectDialogViewModel.DialogResult) && IsLoaded)
            {
                DialogResult = viewModel.DialogResult;
            }
        };
    }

    private void ProjectList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double click does what the open command does, and nothing while the command cannot
        // run.
        if (_viewModel.OpenCommand.CanExecute(null))
        {
            _viewModel.OpenCommand.Execute(null);
        }
    }

    /// <summary>The opened project, or null when the dialog was cancelled.</summary>
    public static ProjectDto? ShowDialog(Window? owner, OpenProjectDialogViewModel viewModel)
    {
        var dialog = new OpenProjectDialog(viewModel) { Owner = owner };
        return dialog.ShowDialog() == true ? viewModel.OpenedProject : null;
    }
}
