/*
 * Central view model of the editor, shared as one static Instance. The static constructor
 * registers the engine services (lookup, undo/redo, unique names, schema transform, validation,
 * split, merge, reference resolution) before it creates Instance, because the instance constructor
 * already subscribes to UndoRedoService. Assigning CAEXDocument drives the document lifecycle: it
 * stops background loading, unloads and clears the old state, loads libraries, resets undo and
 * navigation history, updates FilePath and notifies plugins, bindings and DocumentChanged
 * listeners. FilePath feeds several derived properties, so its setter raises their change
 * notifications. IsModified compares undo/redo timestamps with the file's dates and, as a side
 * effect, runs a periodic license check and auto backup. Commands are created on first read and
 * cached in their backing fields.
 */
using Aml.Editor.API;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Aml.Toolkit.ViewModel;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.Communication;
using Aml.Editor.ViewModels.Configuration;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views;
using Aml.Editor.Views.Dialogs;
using Infragistics.Windows;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services.Interfaces;

namespace Aml.Editor.ViewModels
{
	//
	// =did<MainViewModel.cs>
	public partial class MainViewModel : ViewModelBase
	{
		#region Fields

		/// <summary>
		/// FilePath takes this value in the instance constructor and whenever CAEXDocument is set
		/// to null.
		/// </summary>
		internal const string NOFILE = "newfile.aml";

		private const double LargeZoomChange = 0.1;

		private const double ZoomMaximum = 2d;

		private const double ZoomMinimum = 0.6;

		/// <summary>
		/// The six values 0 to 5 match the six slots of Libraries.
		/// </summary>
		internal const short AR = 5;

		internal const short AT = 4;

		internal const short IC = 1;

		internal const short IH = 0;

		internal const short RC = 3;

		internal const short SC = 2;

		internal const string ExternalLibFolderName = "_AMLExternalLibraries";

		private static readonly Stack<bool> _transactionStarted = new Stack<bool>();

		/// <summary>
		/// Starts unsignaled. The CAEXDocument setter waits on it for at most 100 ms after
		/// cancelling backgroundLoadActions, then goes on even if it was never signaled.
		/// </summary>
		private static readonly AutoResetEvent backgroundLoadActionsWorkDone = new AutoResetEvent(false);

		private static bool inUse;

		internal readonly List<(bool, string)> SelectedInterfaces = new();

		private readonly ConcurrentDictionary<string, (string Targetpath, string OriginalPath)> _automationMlFiles = new();

		/// <summary>
		/// Fixed at six slots; the array itself never changes, only its entries.
		/// </summary>
		internal readonly AMLLibraryViewModel[] Libraries = new AMLLibraryViewModel[6];

		private AMLLibraryViewModel _activeHierarchy;

		private AMLExternalsViewModel _aMLExternalModels;

		private RelayCommand<object> _addLibraryCommand;

		private RelayCommand<object> _showEditorConfigCommand;

		private RelayCommand<object> _backCommand;

		private string _backupFile;

		private bool _canImportFromAutomationML, _canOpenInterlocking;

		private RelayCommand<object> _checkUpdateCommand;

		private RelayCommand<object> _closeCommand;

		private RelayCommand<object> _command;

		private ConsistencyCheckViewModel _consistencyCheck;

		private RelayCommand<object> _createDocumentVersionCommand;

		private CAEXDocument _document;

		private bool _donotSwitch;

		/// <summary>
		/// Starts at construction time. IsModified starts a new backup only after more than 1.5
		/// minutes of modification time have passed since this value.
		/// </summary>
		private DateTime _lastBackupCheckDate = DateTime.Now;

		/// <summary>
		/// Starts at construction time. IsModified runs the license check only after more than 4
		/// minutes of modification time have passed since this value.
		/// </summary>
		private DateTime _lastLimitCheckDate = DateTime.Now;

		private RelayCommand<object> _doSelectedCommand;

		private string _filePath;

		private RelayCommand<object> _forwardCommand;

