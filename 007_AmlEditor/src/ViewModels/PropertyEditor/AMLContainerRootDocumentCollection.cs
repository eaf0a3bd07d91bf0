/*
 * Holds the editors of the container's root documents and ties each added editor to the shared
 * AMLContainerEditor. Adding through IList opens the part as a root document, reads its URI, fills
 * its related content and copies relation data from any matching container part entry. Removing
 * one editor or clearing all of them asks first, then deletes each root part and every part listed
 * in its related content from the container.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class AMLContainerRootDocumentCollection : ExpandableObservableCollection<AMLContainerPartEditor>, IList,
        ICollection, IEnumerable
    {
        #region Base class methods

        /// <summary>
        /// Every Add change, whichever path caused it, sets the container editor on the new items,
        /// so items added without IList.Add are still tied to it.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewItems == null)
                return;
            foreach (AMLContainerPartEditor editor in e.NewItems)
                editor.AMLContainerEditor = _amlContainerEditor;
        }

        #endregion

        #region Fields

        private RelayCommand<object> _clearAllCommand;
        private readonly AMLContainerEditor _amlContainerEditor;

        #endregion

        #region Constructors

        public AMLContainerRootDocumentCollection(AMLContainerEditor editor)
        {
            _amlContainerEditor = editor;
            IsExpanded = true;
        }

        #endregion

        #region Properties

        public ICommand ClearAllCommand =>
            _clearAllCommand ??
            (_clearAllCommand = new RelayCommand<object>(ClearAllCommandExecute, ClearAllCommandCanExecute));
        public static bool IsMultipleChoice => false;

        public static bool IsValidator => false;
        #endregion

        #region Methods

        /// <summary>
        /// Returns the count after the call whether or not anything was added; a value that is not
        /// a part editor, or a part that fails to open, adds nothing.
        /// </summary>
        int IList.Add(object value)
        {
            var rootEditor = value as AMLContainerPartEditor;
            if(rootEditor == null)
                return Count;
            // Set first, because the dictionary lookup below goes through
            // rootEditor.AMLContainerEditor.
            rootEditor.AMLContainerEditor = _amlContainerEditor;
            if ((rootEditor.PackagePart =
                    AMLContainerPartEditor.OpenPartFile(_amlContainerEditor, rootEditor, "RootDocument")) == null)
                return Count;
            rootEditor.PartURI = rootEditor.PackagePart.Uri.OriginalString;
            rootEditor.RelatedContent.Update();
            // Builds the dictionary key by trimming slashes, escaping and adding one leading
            // slash, e.g. "/Root Doc.aml" gives "/Root%20Doc.aml".
            string partURL = "/" + Uri.EscapeDataString(rootEditor.PartURI.Trim('/'));
            if (rootEditor.AMLContainerEditor.AMLContainerParts.TryGetValue(partURL, out var root))
            {
                rootEditor.RelatedPartEditor = root.RelatedPartEditor;
                rootEditor.RelationsShipType = root.RelationsShipType;
            }
            base.Add(rootEditor);
            return Count;
        }

        void IList.Remove(object value)
        {
            // Any answer other than No deletes the root document; its parts are removed from the
            // container before the editor leaves this list.
            if (MessageBox.Show("Do you want to delete this root document and all related content?\nThis action can not be reversed!",
                    "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.No)
            {
                RemoveRootDocument((AMLContainerPartEditor) value);
                Remove((AMLContainerPartEditor) value);
            }

            IsExpanded = false;
            IsExpanded = true;
        }
        #endregion

        #region Commands

        private bool ClearAllCommandCanExecute(object parameter)
        {
            return Count > 0;
        }

        private void ClearAllCommandExecute(object parameter)
        {
            if (MessageBox.Show("Do you want to delete all root documents and related content?\nThis action can not be reversed!",
                    "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;
            // RemoveRootDocument does not change this collection, so enumerating it here is
            // allowed; the list is cleared once afterwards.
            foreach (var root in this)
                RemoveRootDocument(root);
            Clear();
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Clears the nested content of the root's own part and deletes that part, then does the
        /// same for each related URI. URIs missing from the dictionary are skipped, and null
        /// entries are removed without being deleted.
        /// </summary>
        private void RemoveRootDocument(AMLContainerPartEditor root)
        {
            if (_amlContainerEditor.AMLContainerParts.TryGetValue(root.PartURI, out var containerPart))
            {
                containerPart.RelatedContent?.ClearAll();
                containerPart.DeletePart();
                _amlContainerEditor.AMLContainerParts.Remove(root.PartURI);
            }
            foreach (var urlPart in root.RelatedContent)
            {
                if (!_amlContainerEditor.AMLContainerParts.TryGetValue(urlPart, out var part))
                    continue;
                if (part != null)
                {
                    part.RelatedContent?.ClearAll();
                    part.DeletePart();
                }
                _amlContainerEditor.AMLContainerParts.Remove(urlPart);
            }
        }

        #endregion
        
    }
}
