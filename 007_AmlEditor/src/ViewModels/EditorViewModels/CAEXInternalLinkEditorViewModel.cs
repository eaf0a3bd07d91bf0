/*
 * Manages the internal-link editor, whose content depends on one of three mutually exclusive
 * attachment modes. The modes cover the selected system unit class itself, the descendants of an
 * object in an instance hierarchy or system unit class library, or the whole CAEX file. Selection
 * changes and mode switches both end in MakeAttachement, which builds the matching
 * CAEXAttachedInternalLinksCollectionEditor or clears the editor when the object does not fit the
 * mode. Setting NoAttachements to true disposes and clears the editor.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// Viewmodel for the internal links
    /// editor.
    /// </summary>
    public class CAEXInternalLinkEditorViewModel : PropertyEditorViewModel
    {
        private bool _attachedToAll;
        private bool _attachedToDescendants;
        private bool _attachedToSelf;
        private bool _noAttachements;

        public CAEXInternalLinkEditorViewModel(MainViewModel instance) : base(instance)
        {
            Name = "Internal Links";
            NoAttachements = true;
        }

        public override bool IsEnabled
        {
            get => true;

            set
            {
            }
        }

        protected override bool ChangeSelectedObject(AMLNodeViewModel? amlNode)
        {
            if (!base.ChangeSelectedObject(amlNode))
                return false;

            if (amlNode == null)
                return false;
            // Nodes other than the main view-model's current selection are skipped, except in the
            // whole-file mode, where every accepted node reaches MakeAttachement.
            if(!(amlNode.CAEXObject).Equals(MainViewModel.Instance.CurrentSelectedObject) && !AttachedToAll)
                return true;
            
            MakeAttachement(amlNode.CAEXObject);
            return true;
        }

        private void MakeAttachement(ICAEXWrapper? caex)
        {
            // With no mode flag set, none of the branches runs and the editor is left as it is.
            if (AttachedToSelf)
            {
                PropertyEditor?.Dispose();
                // Only SystemUnitClassType objects are accepted in this mode; anything else,
                // including null, clears the editor.
                if (caex is not SystemUnitClassType itemHierarchy)
                {
                    PropertyEditor = null;
                    return;
                }
                PropertyEditor = new CAEXAttachedInternalLinksCollectionEditor(itemHierarchy, Expansions, AttachedToSelf);
            }
            else if (AttachedToAll)
            {
                // The whole-file mode ignores caex, and an editor already bound to the document's
                // file is kept as is.
                if (PropertyEditor is CAEXAttachedInternalLinksCollectionEditor attachedEditor && PropertyEditor.CAEXObject != null && (attachedEditor.CAEXObject).Equals(MainViewModel.Instance.CAEXDocument?.CAEXFile))
                    return;
                PropertyEditor = null;
                if (MainViewModel.Instance.CAEXDocument?.CAEXFile != null)
                    PropertyEditor = new CAEXAttachedInternalLinksCollectionEditor(MainViewModel.Instance.CAEXDocument?.CAEXFile, Expansions);
            }
            else if (AttachedToDescendants)
            {
                PropertyEditor?.Dispose();
                // The object's library decides: only objects whose library is an instance
                // hierarchy or a system unit class library get an editor.
                if (!(caex?.Library() is InstanceHierarchyType ||
                      caex?.Library() is SystemUnitClassLibType))
                {
                    PropertyEditor = null;
                    return;
                }
                PropertyEditor = new CAEXAttachedInternalLinksCollectionEditor(caex as CAEXBasicObject, Expansions);
            }
            RaisePropertyChanged("DisplayName");
        }

        public bool NoAttachements
        {
            get => _noAttachements;
            set
            {
                if (_noAttachements == value)
                    return;
                _noAttachements = value;
                // Turning the flag off leaves the editor and the mode flags unchanged.
                if (!_noAttachements)
                    return;
                PropertyEditor?.Dispose();
                PropertyEditor = null;
            }
        }

        public bool AttachedToAll
        {
            get => _attachedToAll;
            set
            {
                if (_attachedToAll == value)
                    return;
                _attachedToAll = value;
                if (_attachedToAll)
                {
                    _attachedToDescendants = false;
                    _attachedToSelf = false;
                    // Passes null because the whole-file mode does not use the argument.
                    MakeAttachement(null);
                }
                RaisePropertyChanged(nameof(AttachedToAll));

            }
        }

        public bool AttachedToDescendants
        {
            get => _attachedToDescendants;
            set
            {
                if (_attachedToDescendants == value)
                    return;
                _attachedToDescendants = value;
                if (_attachedToDescendants)
                {
                    _attachedToAll = false;
                    _attachedToSelf = false;
                    // Without a selected object the flag is stored, but no editor is built yet.
                    if (SelectedObject != null)
                        MakeAttachement(SelectedObject.CAEXObject);
                }
                RaisePropertyChanged(nameof(AttachedToDescendants));
            }
        }

        public bool AttachedToSelf
        {
            get => _attachedToSelf;
            set
            {
                if (_attachedToSelf == value)
                    return;
                _attachedToSelf = value;
                if (_attachedToSelf)
                {
                    _attachedToAll = false;
                    _attachedToDescendants = false;
                    if (SelectedObject != null)
                        MakeAttachement(SelectedObject.CAEXObject);
                }
                RaisePropertyChanged(nameof(AttachedToSelf));
            }
        }

        /// <summary>
        /// "CAEXFile" appears only while the whole-file mode actually has an editor; for example,
        /// it does not appear when no document is loaded.
        /// </summary>
        public override string DisplayName => AttachedToAll && PropertyEditor != null
            ? "CAEXFile"
            : base.DisplayName;

        public override bool HasFieldChooser => false;
    }
}
