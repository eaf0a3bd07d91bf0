/*
 * Describes one part of a file-based or downloadable AutomationML model and imports or opens it in
 * the editor. Both commands share ImportPartCommandExecute, which dispatches on PartType and
 * source. Library parts go to the import dialog from a web or zip source. Document and container
 * parts are downloaded with WebAccess.DownloadStream and handed to LoadFromZipArchiveContent or
 * LoadAsDocument, which run on the main view's dispatcher and either load the result into
 * MainViewModel or open it through the shell. The static lastDownloadFolder is shared by all
 * instances, so a folder chosen for unzipping is reused for later downloads.
 */
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Web;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.Views.Dialogs;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;

namespace Aml.Editor.ViewModels.Configuration
{
    [DataContract]
    public class ModelPart : Localizable, INotifyPropertyChanged
    {
        #region Private declarations 

        /// <summary>
        /// Backing value; when it is null or empty, the CAEXVersion getter reports 'CAEX 2.15'
        /// instead.
        /// </summary>
        private string _CAEXVersion;
        private RelayCommand<object> _importPartCommand;
        private RelayCommand<object> _importAsNewPartCommand;
        private bool _isSelected;
        /// <summary>
        /// Shared by all ModelPart instances for the lifetime of the process: once the user picks
        /// an unzip folder in LoadAsDocument, later zip downloads extract there without asking
        /// again.
        /// </summary>
        private static string lastDownloadFolder;

        #endregion Private declarations 

        #region Public

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember()]
        public string CAEXVersion
        {
            get
            {
                if (string.IsNullOrEmpty(this._CAEXVersion))
                {
                    return "CAEX 2.15";
                }

                return this._CAEXVersion;
            }

            set { this._CAEXVersion = value; }
        }

        /// <summary>
        /// ModelPart identification grouping parts of the same library
        /// </summary>
        public int GroupID { get; set; }

        /// <summary>
        /// Created on first access and cached; it is enabled only for AML parts through
        /// ImportPartCommandCanExecute.
        /// </summary>
        public ICommand ImportPartCommand => this._importPartCommand ?? (this._importPartCommand = new RelayCommand<object>(ImportPartCommandExecute, ImportPartCommandCanExecute));

        /// <summary>
        /// Runs the same handler as ImportPartCommand under the same IsAML rule, so the two
        /// commands behave alike.
        /// </summary>
        public ICommand ImportAsNewPartCommand => this._importAsNewPartCommand ?? (this._importAsNewPartCommand = new RelayCommand<object>(
                       ImportPartCommandExecute, (o) => this.IsAML));

        /// <summary>
        /// True for the three AML kinds (document, library and container); additional documents are
        /// excluded.
        /// </summary>
        public bool IsAML => this.PartType == ModelPartTypeEnum.AMLDocument ||
                             this.PartType == ModelPartTypeEnum.AMLLibrary || this.PartType == ModelPartTypeEnum.AMLContainer;

        public bool IsDocument => this.PartType == ModelPartTypeEnum.AdditionalDocument;

