/*
 * List view for document templates that passes UI events to its view model: it loads on display,
 * toggles a template's active flag from a row checkbox, and runs the edit command on a row
 * double-click. Each handler returns without action when the data context is not the expected view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

public partial class DocumentTemplatesView : UserControl
{
    public DocumentTemplatesView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is DocumentTemplatesViewModel viewModel)
        {
            await viewModel.LoadCommand.ExecuteAsync(null);
        }
    }

    private async void ActiveCheckBox_Toggled(object sender, RoutedEventArgs e)
    {
        if (DataContext is not DocumentTemplatesViewModel viewModel)
        {
            return;
        }

        // The checkbox's own DataContext is the row's template item, which identifies the template
        // to toggle; an indeterminate state counts as unchecked.
        if (sender is not CheckBox checkBox || checkBox.DataContext is not DocumentTemplateDto template)
        {
            return;
        }

        await viewModel.ToggleActiveAsync(template, checkBox.IsChecked ?? false);
    }

    private async void TemplatesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not DocumentTemplatesViewModel viewModel)
        {
            return;
        }

        if (e.OriginalSource is not DependencyObject item)
        {
            return;
        }

        // Double-clicks on headers or empty grid space produce no row container and are ignored.
        var row = ItemsControl.ContainerFromElement(TemplatesGrid, item) as DataGridRow;
        if (row is null)
        {
            return;
        }

        if (viewModel.EditTemplateCommand.CanExecute(null))
        {
            await viewModel.EditTemplateCommand.ExecuteAsync(null);
        }
    }
}
