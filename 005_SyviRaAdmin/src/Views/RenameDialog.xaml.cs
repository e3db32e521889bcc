using System.Windows;

namespace SyviRa.Admin.Views;

/// <summary>
/// Asks for a new name.
/// </summary>
public partial class RenameDialog : Window
{
    public RenameDialog(string title, string prompt, string currentName)
    {
        InitializeComponent();
        Title = title;
        PromptText.Text = prompt;
        NameBox.Text = currentName;
        Loaded += (_, _) =>
        {
            NameBox.Focus();
            NameBox.SelectAll();
        };
    }

    private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;

    /// <summary>The name typed, or null when the dialog was cancelled.</summary>
    public static string? Show(string title, string prompt, string currentName)
    {
        var dialog = new RenameDialog(title, prompt, currentName) { Owner = Application.Current?.MainWindow };
        return dialog.ShowDialog() == true ? dialog.NameBox.Text : null;
    }
}