        /// <summary>
        /// Like IsAML but without libraries: only documents and containers are opened as documents
        /// rather than imported.
        /// </summary>
        public bool IsEditableAML => this.PartType == ModelPartTypeEnum.AMLContainer || this.PartType == ModelPartTypeEnum.AMLDocument;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                this._isSelected = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsSelected)));
            }
        }

        /// <summary>
        /// Version of the Library part (semantic version [i.e. V1.3.2 -> v1.beta]"
        /// </summary>
        public string LibraryVersion { get; set; }

        /// <summary>
        /// Owning model; its Location, Name, Category, IsZipSource and SelectedCAEXVersion are read
        /// during import and loading.
        /// </summary>
        public Model Model { get; internal set; }

        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        [DataMember(IsRequired = true)]
        public ModelPartTypeEnum PartType { get; set; }

        #endregion Public

        #region Private implementation

        /// <summary>
        /// Imports this part from the model's file source. It maps the part name to the model's
        /// location and name, creates a new document first if none is open, preselects the first
        /// offered CAEX object and shows the import dialog.
        /// </summary>
        internal void ImportFromFileSourceToDocument()
        {
            Dictionary<string, (string Location, string Name)> parts =
                new Dictionary<string, (string Location, string Name)>()
                {
                    {this.Name, (this.Model.Location, this.Model.Name)}
                };

            if (MainViewModel.Instance.CAEXDocument == null)
            {
                // The new document's CAEX version is taken from the model's selected version and
                // is set before NewDocumentCommand runs.
                MainViewModel.SetCAEXVersion(Model.SelectedCAEXVersion.CAEXVersion);
                MainViewModel.Instance.NewDocumentCommand.Execute(0);
            }

            LibraryImportFromMultipleFileViewModel lib = new LibraryImportFromMultipleFileViewModel(MainViewModel.Instance.CAEXDocument, parts, this.Model.Category);

            CAEXObjectSelectionViewModel defaultCAEXObject =
                lib.ExternalAutomationMLSources.CAEXObjectCollection.FirstOrDefault();
            if (defaultCAEXObject != null)
            {
                defaultCAEXObject.IsSelected = true;
            }

            // ShowDialog blocks until the user closes the dialog; setting the main view as owner
            // keeps the dialog above it.
            Window dialog = new ImportLibraryDialog(lib);
            dialog.Owner = MainViewModel.Instance.View;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Same dialog flow as ImportFromFileSourceToDocument, except that the part's own Location
        /// is used as the source and no new document is created when none is open.
        /// </summary>
        internal void ImportFromWebSourceToDocument()
        {
            Dictionary<string, (string Location, string Name)> parts =
                new Dictionary<string, (string Location, string Name)>()
                {
                    {this.Name, (this.Location, this.Model.Name)}
                };

            LibraryImportFromMultipleFileViewModel lib = new LibraryImportFromMultipleFileViewModel(MainViewModel.Instance.CAEXDocument, parts, this.Model.Category);

            CAEXObjectSelectionViewModel defaultCAEXObject =
                lib.ExternalAutomationMLSources.CAEXObjectCollection.FirstOrDefault();
            if (defaultCAEXObject != null)
            {
                defaultCAEXObject.IsSelected = true;
            }

            Window dialog = new ImportLibraryDialog(lib);
            dialog.Owner = MainViewModel.Instance.View;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Returns a full path under downloadFolder whose last segment does not clash, ignoring
        /// case, with an existing subfolder. The name is tried as is, then with _1, _2 and so on;
        /// for example, with folders 'Lib' and 'lib_1' present, 'Lib' yields downloadFolder
        /// combined with 'Lib_2'.
        /// </summary>
        private static string SelectValidDownloadPath(DirectoryInfo downloadFolder, string folderName)
        {
            var count = 0;
            var isNameAvailable = false;
            var newFolderName = folderName;

            while (!isNameAvailable)
            {
                // Subdirectories are enumerated anew on each attempt; files with the same name are
                // not checked.
                var entriesInDirectory = downloadFolder.EnumerateDirectories();
                var hasConflict = entriesInDirectory.Any(d =>
                    d.Name.Equals(newFolderName, StringComparison.OrdinalIgnoreCase));

                if (hasConflict)
                {
                    count = count + 1;
                    // Suffixes are always built from the original name, so the attempts are Lib_1
                    // and Lib_2, not Lib_1_2.
                    newFolderName = $"{folderName}_{count}";
                }
                else
                {
                    isNameAvailable = true;
                }
            }

            return Path.Combine(downloadFolder.FullName, newFolderName);
        }


        /// <summary>
        /// Opens a downloaded part from the stream. For a Location ending in .zip, the archive is
        /// extracted into a fresh subfolder of the download folder and the user may pick an .aml
        /// file there, which is loaded after the current file is unloaded. Otherwise an AMLDocument
        /// part is loaded straight from the stream, and any other part is copied to a temporary
        /// .amlx file and loaded as a container.
        /// </summary>
        internal void LoadAsDocument(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Dialogs and document loading run through the main view's dispatcher, and Invoke
            // waits for them to finish before LoadAsDocument returns.
            MainViewModel
                .Instance
                .View
                .Dispatcher.Invoke(() =>
                {
                    if (Location.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            var zipArchive = new ZipArchive(stream);
                            var todoFiles = new List<FileInfo>();
                            bool isDone = false;
                            DirectoryInfo extractPath = null;

                            // A previously chosen folder is reused without a dialog; otherwise the
                            // user is asked once and the choice is stored in lastDownloadFolder.
                            // Cancelling the dialog leaves the method without extracting anything.
                            while (!isDone)
                            {
                                isDone = true;
                                if (!string.IsNullOrEmpty(lastDownloadFolder))
                                {
                                    extractPath = new DirectoryInfo(lastDownloadFolder);
                                    continue;
                                }

                                if (string.IsNullOrEmpty(lastDownloadFolder))
                                {
                                    VistaFolderBrowserDialog dialogFolder = new()
                                    {
                                        ShowNewFolderButton = true,
                                        Description = "Select a folder to unzip downloaded content."
                                    };

                                    bool? openPath = dialogFolder.ShowDialog();
                                    if (openPath != true)
                                    {
                                        return;
                                    }

                                    lastDownloadFolder = dialogFolder.SelectedPath;
                                    extractPath = new DirectoryInfo(lastDownloadFolder);
                                }
                            }

                            if (extractPath == null) return;

                            var pureNameWithoutExtension = Path.GetFileNameWithoutExtension(Location);
                            // Each character that is invalid in file names is replaced by an
                            // underscore; for example, a Location ending in 'report|v2.zip' gives
                            // the folder name 'report_v2'.
                            var fileName = Path.GetInvalidFileNameChars()
                                .Aggregate(pureNameWithoutExtension,
                                    (current, c) => current.Replace(c.ToString(), "_"));

                            // Each download gets its own subfolder, so repeated downloads of the
                            // same part land in Name, Name_1 and so on instead of overwriting each
                            // other.
                            var destPath = SelectValidDownloadPath(extractPath, fileName);
                            _ = Directory.CreateDirectory(destPath);
                            var destDirectory = new DirectoryInfo(destPath);

                            zipArchive.ExtractToDirectory(destPath);

                            // The pattern *.aml* matches both .aml and .amlx files in the top
                            // level of the extracted folder only. The first match is the default;
                            // when any exist the user may choose another file, and cancelling
                            // keeps the default.
                            todoFiles = destDirectory.EnumerateFiles("*.aml*").ToList();
                            var locationToOpen = todoFiles.FirstOrDefault()?.FullName;
                            if (todoFiles.Count > 0)
                            {
                                OpenFileDialog dialog =
                                    MainViewModel.CreateOpenFileDialogWithAMLandAMLXFilter(".aml");
                                dialog.InitialDirectory = destPath;
                                dialog.Title = "Select AML Document file.";

                                bool? openFileStatus = dialog.ShowDialog();

                                if (openFileStatus == true)
                                {
                                    locationToOpen = dialog.FileName;
                                }
                            }

                            // When no AML file is found, nothing is loaded and the extracted files
                            // stay in destPath.
                            if (string.IsNullOrEmpty(locationToOpen))
                            {
                                return;
                            }

                            // The extracted file is loaded only if UnloadFile returns true;
                            // otherwise the open document stays.
                            if (MainViewModel.Instance.UnloadFile(out _, false, true))
                            {
                                MainViewModel.Instance.LoadFromFile(locationToOpen, true);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // A non-zip AMLDocument part is read directly from the stream.
                        if (this.PartType == ModelPartTypeEnum.AMLDocument)
                        {
                            MainViewModel.Instance.LoadFromStream(stream, true);
                            return;
                        }

                        // Other parts are written to disk because LoadContainer takes a file path;
                        // the temp name's .tmp is replaced by .amlx and the stream is copied to
                        // that path.
                        string tempFile = Path.GetTempFileName();
                        tempFile = tempFile.Replace(".tmp", ".amlx");
                        using (FileStream file = File.Create(tempFile))
                        {
                            stream.CopyTo(file);
                        }

                        MainViewModel.Instance.LoadContainer(tempFile, true);
                    }
                });
        }

        /// <summary>
        /// Extracts the archive entry whose path equals this part's Location to a uniquely named
        /// temp file on the dispatcher. AML parts are loaded into the editor once the open document
        /// is unloaded; other parts are opened with the program associated with their extension. A
        /// missing entry ends the method without a message.
        /// </summary>
        internal void LoadFromZipArchiveContent(Stream stream)
        {
            MainViewModel
                .Instance
                .View
                .Dispatcher.Invoke(() =>
                {
                    // The final argument true keeps the stream open after the archive is disposed.
                    using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
                    {
                        //search for the document depending on the library point.
                        ZipArchiveEntry firstMatch = zip.GetEntry(this.Location);
                        if (firstMatch == null)
                        {
                            return;
                        }

                        // A new GUID name avoids collisions with earlier extractions, while the
                        // entry's own extension is kept so the file type is preserved.
                        string filename = Path.GetTempPath() + Guid.NewGuid().ToString() +
                                          Path.GetExtension(firstMatch.FullName);

                        firstMatch.ExtractToFile(filename);

                        if (IsAML)
                        {
                            //ask user if the actual document can be closed (otherwise creating the new document will not work because there is already an open document associated with this filestream.
                            if (MainViewModel.Instance.UnloadFile(out string _, false, true))
                            {
                                MainViewModel.Instance.Load(filename, true, true);
                            }
                        }
                        else
                        {
                            // UseShellExecute lets the shell open the file with the program
                            // associated with its extension.
                            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = filename });
                        }
                    }
                });
        }

        #endregion Private implementation

        #region Interface commands

        /// <summary>
        /// Both commands are enabled only for AML parts.
        /// </summary>
        private bool ImportPartCommandCanExecute(object parameter)
        {
            return IsAML;
        }

        /// <summary>
        /// Libraries are imported from a web source or, when both the model and the part are
        /// zipped, from the file source; any other library combination does nothing. Documents and
        /// containers are downloaded, and the last callback passed to DownloadStream calls
        /// AccessToLinkedDataNotPossible with the same address. Additional documents reach no
        /// branch.
        /// </summary>
        private async void ImportPartCommandExecute(object parameter)
        {
            if (this.PartType == ModelPartTypeEnum.AMLLibrary)
            {
                if (this.IsHttpPart)
                {
                    this.ImportFromWebSourceToDocument();
                }
                else if (this.Model.IsZipSource && this.IsZippedPart)
                {
                    this.ImportFromFileSourceToDocument();
                }
            }
            else if (this.IsEditableAML)
            {
                if (this.IsZippedPart && this.Model.IsZipSource)
                {
                    // Checked before IsHttpPart, so a zipped part of a zip model is taken from the
                    // model's archive even if it is also an HTTP part.
                    await WebAccess.DownloadStream(this.Model.Location, LoadFromZipArchiveContent,
                        () => { StartPageViewModel.AccessToLinkedDataNotPossible(this.Model.Location); });
                }
                else if (this.IsHttpPart)
                {
                    await WebAccess.DownloadStream(this.Location, LoadAsDocument,
                        () => { StartPageViewModel.AccessToLinkedDataNotPossible(this.Location); });
                }
            }
        }

        #endregion Interface commands
    }
}
