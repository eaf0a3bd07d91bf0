using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// This view model supports the document consistency check feature
    /// </summary>
    public class ConsistencyCheckViewModel : PropertyEditorViewModel, IDisposable
    {
        #region Construction and Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsistencyCheckViewModel" /> class. 
        /// </summary>
        /// <param name="instance">A <see cref="ViewModelBase" /></param>
        public ConsistencyCheckViewModel(MainViewModel instance) : base(instance)
        {
            Name = @"Document validation";
        }
        #endregion Construction and Initialization

        #region Properties, Indexers

        /// <summary>
        /// Indicates whether the message box is to show, defaults to true, but there are situations where one wants to suppress that
        /// </summary>
        public bool ShowMessage { get; set; } = true;
        #endregion

        #region Methods
        /// <summary>
        /// The base <see cref="CAEXValidator"/>
        /// </summary>
        private CAEXValidator CAEXValidator => PropertyEditor as CAEXValidator;


        #endregion Methods

        /// <summary>
        /// The display name for the panel
        /// </summary>
        public override string DisplayName => "AML document";

        /// <summary>
        /// A validation check has no need for a field chooser
        /// </summary>
        public override bool HasFieldChooser => false;

        public override bool PerformsValidation => true;

        private RelayCommand<object> _repairCommand;
        /// <summary>
        /// A command to perform repair actions
        /// </summary>
        public ICommand RepairCommand    
        {
            // The command is created lazily and cached, so UpdateBinding does nothing until a
            // binding has read it.
            get => _repairCommand ?? (_repairCommand = new RelayCommand<object>(RepairCommandExecute, RepairCommandCanExecute));
        }
        

        /// <summary>
        /// Indicates whether the validation panel is enabled. In this case it's always enabled, to allow validation of the 
        /// document
        /// </summary>
        public override bool IsEnabled
        {
            get =>  true;
            set {}
        }

        private RelayCommand<object> _validateCommand;
        /// <summary>
        /// A command to perform the document validation
        /// </summary>
        public ICommand ValidateCommand 
        {
            get => _validateCommand ?? (_validateCommand = new RelayCommand<object>(ValidateCommandExecute, ValidateCommandCanExecute));
        }
        #region Implementation of CAEXButtonEditCommands

        /// <summary>
        /// Determines whether the <see cref="RepairCommand" /> can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can execute the command; otherwise, <c>false</c>.</returns>
        private bool RepairCommandCanExecute(object parameter)
        {
            return CAEXValidator?.CanRepair ?? false;
        }

        /// <summary>
        /// Performs the repair command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void RepairCommandExecute(object parameter)
        {
            CAEXValidator?.RepairAll();
        }

        /// <summary>
        /// Determines whether the <see cref="ValidateCommand" /> can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can execute the command; otherwise, <c>false</c>.</returns>
        private bool ValidateCommandCanExecute(object parameter)
        {
            // A second run cannot start while one is busy, because each run replaces
            // _validationWorker.
            return !(_validationWorker?.IsBusy ?? false) && MainViewModel.Instance.DocumentExists;
        }

        /// <summary>
        /// Performs the validate command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ValidateCommandExecute(object parameter)
        {
            // Old results are cleared before the background run starts, so the panel never mixes
            // two validation passes.
            CAEXValidator?.ClearValidationResults();
            // Every run creates a new worker; the previous one is not disposed here.
            _validationWorker = new BackgroundWorker();
            _validationWorker.RunWorkerCompleted += ValidationWorkerRunCompleted;
            _validationWorker.DoWork += ValidationWorkerDoWork;
            _validationWorker.RunWorkerAsync();
        }

        #endregion

        #region Implementation of BackgroundWorker

        /// <summary>
        /// A background worker that handles the document validation
        /// </summary>
        private BackgroundWorker _validationWorker;

        /// <summary>
        /// Performs the background work
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void ValidationWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread and reads the document and settings without any lock.
            MainViewModel.Instance.Validate(MainViewModel.Instance.CAEXDocument, false);
            // GetPropertyValue is cast to bool, so a missing or non-boolean setting throws inside
            // DoWork and ends up in e.Error, not e.Result.
            if ((bool)AMLConfig.Instance.GetPropertyValue("StrictIDValidationinSUC"))
            {
                // The Validation with StrictIdValidation 
                e.Result = MainViewModel.ValidatorService
                    .ValidateAll(
                        MainViewModel.Instance.CAEXDocument, 
                        MainViewModel.Instance.IsContainer ? MainViewModel.Instance.AMLContainerEditor?.AMLContainer : null,
                        (bool) AMLConfig.Instance.GetPropertyValue("ShowDescriptions")).Distinct().ToList();
            }
            else
            {
                // The Validation without StrictIdValidation 
                e.Result = MainViewModel.ValidatorService
                    .ValidateAllWithoutStrictID(
                        MainViewModel.Instance.CAEXDocument,
                        MainViewModel.Instance.IsContainer ? MainViewModel.Instance.AMLContainerEditor?.AMLContainer : null, 
                        (bool)AMLConfig.Instance.GetPropertyValue("ShowDescriptions")).Distinct().ToList();
            }

        }

        /// <summary>
        /// Raised when the validation has been completed
        /// </summary>
        public event EventHandler ValidationDone;
        /// <summary>
        /// Indicates whether errors and / or warnings have been reported by the validator
        /// </summary>
        public bool HasErrors => ErrorCount > 0;


        /// <summary>
        /// The number of errors reported
        /// </summary>
        public int ErrorCount { get; private set; }

        /// <summary>
        /// The description received from the results of the validation
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Handles the completion of the work
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void ValidationWorkerRunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e?.Error != null)
            {
                // The failed run counts as one error, so HasErrors does not report the document
                // as checked and valid.
                ErrorCount = 1;
                Description = $"Document validation could not be completed: {e.Error.Message}";
                if (ShowMessage)
                    MessageBox.Show(Description, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                ValidationDone?.Invoke(this, EventArgs.Empty);
                return;
            }

            //The CAEX validator returns a list of ValidationElements that holds all information about found errors
            var results = e?.Result as List<ValidationElement>;
            

            // A null result means the work produced no list; no message is shown and
            // ValidationDone is not raised.
            if (results == null) return;

            // if there are no errors found the document is validated
            if (results.Count == 0)
            {
                ErrorCount = 0;
                MainViewModel.Instance.StatusText = "AML document is valid based on the validated scope. ";
                Description = "No violations of the AutomationML standard have been detected. Please note that the editor does not perform a complete check of all AutomationML consistency and validity conditions!";
                if (ShowMessage) 
                    MessageBox.Show(Description, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                ValidationDone?.Invoke(this, EventArgs.Empty);
                return;
            }

            // otherwise the PropertyEditor gets exchanged by the one which is intended to display validation errors  
            PropertyEditor?.Dispose();
            // The validator editor is created only when there are findings, on the UI thread where
            // the completion handler runs.
            PropertyEditor = new CAEXValidator(
                MainViewModel.Instance.CAEXDocument.CAEXFile, Expansions);

            //We create a view model from the validation results and sync it with the UI
            CAEXValidator.CreateValidationResults(results);

            // With strict ID validation every finding counts as an error, with no split into
            // warnings.
            if ((bool)AMLConfig.Instance.GetPropertyValue("StrictIDValidationinSUC"))
            {
                Description = $"{results.Count}  validation issues detected.";
                if (ShowMessage) //inform the user... 
                    MessageBox.Show(Description, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                ErrorCount = results.Count;
                ValidationDone?.Invoke(this, EventArgs.Empty);
                return;
            }
            

            //Here we have non zero validation results, count them...
            StringBuilder sb = new StringBuilder();
            // A finding counts as a warning when its text contains the lowercase word "warning";
            // the rest are errors. For example 5 results with 2 warnings give 3 errors, and the
            // text reads "3 invalid elements and 2 warnings  found!".
            var warningCount = results.Count(r => r.ValidationInformation.Contains("warning"));
            var errorCount = results.Count - warningCount;
            if (errorCount > 0)
            {
                var elementStr = (errorCount == 1) ? "element" : "elements";
                sb.Append($"{errorCount} invalid {elementStr}");
            }

            if (errorCount > 0 && warningCount > 0)
                sb.Append(" and ");
            // Only errors go into ErrorCount, so HasErrors stays false when every finding is a
            // warning.
            ErrorCount = errorCount;
            if (warningCount > 0)
            {
                var warningStr = warningCount == 1 ? "warning" : "warnings";
                sb.Append($"{warningCount} {warningStr} ");
            }
            sb.Append(" found!");
            Description = sb.ToString();

            // inform the user...
            if (ShowMessage) 
                MessageBox.Show(Description, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
            ValidationDone?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Updates the repair and the validation commands
        /// </summary>
        internal void UpdateBinding()
        {
            _repairCommand?.RaiseCanExecuteChanged();
            _validateCommand?.RaiseCanExecuteChanged();
        }

        #region IDisposable



        /// <summary>
        /// Frees the managed and unmanaged resources used
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the managed and unmanaged resources used
        /// </summary>
        /// <param name="disposing">Indicates whether the managed resources should be disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the latest worker is cancelled and disposed; cancellation takes effect only if
            // the worker allows it.
            if (!disposing || _validationWorker == null) return;
            // Dispose any component
            if (_validationWorker.IsBusy)
                _validationWorker.CancelAsync();
            _validationWorker.Dispose();
        }
        #endregion IDisposable
    }
}
