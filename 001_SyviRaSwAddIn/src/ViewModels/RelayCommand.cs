using System.Windows.Input;

namespace SyviRa.SwAddIn.ViewModels;

/// <summary>
/// Command that runs an async action of the view model. CanExecute is re-read by the bound controls
/// only when RaiseCanExecuteChanged is called.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    /// <summary>
    /// Runs on the UI thread from a click; a failure the action does not handle is logged instead of
    /// reaching the host application.
    /// </summary>
    public async void Execute(object? parameter)
    {
        try
        {
            await _execute();
        }
        catch (Exception ex)
        {
            AddInLog.Error("Command failed", ex);
        }
    }

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
