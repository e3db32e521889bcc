using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Overview page of "Stage 3: Apps": the pages the stage holds.
/// </summary>
public partial class Stage3OverviewView : UserControl
{
    public Stage3OverviewView()
    {
        InitializeComponent();
    }
}
