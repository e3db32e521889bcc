/*
 * Binds the dialog to its view model and handles what bindings do not: the SQL import and the
 * validation outcome. ImportSql_Click opens the SQL table picker and copies its connection and
 * data JSON into the view model. It also copies the table name when no name is typed. Ok_Click
 * closes with a true result only when the view model is valid.
 */
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Creates or edits a lookup table: its name, description and rows, typed as JSON or read from a
/// SQL Server table that then stays its source.
/// </summary>
public partial class LookupTableEditDialog : Window
{
    private readonly LookupTableEditDialogViewModel _viewModel;

    public LookupTableEditDialog(LookupTableEditDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    private void ImportSql_Click(object sender, RoutedEventArgs e)
    {
        // Without an API on the view model the import does nothing.
        if (_viewModel.Api is null) return;
        var dialog = new SqlTableImportDialog(_viewModel.Api) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        _viewModel.SqlSource = dialog.SelectedConnection;
        _viewModel.DataJson = dialog.DataJson;
        // A name already typed is kept over the table name.
        if (string.IsNullOrWhiteSpace(_viewModel.Name)) _viewModel.Name = dialog.TableName;
        // The source line is shown only after an import in this dialog.
        SqlSourceText.Text = $"SQL Server: {_viewModel.SqlSource.Server} · {_viewModel.SqlSource.Database} · {_viewModel.SqlSource.Schema}.{_viewModel.SqlSource.Table}";
        SqlSourceText.Visibility = Visibility.Visible;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.IsValid())
        {
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        DialogResult = true;
    }

    /// <summary>
    /// Returns true only when Ok_Click closed the dialog after a successful check.
    /// </summary>
    public static bool ShowDialog(Window? owner, LookupTableEditDialogViewModel viewModel) =>
        new LookupTableEditDialog(viewModel) { Owner = owner }.ShowDialog() == true;
}
