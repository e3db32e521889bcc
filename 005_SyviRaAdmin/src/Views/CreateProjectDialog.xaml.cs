/*
 * Shows a modal window for creating a project and returns its view model when the user accepts;
 * the view model signals the outcome by raising PropertyChanged for DialogResult.
 */
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

public partial class CreateProjectDialog : Window
{
    public CreateProjectDialogViewModel ViewModel { get; }

    public CreateProjectDialog()
    {
        InitializeComponent();
        ViewModel = new CreateProjectDialogViewModel();
        DataContext = ViewModel;
    }

    public static CreateProjectDialogViewModel? ShowDialog(Window owner)
    {
        var dialog = new CreateProjectDialog { Owner = owner };
        // Copies the view model's result onto the window and closes it.
        dialog.ViewModel.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(dialog.ViewModel.DialogResult))
            {
                dialog.DialogResult = dialog.ViewModel.DialogResult;
                dialog.Close();
            }
        };

        // A false or unset result, such as closing the window directly, yields null.
        return dialog.ShowDialog() == true ? dialog.ViewModel : null;
    }
}
