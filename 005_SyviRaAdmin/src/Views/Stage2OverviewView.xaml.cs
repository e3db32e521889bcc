using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Overview page of "Stage 2: Models": the pages the stage holds.
/// </summary>
public partial class Stage2OverviewView : UserControl
{
    public Stage2OverviewView()
    {
        InitializeComponent();
    }
}