		private RelayCommand<object> _importFromAMLCommand, _importFromFileCommand;

		private RelayCommand<object> _interfaceClassSelectionChangedCommand;

		private bool _isClosed;

		private bool _isConnected;

		private bool _isLoadingFromCloud;

		private bool _isSilent;

		private DateTime _lastModification;

		private RelayCommand<object> _loadRootDocumentCommand;

		private RelayCommand<object> _loadWebResources;

		private RelayCommand<object> _maximizeActiveViewCommand;

		private RelayCommand<object> _mergeCommand;

		private RelayCommand<object> _navigationSelectionChangedCommand;

		private RelayCommand<object> _newDocumentCommand;

		private RelayCommand<object> _openAMLCommand;

		private RelayCommand<object> _openAMLContainerCommand;

		private RelayCommand<object> _openBackupCommand;

		private RelayCommand<object> _openFolderCommand;

		private RelayCommand<object> _openPlcOpenCommand;

		private RelayCommand<object> _outsourceCommand;

		private RelayCommand<object> _publishAMLCommand;

		private RelayCommand<object> _redoCommand;

		private RelayCommand<object> _restoreLayoutCommand;

		private RelayCommand<object> _saveAMLCommand;
		private RelayCommand<object> _saveAsCommand;

		private RelayCommand<object> _saveCAEXSchemaCommand;

		private RelayCommand<object> _saveLayoutCommand;

		private RelayCommand<object> _saveSplitModelPartsCommand;
		private RelayCommand<object> _setAMLDefaultApplicationCommand;

		private string _status;

		private bool _statusWarning;

		private RelayCommand<object> _undoCommand;

		private bool _updateSignatures = true;

		private RelayCommand<object> _zoomInCommand;

		private RelayCommand<object> _zoomOutCommand;

		/// <summary>
		/// Copied to a local in the CAEXDocument setter before the IsBusy check, so the check and
		/// the cancel work on the same reference.
		/// </summary>
		private BackgroundWorker backgroundLoadActions;

		#endregion

		#region Constructors

		static MainViewModel()
		{
			// Resource files are created first, ahead of any service registration.
			AMLUtils.CreateResourceFiles();
			LookupService = LookupService.Register();

			AMLApplication = new AMLEditor();

			// Auto update is switched on only when registration returned a service.
			if (LookupService != null)
			{
				LookupService.IsAutoUpdateEnabled = true;
			}
			UndoRedoService = UndoRedoService.Register();

			UniqueNameService = Aml.Engine.Services.UniqueNameService.Register();

			TransformationService = CAEXSchemaTransformer.Register();

			ValidatorService = ValidatorService.Register();

			SplitService = SplitService.Register();

			MergeService = MergeService.Register();

			ReferenceResolverService = ExternalReferenceResolver.Register();
			// Lets the resolver call this class's LoadPackagePart when it resolves external
			// references.
			ReferenceResolverService.RegisterResolverFunction(LoadPackagePart);
			
			Navigator = new Navigator();

			// Subscribed once for the process, because this is a static constructor.
			PluginManagerViewModel.PluginDeletedEvent += PluginManagerViewModel_PluginDeletedEvent;

			// Created last, because the instance constructor subscribes to UndoRedoService and
			// reads AMLConfig, which must exist by then.
			Instance = new MainViewModel();
		}

