namespace SyviRa.Admin.Services;

/// <summary>
/// Servicio de navegación entre vistas
/// </summary>
public interface INavigationService
{
    /// <summary>
    /// Vista actual 
    /// </summary>
    object? CurrentView { get; }
    
    /// <summary>
    /// Evento disparado cuando cambia la vista
    /// </summary>
    event EventHandler<object?>? CurrentViewChanged;

    /// <summary>
    /// Navega a una vista específica
    /// </summary>
    void NavigateTo(object viewModel);

    /// <summary>
    /// Navega a una vista basada en su tipo
    /// </summary>
    void NavigateTo<TViewModel>() where TViewModel : class, new();

    /// <summary>
    /// Navega a una vista usando factory
    /// </summary>
    void NavigateTo<TViewModel>(Func<TViewModel> factory) where TViewModel : class;

    /// <summary>
    /// Limpia la vista actual
    /// </summary>
    void ClearView();

    /// <summary>
    /// Verifica si la vista actual es de un tipo específico
    /// </summary>
    bool IsCurrentView<TViewModel>();
}
