using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Project Editor: the open project's code, name, description and document templates.
/// </summary>
public partial class ProjectEditorView : UserControl
{
    public ProjectEditorView()
    {
        InitializeComponent();
    }
}