		//
		// =id<MainViewModel>
		public MainViewModel()
		{
			// Child view models receive this instance, so they are built before libraries and
			// handlers are set up.
			MessageViewModel = new MessageViewModel();
			MessageViewModel.StartData.ConfigurationIsLoaded += StartPageViewModel_ConfigurationIsLoaded;
			CAEXFileEditor = new CAEXFileEditorViewModel(this);
			ConsistencyCheck = new ConsistencyCheckViewModel(this);
			InternalLinksViewModel = new CAEXInternalLinkEditorViewModel(this);
			// Set before FilePath is assigned below, because the FilePath setter passes MaxLength
			// to the path shortener.
			MaxLength = 70;

			var selectedHierarchyNotCAEX = new HashSet<string>(AMLTreeViewTemplate.CompleteInstanceHierarchyTree);
			selectedHierarchyNotCAEX.Remove("InternalLink");
			var nonCheckableNotCAEx = new HashSet<string>(AMLTreeViewTemplate.CompleteSystemUnitClassLibTree);
			nonCheckableNotCAEx.Remove("InternalLink");

			InitLibraries();

			// Weak event subscription. An empty property name means the handler receives every
			// property change of the service.
			PropertyChangedEventManager.AddHandler(UndoRedoService, UndoRedoService_PropertyChanged, string.Empty);
			// The cast throws if the EnableCAEX3 setting is not a SettingsObject<bool>.
			PropertyChangedEventManager.AddHandler((SettingsObject<bool>)AMLConfig.Instance.GetProperty("EnableCAEX3"), EditModeChanged,
				string.Empty);

			// A change of the OfflineMode setting only re-raises IsOffline; no other state
			// changes.
			PropertyChangedEventManager.AddHandler((SettingsObject<bool>)AMLConfig.Instance.GetProperty("OfflineMode"), (o, e) =>
			{
				RaisePropertyChanged(nameof(IsOffline));
			}, string.Empty);
			// _filePath starts as null, so this assignment always runs the full setter and sets
			// ShortFilePath and the derived notifications.
			FilePath = NOFILE;
		}
		#endregion

		#region Properties

		public SignedLibraries LibrarySignature { get; } = new();

		public ObservableCollection<ExternalReferenceViewModel> ExternalReferenceFiles { get; private set; } = new();

		//*********************************************************************
		//
		// Properties
		//
		//*********************************************************************

		internal static bool SkipInitializeExternals { get; set; }
		#endregion

		public event EventHandler<CAEXDocument> DocumentChanged;

		internal event EventHandler<bool> FileLoaded;

		#region Properties, public (custom)

		public static AMLEditor AMLApplication { get; }

		public static MainViewModel Instance { get; }

		public static LookupService LookupService { get; }

		public static UndoRedoService UndoRedoService { get; }

		public static MergeService MergeService { get; }

		public static Navigator Navigator { get; }

		public static ExternalReferenceResolver ReferenceResolverService { get; internal set; }

		public static SplitService SplitService { get; }

		/// <summary>
		/// Keeps the text before the first '+', so a value of the form X+Y yields X. The result is
		/// null when there is no entry assembly or no such attribute.
		/// </summary>
		private static string GetInformationalVersion() => 
			Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+').FirstOrDefault();


		/// <summary>
		/// Version followed by the license suffix; either part may be empty.
		/// </summary>
		public string Title => $"AutomationML Editor {GetInformationalVersion()}{GetLicenseModel()}";
		
		/// <summary>
		/// Empty string when no license is loaded; otherwise " -- " followed by the license model
		/// feature value.
		/// </summary>
		private static object GetLicenseModel()
		{
			return Util.Licensing.EditorLicense == null ? "" : " -- " + Util.Licensing.EditorLicense[Aml.Tools.Licensing.Model.FeatureTypeEnum.LicenseModel].Value;
		}

		public static ISchemaTransform TransformationService { get; }

		public static IUniqueName UniqueNameService { get; }

		public static ValidatorService ValidatorService { get; }
		#endregion

		#region Commands, public

		//
		// =cm<ShowEditorConfigCommand, MainViewModel/Extension>
		public ICommand ShowEditorConfigCommand =>
			_showEditorConfigCommand ?? (_showEditorConfigCommand =
				new RelayCommand<object>(ShowEditorConfigCommandExecute, o => true));

		/// <summary>
		/// Shows a modal dialog owned by View, so this call blocks until the dialog closes.
		/// </summary>
		private void ShowEditorConfigCommandExecute(object args)
		{
			var aeditorConfig = new EditorConfig { Owner = View };
			aeditorConfig.ShowDialog();
		}

