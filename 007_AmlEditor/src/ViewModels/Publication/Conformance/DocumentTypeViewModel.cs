/*
 * Decides which publication document types the open AML document allows and which one is selected.
 * CalculateDocumentType inspects MainViewModel.Instance and stores the allowed types as flags in
 * PossibleDocumentType. SelectedDocumentType accepts only values among those flags, and
 * ContentType maps the selection to an AMLFileContentType.
 */
using System.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Editor.MVVMBase;
using Aml.Engine.Resources;
using Aml.Engine.Resources.Files;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class DocumentTypeViewModel : ViewModelBase
    {
        private DocumentTypeEnum _selectedDocumentType;

        public DocumentTypeViewModel(PublishingViewModel publishingViewModel)
        {
            PublishingViewModel = publishingViewModel;
        }

        internal DocumentTypeEnum PossibleDocumentType { get; set; }

        internal void CalculateDocumentType()
        {
            // Branches are tested in order and the first match wins: a container or a document
            // with instance hierarchies is an example, any other CAEXFile content makes a library,
            // and a file with no such content but external references becomes a library
            // collection.
            if (MainViewModel.Instance.IsContainer)
            {
                // In every branch PossibleDocumentType is set first, because the
                // SelectedDocumentType setter ignores values not yet possible.
                PossibleDocumentType = DocumentTypeEnum.Example;
                SelectedDocumentType = DocumentTypeEnum.Example;
            }
            
            else if (MainViewModel.Instance.CAEXDocument.InstanceHierarchy.Any())
            {
                PossibleDocumentType = DocumentTypeEnum.Example;
                SelectedDocumentType = DocumentTypeEnum.Example;
            }
            
            else if (MainViewModel.Instance.CAEXDocument.CAEXFile.Any())
            {
                PossibleDocumentType = DocumentTypeEnum.Library | DocumentTypeEnum.Example;
                SelectedDocumentType = DocumentTypeEnum.Library;
            }
            
            else if (MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Any())
            {
                PossibleDocumentType = DocumentTypeEnum.LibraryCollection;
                SelectedDocumentType = DocumentTypeEnum.LibraryCollection;
            }
            
            else
            {
                // SelectedDocumentType is left as it was.
                PossibleDocumentType = DocumentTypeEnum.None;
            }
        }

        public bool IsPossibleDocumentType(DocumentTypeEnum documentType)
        {
            // With PossibleDocumentType = Library | Example, asking for Library gives a non-zero
            // AND and returns true.
            return (PossibleDocumentType & documentType) != 0;
        }

        public bool CanSelect => IsPossibleDocumentType(DocumentTypeEnum.Library);

        public bool CanPublish => PossibleDocumentType != 0;

        public DocumentTypeEnum SelectedDocumentType
        {
            get => _selectedDocumentType;
            set
            {
                if (IsPossibleDocumentType(value))
                    Set(ref _selectedDocumentType, value);
            }
        }
        
        /// <summary>
        /// Any value not listed, such as a combined flag, falls back to InstanceBased.
        /// </summary>
        public AMLFileContentType ContentType => _selectedDocumentType switch
        {
            DocumentTypeEnum.Library => AMLFileContentType.Auto,
            DocumentTypeEnum.Example => AMLFileContentType.InstanceBased,
            DocumentTypeEnum.LibraryCollection => AMLFileContentType.CollectionBased,
            _ => AMLFileContentType.InstanceBased
        };

        public DocumentIdentification DocumentIdentification { get; internal set; }
        
        public PublishingViewModel PublishingViewModel { get; }
    }
}
