namespace Aml.Editor.Plugin.Contracts.Commanding
{
    /// <summary>
    /// A RelayCommand built with its CanExecute delegate first.
    /// </summary>
    public class SimpleCommand<T> : RelayCommand<T>
    {
        public SimpleCommand(Predicate<T> canExecute, Action<T> execute) : base(canExecute, execute)
        {
        }
    }
}