		//
		// =cm<AddLibraryCommand, MainViewModel/AddLibraryCommand>
		public ICommand AddLibraryCommand => _addLibraryCommand ?? (_addLibraryCommand =
			new RelayCommand<object>(AddLibraryCommandExecute, AddLibraryCommandCanExecute));

		/// <summary>
		/// Null without a container editor; otherwise the default collection view of the root
		/// parts, which bindings to the same collection share.
		/// </summary>
		public ICollectionView AmlContainerRootDocuments
			=> AMLContainerEditor == null ? null : CollectionViewSource.GetDefaultView(AMLContainerEditor.RootParts);

		//
		// =cm<BackCommand, MainViewModel/BackCommand>
		public ICommand BackCommand => _backCommand ?? (_backCommand =
			new RelayCommand<object>(BackCommandExecute, BackCommandCanExecute));


		//*********************************************************************
		//
		// Properties, public (default)
		//
		//*********************************************************************
		public CAEXDocument CAEXDocument
		{
			get => _document;
			set
			{
				// Reassigning the same document does nothing: no reload and no notifications.
				if (_document == value)
				{
					return;
				}

				// Background cancellation and UnloadDocument run only when an existing document is
				// cleared to null, not when one document directly replaces another.
				if (value == null && _document != null)
				{
					var worker = backgroundLoadActions;
					if (worker != null && worker.IsBusy)
					{
						// Cancellation is only requested; the short wait below gives the worker a
						// chance to stop before the document is unloaded.
						backgroundLoadActions.CancelAsync();
						backgroundLoadActionsWorkDone.WaitOne(100);
					}

					UnloadDocument(_document);
				}

				_document = value;

				// Runs after the new reference is stored, so the clear step sees the new document
				// or null.
				ClearAll();
				if (_document != null)
				{
					_document.SupportsAutoUpdate = true;
					LoadLibraries();
					// The undo/redo and navigation history is reset, so no step from an earlier
					// document can be applied to this one.
					UndoRedoService.ClearStacks(_document);
					Navigator.ClearStacks();

					var filepath = _document.FilePath;
					// A document without a path leaves FilePath at its previous value. A container
					// part shows the CAEX file's name instead of the document path.
					if (!string.IsNullOrEmpty(filepath))
					{
						FilePath = IsContainer ? _document.CAEXFile.FileName : filepath;
					}

					_backupFile = BackupPath;

					if (_document == null)
					{
						return;
					}

					// EnableCAEX3 becomes true exactly when the schema is CAEX 3.0; the handler
					// registered in the constructor reacts to that change.
					AMLConfig.Instance.SetPropertyValue("EnableCAEX3",
						_document.Schema == CAEXDocument.CAEXSchema.CAEX3_0);

					// Scheduled on the UI dispatcher and not awaited, so the setter returns before
					// signatures are checked. Nothing is scheduled while View is null.
					View?.Dispatcher.InvokeAsync(async () =>
					{
						await UpdateLibrarySignaturesAsync(force: false).ConfigureAwait(false);
					});

					NotifyPluginsWhenDocumentLoaded();
				}
				else
				{
					FilePath = NOFILE;
				}

				// The static flag lets callers suppress external initialization; when it is not
				// set, the call also runs for a null document.
				if (!SkipInitializeExternals)
				{
					InitializeExternals(_document);
				}
				UpdateBindings();
				// Raised after the bindings are updated, with the new document, which may be null.
				DocumentChanged?.Invoke(this, _document);
				RaisePropertyChanged(nameof(CAEXDocument));
				RaisePropertyChanged(nameof(IsContainer));
				RaisePropertyChanged(nameof(AmlContainerRootDocuments));
				RaisePropertyChanged(nameof(HasMultipleDocuments));
				RaisePropertyChanged(nameof(HasBackupFiles));

				// Cleared so that a later paste cannot refer to a node of the previous document.
				CopiedNode = null;
				IsTempfile = false;
				// The three editors are enabled only while a document is loaded.
				if (CAEXFileEditor != null) { CAEXFileEditor.IsEnabled = _document != null; }
				if (ConsistencyCheck != null) { ConsistencyCheck.IsEnabled = _document != null; }
				if (InternalLinksViewModel != null) { InternalLinksViewModel.IsEnabled = _document != null; }
			}
		}

