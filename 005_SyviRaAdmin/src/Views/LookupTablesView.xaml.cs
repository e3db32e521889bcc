using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Workspace Tables: the lookup tables, and a rows window for the selected one that saves its
/// edits, follows its SQL source and links it to one.
/// </summary>
public partial class LookupTablesView : UserControl
{
    public LookupTablesView()
    {
        InitializeComponent();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is LookupTablesViewModel viewModel)
        {
            await viewModel.LoadTablesCommand.ExecuteAsync(null);
        }
    }

    private async void OpenData_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not LookupTablesViewModel viewModel || viewModel.SelectedTable is not { } table) return;

        var window = new LookupTableDataWindow(
            table,
            json => viewModel.SaveTableDataAsync(table, json),
            () => viewModel.ConfigureSqlSourceAsync(table))
        {
            Owner = Window.GetWindow(this)
        };
        window.Show();
        await window.RefreshSqlSourceAsync(() => viewModel.GetSqlSourceAsync(table));
        window.StartLiveUpdates(() => viewModel.LoadLiveTableAsync(table.Id), live =>
        {
            table.DataJson = live.DataJson;
            table.UpdatedAt = live.UpdatedAt;
        });
    }
}
