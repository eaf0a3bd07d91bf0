using System.Windows.Input;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A command that relays Execute and CanExecute to delegates. CanExecuteChanged is raised by
    /// RaiseCanExecuteChanged and, through the CommandManager, whenever WPF requeries its commands
    /// (CommandManager.InvalidateRequerySuggested).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        private EventHandler _canExecuteChanged;

        /// <param name="execute">Runs with the command parameter.</param>
        /// <param name="canExecute">Tells whether the command can run; without it, it always can.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A RelayCommand whose delegates take the command parameter as T.
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        /// <param name="execute">Runs with the command parameter.</param>
        /// <param name="canExecute">Tells whether the command can run; without it, it always can.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
            : base(parameter => execute((T)parameter), canExecute == null ? null : parameter => canExecute((T)parameter))
        {
        }

        /// <summary>
        /// The same command with the delegates given in the other order.
        /// </summary>
        public RelayCommand(Predicate<T> canExecute, Action<T> execute) : this(execute, canExecute)
        {
        }
    }
}