		//
		// =vm< CAEXFileEditorViewModel, MainViewModel/CAEXFileEditorViewModel>
		public CAEXFileEditorViewModel CAEXFileEditor { get; set; }

		public bool CanImportFromAutomationML
		{
			get => _canImportFromAutomationML;
			// Only this class can change it; Set raises the change notification.
			private set => Set(ref _canImportFromAutomationML, value);
		}

		public bool CanOpenInterlocking
		{
			get => _canOpenInterlocking;
			set => Set(ref _canOpenInterlocking, value);
		}

		//
		// =p<CanRedo, MainViewModel/CanRedo>
		public bool CanRedo => CAEXDocument != null && UndoRedoService.CanRedo(CAEXDocument);

		//
		// =p<CanUndo, MainViewModel/CanUndo>
		public bool CanUndo => CAEXDocument != null && UndoRedoService.CanUndo(CAEXDocument);

		//
		// =cm<CloseCommand, MainViewModel/CloseCommand>
		public ICommand CloseCommand => _closeCommand ?? (_closeCommand =
			new RelayCommand<object>(CloseCommandExecute, CloseCommandCanExecute));


		//*********************************************************************
		//
		// Views
		//
		//*********************************************************************

		public CommunicationViewModel Communication { get; internal set; }

		public ConsistencyCheckViewModel ConsistencyCheck
		{
			get => _consistencyCheck;
			set => Set(ref _consistencyCheck, value);
		}
		

		//
		// =p<CopiedNode, MainViewModel/CopiedNode>
		public AMLNodeViewModel CopiedNode { get; internal set; }

		/// <summary>
		/// Falls back when FilePath is empty or not an existing file, as with NOFILE or a name
		/// inside a container. The order is the current part's container directory, then the
		/// container editor's directory, then the working directory. For an existing file it is
		/// that file's directory.
		/// </summary>
		public string CurrentOpenedAmlFileDirectory
		{
			get
			{
				return (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath)
					? CurrentPartEditor?.AMLContainerEditor.ContainerDirectory ?? AMLContainerEditor?.ContainerDirectory ??
					Directory.GetCurrentDirectory()
					: Path.GetDirectoryName(FilePath));
			}
		}

		/// <summary>
		/// The lookup result is null without a container editor and false when FilePath is not a
		/// key; both cases return null.
		/// </summary>
		public AMLContainerPartEditor CurrentPartEditor
		{
			get
			{
				AMLContainerPartEditor amlContainerParts = null;
				var returnPart = AMLContainerEditor?.AMLContainerParts.TryGetValue(FilePath, out amlContainerParts);

				return returnPart == true ? amlContainerParts : null;
			}
		}

		/// <summary>
		/// Only the first selected element counts; a group node is treated as no selection.
		/// </summary>
		public CAEXWrapper CurrentSelectedObject
		{
			get
			{
				var node = ActiveHierarchy?.SelectedElements?.FirstOrDefault();

				if (node == null || node is AMLNodeGroupViewModel)
				{
					return null;
				}
				return node.CAEXObject;
			}
		}

		public bool DocumentExists
		{
			get
			{
				return CAEXDocument != null;
			}
		}

		/// <summary>
		/// True for any schema other than CAEX 2.15, not only for 3.0.
		/// </summary>
		public bool DocumentExists_CAEX3
		{
			get
			{
				return DocumentExists && CAEXDocument.Schema != CAEXDocument.CAEXSchema.CAEX2_15;
			}
		}

