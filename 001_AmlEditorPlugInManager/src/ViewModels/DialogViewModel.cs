/*
 * Holds the bindable state of a dialog: its title, which of the OK, Cancel and Close buttons are
 * shown, whether it has closed, and the DialogResult it closed with. Each button command sets
 * IsClosed to true and then sets Result, going through Set so a view can watch either property to
 * close its window. The execute and can-execute methods are virtual, so a derived dialog can
 * change when a button is enabled and what it does.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using System.Windows.Forms;
using System.Windows.Input;

namespace Aml.Editor.PlugInManager.ViewModels
{
    public class DialogViewModel : ViewModelBase
    {
        public DialogViewModel()
        {
            // Result starts as None, the same value Close assigns. Only OK and Cancel move it to
            // another value.
            _result = DialogResult.None;
        }

        private bool _hasCancelButton;

        /// <summary>
        /// All three commands are built on first access and cached, so every binding shares one
        /// instance.
        /// </summary>
        public ICommand CancelCommand => cancelCommand ?? (cancelCommand = new RelayCommand<object>(CancelCommandExecute, CancelCommandCanExecute));

        private RelayCommand<object> cancelCommand;

        public ICommand CloseCommand => closeCommand ?? (closeCommand = new RelayCommand<object>(CloseCommandExecute, CloseCommandCanExecute));

        private RelayCommand<object> closeCommand;

        public bool HasCancelButton
        {
            get => _hasCancelButton;
            set => Set(ref _hasCancelButton, value, nameof(HasCancelButton));
        }

        private bool _hasCloseButton;

        public bool HasCloseButton
        {
            get => _hasCloseButton;
            set => Set(ref _hasCloseButton, value, nameof(HasCloseButton));
        }

        private bool _hasOkButton;

        public bool HasOkButton
        {
            get => _hasOkButton;
            set => Set(ref _hasOkButton, value, nameof(HasOkButton));
        }

        private bool _isClosed;

        public bool IsClosed
        {
            get => _isClosed;
            set => Set(ref _isClosed, value, nameof(IsClosed));
        }

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand<object>(OkCommandExecute, OkCommandCanExecute));

        private RelayCommand<object> _okCommand;

        private DialogResult _result;

        public DialogResult Result
        {
            get => _result;
            set => Set(ref _result, value, nameof(Result));
        }

        private string _title;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value, nameof(Title));
        }

        /// <summary>
        /// Each can-execute method returns true, so every button is enabled unless a subclass
        /// overrides it.
        /// </summary>
        protected virtual bool CancelCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void CancelCommandExecute(object parameter)
        {
            // IsClosed is assigned before Result. A view closing on one property or the other sees
            // different state at that moment.
            IsClosed = true;
            Result = DialogResult.Cancel;
        }

        protected virtual bool CloseCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void CloseCommandExecute(object parameter)
        {
            IsClosed = true;
            // Close marks the dialog closed but leaves Result at None, so its outcome is the same
            // as no answer.
            Result = DialogResult.None;
        }

        protected virtual bool OkCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void OkCommandExecute(object parameter)
        {
            IsClosed = true;
            Result = DialogResult.OK;
        }
    }
}
