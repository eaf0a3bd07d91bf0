/*
 * Runs the dialog that publishes the open AutomationML document to a library server. It works out
 * whether the document can be a library, library collection or example, and runs the conformance
 * reviews that apply to that type. It then gathers the main document and the versioned external
 * documents it references into DocumentsToPublish. Finally it signs, uploads and registers each
 * document marked for publishing. The parameterless constructor prepares the interactive dialog,
 * while the second constructor plus RepublishLibraryDocument serve a dialog-free library
 * republish. Review results arrive as CheckCompleted events counted down in
 * _awaitedConformanceReviews, and the publish command is enabled only after every applicable
 * review is valid.
 */
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Aml.Engine.Services;
using System.ComponentModel;
using Aml.Editor.Plugin.Contracts;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Engine.Services.Signing;
using Aml.Tools.Licensing.Model;

namespace Aml.Editor.ViewModels.Publication
{
	public class PublishingViewModel : ServerDialogViewModel
	{
		/// <summary>
		/// Static, so the last CheckRecommendations value set on any instance is visible to every
		/// instance.
		/// </summary>
		internal static bool RecommendationsAreReviewd;
		/// <summary>
		/// Applicable reviews still running. It is filled by ReviewConventionsCommandExecute and
		/// emptied by Review_CheckCompleted, and it stays null until the first review run.
		/// </summary>
		private List<ConformanceViewModel> _awaitedConformanceReviews;
		private bool _checkRecommendations;
		private ObservableCollection<ConformanceViewModel> _conformanceReviews;
		/// <summary>
		/// Product whose name and key pair sign the libraries. It is cleared at the start of each
		/// publish run, so CreateSignatures loads or asks for it once per run.
		/// </summary>
		private Product _currentProduct;
		/// <summary>
		/// Set only when the signing dialog supplies the product; with server-stored signature data
		/// it keeps its previous value, false by default.
		/// </summary>
		private bool _embedSignature;
		private string _errorMessage;
		private bool _isExample;
		private bool _isLibraryCollection;
		private bool _isLibraryType;
		private bool _isValidDocument;
		private bool _notAvailable;
		private RelayCommand<object> _publishCommand;
		private RelayCommand<object> _reviewConventionsCommand;

		private ConformanceReviewProtocollViewModel _reviewProtokollViewModel;
		private string _successMessage;
		private string _targetLocation;
		/// <summary>
		/// Gates the review command: false while UpdateDocumentListAsync is rebuilding the list,
		/// true once it has finished.
		/// </summary>
		private bool _isUpdateComplete;
		/// <summary>
		/// Rebuilt by UpdateDocumentListAsync with the main document first, followed by any
		/// versioned external documents.
		/// </summary>
		public ObservableCollection<PublishedDocumentViewModel> DocumentsToPublish { get; } = new ObservableCollection<PublishedDocumentViewModel>();

		public PublishingViewModel()
		{
			// Assigned through the field so the TargetLocation setter, which rebuilds the list and
			// invalidates reviews, does not run before MainDocument exists.
			_targetLocation = LibraryServerName;

			// DocumentType must exist before MainDocument receives it and before
			// DefineConformanceReviews, which returns early while it is null.
			DocumentType = new DocumentTypeViewModel(this);
			MainDocument = new PublishedDocumentViewModel(MainViewModel.Instance.CAEXDocument, this)
			{
				IsMainDocument = true
			};
			DocumentType.CalculateDocumentType();
			MainDocument.DocumentType = DocumentType;
			CheckRecommendations = true;
			CheckAutomationMLConformance = true;

			// Called directly because the setter above skips it when the base already reports
			// true; on a repeated call it only updates applicability.
			DefineConformanceReviews();
			DefineDocumentIdentification();
			DocumentType.DocumentIdentification = MainDocument.DocumentIdentification;
			// Requires ConformanceReviews, which the call above has created, because Invalidate
			// iterates it.
			Invalidate();

			// Hides reviews that do not apply; every later change to IsApplicable is followed by a
			// Refresh so the filter is reapplied.
			ConformanceReviewCollection.Filter = o => ((ConformanceViewModel)o).IsApplicable;

			// Tries Library, then LibraryCollection, then Example, so the first possible type
			// wins; each setter selects its type and schedules the list build only when it
			// switches to true.
			IsLibraryType = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library);

			if (!IsLibraryType)
			{ 
				IsLibraryCollection = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.LibraryCollection);