		//
		// =cm<DoSelectedCommand, MainViewModel/DoSelectedCommand>
		public ICommand DoSelectedCommand => _doSelectedCommand ?? (_doSelectedCommand =
			new RelayCommand<object>(DoSelectedCommandExecute, o => true));

		/// <summary>
		/// Always executable; cached in the generically named _command field.
		/// </summary>
		public ICommand ExitCommand => _command ?? (_command =
			new RelayCommand<object>(ExitCommandExecute, o => true));

		//
		// =vm<CAEXExternalDataEditorViewModel, MainViewModel/CAEXExternalDataEditorViewModel>
		public CAEXExternalDataEditorViewModel ExternalDataViewModel { get; internal set; }

		//
		// =p<FilePath, MainViewModel/FilePath>
		public string FilePath
		{
			get => _filePath;

			private set
			{
				if (_filePath == value)
				{
					return;
				}

				_filePath = value;
				// The raw value is used by default. It is replaced by the shortened full path, at
				// most MaxLength characters, only when the file exists on disk.
				ShortFilePath = _filePath;

				if (!(string.IsNullOrEmpty(_filePath)) && File.Exists(_filePath))
				{
					ShortFilePath = AMLUtils.ShortenPathname(Path.GetFullPath(_filePath), MaxLength);
				}
				// IsContainer, the root document view, HasMultipleDocuments and HasBackupFiles all
				// derive from FilePath, so each one is re-raised here.
				RaisePropertyChanged("ShortFilePath");
				RaisePropertyChanged(nameof(FilePath));
				RaisePropertyChanged(nameof(IsContainer));
				RaisePropertyChanged(nameof(AmlContainerRootDocuments));
				RaisePropertyChanged(nameof(HasMultipleDocuments));
				RaisePropertyChanged(nameof(HasBackupFiles));

			}
		}

		//
		// =cm<ForwardCommand, MainViewModel/ForwardCommand>
		public ICommand ForwardCommand => _forwardCommand ?? (_forwardCommand =
			new RelayCommand<object>(ForwardCommandExecute, ForwardCommandCanExecute));

		//
		// =p<HasBackupFiles, MainViewModel/HasBackupFiles>
		public bool HasBackupFiles => HasBackups;

		//
		// =p<HasMultipleDocuments, MainViewModel/HasMultipleDocuments>
		public bool HasMultipleDocuments => IsContainer && AMLContainerEditor.HasMultipleRootDocuments;

		//
		// =p<HelpPages, MainViewModel/HelpPages>
		public ObservableCollection<NavigationItem> HelpPages { get; private set; }

		/// <summary>
		/// Enabled through ImportFromAMLCommandCanExecute; the file import below needs only a
		/// loaded document.
		/// </summary>
		public ICommand ImportFromAMLCommand => _importFromAMLCommand ?? (_importFromAMLCommand =
			new RelayCommand<object>(ImportFromAMLCommandExecute, ImportFromAMLCommandCanExecute));

		//
		// =cm<ImportFromFileCommand, MainViewModel/ImportFromFileCommand>
		public ICommand ImportFromFileCommand
			=> _importFromFileCommand
					??
					(_importFromFileCommand =
									new RelayCommand<object>(ImportFromFileCommandExecute, o => DocumentExists));

		public List<AmlObjectViewModel> InterfaceClassList { get; set; }

		public ICommand InterfaceClassSelectionChangedCommand => _interfaceClassSelectionChangedCommand ?? (_interfaceClassSelectionChangedCommand =
				new RelayCommand<object>(InterfaceClassSelectionChangedCommandExecute, o => true));

		/// <summary>
		/// Plain auto property: changing it raises no change notification.
		/// </summary>
		public bool IsBusy { get; set; }

		//
		// =p<IsClosed, MainViewModel/IsClosed>
		public bool IsClosed
		{
			get => _isClosed;
			set => Set(ref _isClosed, value);
		}

