/*
 * Lists AutomationML documents, libraries, library collections or examples from the selected
 * library server and lets the user pick one to add as an external reference or to base a new
 * version on. LoadAMLFilesAsync fills the backing list with ExternalFileViewModel wrappers, builds
 * the producer, edition and domain choice lists and preselects one edition. Changes to the
 * Selected* collections refresh the view, whose filter is IsVisible. Selecting a file copies its
 * URL and alias into Path and Alias and, for an extension library, flags the library it extends;
 * OK raises AMLFileAdded, resets the selection and recomputes every file's Extern flag.
 */
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Aml.Editor.ViewModels.PropertyEditor;
using System.Text.RegularExpressions;
using Aml.Engine.Streaming;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Editor.ViewModels.LibraryServer;

namespace Aml.Editor.ViewModels.Dialogs
{
	public class AMLExternalsViewModel : SplitDialogViewModel
	{

		/// <summary>
		/// Raised by OkCommandExecute before the selection is cleared, so handlers can still read
		/// SelectedFile.
		/// </summary>
		public event EventHandler AMLFileAdded;

        /// <summary>
        /// Hides the base event; raised by CreateVersionCommandExecute, and any handler that sets
        /// Cancel stops the update and close that follow.
        /// </summary>
        public new event EventHandler<CancelEventArgs> CreateVersionRequest;

        private RelayCommand<object> _createVersionCommand;

		/// <summary>
		/// Server name used by the last load; ServerSelectionDone compares against it to skip
		/// reloading the same server, and a lost connection resets it to null so a reconnect
		/// reloads.
		/// </summary>
		private string _loadFromServer;

		/// <summary>
		/// Chooses which list LoadAMLFilesAsync fetches, the Title, the IsValid rule and whether OK
		/// closes the dialog; while Unspecified nothing is loaded.
		/// </summary>
		public AMLFileContentType ContentType { get; set; } = AMLFileContentType.Unspecified;

		private RelayCommand<object> _previewCmd;
		/// <summary>
		/// Backing store for AutomationMLFiles; items are only added through LoadAMLFilesAsync.
		/// </summary>
		private ObservableCollection<ExternalFileViewModel> _AutomationMLFiles = new ();

		private ExternalFileViewModel _selectedFile;

		private string _status;

		/// <summary>
		/// Distinct non-null values taken from the loaded files and offered as filter choices.
		/// </summary>
		private List<string> domains;
		private List<string> editions;
		private List<string> producers;


		private static bool HasNewVersion(string url)
		{
			return DocumentStreaming.NewDocumentVersions(url).Any();
		}

		/// <summary>
		/// Returns the first external reference of the document at url that is marked as an
		/// extension reference, or null for an empty url or when none is marked; the SelectedFile
		/// setter matches its Path against the loaded URLs.
		/// </summary>
		internal static ExternalReferenceType ExtensionReference(string url)
		{
			if (string.IsNullOrEmpty(url)) return null;
			var references = DocumentStreaming.ReadExternalReferenceType(url);
			foreach (var item in references)
			{
				if (item.IsExtensionReference) return item;
			}
			return null;
		}

		/// <summary>
		/// Creating a version needs a selected file that is not already in use as an external
		/// reference, plus IsValid.
		/// </summary>
		private bool CreateVersionCommandCanExecute(object obj)
		{
			return SelectedFile is { Extern: true } && IsValid;
		}

		public AMLExternalsViewModel() : base("ExternalViewModel")
		{
			// GetDefaultView returns the same view for the same collection, so the filter set here
			// stays in force across later reads of AutomationMLFiles.
			AutomationMLFiles.Filter = FilterFiles;
			PathIsReadOnly = true;
		}

		private bool FilterFiles(object item)
		{
			// Anything other than a file wrapper is hidden.
			if (item is not ExternalFileViewModel lib)
			{
				return false;
			}
			return IsVisible(lib);
		}

		public ObservableCollection<string> SelectedDomains { get; } = [];

		public ObservableCollection<string> SelectedEditions { get; } = [];
		public ObservableCollection<string> SelectedProducers { get; } = [];

		public ListCollectionView AutomationMLFiles => (ListCollectionView)CollectionViewSource.GetDefaultView(_AutomationMLFiles);

		public ICommand CreateVersionCommand => _createVersionCommand ??
											 (_createVersionCommand = new RelayCommand<object>(
												 CreateVersionCommandExecute,
												 CreateVersionCommandCanExecute
											 ));

