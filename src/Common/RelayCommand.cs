/*
 * An ICommand that runs an Action; it can always execute.
 */
using System.Windows.Input;

namespace SolneRo.Common;

public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;

    public RelayCommand(Action execute) { _execute = execute; }

    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => _execute();
}