		//
		// =p<IsConnected, MainViewModel/IsConnected>
		public bool IsConnected
		{
			get => _isConnected;
			set => Set(ref _isConnected, value);
		}

		//
		// =p<IsContainer, MainViewModel/IsContainer>
		public bool IsContainer => !string.IsNullOrEmpty(FilePath) && IsContainerPart;

		public bool IsLoadingFromCloud
		{
			get => _isLoadingFromCloud;
			set => Set(ref _isLoadingFromCloud, value);
		}

		//
		// =p<IsModified, MainViewModel/IsModified>
		public bool IsModified
		{
			get
			{
				// Every read raises a change notification for AmlContainerRootDocuments before the
				// state is computed.
				RaisePropertyChanged(nameof(AmlContainerRootDocuments));

				var returnValue = false;

				if (CAEXDocument == null)
				{
					return false;
				}

				// Most recent change time known to the undo service, read with the flag set to
				// true; it is compared below with the file and redo times.
				var currentDate = UndoRedoService.LastModificationDate(CAEXDocument, true);

				// Without undo steps this stays false. With undo steps, the document counts as
				// modified if the file is older than the last change or RedoTime is not after it.
				if (CanUndo)
				{
					returnValue = FileModificationDate < currentDate || RedoTime <= currentDate;
				}

				if (returnValue)
				{
					// The license check runs on the View's dispatcher at most once per more than 4
					// minutes of modification time. The check at minute 0 and a change at minute 5
					// trigger it; a change at minute 3 does not.
					if (CheckLimit)
					{
						if ((currentDate - _lastLimitCheckDate).TotalMinutes > 4)
						{
							_lastLimitCheckDate = currentDate;
							var result = ((DispatcherObject)View).Dispatcher.Invoke(CanSaveWithoutLicense);
						}
					}
					else
					{
						// Without the limit check, the reference time follows each change, so the
						// 4-minute interval counts from the latest change.
						_lastLimitCheckDate = currentDate;
					}

					if (AMLConfig.AutoSaveMode)
					{
						// A backup starts without being awaited, so this getter does not wait for
						// the write. With the last check at minute 0, a change at minute 2 starts
						// one (2 > 1.5); a change at minute 1 does not.
						if ((currentDate - _lastBackupCheckDate).TotalMinutes > 1.5)
						{
							_lastBackupCheckDate = currentDate;
							SaveToBackupAsync();
						}
					}
					else
					{
						// Without auto save, the reference time follows each change, so no backlog
						// builds up.
						_lastBackupCheckDate = currentDate;
					}
				}

				// Returns early when there is nothing to redo or modification is already known.
				if (!CanRedo || returnValue)
					return returnValue;

				// Reads the modification date with the flag set to false. The document counts as
				// modified when RedoTime is later than that date.
				var croppedMofDate = UndoRedoService.LastModificationDate(CAEXDocument, false);
				return RedoTime > croppedMofDate;
			}
		}

		//
		// =p<IsReadonly, MainViewModel/IsReadonly>
		public bool IsReadonly { get; internal set; }


		//
		// =p<LibTypes, MainViewModel/LibTypes>
		public ObservableCollection<(string, string)> LibTypes { get; private set; }

		public bool LoadChangedFilesAlways { get; internal set; }

		public string LoadFilePath { get; internal set; }

		public ICommand LoadRootDocumentCommand => _loadRootDocumentCommand ?? (_loadRootDocumentCommand =
			new RelayCommand<object>(LoadRootDocumentCommandExecute, o => true));

		//
		// =cm<LoadWebResources, MainViewModel/LoadWebResourcesCommand>
		public ICommand LoadWebResources => _loadWebResources ?? (_loadWebResources =
			new RelayCommand<object>(LoadWebResourcesExecute, LoadWebResourcesCanExecute));

		//
		// =cm<MaximizeActiveViewCommand, MainViewModel/MaximizeActiveViewCommand>
		public ICommand MaximizeActiveViewCommand => _maximizeActiveViewCommand ?? (_maximizeActiveViewCommand =
			new RelayCommand<object>(MaximizeActiveViewCommandExecute, o => true));

