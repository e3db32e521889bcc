using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyviRa.SwAddIn.ViewModels;
using Xarial.XCad.Base.Attributes;

namespace SyviRa.SwAddIn
{
    [Title("SyviRa Capture")]
    [Icon(typeof(AddInIcons), nameof(AddInIcons.Logo))]
    public partial class CapturePanel : UserControl
    {
        // El host del panel instancia la UserControl antes de que exista el VM.
        // Guardamos el VM y lo aplicamos cuando el control llegue a cargarse.
        private CapturePanelViewModel _pendingVm;

        /// <summary>
        /// Button texts are resolved once from the UI culture at construction; changing the culture
        /// later does not relabel them.
        /// </summary>
        public CapturePanel()
        {
            InitializeComponent();

            FeatureCaptureText text = FeatureCaptureText.Current;
            CaptureSelectedFeatureButton.Content = text["Selected"];
            CaptureAllFeaturesButton.Content = text["All"];
            CaptureAllFeaturesButton.ToolTip = text["AllTip"];
            FeaturesList.ToolTip = text["DeleteTip"];

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_pendingVm != null)
            {
                DataContext = _pendingVm;
                _pendingVm = null;
            }
        }

        /// <summary>
        /// Sets the DataContext now if the control is already loaded, otherwise keeps it until
        /// OnLoaded applies it and clears the pending reference.
        /// </summary>
        internal void Bind(CapturePanelViewModel vm)
        {
            if (IsLoaded)
                DataContext = vm;
            else
                _pendingVm = vm;
        }

        // Doble clic sobre un modelo capturado: abre/activa el documento en SolidWorks.
        private void OnModelItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Checks CanExecute first, so a double click with nothing suitable selected does
            // nothing.
            if (DataContext is CapturePanelViewModel vm && vm.OpenModelCommand.CanExecute(null))
                vm.OpenModelCommand.Execute(null);
        }
    }
}
