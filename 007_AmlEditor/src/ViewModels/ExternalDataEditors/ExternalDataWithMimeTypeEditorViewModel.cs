/*
 * Serves as the base view model for a dialog that edits a RefURI attribute pointing at external
 * data identified by a MIME type, held either as a loose file or as a part of the open AML
 * container. PopulateView drives setup: it first gathers the document's external references into
 * ExternalFiles and _documents, loading each from the container or through the subclass's
 * LoadFromFile and LoadFromStream. It then builds absolute and relative reference strings with
 * MakeReference and selects the matching entry with SelectProject. Selecting an entry recomputes
 * the container flag and the reference strings, and the two commands add a file from disk or move
 * the selected file into the container. Container and document state come from the shared
 * MainViewModel.Instance.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.XML;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Aml.Editor.ViewModels.PropertyEditor;

namespace Aml.Editor.ViewModels.ExternalDataEditors
{
    public abstract class ExternalDataWithMimeTypeEditorViewModel : Aml.Editor.ViewModels.CAEXEditors.DialogViewModel
    {
        /// <summary>
        /// Has the same shape as IsPartInAMLContainer, so that method can be handed to
        /// PLCOpenItemViewModel.SaveChanges to decide whether a name refers to a container part.
        /// </summary>
        public delegate TResult IsInContainer<T1, T2, T3, out TResult>(string obj1, AutomationMLContainer.RelationshipType relType, out PackagePart obj2);

        #region Commands

        protected RelayCommand<object> _addAsContainerPart;
        public ICommand AddAsContainerPart
        {
            // Created on first access and cached, so every binding gets the same command instance.
            get { return _addAsContainerPart ?? (_addAsContainerPart = new RelayCommand<object>(AddAsContainerPartExecute, AddAsContainerPartCanExecute)); }
        }
        protected RelayCommand<object> _addExternalFile;
        public ICommand AddExternalFile
        {
            get { return _addExternalFile ?? (_addExternalFile = new RelayCommand<object>(AddExternalFileExecute, AddExternalFileCanExecute)); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts in absolute-reference mode; PopulateView later switches modes once the
        /// attribute's value has been examined.
        /// </summary>
        protected ExternalDataWithMimeTypeEditorViewModel(RefURIAttributeType attribute)
        {
            IsAbsoluteReference = true;
            CAEXAttribute = attribute;
        }
        #endregion

        #region Properties

        private string _absoluteReference;
        public string AbsoluteReference
        {
            get => _absoluteReference;
            set
            {
                if (_absoluteReference == value)
                    return;
#pragma warning disable CS0618
                // Percent-escapes are decoded before storing, so 'a%20b.xml' is kept and shown as
                // 'a b.xml'; MakeReference clears the field with an empty string rather than null.
                _absoluteReference = Uri.UnescapeDataString(value);
#pragma warning restore CS0618
                RaisePropertyChanged(nameof(AbsoluteReference));
            }
        }

        /// <summary>
        /// The attribute being edited; its value, file path and owning document are read
        /// throughout, and PopulateView may overwrite its value.
        /// </summary>
        public RefURIAttributeType CAEXAttribute { get; }

        protected ObservableCollection<(string, string)> _externalFiles;

        /// <summary>
        /// Item1 is the key shared with _documents and shown in Files, and Item2 is the path used
        /// to test for and load the file; entries for container parts carry the part URI in both.
        /// </summary>
        public ObservableCollection<(string, string)> ExternalFiles
        {
            get => _externalFiles ??= [];
        }

        /// <summary>
        /// Each read projects Item1 afresh into a new view, so the list only refreshes when a Files
        /// change is raised, as is done after entries are added or re-keyed.
        /// </summary>
        public ICollectionView Files => CollectionViewSource.GetDefaultView(ExternalFiles.Select(p => p.Item1));

        private AttributeType MimeTypeAttribute()
        {
            // Looks among the sibling attributes of the edited attribute's owner; an owner without
            // attributes gives null, which makes AddExternalFileExecute skip writing a MIME type.
            if (CAEXAttribute.CAEXParent is IObjectWithAttributes internalElement)
            {
                return internalElement.Attribute.FirstOrDefault(a => a.IsMIMEType());
            }

            return null;
        }

        private string _info;
        public string Info
        {
            get => _info;
            set => Set(ref _info, value);
        }

        private string _InputFile;
        public string InputFile
        {
            get => _InputFile;
            set => Set(ref _InputFile, value);
        }

        private bool _isAbsoluteReference;
        public bool IsAbsoluteReference
        {
            get => _isAbsoluteReference;
            set => Set(ref _isAbsoluteReference, value);
        }

        private bool _isContainerPart;
        public bool IsContainerPart
        {
            get => _isContainerPart;
            set
            {
                if (_isContainerPart == value)
                    return;

                _isContainerPart = value;
                RaisePropertyChanged(nameof(IsContainerPart));
                // IsFile is derived from this flag, so both notifications are needed to update
                // bindings on either one.
                RaisePropertyChanged(nameof(IsFile));
            }
        }
        public bool IsFile => !IsContainerPart;

        private bool _isRelativeReference;

        public bool IsRelativeReference
        {
            get => _isRelativeReference;
            set => Set(ref _isRelativeReference, value);
        }

        protected string _mimeType;
        public string MimeType
        {
            get
            {
                // For PLCopen and COLLADA the relationship fixes the label and the stored value is
                // ignored; AnyContent with nothing stored shows 'Any file', which
                // AddExternalFileExecute treats as unset.
                if (Relationship == AutomationMLContainer.RelationshipType.PLCopenXml)
                {
                    return "PLCopenXML";
                }

                if (Relationship == AutomationMLContainer.RelationshipType.Collada)
                {
                    return "COLLADA";
                }
                
                if (Relationship == AutomationMLContainer.RelationshipType.AnyContent && string.IsNullOrEmpty(_mimeType))
                {
                    return "Any file";
                }
                
                return _mimeType;
            }
            // Stores the value without raising a change notification.
            set =>  _mimeType = value;
        }
        /// <summary>
        /// Chooses the fixed MIME labels, the file-dialog filter and the part name used when a file
        /// is moved into the container.
        /// </summary>
        public AutomationMLContainer.RelationshipType Relationship { get; set; }

        private string _relativeReference;
        public string RelativeReference
        {
            get => _relativeReference;
            set
            {
                if (_relativeReference == value)
                    return;
#pragma warning disable CS0618 
                // Decoded like AbsoluteReference, so relative references are also kept unescaped.
                _relativeReference = Uri.UnescapeDataString(value);
#pragma warning restore CS0618
                RaisePropertyChanged(nameof(RelativeReference));
            }
        }

        protected (string, string)? _selectedExternalFile;

        public virtual (string, string)? SelectedExternalFile
        {
            get => _selectedExternalFile;
            set
            {
                // Equals on the nullable tuple compares both strings, so re-selecting the same
                // entry does nothing.
                if (_selectedExternalFile.Equals(value))
                    return;

                _selectedExternalFile = value;
                RaisePropertyChanged(nameof(SelectedExternalFile));
                RaisePropertyChanged(nameof(SelectedFile));
                PackagePart part;
                // Computed from the new selection before MakeReference runs, because MakeReference
                // chooses between the container form and the file form from this flag.
                IsContainerPart = !string.IsNullOrEmpty(SelectedFile) && IsPartInAMLContainer(SelectedFile, Relationship, out part);
                // A selected file that is neither a container part nor present on disk leaves the
                // reference fields untouched.
                if (SelectedExternalFile.HasValue
                    && (IsContainerPart || File.Exists(SelectedExternalFile.Value.Item2)))
                {
                    // Item2 is the loadable path; the fragment of the attribute's current value is
                    // kept, so switching files preserves an element ID after '#'.
                    MakeReference(SelectedExternalFile.Value.Item2, GetFragment());
                }
            }
        }

        public string SelectedFile
        {
            get => SelectedExternalFile == null ? "" : SelectedExternalFile.Value.Item1;
            // An unmatched name yields the default tuple (null, null) instead of no selection;
            // SelectedFile then reads null, and callers treat it as empty.
            set =>  SelectedExternalFile = ExternalFiles.FirstOrDefault(p => p.Item1 == value);
        }

        /// <summary>
        /// Resolves an attribute's path to an existing local file, or returns empty. Leading
        /// slashes are trimmed and the path is first tried against directory: with directory
        /// C:\proj, '/data/a.xml' becomes C:\proj\data\a.xml if that file exists. Otherwise a
        /// relative path is made absolute against directory, and the result must be a file-scheme
        /// URI whose local path exists.
        /// </summary>
        private static string FilePathFromValue(string path, string directory )
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            path = path.TrimStart('/');
            
            // Path.Combine returns path itself when path is rooted, so an absolute path is checked
            // unchanged here.
            if (Uri.TryCreate(Path.Combine(directory, path), UriKind.Absolute, out var absUri)
                && File.Exists(absUri.LocalPath))
            {
                return absUri.LocalPath;
            }

            if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri originalUri ))
                return string.Empty;

            if (!originalUri.IsAbsoluteUri)
            {
                // With an empty directory, GetFullPath resolves the path against the process's
                // working directory.
                if (!Uri.TryCreate(Path.GetFullPath(Path.Combine(directory, path)), UriKind.RelativeOrAbsolute, out originalUri))
                    return string.Empty;
            }
            
            // Rejects relative results and non-file schemes such as http.
            if (!originalUri.IsAbsoluteUri || !originalUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(originalUri.LocalPath))
            {
                return string.Empty;
            }

            if (!File.Exists(originalUri.LocalPath))
            {
                return string.Empty;
            }

            return originalUri.LocalPath;

        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Takes the external data references the lookup service returns, keeps those the subclass
        /// accepts, and groups them by RelativePath so each distinct target is loaded once. Each
        /// target is loaded as a container part when possible; otherwise it falls back to the
        /// subclass's file loader, whose result is not checked. If nothing is selected afterwards,
        /// the first entry is picked, and on an empty list that is the default tuple (null, null).
        /// </summary>
        public void FindExternalReferencesInDocument()
        {

            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return;
            }

            foreach (var grp in MainViewModel.LookupService.AllExternalDataReferences(MainViewModel.Instance.CAEXDocument)
                        .Where(IsExternalInterface)
                        .GroupBy(extRef => RelativePath(extRef.RefURIAttribute)))
            {
                

                // References without a value give an empty key and are skipped.
                if (string.IsNullOrEmpty(grp.Key))
                {
                    continue;
                }
                {
                    var uri = grp.Key;

                    if (!LoadDocumentFromContainer(uri))
                    {
                        LoadFromFile(uri, out var _);
                    }
                }
            }

            if (string.IsNullOrEmpty(SelectedFile))
            {
                SelectedExternalFile = ExternalFiles.FirstOrDefault();
            }
        }
        /// <summary>
        /// Holds loaded documents keyed by ExternalFiles Item1; AddAsContainerPartExecute moves an
        /// entry to its new part URI key, so the two collections must stay in step.
        /// </summary>
        protected readonly Dictionary<string, IDocument> _documents = new Dictionary<string, IDocument>();
        public abstract string EditReference(string value, IObjectWithAttributes extInf, bool init = true);
        public abstract bool IsExternalInterface(Aml.Engine.CAEX.ExternalInterfaceType element);
        /// <summary>
        /// A true result must leave an ExternalFiles entry whose Item2 matches filename, because
        /// AddExternalFileExecute then selects it with First, which throws when nothing matches.
        /// </summary>
        public abstract bool LoadFromFile(string filename, out string resolvedFileName);
        /// <summary>
        /// A null result marks an unreadable stream and makes LoadDocumentFromContainer report
        /// failure.
        /// </summary>
        public abstract IDocument LoadFromStream(Stream s);
        /// <summary>
        /// Only a value with exactly one '#' has a fragment: 'a.xml#id' gives 'id', while 'a.xml',
        /// 'a#b#c' or a null value give empty.
        /// </summary>
        public virtual string GetFragment()
        {
            var fragments = CAEXAttribute.Value?.Split('#');
            return fragments == null || fragments.Length != 2 ? string.Empty : fragments[1];
        }

        /// <summary>
        /// Fills RelativeReference, AbsoluteReference and InputFile for the selected target. A
        /// container part keeps its part URI as the relative form and has no absolute form. A local
        /// file gets a file URI as the absolute form and, when the CAEX document has been saved, a
        /// path relative to that document's folder as the relative form.
        /// </summary>
        public virtual void MakeReference(string selectedPath, string fragment)
        {
            if (string.IsNullOrEmpty(selectedPath))
            {
                return;
            }

            string folder = "";

            if (IsContainerPart)
            {
                // Part URIs are rooted: 'parts/a.xml' becomes '/parts/a.xml', and with fragment
                // 'id' the relative reference is '/parts/a.xml#id'.
                selectedPath = selectedPath[0] == '/' ? selectedPath : $"/{selectedPath}";
                RelativeReference = string.IsNullOrEmpty(fragment) ? selectedPath : $"{selectedPath}#{fragment.TrimStart('#')}";
                AbsoluteReference = "";
                IsRelativeReference = true;
                IsAbsoluteReference = false;
                // Shown as the container file's name followed by the part path.
                InputFile = MainViewModel.Instance.AMLContainerEditor.ContainerFilename + selectedPath;
                return;

            }
            // Leading slashes are dropped so that a form such as '/C:/p/a.xml' parses as an
            // absolute path.
            selectedPath = selectedPath.TrimStart('/');

            if (!string.IsNullOrEmpty(CAEXAttribute.CAEXDocument.FilePath))
            {
                folder = Path.GetDirectoryName(CAEXAttribute.CAEXDocument.FilePath);
            }

            Uri absoluteReference;

            if (!string.IsNullOrEmpty(fragment))
            {
                var uriBuilder = new UriBuilder(selectedPath) { Fragment = fragment.TrimStart('#') };
                absoluteReference = uriBuilder.Uri;
            }
            else
            {
                // Fails for relative paths, leaving absoluteReference null, so the method returns
                // with the previous reference values unchanged.
                Uri.TryCreate(selectedPath, UriKind.Absolute, out absoluteReference);
            }

            if (absoluteReference == null)
            {
                return;
            }

            AbsoluteReference = absoluteReference.ToString();

            if (!string.IsNullOrEmpty(folder))
            {
                // Example: folder C:\proj and file C:\proj\data\a.xml give "data\a.xml", followed
                // by the fragment as in the absolute form.
                var path = Path.GetRelativePath(folder, absoluteReference.LocalPath);
#pragma warning disable CS0618
                RelativeReference = path + absoluteReference.Fragment;
#pragma warning restore CS0618
                return;
            }

            // Without a saved document there is no folder to be relative to, so the relative form
            // falls back to the local path, or to the absolute text for a non-file URI.
            RelativeReference = absoluteReference.IsFile ? absoluteReference.LocalPath : AbsoluteReference;
            IsAbsoluteReference = true;

        }

        /// <summary>
        /// Looks up uri among the open container's parts, first as given with a leading '/' added,
        /// then in the normalized form CreatePartURI produces; zipPart is null whenever false is
        /// returned.
        /// </summary>
        internal static bool IsPartInAMLContainer(string uri, AutomationMLContainer.RelationshipType relationType, out PackagePart zipPart)
        {
            zipPart = null;
            if (!MainViewModel.Instance.IsContainer)
            {
                return false;
            }

            if (!uri.StartsWith("/"))
            {
                uri = "/" + uri;
            }

            if (!MainViewModel.Instance.AMLContainerEditor.AMLContainerParts.TryGetValue(uri, out var part))
            {
                uri = AMLContainerPartEditor.CreatePartURI(uri)?.OriginalString;
            }
            if (uri == null || !MainViewModel.Instance.AMLContainerEditor.AMLContainerParts.TryGetValue(uri, out var parent))
            {
                return false;
            }

            zipPart = parent.PackagePart;
            return zipPart!=null;
        }

        /// <summary>
        /// Compares two paths after making them absolute and decoding percent-escapes, ignoring
        /// case; an empty or null path never matches. Relative paths resolve against the working
        /// directory, so 'data/a%20b.xml' equals C:\w\data\a b.xml when C:\w is current.
        /// </summary>
        internal static bool FilesAreEqual(string file1, string file2)
        {
            if (string.IsNullOrEmpty(file1))
                return false;

            if (string.IsNullOrEmpty(file2))
                return false;

#pragma warning disable CS0618
            string f1 = Uri.UnescapeDataString(Path.GetFullPath(file1));
#pragma warning restore CS0618
#pragma warning disable CS0618
            string f2 = Uri.UnescapeDataString(Path.GetFullPath(file2));
#pragma warning restore CS0618
            return string.Equals(f1, f2, StringComparison.OrdinalIgnoreCase);

        }

        #region Methods
        protected virtual bool SelectProject(string referenceUri, out string globalID)
        {
            globalID = "";
            // Clearing first means a reference that matches nothing leaves no selection; when
            // something was selected, this also fires the setter and clears IsContainerPart.
            SelectedExternalFile = null;
            if (string.IsNullOrEmpty(referenceUri))
            {
                return false;
            }

            var filePath = "";

            string[] parts = referenceUri.Split('#');

            if (Uri.TryCreate(referenceUri, UriKind.RelativeOrAbsolute, out Uri absoluteUri)
                              && absoluteUri.IsAbsoluteUri
                              && absoluteUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
            {
                filePath = absoluteUri.AbsolutePath;
                filePath = filePath.TrimStart('/');
            }

            // Text with more than one '#' that is not a file URI fits neither branch and selects
            // nothing.
            if (parts.Length == 2)
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = parts[0];
                }

                globalID = parts[1];
                SelectedExternalFile = ExternalFiles.FirstOrDefault(f => FilesAreEqual(f.Item1, filePath));
            }
            else if (!string.IsNullOrEmpty(filePath) || parts.Length == 1)
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = parts[0];
                }
                SelectedExternalFile = ExternalFiles.FirstOrDefault(f => FilesAreEqual(f.Item1, filePath));
            }

            return !string.IsNullOrEmpty(SelectedFile);
        }
        #endregion

        /// <summary>
        /// Enabled only for a selected loose file while a container is open and a part editor is
        /// current; that editor is passed to AddPartFromFile.
        /// </summary>
        protected virtual bool AddAsContainerPartCanExecute(object parameter)
        {
            return !string.IsNullOrEmpty(SelectedFile) && 
                   !IsContainerPart &&
                   MainViewModel.Instance.IsContainer &&
                   MainViewModel.Instance.CurrentPartEditor != null;
        }
        /// <summary>
        /// Copies the selected file into the container and re-keys it. The loaded document moves in
        /// _documents from the old key to the part URI, and the ExternalFiles entry is replaced by
        /// one holding the part URI twice. Reselecting it runs the setter, which now finds the part
        /// and switches the references to the container form. The selected key must be in
        /// _documents, or the indexer throws.
        /// </summary>
        protected virtual void AddAsContainerPartExecute(object parameter)
        {
            if (!SelectedExternalFile.HasValue)
            {
                RaisePropertyChanged(nameof(Files));
                return;
            }

            // The part name is the relationship's name, or the MIME type when there is no
            // relationship, reduced to its last path segment.
            var part = MainViewModel.Instance.AMLContainerEditor.AddPartFromFile(Path.GetFileName(Relationship?.Name ?? MimeType),
                SelectedExternalFile.Value.Item2,
                SelectedExternalFile.Value.Item1,
                MainViewModel.Instance.CurrentPartEditor);
            // When no part comes back, the selection and both lists stay as they were.
            if (part == null)
            {
                const string msg = "Could not add selected file to the current AML container";
                MessageBox.Show(msg, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var document = _documents[SelectedFile];
            _documents.Remove(SelectedFile);
            ExternalFiles.Remove(SelectedExternalFile.Value);
            ExternalFiles.Add((part.Uri.OriginalString, part.Uri.OriginalString));
            _documents.Add(part.Uri.OriginalString, document);
            SelectedExternalFile = (part.Uri.OriginalString, part.Uri.OriginalString);
            RaisePropertyChanged(nameof(Files));
        }

        protected virtual bool AddExternalFileCanExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// Builds an open-file filter from the relationship or MIME type, loads the chosen file
        /// unless it is already listed, and selects it. If GetExtension returns ['.a', '.b'] for
        /// MIME type T, the default extension is 'a' and the filter is 'T files |*.a;*.b'; an
        /// unmapped or empty MIME type allows all files.
        /// </summary>
        protected virtual void AddExternalFileExecute(object obj)
        {
            string extension;
            string filter;
            if (Relationship == AutomationMLContainer.RelationshipType.Collada)
            {
                extension = "dae";
                filter = $"{MimeType} files |*." + extension;
            }
            else if (Relationship == AutomationMLContainer.RelationshipType.PLCopenXml)
            {
                extension = "xml";
                filter = $"{MimeType} files |*." + extension;
            }
            else if (!string.IsNullOrEmpty(MimeType))
            {
                var mimeTypes = Aml.Engine.AmlObjects.MimeType.MimeTypeMap.GetExtension(MimeType);
                if (mimeTypes != null)
                {
                    extension = mimeTypes[0].TrimStart('.');
                    filter = $"{MimeType} files |" + string.Join(";", mimeTypes.Select(e => $"*{e}"));
                }
                else
                {
                    extension = "*";
                    filter = $"{MimeType} files |*." + extension;
                }
            }
            else
            {
                extension = "*";
                filter = $"{MimeType} files |*." + extension;
            }
            var ofd = new OpenFileDialog
            {
                Title = "Select '" + MimeType + "' file",
                DefaultExt = extension ?? "",
                Filter = filter
            };

            if (ofd.ShowDialog() != true)
                return;

            // A file already in the list is only selected, without reloading it or changing
            // InputFile.
            if (ExternalFiles.Any(p => FilesAreEqual(p.Item2, ofd.FileName)))
            {
                SelectedExternalFile = ExternalFiles.FirstOrDefault(p => FilesAreEqual(p.Item2, ofd.FileName));
                return;
            }
            else
            {
                if (LoadFromFile(ofd.FileName, out _))
                {
                    SelectedExternalFile = ExternalFiles.First(p => FilesAreEqual(p.Item2, ofd.FileName));
                }
                else
                {
                    MessageBox.Show("Couldn't load a '" + MimeType + "' document from the given file", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            // Also reached when loading failed, so InputFile shows the chosen name either way.
            InputFile = ofd.FileName;

            // With no specific MIME type and a MIME attribute beside the edited one, the type is
            // derived from the file extension and written to that attribute; an unknown extension
            // leaves it alone.
            if ((string.IsNullOrEmpty(MimeType) || MimeType == "Any file") && MimeTypeAttribute() is { } att)
            {
                var mimeTypes = Aml.Engine.AmlObjects.MimeType.MimeTypeMap.GetMimeType(Path.GetExtension(ofd.FileName));
                if (mimeTypes == null)
                    return;

                // Setting the field directly means MimeType returns a non-empty result here
                // instead of the 'Any file' label for AnyContent.
                _mimeType = mimeTypes.FirstOrDefault();
                att.Value = MimeType;
            }
        }
        /// <summary>
        /// Loads a container part into both lists under its uri and reports whether it is present
        /// afterwards. It returns false when uri is not a part or the stream fails to load, and
        /// true without reloading when the uri is already listed.
        /// </summary>
        protected bool LoadDocumentFromContainer(string uri)
        {
            if (!IsPartInAMLContainer(uri, Relationship, out var part))
            {
                return false;
            }

            if (ExternalFiles.Any(p=>p.Item1 == uri))
            {
                return true;
            }

            using (var stream = part.GetStream())
            {
                try
                {
                    // Any exception while reading is swallowed and reported as false, so
                    // FindExternalReferencesInDocument falls back to loading a file.
                    var document = LoadFromStream(stream);
                    if (document == null)
                        return false;


                    ExternalFiles.Add((uri, uri));
                    RaisePropertyChanged(nameof(Files));
                    _documents.Add(uri, document);

                }
                catch
                {
                    return false;
                }

                return true;
            }
            
        }
        /// <summary>
        /// Initializes the dialog from the attribute. ExternalFiles is filled first because the
        /// reference and selection steps below look entries up in it. Container parts take the
        /// container form. An absolute URI whose file is missing is resolved against the document
        /// folder and, when found, the attribute is rewritten as a relative reference. A relative
        /// file reference is resolved and split into path and fragment. SelectProject runs last to
        /// select the matching entry.
        /// </summary>
        protected void PopulateView()
        {
            var fullFilename = CAEXAttribute.FilePath;

            var folder = "";
            InputFile = fullFilename;


            FindExternalReferencesInDocument();

            // Decides between the container form and the file form before any reference string is
            // built.
            IsContainerPart = IsPartInAMLContainer(fullFilename, null, out var parentPart);

            if (IsContainerPart)
            {
                MakeReference(fullFilename, GetFragment());
                SelectProject(fullFilename, out var _);
                return;
            }

            if (!string.IsNullOrEmpty(CAEXAttribute.CAEXDocument.FilePath))
            {
                folder = Path.GetDirectoryName(CAEXAttribute.CAEXDocument.FilePath);
            }

            if (CAEXAttribute.TheUri != null && CAEXAttribute.TheUri.IsAbsoluteUri)
            {
                IsAbsoluteReference = true;
                AbsoluteReference = CAEXAttribute.TheUri?.ToString();
                
                // A repair is tried only for file references that do not exist as given, and only
                // when the document has a folder to resolve against.
                if (CAEXAttribute.IsFile() && !File.Exists(fullFilename) && !string.IsNullOrEmpty(folder))
                {
                    var newValue = FilePathFromValue(fullFilename, folder);
                    if(!string.IsNullOrEmpty(newValue) && File.Exists(newValue))
                    {
                        InputFile = newValue;
                        Info = $"The original value '{CAEXAttribute.TheUri}' has an invalid format but could be successfully repaired and changed to a relative reference. Validate the document to repair other occurrences.";
                        if (CAEXAttribute.TheUri != null)
                        {
                            MakeReference(newValue, CAEXAttribute.TheUri.Fragment);
                        }
                        // Writes the repaired relative form back into the CAEX attribute, which
                        // changes the document.
                        CAEXAttribute.Value = RelativeReference;
                        InputFile = newValue;
                        IsRelativeReference = true;
                        IsAbsoluteReference = false;
                    }
                    else
                    {
                        Info = $"The original value '{CAEXAttribute.TheUri}' has an invalid format. A file source could not be located.";
                        InputFile = "file not found";
                    }
                }

            }
            else if (CAEXAttribute.IsFile())
            {
                IsRelativeReference = true;
                IsAbsoluteReference = false;

                // An unsaved document gives an empty folder, so a relative path then resolves
                // against the working directory.
                var valueFile = FilePathFromValue(CAEXAttribute.FilePath, folder);
                InputFile = valueFile;
                if (string.IsNullOrEmpty(valueFile))
                {
                    Info = $"The original value '{CAEXAttribute.TheUri}' could not be resolved to an existing file.";
                    InputFile = "file not found";
                }
                else
                {
                    var fragment = "";
                    // As in GetFragment, a fragment is used only when the value has exactly one
                    // '#'.
                    var fragments = CAEXAttribute.Value?.Split('#');
                    if (fragments is { Length: 2 })
                    {
                        fragment = fragments[1];
                    }

                    MakeReference(valueFile, fragment);
                }
            }

            // Clears any selection made earlier, then selects the entry matching the attribute's
            // file path, which re-runs MakeReference through the setter.
            SelectProject(CAEXAttribute.FilePath, out var _);
        }
        /// <summary>
        /// Gives the grouping key for a reference: empty when there is no value, otherwise FilePath
        /// with leading slashes trimmed and one restored when the raw value starts with '/'. A
        /// FilePath of '//parts/a.xml' thus gives '/parts/a.xml' for a value beginning with '/',
        /// and 'parts/a.xml' otherwise.
        /// </summary>
        protected static string RelativePath(RefURIAttributeType refUri)
        {
            if(refUri == null || string.IsNullOrEmpty(refUri.Value))
                return "";


            var relValue = refUri.FilePath.TrimStart('/');
            if (refUri.Value.StartsWith("/")
                && !relValue.StartsWith("/"))
            {
                return "/" + relValue;
            }
            
            return relValue;
        }
        #endregion Methods
    }

}
