using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Model Features: the captured features of the project and whether each starts suppressed.
/// </summary>
public partial class ModelFeaturesView : UserControl
{
    public ModelFeaturesView()
    {
        InitializeComponent();
    }
}
