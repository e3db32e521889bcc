using System.Windows.Controls;

namespace SyviRa.Admin.Views;

/// <summary>
/// Overview page of "Stage 1: Workspace Setup": the pages the stage holds.
/// </summary>
public partial class Stage1OverviewView : UserControl
{
    public Stage1OverviewView()
    {
        InitializeComponent();
    }
}
