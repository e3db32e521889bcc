using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Model Custom Properties: the captured custom properties of the project and their default values.
/// </summary>
public partial class ModelCustomPropertiesView : UserControl
{
    public ModelCustomPropertiesView()
    {
        InitializeComponent();
    }
}
