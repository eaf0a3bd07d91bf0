using System.Windows.Input;
using System.Windows.Media;
using Aml.Editor.MVVMBase;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A command that a plug-in offers to the editor, with what the editor's buttons show for it.
    /// A checkable command is shown as a toggle button bound to IsChecked. As a command itself it
    /// runs its Command, so a button can be bound to it.
    /// </summary>
    public class PluginCommand : ViewModelBase, ICommand
    {
        private bool _isChecked;

        public ICommand Command { get; set; }

        /// <summary>
        /// Shown on the button when the command has no icon.
        /// </summary>
        public object CommandButtonContent { get; set; }

        public ImageSource CommandIcon { get; set; }

        public string CommandName { get; set; }

        public string CommandToolTip { get; set; }

        public bool IsCheckable { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (Command != null) Command.CanExecuteChanged += value; }
            remove { if (Command != null) Command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter) => Command != null && Command.CanExecute(parameter);

        public void Execute(object parameter) => Command?.Execute(parameter);
    }
}
