/*
 * Code-behind for the dimension rules view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace SyviRa.Admin.Views;

public partial class DimensionRulesView : UserControl
{
    public DimensionRulesView()
    {
        InitializeComponent();
    }
}