		public List<string> Domains
		{
			get => domains;
			set => Set(ref domains, value);
		}

		public List<string> Editions
		{
			get => editions;
			set => Set(ref editions, value);
		}

		public bool IsLibrary => ContentType == AMLFileContentType.Library;

		/// <summary>
		/// For non-library content a selection is enough; libraries use the base validation rules.
		/// </summary>
		public override bool IsValid => !IsLibrary ? SelectedFile is not null : base.IsValid;

		public ICommand PreviewCmd => _previewCmd ??
									  (_previewCmd = new RelayCommand<object>(PreviewCmdExecute, PreviewCmdCanExecute));

		public List<string> Producers
		{
			get => producers;
			set => Set(ref producers, value);
		}

		public ExternalFileViewModel SelectedFile
		{
			get => _selectedFile;
			set
			{
				// Assigning the same file again does nothing, so the flags and Path/Alias are not
				// recomputed.
				if (_selectedFile != value)
				{
                    //Mark all existing file vms as IsSelectedExtendedVersion = false.
                    //IsSelectedExtendedVersion will be selectively set afterwards if an extended version was found.
                    foreach (var file in _AutomationMLFiles)
                    {
            			file.IsSelectedExtendedVersion = false;
            		}

                    _selectedFile = value;
					// A null selection leaves Path null and Alias empty.
					Path = _selectedFile?.Meta.URL;
					Alias = _selectedFile?.Meta.AliasNameFromParts ?? "";

					//Try to find an extended version for an extension library
					if (IsLibrary && SelectedFile is not null && SelectedFile.Meta.IsExtension)
					{
						var extension = ExtensionReference(SelectedFile.Meta.URL);
						if (extension != null)
						{
							// Exact URL match against the extension reference path; only the first
							// matching file is flagged.
							var foundFileVM = (from f in _AutomationMLFiles
											 where f.Meta.URL == extension.Path
											 select f).FirstOrDefault();

							if (foundFileVM is not null)
							{
								foundFileVM.IsSelectedExtendedVersion = true;
							}
						}
					}
				}
			}
		}

		public string Status
		{
			get => _status;
			set => Set(ref _status, value);
		}

		public string Title
		{
			get
			{
				switch (ContentType)
				{
					case AMLFileContentType.Example: return "AutomationML Examples";
					case AMLFileContentType.LibraryCollection: return "AutomationML Library Collections";
					case AMLFileContentType.Library: return "AutomationML Libraries";
					default: return "AutomationML Documents";
				}
			}
		}


		/// <summary>
		/// No validation messages while nothing is selected, so an empty dialog shows no errors.
		/// </summary>
		public override string this[string columnName] => SelectedFile is null ? "" : base[columnName];
		/// <summary>
		/// Sets Mode and ContentType first because LoadAMLFilesAsync reads ContentType; returns
		/// false when no server is selected or the type is Unspecified.
		/// </summary>
		public async Task<bool> LoadFilesFromAMLAsync(AMLFileContentType content)
		{
			Mode = "AML";
			ContentType = content;
			return await LoadAMLFilesAsync().ConfigureAwait(true);
		}
		protected override bool OkCommandCanExecute(object parameter)
		{
			// On top of the base rule, the selected file must not already be referenced.
			return base.OkCommandCanExecute(parameter) && SelectedFile is { Extern: true };
		}

		/// <summary>
		/// The event fires while SelectedFile is still set; afterwards the inputs are reset and
		/// Extern is recomputed for all files. Library dialogs stay open so several libraries can
		/// be added in a row; other content types close through the base OK.
		/// </summary>
		protected override void OkCommandExecute(object parameter)
		{
			if (SelectedFile is null) return;
			AMLFileAdded?.Invoke(this, EventArgs.Empty);
			Status = "External Reference to " + SelectedFile.Meta.FilePath + " added!";
			SelectedFile = null;
			Path = "";
			Alias = "";
			UpdateExternalUse();
			if (ContentType != AMLFileContentType.Library) base.OkCommandExecute(parameter);
		}

		protected override async void ServerSelectionDone()
		{
			base.ServerSelectionDone();
			// Reloads only when a server name is set and it differs from the server of the last
			// load.
			if (!string.IsNullOrEmpty(LibraryServerName) && _loadFromServer != LibraryServerName)
			{
					await LoadAMLFilesAsync().ConfigureAwait(false);
			}
		}

