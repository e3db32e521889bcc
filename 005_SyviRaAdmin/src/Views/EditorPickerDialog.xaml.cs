/*
 * Dialog that lets the user choose an editor from a supplied list for a given path. It preselects
 * the current editor and, once accepted, exposes the choice together with a remember flag.
 */
using System.Windows;
using System.Windows.Input;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.Views;

public partial class EditorPickerDialog : Window
{
    public EditorInfo? SelectedEditor { get; private set; }

    public bool RememberEditor => RememberCheck.IsChecked == true;

    public EditorPickerDialog(
        IReadOnlyList<EditorInfo> editors,
        string webPath,
        string? currentEditorPath)
    {
        InitializeComponent();

        SubtitleText.Text = webPath;
        // With no editors, the list is hidden, an empty message is shown and OK is disabled, so
        // the dialog can only be cancelled.
        if (editors.Count == 0)
        {
            EditorList.Visibility = Visibility.Collapsed;
            EmptyText.Visibility = Visibility.Visible;
            OkButton.IsEnabled = false;
        }
        else
        {
            EditorList.ItemsSource = editors;
            // The current editor is matched by executable path, ignoring case; when nothing
            // matches, the first editor is selected.
            var preselect = editors.FirstOrDefault(e =>
                string.Equals(e.ExecutablePath, currentEditorPath, StringComparison.OrdinalIgnoreCase));
            EditorList.SelectedItem = preselect ?? editors[0];
        }

        // Remember starts ticked whenever a current editor path was given, even if that path
        // matched no listed editor.
        if (!string.IsNullOrWhiteSpace(currentEditorPath))
        {
            RememberCheck.IsChecked = true;
        }
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (EditorList.SelectedItem is EditorInfo editor)
        {
            SelectedEditor = editor;
            DialogResult = true;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void EditorList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (EditorList.SelectedItem is EditorInfo)
        {
            Ok_Click(sender, e);
        }
    }
}
