using System.Windows;
using Aml.Editor.API.Commanding;
using Aml.Editor.ViewModels;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.API
{
    /// <summary>
    /// Carries out the command requests of the editor API through the main view model. Each
    /// request first raises CommandExecuting, where a handler may cancel it, and after it was
    /// carried out CommandExecuted.
    /// </summary>
    internal static class CommandExecution
    {
        /// <summary>
        /// Starts listening to the command requests of the editor API.
        /// </summary>
        internal static void InitCommandExecution()
        {
            // Removing before adding keeps a second call from carrying out each request twice.
            AMLEditor.CommandInvocation -= OnCommandInvocation;
            AMLEditor.CommandInvocation += OnCommandInvocation;
        }

        /// <summary>
        /// Requests may come from any thread; they are carried out on the UI thread.
        /// </summary>
        private static void OnCommandInvocation(object sender, CommandExecutionEventArgs e)
        {
            if (e is AMLEditorCommandExecutedEventArgs request)
            {
                Application.Current.Dispatcher.Invoke(() => Execute(request));
            }
        }

        private static void Execute(AMLEditorCommandExecutedEventArgs request)
        {
            var application = MainViewModel.AMLApplication;
            if (application.CancelExecution(new AMLEditorCommandExecutingEventArgs(request.Command, request.CommandArgument, request.Document)))
            {
                return;
            }

            var viewModel = MainViewModel.Instance;
            switch (request.Command)
            {
                case AMLEditorCommandType.OpenDocument:
                    // As the open command does, the current document is unloaded first, and the
                    // user may cancel when asked to save it.
                    if (viewModel.UnloadFile(out _, false))
                    {
                        viewModel.Load((string)request.CommandArgument, true);
                    }
                    request.Document = application.ActiveDocument;
                    break;
                case AMLEditorCommandType.EditDocument:
                    if (viewModel.UnloadFile(out _, false))
                    {
                        viewModel.Load((CAEXDocument)request.CommandArgument, true);
                    }
                    request.Document = application.ActiveDocument;
                    break;
                case AMLEditorCommandType.CloseDocument:
                    viewModel.CloseCommand.Execute(null);
                    break;
                case AMLEditorCommandType.SelectByID:
                    viewModel.Select(viewModel.CAEXDocument?.FindByID((string)request.CommandArgument, true), true);
                    break;
                case AMLEditorCommandType.SelectByPath:
                    viewModel.Select(viewModel.CAEXDocument?.FindByPath((string)request.CommandArgument, true), true);
                    break;
                case AMLEditorCommandType.ExpandByID:
                    Expand(viewModel, viewModel.CAEXDocument?.FindByID((string)request.CommandArgument, true));
                    break;
                case AMLEditorCommandType.ExpandByPath:
                    Expand(viewModel, viewModel.CAEXDocument?.FindByPath((string)request.CommandArgument, true));
                    break;
            }

            application.EndExecution(request);
        }

        /// <summary>
        /// An object that is not found, or no open document, expands nothing; Select takes null
        /// itself.
        /// </summary>
        private static void Expand(MainViewModel viewModel, ICAEXWrapper caexObject)
        {
            if (caexObject != null)
            {
                viewModel.Expand(caexObject);
            }
        }
    }
}
