/*
 * Holds a titled link whose bound command hands its Url to the operating system shell, so the
 * registered handler opens it.
 */
using Aml.Editor.Plugin.Contracts;
using System.Diagnostics;
using System.Windows.Input;

namespace Aml.Editor.ViewModels
{
    public class NavigationItem : Aml.Editor.MVVMBase.ViewModelBase
    {
        private RelayCommand<object> _command;
        public string Title { get; set; }
        public string Url { get; set; }

        public ICommand NavigateCommand
        {
            get
            {
                // Created on first access and then reused, so bindings always get the same
                // command.
                return _command ?? (_command = new RelayCommand<object>(NavigateCommandExecute, NavigateCommandCanExecute));
            }
        }

        private void NavigateCommandExecute(object parameter)
        {
            // UseShellExecute lets the shell choose the program for Url.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = Url });
        }

        private bool NavigateCommandCanExecute(object parameter)
        {
            // The command is always enabled.
            return true;
        }
    }
}
