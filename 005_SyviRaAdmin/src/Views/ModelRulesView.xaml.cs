using System.Windows;
using System.Windows.Controls;
using SyviRa.Admin.ViewModels;

namespace SyviRa.Admin.Views;

/// <summary>
/// Model Dimensions: the captured models and the default values of their dimensions, or for
/// other CAD engines the parameters bound to the master.
/// </summary>
public partial class ModelRulesView : UserControl
{
    public ModelRulesView()
    {
        InitializeComponent();
    }

    // A TreeView's selection cannot be bound, so the chosen model is handed to the view model here.
    private void ModelTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (DataContext is ModelRulesViewModel viewModel)
        {
            viewModel.SelectedNode = e.NewValue as ModelTreeNode;
        }
    }
}
