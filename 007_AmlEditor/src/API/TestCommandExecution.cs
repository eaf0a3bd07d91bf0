/*
 * In DEBUG builds only, opens a fixed AML file and, whenever an open-document command is reported,
 * selects one object and expands one library by path; calls to Test vanish from other builds.
 */
using Aml.Editor.ViewModels;
using System.Diagnostics;

namespace Aml.Editor.API
{
    internal class TestCommandExecution
    {
        [Conditional("DEBUG")]
        internal void Test()
        {
            // Subscribing before the open call means the handler is in place when opening is
            // reported; it is never unsubscribed, so every later OpenDocument also triggers it.
            AMLEditor.AMLApplication.CommandExecuted += AMLApplication_CommandExecuted;
            AMLEditor.AMLApplication.OpenAMLDocument(@"D:\AutomationML\Beispiel\Test.aml");
        }

        private void AMLApplication_CommandExecuted(object sender, AMLEditorCommandExecutedEventArgs e)
        {
            if (e.Command == AMLEditorCommandType.OpenDocument)
            {
                AMLEditor.AMLApplication.SelectObjectByPath("TLib/Motor");
                AMLEditor.AMLApplication.ExpandObjectByPath("AutomationMLBaseRoleClassLib");
            }
        }
    }
}
