/*
 * Checks two AMLEditor behaviours. ActiveDocumentChanged fires only when the assigned document
 * differs from the current one. CancelExecution runs every CommandExecuting handler on the same
 * args, so the handler subscribed last decides Cancel.
 */
using Aml.Editor.API;

namespace Aml.Editor.API.Tests
{
    public class AMLEditorTests
    {
        [Fact]
        public void ActiveDocumentChangedIsRaisedOnARealChangeOnly()
        {
            var editor = new AMLEditor();
            var raised = new List<AMLDocument>();
            editor.ActiveDocumentChanged += (s, e) => raised.Add(e.ActiveDocument);
            var document = new AMLDocument("a.amlx");

            // Assigning null while nothing is active is not a change, so the expected list starts
            // with the document. The repeated assignment of the same document adds nothing either.
            editor.ActiveDocument = null;
            editor.ActiveDocument = document;
            editor.ActiveDocument = document;
            editor.ActiveDocument = null;

            Assert.Equal(new[] { document, null }, raised);
        }

        [Fact]
        public void TheLastCommandExecutingHandlerDecidesTheCancellation()
        {
            var editor = new AMLEditor();
            editor.CommandExecuting += (s, e) => e.Cancel = true;
            editor.CommandExecuting += (s, e) => e.Cancel = false;
            var args = new AMLEditorCommandExecutingEventArgs(AMLEditorCommandType.OpenDocument, "a.aml", null);

            Assert.False(editor.CancelExecution(args));

            // A third handler subscribed afterwards overrides the second one's false again.
            editor.CommandExecuting += (s, e) => e.Cancel = true;
            Assert.True(editor.CancelExecution(args));
        }
    }
}
