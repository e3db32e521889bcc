using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Variables: the project's variables, edited in the grid and saved together, with a rule test.
/// </summary>
public partial class VariablesView : UserControl
{
    public VariablesView()
    {
        InitializeComponent();
    }
}
