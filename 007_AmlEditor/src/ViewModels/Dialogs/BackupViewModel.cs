/*
 * Lists the backup files named by MainViewModel.BackupFiles so the user can choose or delete one.
 * Each BackupFileInfo wraps the file's FileInfo and keeps a reference to the dialog, so its delete
 * command can remove itself from BackupFiles, clear a matching selection and close the dialog when
 * no backups are left. OK is enabled only while a backup is selected, and cancel resets the
 * selection.
 */
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace Aml.Editor.ViewModels.Dialogs
{
	public class BackupViewModel : DialogViewModel
	{
		public BackupViewModel()
        {
            BackupFiles = new ObservableCollection<BackupFileInfo>(
				MainViewModel.BackupFiles.Select((string x) => new BackupFileInfo(new FileInfo(x), this)));
            // Starts with no selection, so OK stays disabled until the user picks a file.
            SelectedBackupFile = null;
        }

        public class BackupFileInfo
        {
            private readonly FileInfo _info;
            private readonly BackupViewModel _vm;

            public BackupFileInfo(FileInfo info, BackupViewModel viewModel)
            {
                _info = info;
                _vm = viewModel;
				DeleteCommand = new RelayCommand<object>(Delete, null);
            }

            private void ReadCAEXFileName()
            {
                using XmlReader reader = XmlReader.Create(_info.FullName);
		        reader.MoveToContent();
		        while (!reader.EOF)
		        {
			        if (reader.NodeType == XmlNodeType.Element && reader.Name == "CAEXFile")
			        {
				        CAEXFileName = reader.GetAttribute("FileName");
				        return;
			        }
			        //else go to next
			        reader.Read();
		        }
            }

            public string CAEXFileName { get; set; }

            /// <summary>
            /// File name without extension, cut at the last '(' when a ')' follows it. Example:
            /// "Plant(3).aml" gives "Plant"; a name that starts with '(' is left whole because the
            /// index must be above zero.
            /// </summary>
            public string Name
            {
                get {
                    string name = Path.GetFileNameWithoutExtension(_info.Name);
                    var index = name.LastIndexOf('(');
                    var index2 = name.LastIndexOf(')');
                    if (index > 0 && index2 > 0 && index2 > index)
                        name = name[..index];
                    
                    return name;
                }
            }

            public string FullName => _info.FullName;

            public DateTime LastAccessTime => _info.LastAccessTime;

            public RelayCommand<object> DeleteCommand { get; }

            /// <summary>
            /// Removes the entry from the list before deleting the file, clears the selection if it
            /// pointed here, and closes the dialog once the list is empty.
            /// </summary>
            public void Delete(object o)
            {
    			_vm.BackupFiles.Remove(this);
                File.Delete(_info.FullName);
                if (_vm.SelectedBackupFile == this) _vm.SelectedBackupFile = null;

                if (_vm.BackupFiles.Count == 0) _vm.CloseCommandExecute(null);
            }
        }

        public ObservableCollection<BackupFileInfo> BackupFiles { get; set; }

        protected override bool OkCommandCanExecute(object parameter)
		{
			return SelectedBackupFile is not null;
		}

        private BackupFileInfo _selectedBackupFile;
        public BackupFileInfo SelectedBackupFile
        {
            get => _selectedBackupFile;
            set => Set(ref _selectedBackupFile, value);
        }

        protected override void CancelCommandExecute(object parameter)
		{
			// After the base cancel, the selection is reset to null.
			base.CancelCommandExecute(parameter);
			SelectedBackupFile = null;
		}
    }
}
