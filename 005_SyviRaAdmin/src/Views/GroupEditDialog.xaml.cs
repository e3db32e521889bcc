/*
 * Modal dialog for creating or editing a group, bound to a view model that holds user and project
 * item lists. It focuses the code box for new groups and the name box in edit mode. It keeps the
 * empty-list messages in step with those collections and validates through the view model before
 * closing with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

public partial class GroupEditDialog : Window
{
    public GroupEditDialogViewModel ViewModel { get; }

    public GroupEditDialog(GroupEditDialogViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;

        Loaded += (_, _) =>
        {
            if (ViewModel.IsEditMode)
            {
                NameBox.Focus();
            }
            else
            {
                CodeBox.Focus();
            }

            RefreshNoUsersText();
            RefreshNoProjectsText();
        };

        // These handlers stay subscribed for the dialog's lifetime, so the empty messages follow
        // later additions and removals, not only the state at load.
        viewModel.UserItems.CollectionChanged += (_, _) => RefreshNoUsersText();
        viewModel.ProjectItems.CollectionChanged += (_, _) => RefreshNoProjectsText();
    }

    private void RefreshNoUsersText()
    {
        NoUsersText.Visibility = ViewModel.UserItems.Count == 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void RefreshNoProjectsText()
    {
        NoProjectsText.Visibility = ViewModel.ProjectItems.Count == 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        ErrorText.Visibility = Visibility.Collapsed;
        // The message depends on mode: edit mode reports only the name as required, while creation
        // reports both code and name.
        if (!ViewModel.IsValid())
        {
            ErrorText.Text = ViewModel.IsEditMode
                ? "El nombre es obligatorio."
                : "Código y nombre son obligatorios.";
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        DialogResult = true;
        Close();
    }

    public static bool ShowDialog(
        Window owner,
        GroupEditDialogViewModel viewModel)
    {
        var dialog = new GroupEditDialog(viewModel)
        {
            Owner = owner
        };

        return dialog.ShowDialog() == true;
    }
}