		protected override void ConnectionTestedEventHandler(object sender, EventArgs e)
		{
			base.ConnectionTestedEventHandler(sender, e);
			// After a lost connection the filter selections are cleared and the last server
			// forgotten, so reconnecting to the same server loads again.
			if (!IsConnected)
			{
				try
				{
				SelectedDomains.Clear();
				SelectedEditions.Clear();
				SelectedProducers.Clear();
				}
				catch { }
				_loadFromServer = null;
			}
		}

		private static string ReplaceLastOccurrence(string str, string toReplace, string replacement)
		{
			if (string.IsNullOrEmpty(toReplace)) return str;
			return Regex.Replace(str, "^(.*)" + Regex.Escape(toReplace) + "(.*?)$", "$1" + Regex.Escape(replacement) + "$2");
		}

		/// <summary>
		/// Execution method for the CreateVersionCommand
		/// </summary>
		/// <param name="parameter"></param>
		private void CreateVersionCommandExecute(object parameter)
		{
            // Handlers may cancel; otherwise Extern flags are updated and the dialog closes
            // through the base OK, bypassing this class's override, so AMLFileAdded is not raised
            // and the selection is kept.
            var e = new CancelEventArgs();
            CreateVersionRequest?.Invoke(this, e);
            if (e.Cancel) return;

            UpdateExternalUse();
			base.OkCommandExecute(parameter);
		}

		internal void UpdateExternalUse()
		{
			foreach (var item in _AutomationMLFiles)
			{
				item.SetExtern();
			}
		}

		/// <summary>
		/// Any change to a filter selection reapplies IsVisible to the whole view.
		/// </summary>
		private void FilterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			AutomationMLFiles.Refresh();
		}

