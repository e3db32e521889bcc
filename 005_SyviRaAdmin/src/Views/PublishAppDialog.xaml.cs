/*
 * Closes with true only when the view model's IsValid check passes; the static helper returns just
 * that bool, so the caller reads the edited values from the view model it passed in.
 */
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Edits the name, description and version of a published app.
/// </summary>
public partial class PublishAppDialog : Window
{
    private readonly PublishAppDialogViewModel _viewModel;

    public PublishAppDialog(PublishAppDialogViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.IsValid())
        {
            // On invalid input the dialog stays open and only reveals the error text.
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        DialogResult = true;
    }

    public static bool ShowDialog(Window? owner, PublishAppDialogViewModel viewModel) =>
        new PublishAppDialog(viewModel) { Owner = owner }.ShowDialog() == true;
}
