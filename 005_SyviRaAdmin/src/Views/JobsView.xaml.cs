using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.Models;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Generation Jobs: the jobs, filtered by status, paged, with retry and multi-selection deletion.
/// </summary>
public partial class JobsView : UserControl
{
    public JobsView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is JobsViewModel viewModel)
        {
            await viewModel.LoadJobsCommand.ExecuteAsync(null);
        }
    }

    // The first entry is "All" (-1); the others are the job status codes 0 to 4 in order.
    private void StatusFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is JobsViewModel viewModel)
        {
            viewModel.SelectedStatusFilter = StatusFilter.SelectedIndex - 1;
        }
    }

    private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is JobsViewModel viewModel && sender is DataGrid grid)
        {
            viewModel.SelectedJobs = grid.SelectedItems.OfType<GenerationJobDto>().ToList();
        }
    }
}
