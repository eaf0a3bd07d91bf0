// Stand-in for the Ookii.Dialogs.Wpf dialog library (plain stand-in): the folder browser dialog, shown through WPF's OpenFolderDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>Lets the user choose a folder; <see cref="SelectedPath"/> starts the dialog and holds the choice.</summary>
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        /// <summary>Whether the user may make a new folder in the dialog (the system dialog always offers it).</summary>
        public bool ShowNewFolderButton { get; set; }

        /// <summary>Shows the dialog; true when the user chose a folder, which is then in <see cref="SelectedPath"/>.</summary>
        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog
            {
                Title = Description,
                InitialDirectory = SelectedPath
            };
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }

            return result;
        }
    }
}
