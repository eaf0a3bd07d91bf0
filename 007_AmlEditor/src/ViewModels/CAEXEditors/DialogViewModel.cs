/*
 * Base view model for dialogs, exposing Ok, Apply, Cancel and Close commands plus Has...Button
 * flags a view can bind to. The default handlers set Result, a Windows Forms DialogResult, and
 * IsClosed. Setting IsClosed to true closes the attached View window and drops the reference, so
 * callers read Result and IsCanceled after the window is gone. Derived classes override the
 * virtual Execute and CanExecute methods. The command objects are created lazily on first access
 * and then reused.
 */
using System.Windows;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.MVVMBase;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    public abstract class DialogViewModel : ViewModelBase
    {
        private bool _isClosed;
        private string _title;
        private RelayCommand<object> _cancelCommand;

        /// <summary>Returns the command that, when invoked, attempts
        /// to remove this workspace from the user interface.</summary>
        public ICommand CancelCommand
        {
            get
            {
                // Created once on first get, so bindings always receive the same instance. The
                // lambdas call the virtual methods, so overrides in derived classes take effect.
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand<object>(
                        (param) => CancelCommandExecute(param), (param) => CancelCommandCanExecute(param));
                return _cancelCommand;
            }
        }

        private RelayCommand<object> _applyCommand;

        /// <summary>Returns the command that, when invoked, applies
        /// the changes made in this dialog.</summary>
        public ICommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                    _applyCommand = new RelayCommand<object>(
                        (param) => ApplyCommandExecute(param), (param) => ApplyCommandCanExecute(param));
                return _applyCommand;
            }
        }


        private RelayCommand<object> _closeCommand;

        /// <summary>Returns the command that, when invoked, attempts
        /// to remove this workspace from the user interface.</summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand<object>(
                        (param) => CloseCommandExecute(param), (param) => CloseCommandCanExecute(param));
                return _closeCommand;
            }
        }

        private bool _hasCancelButton;

        public bool HasCancelButton
        {
            get { return _hasCancelButton; }
            set { Set(ref _hasCancelButton, value); }
        }
        private bool _hasApplyButton;

        public bool HasApplyButton
        {
            get { return _hasApplyButton; }
            set { Set(ref _hasApplyButton, value); }
        }
        private bool _hasCloseButton;
        public bool HasCloseButton
        {
            get { return _hasCloseButton; }
            set { Set(ref _hasCloseButton, value); }
        }

        private bool _hasOkButton;
        private RelayCommand<object> _okCommand;
        private DialogResult _result;
        private bool _isCanceled;

        public bool HasOkButton
        {
            get { return _hasOkButton; }
            set { Set(ref _hasOkButton, value); }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            set
            {
                Set(ref _isClosed, value);
                // Only true has an effect: the window is closed and View becomes null. A repeated
                // true does nothing further, and false never reopens the window.
                if (_isClosed)
                {
                    this.View?.Close();
                    this.View = null;
                }
            }
        }

        public bool IsCanceled
        {
            get { return _isCanceled; }
            set
            {
                Set(ref _isCanceled, value);
            }
        }


        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                    _okCommand = new RelayCommand<object>(
                        (param) => OkCommandExecute(param), (param) => OkCommandCanExecute(param));
                return _okCommand;
            }
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public DialogResult Result
        {
            get { return _result; }
            set { Set(ref _result, value); }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                Set(ref _title, value);
            }
        }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        public Window View { get; internal set; }

        public DialogViewModel()
        {
            // Result stays None until one of the command handlers sets it.
            _result = DialogResult.None;
        }


        protected virtual bool CancelCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void CancelCommandExecute(object parameter)
        {
            // The window is closed before IsCanceled and Result are set to Cancel.
            IsClosed = true;
            IsCanceled = true;
            Result = DialogResult.Cancel;
        }

        protected virtual bool ApplyCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void ApplyCommandExecute(object parameter)
        {
            // Apply only records OK and leaves the dialog open.
            Result = DialogResult.OK;
        }

        protected virtual bool CloseCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void CloseCommandExecute(object parameter)
        {
            // Closes the dialog without a choice, leaving IsCanceled unchanged and Result None.
            IsClosed = true;
            Result = DialogResult.None;
        }

        protected virtual bool OkCommandCanExecute(object parameter)
        {
            return true;
        }

        protected virtual void OkCommandExecute(object parameter)
        {
            // Result is set to OK before IsClosed, so it is already OK when the window closes.
            // Cancel and Close, by contrast, close first.
            Result = DialogResult.OK;
            IsClosed = true;
        }
    }
}
