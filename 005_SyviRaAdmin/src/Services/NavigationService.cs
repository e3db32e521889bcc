using System;

namespace SyviRa.Admin.Services
{
    /// <summary>
    /// Implementación el INavigationService 
    /// </summary>
    public class NavigationService : INavigationService
    {
        private object _currentView;

        /// <summary>
        /// Vista actualmente mostrada. Siempre es un ViewModel; el DataTemplate se encarga de renderizar la vista XAML.
        /// </summary>
        public object CurrentView
        {
            get => _currentView;
            private set
            {
                // Reference equality: navigating to the instance already shown raises no
                // CurrentViewChanged.
                if (_currentView != value)
                {
                    _currentView = value;
                    CurrentViewChanged?.Invoke(this, _currentView);
                }
            }
        }

        public event EventHandler<object> CurrentViewChanged;

        public void NavigateTo(object viewModel)
        {
            // Null is refused here; ClearView is the only way to show no view.
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            CurrentView = viewModel;
        }

        /// <summary>
        /// Always creates a new instance, so the event fires on every call even when the type is
        /// unchanged.
        /// </summary>
        public void NavigateTo<TViewModel>() where TViewModel : class, new()
        {
            CurrentView = new TViewModel();
        }

        public void NavigateTo<TViewModel>(Func<TViewModel> factory) where TViewModel : class
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            CurrentView = factory();
        }

        public void ClearView()
        {
            // Raises CurrentViewChanged with null, so subscribers must accept a null view.
            CurrentView = null;
        }
        /// <summary>
        /// Verifica si la vista actual es del tipo especificado
        /// </summary>
        public bool IsCurrentView<TViewModel>()
        {
            return CurrentView is TViewModel;
        }
    }
}
