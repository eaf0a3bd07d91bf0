/*
 * Provides an editor facade whose public command methods do not act on documents themselves but
 * raise the static CommandInvocation event. Each raise carries the command type, an argument and,
 * for commands on an open document, the ActiveDocument read at call time. CancelExecution and
 * EndExecution bracket a command: the first raises CommandExecuting and reports whether a handler
 * set Cancel, and the second raises CommandExecuted. Constructing an editor stores it in the
 * static AMLApplication, which also serves as the sender of every command invocation. Assigning a
 * different document to ActiveDocument raises ActiveDocumentChanged with the new value.
 */
using System;
using System.Linq;

using Aml.Editor.API.Commanding;

namespace Aml.Editor.API
{
    /// <summary>
    /// Represents an AutomationML Editor
    /// </summary>
    public class AMLEditor
    {
        public delegate void AMLEditorCommandExecutedEventHandler(object sender, AMLEditorCommandExecutedEventArgs e);
        public delegate void AMLEditorCommandExecutingEventHandler(object sender, AMLEditorCommandExecutingEventArgs e);

        /// <summary>
        /// Backing field, so the setter can compare the old value with the new one before raising
        /// the change event.
        /// </summary>
        private AMLDocument _activeDocument;

        internal AMLEditor()
        {
            Settings = new AMLEditorSettings();

            // A later construction overwrites this static reference, so AMLApplication, and with
            // it the sender of CommandInvocation, is the most recently created editor.
            AMLApplication = this;
        }

        /// <summary>
        /// Gets the settings of this editor.
        /// </summary>
        public AMLEditorSettings Settings { get; internal set; }

        /// <summary>
        /// Gets the active document
        /// </summary>
        public AMLDocument ActiveDocument
        {
            get => _activeDocument;
            internal set
            {
                // Reference comparison, since AMLDocument does not override equality. Reassigning
                // the same instance raises nothing, while assigning null after a document raises
                // the event with null.
                if (_activeDocument != value)
                {
                    _activeDocument = value;
                    ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Gets the AutomationML Editor
        /// </summary>
        public static AMLEditor AMLApplication { get; private set; }

        /// <summary>
        /// Occurs when a Command was executed by the User.
        /// </summary>
        public event AMLEditorCommandExecutedEventHandler CommandExecuted;

        /// <summary>
        /// Occurs, when a command gets executed from the user.
        /// </summary>
        public event AMLEditorCommandExecutingEventHandler CommandExecuting;

        /// <summary>
        /// Handlers run synchronously on the caller's args and may set Cancel. With no subscribers
        /// Cancel keeps its default false, so execution proceeds.
        /// </summary>
        internal bool CancelExecution(AMLEditorCommandExecutingEventArgs args)
        {
            CommandExecuting?.Invoke(this, args);

            return args.Cancel;
        }

        /// <summary>
        /// Called after a command has run; with no subscribers nothing happens.
        /// </summary>
        internal void EndExecution(AMLEditorCommandExecutedEventArgs args)
        {
            CommandExecuted?.Invoke(this, args);
        }

        #region commands
        /// <summary>
        /// Static, so one subscriber receives the commands of whichever editor instance calls these
        /// methods. With no subscriber each command call silently does nothing.
        /// </summary>
        internal static event CommandInvocationEventHandler CommandInvocation;
        internal delegate void CommandInvocationEventHandler(object sender, CommandExecutionEventArgs e);

        /// <summary>
        /// Opens an AutomationML file.
        /// </summary>                
        public void OpenAMLDocument(string filePath)
        {
            // No document is attached because none is open yet; the path travels as
            // CommandArgument.
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.OpenDocument, filePath, null));
        }

        public void EditAMLDocument(Aml.Engine.CAEX.CAEXDocument cAEXDocument)
        {
            // The CAEX document object itself is the argument, and no AMLDocument is attached.
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.EditDocument, cAEXDocument, null));
        }

        /// <summary>
        /// Closes the active document.
        /// </summary>
        public void CloseActiveDocument()
        {
            // The argument is null; the target is the ActiveDocument read now, which may itself be
            // null.
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.CloseDocument, null, ActiveDocument));
        }

        /// <summary>
        /// Selects an object by ID.
        /// </summary>        
        public void SelectObjectById(string Id)
        {
            // The ID string is the argument, and the target is the document active at the moment
            // of the call.
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.SelectByID, Id, ActiveDocument));
        }

        /// <summary>
        /// Selects an object by path.
        /// </summary>        
        public void SelectObjectByPath(string path)
        {
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.SelectByPath, path, ActiveDocument));
        }

        /// <summary>
        /// Expands an object by ID.
        /// </summary>        
        public void ExpandObjectById(string Id)
        {
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.ExpandByID, Id, ActiveDocument));
        }

        /// <summary>
        /// Expands an object by path.
        /// </summary>
        public void ExpandObjectByPath(string path)
        {
            CommandInvocation?.Invoke(AMLApplication, new AMLEditorCommandExecutedEventArgs(AMLEditorCommandType.ExpandByPath, path, ActiveDocument));
        }
        #endregion

        public delegate void ActiveDocumentChangedEventHandler(object sender, ActiveDocumentChangedEventArgs e);

        public event ActiveDocumentChangedEventHandler ActiveDocumentChanged;        
    }

    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        internal ActiveDocumentChangedEventArgs(AMLDocument document)
        {
            ActiveDocument = document;
        }

        public AMLDocument ActiveDocument { get;  }
    }
}