		/// <summary>
		/// Drops libraries whose edition does not fit the open document's AutomationML version:
		/// AMLEd1 entries go for "2.10" or "2.1", AMLEd2 entries go for "2.0"; any other or empty
		/// edition stays. It loops over a copy because removing from the list being enumerated
		/// would throw.
		/// </summary>
		private void FilterLibrariesFiles(List<ExternalFileViewModel> fileList, string amlVersion)
		{
			foreach (ExternalFileViewModel libInfo in fileList.ToList())
			{
				if (!string.IsNullOrEmpty(libInfo.Meta.Edition))
				{
					switch (libInfo.Meta.Edition)
					{
						case "AMLEd1":
							if (amlVersion == "2.10" || (amlVersion == "2.1"))
							{
								fileList.Remove(libInfo);
							}
							break;
						case "AMLEd2":
							if (amlVersion == "2.0")
							{
								fileList.Remove(libInfo);
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Each non-empty filter must match and an empty filter lets everything through; a domain
		/// matches on either SubDomain or MainDomain. Example: with SelectedEditions {"AMLEd2"} a
		/// library with Edition "AMLEd1" is hidden whatever the domains hold.
		/// </summary>
		private bool IsVisible(ExternalFileViewModel lib)
		{
			bool visible = true;
			if (SelectedDomains.Count > 0)
			{
				visible = SelectedDomains.Contains(lib.Meta.SubDomain) || SelectedDomains.Contains(lib.Meta.MainDomain);
			}
			if (visible && SelectedEditions.Count > 0)
			{
				visible = SelectedEditions.Contains(lib.Meta.Edition);
			}
			if (visible && SelectedProducers.Count > 0)
			{
				visible = SelectedProducers.Contains(lib.Meta.Producer);
			}
			return visible;
		}

		private async Task<bool> LoadAMLFilesAsync()
		{
			if (SelectedServer == null || ContentType == AMLFileContentType.Unspecified)
				return false;

			_loadFromServer = LibraryServerName;
			var list = new List<AMLFileMetaModel>();
			// Clearing happens while any previous handlers are still attached, so the old view
			// refreshes once.
			SelectedDomains.Clear();
			SelectedEditions.Clear();
			SelectedProducers.Clear();
			// Detached while the server call runs; they are attached again before the default
			// edition is added, so that Add refreshes the view.
			SelectedDomains.CollectionChanged -= FilterCollectionChanged;
			SelectedProducers.CollectionChanged -= FilterCollectionChanged;
			SelectedEditions.CollectionChanged -= FilterCollectionChanged;
			_AutomationMLFiles.Clear();
			RaisePropertyChanged( nameof(AutomationMLFiles));

			switch (ContentType)
			{
				case AMLFileContentType.LibraryCollection:
					list = await AMLLibraryServerConfiguration.Instance.LoadLibraryCollectionsAsync().ConfigureAwait(true);
					break;
				case AMLFileContentType.Example:
					list = await AMLLibraryServerConfiguration.Instance.LoadExamplesAsync().ConfigureAwait(true);
					break;
				case AMLFileContentType.Library:
					list = await AMLLibraryServerConfiguration.Instance.LoadLibrariesAsync().ConfigureAwait(true);
					break;
			}
			SelectedDomains.CollectionChanged += FilterCollectionChanged;
			SelectedProducers.CollectionChanged += FilterCollectionChanged;
			SelectedEditions.CollectionChanged += FilterCollectionChanged;

			// Each wrapper computes its Extern flag in its constructor.
			var libInfos = new List<ExternalFileViewModel>(list.Select(f => new ExternalFileViewModel(f)));
			// Version filtering applies only to library lists and only while a document is open.
			if (MainViewModel.Instance.DocumentExists && ContentType == AMLFileContentType.Library)
			{
				FilterLibrariesFiles(libInfos, MainViewModel.Instance.CAEXDocument.CAEXFile.AutomationMLVersion());
			}
			foreach (ExternalFileViewModel item in libInfos)
			{
				_AutomationMLFiles.Add(item);
			}
			// The domain choices use MainDomain only, although IsVisible also matches SubDomain.
			Producers = new List<string>(libInfos.Select(l => l.Meta.Producer).Where(p => p != null).Distinct());

			Editions = new List<string>(libInfos.Select(l => l.Meta.Edition).Where(p => p != null).Distinct());

			Domains = new List<string>(libInfos.Select(l => l.Meta.MainDomain).Where(p => p != null).Distinct());

			// Preselects AMLEd2 when present, otherwise AMLEd1, so only that edition is visible at
			// first. Example: editions {"AMLEd1", "AMLEd2"} give SelectedEditions {"AMLEd2"}.
			string defaultAML1Edition = Editions.FirstOrDefault(ed => ed == "AMLEd1");
			string defaultAML2Edition = Editions.FirstOrDefault(ed => ed == "AMLEd2");
			if (!string.IsNullOrEmpty(defaultAML2Edition))
			{
				SelectedEditions.Add(defaultAML2Edition);
			}
			else
			{
				if (!string.IsNullOrEmpty(defaultAML1Edition))
				{
					SelectedEditions.Add(defaultAML1Edition);
				}
			}

			AutomationMLFiles.Refresh();
			RaisePropertyChanged(nameof(AutomationMLFiles));
			return true;
		}

		private bool PreviewCmdCanExecute(object parameter)
		{
			// Preview needs an .aml extension, compared case-insensitively: "x.AML" passes,
			// "x.amlx" does not.
			return SelectedFile is not null && !string.IsNullOrWhiteSpace(Path) && System.IO.Path.GetExtension(Path).Equals(".aml", StringComparison.OrdinalIgnoreCase);
		}

		private void PreviewCmdExecute(object parameter)
		{
			(CAEXDocument result, var msg) = MainViewModel.ReferenceResolverService.ResolveExternalDocument(Path, refreshCache: true);
			if (result is null)
			{
				System.Windows.MessageBox.Show(msg, "AMLEditor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
				return;
			}

			var preview = new Views.AMLLibraryPreview(new TreeViewModels.AMLLibraryPreviewModel(SelectedFile.Meta.FileName, result));
			preview.ShowDialog();
		}

		/// <summary>
		/// Wraps one server metadata entry. Extern is true when CAEXExternalReferenceEditor.IsUsed
		/// reports the URL as unused and is recomputed by SetExtern; IsSelectedExtendedVersion
		/// marks the library that the selected extension builds on.
		/// </summary>
		public class ExternalFileViewModel : Aml.Editor.MVVMBase.ViewModelBase
		{
			private bool _isSelectedExtended;
			private bool _extern;

			public ExternalFileViewModel(AMLFileMetaModel meta)
			{
				Meta = meta;
				SetExtern();
			}

			public AMLFileMetaModel Meta { get; }

			public bool IsSelectedExtendedVersion 
			{ 
				get => _isSelectedExtended;
				set => Set(ref _isSelectedExtended, value);
			}

			public bool Extern 
			{
				get => _extern;
				set => Set(ref _extern, value);
			}

			internal void SetExtern()
			{
				Extern = !CAEXExternalReferenceEditor.IsUsed(Meta.URL);
			}
		}
    }
}
