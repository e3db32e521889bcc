using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Model Specification: the model instances, filtered by status, paged, with multi-selection for
/// deletion.
/// </summary>
public partial class ModelInstanceExplorerView : UserControl
{
    public ModelInstanceExplorerView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is ModelInstanceExplorerViewModel viewModel)
        {
            await viewModel.LoadModelInstancesCommand.ExecuteAsync(null);
        }
    }

    // The first entry is "All" (-1); the others are the status codes 0 to 4 in order.
    private void StatusFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is ModelInstanceExplorerViewModel viewModel)
        {
            viewModel.SelectedStatusFilter = StatusFilter.SelectedIndex - 1;
        }
    }

    private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is ModelInstanceExplorerViewModel viewModel && sender is DataGrid grid)
        {
            viewModel.SelectedModelInstances = grid.SelectedItems.OfType<ModelInstanceListItemDto>().ToList();
            viewModel.SelectedCount = viewModel.SelectedModelInstances.Count;
        }
    }
}
