// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its node commands and node events.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// An entry of a node's context menu: the command it runs with its parameter, its text, help
    /// and shortcut, and the entries of its sub menu.
    /// </summary>
    public class AMLNodeCommand : INotifyPropertyChanged
    {
        private ICommand _command;
        private string _name;
        private string _info;
        private string _inputGesture;
        private bool _isEnabled = true;
        private bool _isSeparator;
        private object _parameter;

        public AMLNodeCommand()
        {
        }

        public AMLNodeCommand(ICommand command)
        {
            _command = command;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand Command
        {
            get => _command;
            set => Set(ref _command, value);
        }

        /// <summary>
        /// The entries of the sub menu.
        /// </summary>
        public ObservableCollection<AMLNodeCommand> Commands { get; } = new();

        /// <summary>
        /// Tells who added the entry, so that its owner can find and remove its own entries.
        /// </summary>
        public short Identifier { get; set; }

        public string Info
        {
            get => _info;
            set => Set(ref _info, value);
        }

        public string InputGesture
        {
            get => _inputGesture;
            set => Set(ref _inputGesture, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public bool IsSeparator
        {
            get => _isSeparator;
            set => Set(ref _isSeparator, value);
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public object Parameter
        {
            get => _parameter;
            set => Set(ref _parameter, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The node that a tree event concerns (null when none does, e.g. when the selection is empty).
    /// </summary>
    public class AmlNodeEventArgs : EventArgs
    {
        public AmlNodeEventArgs(AMLNodeViewModel source)
        {
            Source = source;
        }

        public AMLNodeViewModel Source { get; }
    }
}
