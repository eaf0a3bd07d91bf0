/*
 * Prepares the status rows of a publishing run from the document being published and the active
 * writeable library server: version references, upload, library registration, class registration
 * and signing. InitializeTaskState tests the rows' server connections concurrently and allows the
 * start only if the upload target connected. Rows whose Success turns true join a shared set. The
 * start command subscribes to those rows' Completed events and raises Started; once every row in
 * the set reports completion, the command is disabled. The constructor runs first, then
 * InitializeTaskState, then the command.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CursorForms = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Aml.Editor.ViewModels.Publication
{
    public class PublishTaskViewModel : DialogViewModel
    {
        public event EventHandler Started;

        public class PublishItem : ViewModelBase
        {
            public event EventHandler Completed;
            private bool _connecting = false;
            private bool _isUsed;
            private bool _success;
            private string _text;
            private bool _isNeeded;
            private string _errorMessage;
            private bool _taskCompleted;
            private bool _taskCompletedWithErrors;
            private AMLLibraryServerDataViewModel _serverData;
            /// <summary>
            /// The owner's set of rows that will run, shared by all rows of one
            /// PublishTaskViewModel.
            /// </summary>
            private HashSet<PublishItem> _tasks;

            public PublishItem(HashSet<PublishItem> tasks)
            {
                _tasks = tasks;
            }

            public bool Connecting
            {
                get => _connecting;
                set => Set(ref _connecting, value);
            }

            public bool IsUsed
            {
                get => _isUsed;
                set => Set(ref _isUsed, value);
            }

            public bool Success
            {
                get => _success;
                // Only a change to true adds the row to the shared set. The set ignores a second
                // add, and setting false later does not remove the row.
                set
                {
                    if (Set(ref _success, value) && value)
                    {
                        _tasks.Add(this);
                    }
                }
            }

            public string Label { get; set; }

            public string Text
            {
                get => _text;
                set => Set(ref _text, value);
            }

            public bool IsNeeded
            {
                get => _isNeeded;
                set => Set(ref _isNeeded, value);
            }

            /// <summary>
            /// Rows without Success never entered the task set, and the call does nothing for them.
            /// For the others it records the outcome and raises Completed, so the owner can check
            /// whether all rows are done.
            /// </summary>
            internal void SetTaskState(bool success, string message)
            {
                if (Success)
                {
                    TaskCompleted = true;
                    TaskCompletedWithErrors = !success;
                    ErrorMessage = message;
                    Completed?.Invoke(this, EventArgs.Empty);
                }
            }

            public string ErrorMessage
            {
                get => _errorMessage;
                set => Set(ref _errorMessage, value);
            }

            public bool TaskCompleted
            {
                get => _taskCompleted;
                set => Set(ref _taskCompleted, value);
            }

            public bool TaskCompletedWithErrors
            {
                get => _taskCompletedWithErrors;
                set => Set(ref _taskCompletedWithErrors, value);
            }

            internal AMLLibraryServerDataViewModel ServerData
            {
                get => _serverData;
                // A null value marks the row as failed, with an explanatory text. This is what the
                // owner's null-conditional server lookups produce when no active writeable server
                // exists.
                set
                {
                    _serverData = value;
                    if (value == null)
                    {
                        Success = false;
                        Text = "No folder profile is defined for data storage in the current file server.";
                    }
                    else
                    {
                        Text = "Connecting to " + _serverData.Name;
                    }
                }
            }

            /// <summary>
            /// Rows without server data keep the Success and Text they were given at setup. A
            /// connection that was already tested is not tested again; its stored result is reused.
            /// A result that is still unknown counts as failure.
            /// </summary>
            internal async Task TestConnection()
            {
                if (_serverData == null)
                {
                    return;
                }

                if (!_serverData.ConnectionIsTested)
                {
                    Connecting = true;
                    // The rest of this method, including the property changes, resumes on the
                    // calling (UI) thread.
                    await _serverData.TestConnection();
                    Connecting = false;
                }

                Success = _serverData.ConnectionIsValid.GetValueOrDefault();
                Text = Success ? _serverData.Name : "No connection to: " + _serverData.Name;
            }
        }
                
        public PublishItem Target { get; private set; }
        public PublishItem Versioning { get; private set; }
        public bool PublishToLibraryCatalog { get; }
        public bool PublishToClassRepository { get; }
        public bool PublishToFolder { get; }
        public List<string> Documents { get; }
        public string Error { get; set; }
        private HashSet<PublishItem> _tasks = new HashSet<PublishItem>();
        public PublishingViewModel PublishViewModel { get; }
        public PublishTaskViewModel(PublishingViewModel publishViewModel)
        {
            PublishViewModel = publishViewModel;
            InitializeVersioning();
            InitializeTarget();
            InitializeLibCatalog();
            InitializeClassCatalog();
            InititializeSigning();
        }

        /// <summary>
        /// Built on first read, so before that InitializeTaskState has no command to notify.
        /// </summary>
        public ICommand StartCommand => _startCommand ?? 
            (_startCommand = new RelayCommand<object>(
                StartCommandExecute,
                StartCommandCanExecute));

        /// <summary>
        /// Versioning has no connection and keeps its preset success. Rows without server data
        /// return at once, so only configured connections take time. Only Target decides CanStart;
        /// failing catalog or signing rows do not block the start.
        /// </summary>
        internal async Task InitializeTaskState()
        {
            CursorForms.Current = Cursors.WaitCursor;
            List<Task> taskList = [
                Target.TestConnection(),
            LibCatalog.TestConnection(),
            ClassCatalog.TestConnection(),
            SigningItem.TestConnection()];
            await Task.WhenAll(taskList);
            CanStart = Target.Success;
            // Republishing shows no task dialog, so nothing has built the start command.
            _startCommand?.RaiseCanExecuteChanged();
            CursorForms.Current = Cursors.Default;

        }

        public PublishItem LibCatalog { get; private set; }
        public PublishItem ClassCatalog { get; private set; }
        public PublishItem SigningItem { get; private set; }
        private bool _canStart;

        public bool CanStart
        {
            get => _canStart;
            set => Set(ref _canStart, value);
        }

        /// <summary>
        /// Versioning is used only when more documents than the main one are being published. Its
        /// Success is preset to true, so it always joins the task set and must report completion
        /// through SetTaskState before the run counts as done.
        /// </summary>
        private void InitializeVersioning()
        {
            Versioning = new PublishItem(_tasks)
            {
                Label = "Build Version References:",
                IsUsed = PublishViewModel.DocumentsToPublish.Count > 1,
                IsNeeded = true,
                Success = true
            };
        }

        /// <summary>
        /// Picks the server data by document kind: library, library collection or example. If the
        /// document is none of these, ServerData is never assigned and the row keeps no text and no
        /// success.
        /// </summary>
        private void InitializeTarget()
        {
            Target = new PublishItem(_tasks) { Label = "Upload:", IsUsed = true, IsNeeded = true};
            if (PublishViewModel.IsLibraryType)
            {
                Target.ServerData = AMLLibraryServerConfiguration
                    .Instance
                    .ActiveWriteableLibraryServer
                    ?.LibraryData(PublishViewModel.MainDocument.CAEXDocument);
            }
            else if (PublishViewModel.IsLibraryCollection)
            {
                Target.ServerData = AMLLibraryServerConfiguration
                    .Instance
                    .ActiveWriteableLibraryServer
                    ?.LibraryCollectionData(PublishViewModel.MainDocument.CAEXDocument);
            }
            else if (PublishViewModel.IsExample)
            {
                Target.ServerData = AMLLibraryServerConfiguration
                    .Instance
                    .ActiveWriteableLibraryServer
                    ?.ExampleData(PublishViewModel.MainDocument.CAEXDocument);
            }
        }

        /// <summary>
        /// Library registration applies only to library documents. For other kinds the row is
        /// unused, stays unsuccessful and so never joins the task set.
        /// </summary>
        private void InitializeLibCatalog()
        {
            LibCatalog = new PublishItem(_tasks)
            {
                Label = "Library Registration:",
                IsNeeded = false,
                IsUsed = true,
            };
            if (PublishViewModel.IsLibraryType)
            {
                LibCatalog.ServerData = AMLLibraryServerConfiguration
                    .Instance
                    .ActiveWriteableLibraryServer
                    ?.LibCatalogData();
            }
            else
            {
                LibCatalog.IsUsed = false;
            }
        }

        /// <summary>
        /// Same pattern as the library catalog, for class registration.
        /// </summary>
        private void InitializeClassCatalog()
        {
            ClassCatalog = new PublishItem(_tasks)
            {
                Label = "Class Registration:",
                IsNeeded = false,
                IsUsed = true,
            };
            if (PublishViewModel.IsLibraryType)
            {
                ClassCatalog.ServerData = AMLLibraryServerConfiguration
                    .Instance
                    .ActiveWriteableLibraryServer
                    ?.ClassCatalogData();
            }
            else
            {
                ClassCatalog.IsUsed = false;
            }
        }

        /// <summary>
        /// Signing is needed only on an AML file server, where it has its own server connection to
        /// test. On other servers no connection is tested. There the row succeeds, and so joins the
        /// task set, exactly when the main document has signing selected.
        /// </summary>
        private void InititializeSigning()
        {

            SigningItem = new PublishItem(_tasks)
            {
                Label = "Library Signing:",
                IsNeeded = AMLLibraryServerConfiguration.IsAMLFileServer,
                IsUsed = true,
            };
            if (PublishViewModel.IsLibraryType)
            {
                if (AMLLibraryServerConfiguration.IsAMLFileServer)
                {
                    // Like the other items, a missing active writeable server leaves no server
                    // data here.
                    SigningItem.ServerData = AMLLibraryServerConfiguration.Instance.ActiveWriteableLibraryServer?.SignData();
                }
                else
                {

                    SigningItem.Success = PublishViewModel.MainDocument.Signing;
                    SigningItem.Text = PublishViewModel.MainDocument.Signing ?
                        $"Library Signing is selected" :
                        $"Library Signing is not selected";
                }
            }
            else
            {
                SigningItem.IsUsed = false;
            }
        }

        /// <summary>
        /// Subscribes only rows already in the task set, so a row that succeeds after the start is
        /// not awaited. Started tells the subscriber to run the tasks, and the wait cursor stays
        /// until all rows complete.
        /// </summary>
        private void StartCommandExecute(object parameter)
        {
            CursorForms.Current = Cursors.WaitCursor;
            foreach (PublishItem task in _tasks)
            {
                task.Completed += TaskCompleted;
            }
            Started?.Invoke(this, EventArgs.Empty);
        }

        private bool isDone;
        private RelayCommand<object> _startCommand;

        /// <summary>
        /// Once every row in the set reports completion, the run is marked done, which makes
        /// StartCommandCanExecute false, and the cursor is restored.
        /// </summary>
        private void TaskCompleted(object sender, EventArgs e)
        {
            if (_tasks.All(t => t.TaskCompleted))
            {
                isDone = true;
                CursorForms.Current = Cursors.Default;
            }
        }


        private bool StartCommandCanExecute(object parameter)
        {
            return !isDone && CanStart;
        }
    }
}
