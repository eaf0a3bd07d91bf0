/*
 * Keeps a file-level property editor in step with the main view-model's current document: it
 * builds one at construction and again whenever DocumentChanged fires. Between
 * BeginContainerAction and EndContainerAction, the existing editor and its open AutomationML
 * container are kept. During that time a document change only updates the file properties, and
 * ReInit does nothing. The view-model also offers a command that computes statistics for the
 * current file editor.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using System;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    using System.Windows.Input;
    using Plugin.Contracts;

    /// <summary>
    /// View-model for a CAEX file.
    /// </summary>
    public class CAEXFileEditorViewModel : PropertyEditorViewModel
    {
        private RelayCommand<object>? _command;
        private bool _containerIsActive;

        public CAEXFileEditorViewModel(MainViewModel instance) : base(instance)
        {
            Name = "AMLFile";
            instance.DocumentChanged += Instance_DocumentChanged;
            CreateEditor(instance.CAEXDocument);
        }

        internal CAEXFileEditor? FileEditor => PropertyEditor as CAEXFileEditor;

        public override void ReInit()
        {
            if (_containerIsActive)
                return;

            Editor?.AutomationMLContainer?.Close();
            base.ReInit();
        }

        /// <summary>
        /// The command is created on first use and can run only while a file editor exists.
        /// </summary>
        public ICommand CalculateCommand => _command ?? (_command = new RelayCommand<object>(CalculateCommandExecute, CalculateCommandCanExecute));

        public override string DisplayName => PropertyEditor is not CAEXFileEditor editor ? "new" : editor.FileName;

        public CAEXFileEditor? Editor => PropertyEditor as CAEXFileEditor;

        public override bool HasFieldChooser => false;

        public override bool IsEnabled
        {
            // Always enabled; values assigned to IsEnabled are discarded.
            get => true;

            set
            {
            }
        }

        internal void BeginContainerAction()
        {
            _containerIsActive = true;
        }

        internal void EndContainerAction()
        {
            _containerIsActive = false;
        }

        private bool CalculateCommandCanExecute(object? parameter)
        {
            return FileEditor != null;
        }

        private async void CalculateCommandExecute(object? parameter)
        {
            await FileEditor!.CalculateStatistics();
        }

        private void CreateEditor(Engine.CAEX.CAEXDocument? document)
        {
            // Outside a container action, the old editor's container is closed, and the editor is
            // either cleared for a null document or disposed and rebuilt for the new file.
            if (!_containerIsActive)
            {
                Editor?.AutomationMLContainer?.Close();
                if (document == null)
                    PropertyEditor = null;
                else
                {
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXFileEditor(this, document.CAEXFile, Expansions);
                }
            }
            else
            {
                // Inside a container action the editor is cast and updated in place, so it must
                // already exist; a null document leaves it untouched.
                if (document != null)
                    ((CAEXFileEditor)PropertyEditor!).ChangeFileProperties(document.CAEXFile);
            }

            RaisePropertyChanged("DisplayName");
            RaisePropertyChanged("Editor");
        }

        private void Instance_DocumentChanged(object? sender, Engine.CAEX.CAEXDocument? document)
        {
            CreateEditor(document);
        }

    }
}
