/*
 * Modal dialog that hosts a template editor view model, saves through it, and closes with a true
 * result only after a successful save.
 */
using System.ComponentModel;
using System.Windows;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

public partial class DocumentTemplateEditDialog : Window
{
    public DocumentTemplateEditorViewModel Editor { get; }

    public DocumentTemplateEditDialog(DocumentTemplateEditorViewModel editor)
    {
        InitializeComponent();

        Editor = editor;
        DataContext = editor;

        Loaded += (_, _) => NameBox.Focus();
        Closing += (_, args) =>
        {
            // Closing is blocked while a save is in progress, so the window cannot disappear under
            // a running save.
            args.Cancel = Editor.IsSaving;
        };
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        var saved = await Editor.SaveAsync();
        // DialogResult is set only if the window is still loaded when the awaited save completes.
        if (saved && IsLoaded)
        {
            DialogResult = true;
        }
    }

    public static bool Show(DocumentTemplateEditorViewModel editor)
    {
        var dialog = new DocumentTemplateEditDialog(editor)
        {
            Owner = Application.Current?.MainWindow
        };

        return dialog.ShowDialog() == true;
    }
}