				if (!IsLibraryCollection)
				{
					IsExample = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Example);
				}
			}
		}

		public PublishingViewModel(CAEXDocument document, bool signing)
		{
			// DocumentType is assigned inside the initializer, so this view model and the main
			// document share one DocumentTypeViewModel instance.
			MainDocument = new PublishedDocumentViewModel(document, this) { IsMainDocument = true, Signing = signing, Name = document.CAEXFile.FileName, DocumentType = DocumentType = new DocumentTypeViewModel(this) };
			DocumentType.PossibleDocumentType = DocumentTypeEnum.Library;
			DocumentType.SelectedDocumentType = DocumentTypeEnum.Library;
			// Writes the field rather than the property, so no document list build is scheduled
			// and no conformance reviews are defined; RepublishLibraryDocument builds the list
			// itself.
			_isLibraryType = true;
		}

		protected override Aml.Engine.Services.Model.AccessRightsEnum AccessMode
		{
			get { return Aml.Engine.Services.Model.AccessRightsEnum.WriteAccess; }
		}

		/// <summary>
		/// A changed value redefines which reviews apply; setting the same value does nothing.
		/// </summary>
		public override bool CheckAutomationMLConformance
		{
			set
			{
				if (value != CheckAutomationMLConformance)
				{
					base.CheckAutomationMLConformance = value;
					DefineConformanceReviews();
				}
			}
			get { return base.CheckAutomationMLConformance; }
		}

		public bool CheckRecommendations
		{
			get { return _checkRecommendations; }
			set
			{
				Set(ref _checkRecommendations, value);
				// The static copy is updated on every set, even when the value is unchanged.
				RecommendationsAreReviewd = value;
			}
		}

		/// <summary>
		/// The default view is the one WPF bindings use, so the filter and Refresh calls act on
		/// what the dialog shows.
		/// </summary>
		public CollectionView ConformanceReviewCollection
		{
			get { return (CollectionView)CollectionViewSource.GetDefaultView(ConformanceReviews); }
		}

		public ObservableCollection<ConformanceViewModel> ConformanceReviews
		{
			get { return _conformanceReviews; }
			set { Set(ref _conformanceReviews, value); }
		}

		public DocumentTypeViewModel DocumentType { get; set; }

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				Set(ref _errorMessage, value);
				// The two messages are mutually exclusive: a non-empty error clears the success
				// text. Null or empty leaves the other untouched, so the two setters do not bounce
				// between each other.
				if (!String.IsNullOrEmpty(value))
				{
					SuccessMessage = "";
				}
			}
		}

		public bool IsExample
		{
			get { return _isExample; }
			set
			{
				// Deselecting is ignored while the type cannot be chosen; selecting works only if
				// Example is a possible type, and only a change to true switches the type.
				if (!value && !DocumentType.CanSelect)
					return;

				if (DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Example) && Set(ref _isExample, value) && _isExample)
				{
					SetDocumentType(DocumentTypeEnum.Example);
					// BeginInvoke queues the rebuild on the dispatcher, so the setter returns
					// before the document list is recreated.
					Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Task>(CreateDocumentListAsync));
				}
			}
		}

		public bool IsLibraryCollection
		{
			get { return _isLibraryCollection; }
			set
			{
				// Same rules as IsExample, applied to the LibraryCollection type.
				if (!value && !DocumentType.CanSelect)
					return;

				if (DocumentType.IsPossibleDocumentType(DocumentTypeEnum.LibraryCollection) && Set(ref _isLibraryCollection, value) && _isLibraryCollection)
				{
					SetDocumentType(DocumentTypeEnum.LibraryCollection);
					Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Task>(CreateDocumentListAsync));
				}
			}
		}

		public bool IsLibrarySelected
		{
			// Reflects the type actually selected in DocumentType, not the IsLibraryType flag.
			get { return DocumentType.SelectedDocumentType == DocumentTypeEnum.Library; }
		}

		public bool IsLibraryType
		{
			get { return _isLibraryType; }
			set
			{
				// Same rules as IsExample, except that any change also raises CanSign on the main
				// document.
				if (!value && !DocumentType.CanSelect)
					return;

				if (DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && Set(ref _isLibraryType, value))
				{
					if (_isLibraryType)
					{
						SetDocumentType(DocumentTypeEnum.Library);
						Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Task>(CreateDocumentListAsync));
					}
					// Raised on any change of the flag, so bindings to CanSign re-read it when the
					// library choice flips.
					MainDocument.RaisePropertyChanged(nameof(PublishedDocumentViewModel.CanSign));
				}
			}
		}

		public bool IsValidDocument
		{
			get { return _isValidDocument; }
			set { Set(ref _isValidDocument, value); }
		}

		public PublishedDocumentViewModel MainDocument { get; private set; }

		public bool NotAvailable
		{
			get { return _notAvailable; }
			set { Set(ref _notAvailable, value); }
		}

		public ICommand PublishCommand
		{
			// Commands are created lazily and cached. The review command field stays null until
			// something reads its property, which is why the later calls use ?. on it.
			get { return _publishCommand ?? (_publishCommand = new RelayCommand<object>(PublishCommandExecute, PublishCommandCanExecute)); }
		}

		public ICommand ReviewConventionsCommand
		{
			get { return _reviewConventionsCommand ?? (_reviewConventionsCommand = new RelayCommand<object>(ReviewConventionsCommandExecute, ReviewConventionsCommandCanExecute)); }
		}

		public string SuccessMessage
		{
			get { return _successMessage; }
			set
			{
				Set(ref _successMessage, value);
				if (!String.IsNullOrEmpty(value))
				{
					ErrorMessage = null;
				}
			}
		}

		public string TargetLocation
		{
			get { return _targetLocation; }
			set
			{
				// Ignored until MainDocument exists.
				if (MainDocument == null) return;
				// Reviews are invalidated only when a previous location existed. For example,
				// changing null to "A" keeps the review results, while changing "A" to "B"
				// discards them.
				var hasOriginalValue = _targetLocation != null;
				if (Set(ref _targetLocation, value))
				{
					Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Task>(CreateDocumentListAsync));
					MainDocument.DocumentIdentification.CreateFileName(DocumentType);
					if (hasOriginalValue)
					{
						Invalidate();
					}
				}
			}
		}

		protected override void CancelCommandExecute(object parameter)
		{
			base.CancelCommandExecute(parameter);
		}

		protected override void ServerSelectionDone()
		{
			base.ServerSelectionDone();

			// Goes through the TargetLocation setter, so choosing a server rebuilds the list and
			// regenerates the file name.
			TargetLocation = LibraryServerName;
		}


		/// <summary>
		/// Dialog-free counterpart of PublishStarted for a library. It stops at the first failure
		/// and returns false with the details, or returns (true, "") after the catalog upload
		/// succeeds.
		/// </summary>
		internal async Task<(bool Success, string Details)> RepublishLibraryDocument()
		{
			if (MainDocument == null)
				return (false, ErrorMessage);

			await UpdateDocumentListAsync();
			
			if (MainDocument.HasErrors)
				return (false, MainDocument.Message);
					
			_currentProduct = null;
			var taskProtokoll = new PublishTaskViewModel(this);
			// No dialog is shown here; the task view model is initialised only so
			// PublishToLibraryServerAsync can read its LibCatalog state.
			await taskProtokoll.InitializeTaskState();

			VersionReferenceBuilder builder = new VersionReferenceBuilder(DocumentsToPublish.ToList());
			builder.BuildVersionReferences();
			// Any text in the builder report counts as a failure here, unlike in PublishStarted.
			if (builder.Report.Length > 0)
			{
				return (false, builder.Report.ToString());
			}

			if (DocumentsToPublish.Any(d => d.HasErrors))
			{
				ErrorMessage = DocumentsToPublish.First(d => d.HasErrors).Message;
				return (false, ErrorMessage);
			}

			foreach (var publishedDocument in DocumentsToPublish.Where(d => d.ToBePublished))
			{
				NameValueCollection signatures = new NameValueCollection();
				if (MainDocument.Signing)
				{
					// Clears the wait cursor while signing, since signing may open a dialog, then
					// restores it afterwards.
					Mouse.OverrideCursor = null;
					var signingResult = await CreateSignatures(publishedDocument);
					Mouse.OverrideCursor = Cursors.Wait;
					signatures = signingResult.Signatures;
					if (!signingResult.Success)
						return (false, ErrorMessage);
				}
				// The main document is therefore handed to PublishDocumentAsync with ToBePublished
				// set to false.
				if (publishedDocument.IsMainDocument)
					publishedDocument.ToBePublished = false;
				var publishResult = await PublishToLibraryServerAsync(publishedDocument, taskProtokoll, signatures);
				if (!publishResult.Target.Success)
				{
					ErrorMessage = publishResult.Target.Details;
					return (false, ErrorMessage);
				}
				if (!publishResult.Classes.Success)
				{
					ErrorMessage = publishResult.Classes.Details;
					return (false, ErrorMessage);
				}
			}

			// The catalog is uploaded once, after all documents; a non-empty message means it
			// failed.
			var msg = await SelectedServer.UploadLibraryCatalogAsync();
			if (!String.IsNullOrEmpty(msg))
			{
				ErrorMessage = msg;
				return (false, msg);
			}
			return (true, "");
		}


		private async Task CreateDocumentListAsync()
		{
			// When the connection flag reports failure, the list is left untouched and
			// NotAvailable informs the view.
			if (!AMLLibraryServerConfiguration.Instance.ConnectionFailed)
			{
				NotAvailable = false;
				await UpdateDocumentListAsync();
			}
			else
				NotAvailable = true;
		}

		/// <summary>
		/// Resolves the signing product once per run, trying server-stored signature data first and
		/// the signing dialog second. It then signs every library in the document's CAEXFile.
		/// Detached signatures are returned keyed by library name. An empty signature aborts the
		/// run and returns an empty collection, and the signing service is unregistered on both
		/// exit paths.
		/// </summary>
		private async Task<(NameValueCollection Signatures, bool Success)> CreateSignatures(PublishedDocumentViewModel document)
		{
			var signCollection = new NameValueCollection();
			if (_currentProduct == null)
			{
				if (SelectedServer.HasSignatureData)
				{
					(Product Product, string Details) resultTuple = await SelectedServer.LoadSignatureData();
					// A load that yields no product falls through to the signing dialog below.
					_currentProduct = resultTuple.Item1;
				}
				if (_currentProduct == null)
				{
					SignatureViewModel signatureViewModel = new SignatureViewModel();
					new SigningDialog(signatureViewModel).ShowDialog();
					if (signatureViewModel.Result == System.Windows.Forms.DialogResult.OK)
					{
						_currentProduct = signatureViewModel.Product;
						_embedSignature = signatureViewModel.EmbedSign;
					}
					else
					{
						ErrorMessage = "Signing canceled.";
						return (signCollection, false);
					}
				}
			}
			// Covers a server result or dialog that supplied no product.
			if (_currentProduct == null)
				return (signCollection,false);
			var signer = ECDSASigningService.Register();
            foreach (var library in document.CAEXDocument.CAEXFile)
            {
				string signature;
	            if (_embedSignature)
                    signature = signer.CreateSignature(library, _currentProduct.PrivateKey, _currentProduct.Name, _currentProduct.PublicKey);
	            else
	            {
		            // Removes any embedded signature header before computing the detached
		            // signature.
		            CAEXSignatureHeader.DeleteSignature(library);
		            signature = signer.ComputeSignature(library, _currentProduct.PrivateKey, _currentProduct.Name);
                    // The indexer replaces earlier values, so a later library with the same name
                    // overwrites the entry.
                    signCollection[library.Name] = signature;
	            }

                if (String.IsNullOrEmpty(signature))
                {
                    ErrorMessage = "Library " + library.Name + " could not be signed";
					ECDSASigningService.UnRegister();
                    return (new NameValueCollection(), false);

                }
            }
			ECDSASigningService.UnRegister();
			return (signCollection, true);
		}

		/// <summary>
		/// The first call builds six reviews in a fixed order and subscribes each one to
		/// CheckCompleted once. Later calls update the reviews by position, so indexes 1 to 5 must
		/// stay in step with the initializer order. The naming, versioning and model reviews apply
		/// only when Library is a possible type and conformance checking is on.
		/// </summary>
		private void DefineConformanceReviews()
		{
			if (DocumentType == null)
				return;

			if (ConformanceReviews == null)
			{
				ConformanceReviews = new ObservableCollection<ConformanceViewModel>
				{
					new StandardConformance
					{
						// The standard review at index 0 is always applicable and is never changed
						// afterwards.
						IsApplicable = true
					},
					new NamingConformance
					{
						IsApplicable = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && CheckAutomationMLConformance
					},
					new VersioningConformance
					{
						IsApplicable = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && CheckAutomationMLConformance
					
					},
					new StructureConformance
					{
						IsApplicable = CheckAutomationMLConformance
					},
					new SelfIdentificationConformance
					{
						IsApplicable = CheckAutomationMLConformance
					},
					new ModelConformance
					{
						IsApplicable = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && CheckAutomationMLConformance
					}
				};
				foreach (var conformance in ConformanceReviews)
				{
					conformance.CheckCompleted += Review_CheckCompleted;
				}
			}
			else
			{
				ConformanceReviews[1].IsApplicable = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && CheckAutomationMLConformance;
				ConformanceReviews[2].IsApplicable = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && CheckAutomationMLConformance;
				ConformanceReviews[3].IsApplicable = CheckAutomationMLConformance;
				ConformanceReviews[4].IsApplicable = CheckAutomationMLConformance;
				ConformanceReviews[5].IsApplicable = DocumentType.IsPossibleDocumentType(DocumentTypeEnum.Library) && CheckAutomationMLConformance;
			}
			ConformanceReviewCollection.Refresh();
		}

		private void DefineDocumentIdentification()
		{
			// Without a read-only server the identification keeps its defaults and no file name is
			// generated here.
			if ((AMLLibraryServerConfiguration.ReadOnlyServer == null))
				return;
			// Writes the default producer into the shared server configuration, so it persists
			// beyond this dialog.
			if(AMLLibraryServerConfiguration.IsAMLFileServer && String.IsNullOrEmpty(AMLLibraryServerConfiguration.ReadOnlyServer.Producer))
				AMLLibraryServerConfiguration.ReadOnlyServer.Producer = "AutomationML";
			
			MainDocument.DocumentIdentification.Producer = AMLLibraryServerConfiguration.ReadOnlyServer.Producer;
			MainDocument.DocumentIdentification.Domain = AMLLibraryServerConfiguration.ReadOnlyServer.Domain;
			MainDocument.DocumentIdentification.CreateFileName(DocumentType);
		}

		/// <summary>
		/// Disables publishing until the reviews run again, and empties each review's collected
		/// results; the protocol is null until a review run assigns it.
		/// </summary>
		private void Invalidate()
		{
			IsValidDocument = false;
			ConformanceReviews.ToList().ForEach(c =>
				{
					c.IsValid = false;
					c.ReviewProtokoll?.Reviews?.Clear();
				});
		}

		private bool PublishCommandCanExecute(object parameter)
		{
			// A library that is already listed or published cannot be published again from the
			// dialog; any other document needs ToBePublished and a valid review result.
			if (IsLibraryType)
			{
				if (MainDocument.IsListed || MainDocument.IsPublished)
				{
					return false;
				}
			}
			return MainDocument.ToBePublished &&IsValidDocument;
		}

		private void PublishCommandExecute(object parameter)
		{
			ErrorMessage = "";
			SuccessMessage = "";
			var taskProtokoll = new PublishTaskViewModel(this);
			// Both handlers are attached before ShowDialog because it blocks. The actual
			// publishing runs in PublishStarted once the protocol dialog starts the task.
			var protokollDialog = new PublishTaskProtocoll(taskProtokoll) { Owner = View };
			protokollDialog.Loaded += TaskProtocolLoaded;
			taskProtokoll.Started += PublishStarted;
			protokollDialog.ShowDialog();
		}

		private async void TaskProtocolLoaded(object sender, EventArgs e)
		{
			var data = ((PublishTaskProtocoll)sender).DataContext as PublishTaskViewModel;
			// Initialises the task items once the protocol dialog has loaded, before publishing
			// can start.
			await data.InitializeTaskState();
		}

		/// <summary>
		/// Runs the interactive publish and records each step in the protocol items: versioning,
		/// signing, target, class catalog and library catalog. A version-reference report is shown
		/// as an error but stops the run only through a document's HasErrors. A signing failure
		/// breaks the loop but still reaches the catalog check and the cleanup below.
		/// </summary>
		private async void PublishStarted(object sender, EventArgs e)
		{
			ErrorMessage = null;
			SuccessMessage = null;
			var taskProtokoll = sender as PublishTaskViewModel;
			_currentProduct = null;

			var update = false;
			VersionReferenceBuilder builder = new VersionReferenceBuilder(DocumentsToPublish.ToList());
			builder.BuildVersionReferences();
			if (builder.Report.Length > 0)
			{
				ErrorMessage = builder.Report.ToString();
			}

			if (DocumentsToPublish.Any(d => d.HasErrors))
			{
				taskProtokoll.Versioning.SetTaskState(false, "Error");
				ErrorMessage = DocumentsToPublish.First(d => d.HasErrors).Message;
				return;
			}

			if(DocumentsToPublish.Any(d => !d.ToBePublished))
				taskProtokoll.Versioning.SetTaskState(true, "Skipped");
			else
				taskProtokoll.Versioning.SetTaskState(true, "Success");

			foreach (var publishedDocument in DocumentsToPublish.Where(d => d.ToBePublished))
			{
				NameValueCollection signatures = new NameValueCollection();
				// Signing happens only for library content with signing enabled on the main
				// document.
				if (DocumentType.ContentType == AMLFileContentType.Library && MainDocument.Signing)
				{
					(NameValueCollection Signatures, bool Success) resultTuple = await CreateSignatures(publishedDocument);
					signatures = resultTuple.Signatures;
					taskProtokoll.SigningItem.SetTaskState(resultTuple.Success, ErrorMessage);
					if (!resultTuple.Success)
						break;
				}
				var publishResult = await PublishToLibraryServerAsync(publishedDocument, taskProtokoll, signatures);
				taskProtokoll.Target.SetTaskState(publishResult.Target.Success, publishResult.Target.Details);
				taskProtokoll.ClassCatalog.SetTaskState(publishResult.Classes.Success, publishResult.Classes.Details);
				// Remembers whether at least one target upload succeeded; the catalog is uploaded
				// only in that case.
				update |= publishResult.Target.Success;
				if(publishResult.Target.Success && DocumentType.ContentType == AMLFileContentType.Library)
					MainDocument.CAEXDocument.SaveToFile(MainDocument.FilePath, true);
			}

			if (update && taskProtokoll.LibCatalog.Success)
			{
				var msg = await SelectedServer.UploadLibraryCatalogAsync();
				if (!String.IsNullOrEmpty(msg))
				{
					ErrorMessage = msg;
				}
				taskProtokoll.LibCatalog.SetTaskState(true, ErrorMessage);
			}

			// After publishing, the undo history is cleared. For libraries, signatures are
			// refreshed and externals reloaded, with NoUpgrades set only for the duration of that
			// reload.
			MainViewModel.UndoRedoService.RemoveCommands();
			if (IsLibraryType)
			{
				await MainViewModel.Instance.UpdateAllLibrarySignaturesAsync();
				MainViewModel.NoUpgrades = true;
				MainViewModel.Instance.InitializeExternals(MainViewModel.Instance.CAEXDocument, false);
				MainViewModel.NoUpgrades = false;
			}
		}

		/// <summary>
		/// Returns two results: the document upload and the class catalog registration. It first
		/// checks that a server is selected and that a read-only server exists. For libraries it
		/// also checks that the catalog was found and a published URI exists, then registers every
		/// library with its detached signature, which is null when the name is missing from the
		/// collection. The document's IsPublished and IsListed mirror the upload outcome.
		/// </summary>
		private async Task<((bool Success, String Details) Target, (bool Success, String Details) Classes)> PublishToLibraryServerAsync(PublishedDocumentViewModel document, PublishTaskViewModel taskProtokoll, NameValueCollection signatures)
		{
			var publishServer = SelectedServer;
			if (publishServer == null)
			{
				ErrorMessage = "Select a server profile with write access rights!";
				return ((false, ErrorMessage), (false, ""));
			}
			if (AMLLibraryServerConfiguration.ReadOnlyServer == null)
			{
				ErrorMessage = "Could not create a document URL for the published document!";
				return ((false, ErrorMessage), (false, ""));
			}
			if (DocumentType.ContentType == AMLFileContentType.Library)
			{
				if (!taskProtokoll.LibCatalog.Success)
				{
					ErrorMessage = "No library catalog can be found for the registration!";
					return ((false, ErrorMessage), (false, ""));
				}
				if(String.IsNullOrEmpty(document.PublishedUri))
				{
					ErrorMessage = "Could not create a document URL for the published document!";
					return ((false, ErrorMessage), (false, ""));
				}
				foreach (var library in document.CAEXDocument.CAEXFile)
				{
					var catalogResult = await publishServer.PublishLibraryAsync(library, document.Replace, document.PublishedUri, _currentProduct?.PublicKey, signatures[library.Name]);
					// A null first item signals failure, with the second item carrying the
					// message.
					if (catalogResult.Item1 == null)
					{
						ErrorMessage = catalogResult.Item2;
						return ((false, ErrorMessage), (false, ""));
					}
				}
			}

			(bool Success, string Details) registrationResult = (false,"");
			(bool Success, string Details) result;
			if (MainViewModel.Instance.IsContainer)
			{
				MainViewModel.Instance.SaveToContainer();
				result = await publishServer.PublishAMLContainerAsync(document.CAEXDocument, MainViewModel.Instance.AMLContainerEditor.ContainerFilename, document.Replace);
			}
			else
			{
				(result, registrationResult) = await publishServer.PublishDocumentAsync(document.CAEXDocument, DocumentType.ContentType, document.Replace, document.ToBePublished);
			}
			document.IsPublished = result.Success;
			document.IsListed = result.Success;

			if (!document.IsPublished)
			{
				ErrorMessage = result.Details;
				// A failed upload resets the server's library catalog.
				publishServer.ResetLibraryCatalog();
				return (result, registrationResult);
			}

			// The SuccessMessage setter clears ErrorMessage.
			SuccessMessage = "Document published to " + TargetLocation;
			return (result, registrationResult);
		}

		private void Review_CheckCompleted(object sender, EventArgs e)
		{
			var conformance = sender as ConformanceViewModel;
			// Each finished review removes itself; a sender that is not a review still triggers
			// the count check.
			if (conformance != null) _awaitedConformanceReviews.Remove(conformance);

			if (_awaitedConformanceReviews.Count == 0)
			{
				// Validity covers only applicable reviews. When all of them are fully verified,
				// commands are requeried without showing the protocol. Otherwise the protocol
				// dialog is shown modally and the AML file is saved when it closes.
				IsValidDocument = ConformanceReviews.Where(c => c.IsApplicable)
					.All(c => c.IsValid);
				if (ConformanceReviews.Where(c => c.IsApplicable).All(c => c.AllVerified))
				{
					// Makes WPF call PublishCommandCanExecute again now that IsValidDocument has
					// changed.
					CommandManager.InvalidateRequerySuggested();
					return;
				}
				Window dialog = new PublishReviewProtocoll(_reviewProtokollViewModel);
				
				dialog.Owner = View;
				dialog.Closed += delegate
				                 {
					                 MainViewModel.Instance.SaveAMLFile();
				                 };
                dialog.ShowDialog();

				CommandManager.InvalidateRequerySuggested();
			}
		}

		private bool ReviewConventionsCommandCanExecute(object parameter)
		{
			// Needs a finished document list and a valid generated file name.
			return _isUpdateComplete && MainDocument.DocumentIdentification.IsValidFileName;
		}

		private async void ReviewConventionsCommandExecute(object parameter)
		{
			// Loads the catalog through the read-only server first when none is loaded yet, since
			// some reviews may consult it.
			if (AMLLibraryServerConfiguration.LibraryCatalog == null && AMLLibraryServerConfiguration.ReadOnlyServer != null)
			{
				await AMLLibraryServerConfiguration.ReadOnlyServer.LoadLibraryCatalogAsync();
			}
			_reviewProtokollViewModel = new ConformanceReviewProtocollViewModel(this);
			// The awaited list is filled before any review starts, so a review that completes
			// synchronously inside CheckConformance finds its entry. The loop walks a copy because
			// Review_CheckCompleted removes entries while it runs.
			_awaitedConformanceReviews = ConformanceReviews.Where(c => c.IsApplicable).ToList();
			foreach (var confRev in _awaitedConformanceReviews.ToList())
			{
				confRev.ReviewProtokoll = _reviewProtokollViewModel;
				confRev.CheckConformance(MainViewModel.Instance.CAEXDocument, DocumentType);
			}
		}

		private void SetDocumentType(DocumentTypeEnum docType)
		{
			foreach (var confRev in ConformanceReviews)
			{
				// Library-only reviews follow the chosen type here, regardless of
				// CheckAutomationMLConformance.
				if (confRev is ModelConformance m) m.IsApplicable = docType == DocumentTypeEnum.Library;
				else if (confRev is VersioningConformance v) v.IsApplicable = docType == DocumentTypeEnum.Library;
				else if (confRev is NamingConformance n) n.IsApplicable = docType == DocumentTypeEnum.Library;
			}

			DocumentType.SelectedDocumentType = docType;
			MainDocument.DocumentIdentification.CreateFileName(DocumentType);

			ConformanceReviewCollection.Refresh();
		}

		private async Task UpdateDocumentListAsync()
		{
			// Returns early with the flag true when there is no main document; otherwise the flag
			// stays false until the rebuild ends.
			_isUpdateComplete = true;
			if (MainDocument == null) return;
			_isUpdateComplete = false;
			// Republishing has no dialog, so nothing has built the review command.
			_reviewConventionsCommand?.RaiseCanExecuteChanged();
			MainViewModel.Instance.CloseAllExternalViews();
			// Resets the allowed local URIs for the rebuild; only PopulateAllowedLocalUris adds
			// entries.
			NoReferenceToLocals.AllowedLocalUris = new HashSet<string>();
			DocumentsToPublish.Clear();
			DocumentsToPublish.Add(MainDocument);
			MainDocument.ToBePublished = true;
			await MainDocument.SetPublishUri();
			// Non-library documents do not list externals; their version references are resolved
			// into allowed URIs instead.
			if (MainDocument.DocumentType.ContentType != AMLFileContentType.Library)
			{
				await PopulateAllowedLocalUris();
				_isUpdateComplete = true;
				_reviewConventionsCommand?.RaiseCanExecuteChanged();
				return;
			}
			foreach (var externalType in MainDocument.CAEXDocument.CAEXFile.ExternalReference)
			{
				PublishedDocumentViewModel externalDocument;

				if (externalType.IsExtensionReference)
				{
					// Extended documents are loaded for reference but never published themselves.
					externalDocument = new PublishedDocumentViewModel(externalType.Path, this);
					externalDocument.ExternalReference = externalType;
					if (await externalDocument.LoadVersionedDocumentFromServer(MainDocument, false))
					{
						await externalDocument.SetPublishUri();
					}
					externalDocument.ToBePublished = false;
					externalDocument.IsExtendedVersion = true;
					DocumentsToPublish.Add(externalDocument);
					externalDocument.Message = "Extended file is published.";
				}
				else if (externalType.IsVersionReference && !externalType.IsNewVersionReference)
				{
					externalDocument = new PublishedDocumentViewModel(externalType.Path, this);
					externalDocument.ExternalReference = externalType;
					if (await externalDocument.LoadVersionedDocumentFromServer(MainDocument, true))
					{
						await externalDocument.SetPublishUri();
					}
					if (externalDocument.ToBePublished)
					{
						DocumentsToPublish.Add(externalDocument);
						if (externalDocument.IsBranch)
						{
							// A branch is blocked when the main document already holds a reference
							// to a newer version.
							if (MainDocument.CAEXDocument.CAEXFile.ExternalReference.Any(e => e.IsNewVersionReference))
							{
								MainDocument.Message = "The document cannot be published. A newer version of the document has already been published.";
								externalDocument.Message = "A reference to a newer version exists in this document.";
								MainDocument.ToBePublished = false;
							}
							else if (!MainDocument.ToBePublished)
							{
								MainDocument.Message = "The document cannot be published. It has already been published before.";
								externalDocument.Message = "Forward version reference exists in this published document.";
							}
							else
							{
								MainDocument.Message = "Document will be published as a branch version.";
								externalDocument.Message = "Forward version references will be added to this document.";
							}
						}
						else
						{
							externalDocument.Message = "Forward version references of this document will be updated.";
						}
					}

				}
			}
			_isUpdateComplete = true;
			_reviewConventionsCommand?.RaiseCanExecuteChanged();
		}

		private async Task PopulateAllowedLocalUris()
		{
			// For each version reference, a path already on the library server is allowed as it
			// stands. Otherwise the file name is looked up on the server and the reference is
			// rewritten to the returned URI. For example, "C:\libs\Base.aml" is looked up as
			// "Base.aml". A lookup that returns nothing leaves the path unchanged and unlisted.
			foreach (var external in MainDocument.CAEXDocument.CAEXFile.ExternalReference.Where(e => e.IsVersionReference))
			{
				if (AMLLibraryServerConfiguration.IsFromLibraryServer(external.Path, IsExample ? AMLFileContentType.Example : AMLFileContentType.LibraryCollection))
				{
					NoReferenceToLocals.AllowedLocalUris.Add(external.Path);
				}
				else
				{
					string fileName = Path.GetFileName(external.Path);
					string uri = await PublishedDocumentViewModel.LoadVersionedFileFromServer(MainDocument, DocumentType.ContentType, fileName);
					if (!String.IsNullOrEmpty(uri))
					{
						external.Path = uri;
						NoReferenceToLocals.AllowedLocalUris.Add(external.Path);
					}
				}
			}
		}

	}
}