		/// <summary>
		/// Maximum length of ShortFilePath; the constructor sets it to 70.
		/// </summary>
		public int MaxLength { get; set; }

		public ICommand MergeCommand => _mergeCommand ?? (_mergeCommand =
			new RelayCommand<object>(MergeCommandExecute, MergeCommandCanExecute));

		/// <summary>
		/// Created in the constructor before the other child view models; its start data signals
		/// when the configuration is loaded.
		/// </summary>
		public MessageViewModel MessageViewModel { get; }
		#endregion

		// =cm<NavigationChangedCommand, MainViewModel/NavigationChangedCommand>
		public ICommand NavigationChangedCommand => _navigationSelectionChangedCommand ?? (_navigationSelectionChangedCommand =
				new RelayCommand<object>(NavigationChangedCommandExecute, o => true));

		//
		// =cm<NewDocumentCommand, CreateDocumentCommand>
		public ICommand NewDocumentCommand => _newDocumentCommand ?? (_newDocumentCommand =
			new RelayCommand<object>(NewDocumentCommandExecute, NewDocumentCommandCanExecute));

		public ICommand OpenAMLCommand => _openAMLCommand ?? (_openAMLCommand =
			new RelayCommand<object>(OpenAMLCommandExecute, o => true));

		//
		// =cm<OpenAMLHierarchyCommand, MainViewModel/OpenAMLHierarchyCommand>
		public ICommand OpenAMLContainerCommand => _openAMLContainerCommand ?? (_openAMLContainerCommand =
			new RelayCommand<object>(OpenAMLContainerCommandExecute, o => true));
		//
		// =cm<OpenBackupCommand, MainViewModel/OpenBackupFileCommand>
		public RelayCommand<object> OpenBackupCommand
			=> _openBackupCommand ??
				(_openBackupCommand = new RelayCommand<object>(OpenBackup, null));

		/// <summary>
		/// Enabled through OpenFileFolderCommandCanExecute.
		/// </summary>
		public ICommand OpenFileFolderCommand => _openFolderCommand ?? (_openFolderCommand =
			new RelayCommand<object>(OpenFileFolderCommandExecute, OpenFileFolderCommandCanExecute));

		//
		// =cm<OpenPLCOpenCommand, MainViewModel/OpenPLCOpenCommand>
		public ICommand OpenPLCOpenCommand => _openPlcOpenCommand ?? (_openPlcOpenCommand =
			new RelayCommand<object>(OpenPLCOpenCommandExecute, o => true));
		/// <summary>
		/// Enabled through OutsourceCommandCanExecute.
		/// </summary>
		public ICommand OutsourceCommand => _outsourceCommand ??
													(_outsourceCommand = new RelayCommand<object>(OutsourceCommandExecute, OutsourceCommandCanExecute));

		//
		// =cm<PublishAMLCommand, MainViewModel/PublishAMLCommand>
		public ICommand PublishAMLCommand => _publishAMLCommand ?? (_publishAMLCommand =
			new RelayCommand<object>(PublishAMLCommandExecute, PublishAMLCommandCanExecute));

		//
		// =cm<RedoCommand, MainViewModel/RedoCommand>
		public ICommand RedoCommand => _redoCommand ?? (_redoCommand =
			new RelayCommand<object>(RedoCommandExecute, RedoCommandCanExecute));

		//
		// =vm<CAEXRelationEditorViewModel, MainViewModel/CAEXRelationEditorViewModel>
		public CAEXRelationEditorViewModel RelationsViewModel { get; internal set; }

		/// <summary>
		/// Always executable, with or without a loaded document.
		/// </summary>
		public ICommand RestoreLayoutCommand => _restoreLayoutCommand ?? (_restoreLayoutCommand =
			new RelayCommand<object>(RestoreLayoutCommandExecute, o => true));


	}
}
