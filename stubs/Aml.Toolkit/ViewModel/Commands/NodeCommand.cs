// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of the command that its view models hand to the views.
using System;
using System.Windows.Input;

namespace Aml.Toolkit.ViewModel.Commands
{
    /// <summary>
    /// A command that runs an action, when its condition (if any) allows it.
    /// </summary>
    internal sealed class NodeCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public NodeCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }
    }
}
