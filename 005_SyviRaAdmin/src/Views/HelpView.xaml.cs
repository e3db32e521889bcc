/*
 * Help view code-behind that does nothing beyond loading its XAML content.
 */
using System.Windows.Controls;

namespace SyviRa.Admin.Views;

public partial class HelpView : UserControl
{
    public HelpView()
    {
        InitializeComponent();
    }
}
