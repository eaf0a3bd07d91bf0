/*
 * Dialog model for an error report. It exposes the exception text, flags for including the log and
 * doc files, and environment strings such as the runtime version, OS version, editor title and log
 * file path. It also offers a command that opens the editor's local application folder through the
 * operating system shell.
 */
using System.Diagnostics;
using System.Windows.Input;
using Aml.Editor.Logger;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class ReportViewModel : DialogViewModel
  {
    private RelayCommand<object> _openLogCommand;

    public ICommand OpenLogCommand
    {
      get
      {
        // The command is created lazily once and can always run.
        return _openLogCommand ?? (_openLogCommand = new RelayCommand<object>(OpenLogCommandExecute, OpenLogCommandCanExecute));
      }
    }

    private void OpenLogCommandExecute(object parameter)
    {
      // UseShellExecute lets a folder path be opened by the shell instead of being started as an
      // executable.
      Process.Start(new ProcessStartInfo
      {
        UseShellExecute = true,
        FileName = AMLUtils.AutomationMLEditorLocalApplicationFolder
      });
    }

    private bool OpenLogCommandCanExecute(object parameter)
    {
      return true;
    }

    public static string CLRversion => System.Environment.Version.ToString();

    /// <summary>
    /// The editor version shown is the main window's Title, read on each access.
    /// </summary>
    public static string EditorVersion => MainViewModel.Instance.Title;

    public string ExceptionText { get; set; }

    public bool IncludeLogFile { get; set; }

    public bool IncludeDocFile { get; set; }

    public static string LogFile => LoggerService.GetTextLogger().LogFile;

    public static string OSversion => System.Environment.OSVersion.ToString();
  }
}
