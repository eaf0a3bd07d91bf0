/*
 * Backs an attribute panel. When a node from another tree is selected, it roots the shared
 * attribute tree on that node and builds two grid sources: a flat list of every attribute under
 * the root, and a sequence editor over the object's own attributes. It then builds a property
 * editor for the selected attribute type or family. Read-only state is derived from library flags,
 * derived or mirror ancestors and base-class inheritance. Selection reaches this class through the
 * tree's SelectionChanged event (via a weak listener) or through the grid command, which in turn
 * selects the matching tree node. For objects with a refURI to an image, it loads a preview from
 * the AML container or from a file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.ExternalDataEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.XML;
using Aml.Toolkit.Tools;
using Aml.Toolkit.ViewModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;


namespace Aml.Editor.ViewModels.EditorViewModels
{
    public class CAEAttributesEditorViewModel : PropertyEditorViewModel
    {
        private string _message;
        private CAEXAttributeGridSequenceEditor _attribute;
        private RelayCommand<object> _attributeTableSelectionChangedCommand;
        private AMLAttributeTreeViewModel _treeViewModel;
        /// <summary>
        /// Kept in a field so the same listener instance can be handed to RemoveListener when the
        /// tree is replaced.
        /// </summary>
        private DelegatingWeakEventListener _treeViewModelSelectionChanged;
        private ObservableCollection<CAEXAttributeGridEditor> _allAttributes;
        private bool _hasImage;
        private double _imageWidth;
        private double _imageHeight;
        /// <summary>
        /// Shared by every row editor in the flat list; it must be created before LoadAttributes
        /// runs, because the row constructors read it.
        /// </summary>
        private PropertyEditorUpdater _updater;
        private string _copyright;
        /// <summary>
        /// Last grid row passed to ChangeEditor, used to skip repeated selections of the same row.
        /// </summary>
        private CAEXAttributeGridEditor _lastSelected;
        /// <summary>
        /// Node the attribute tree was last rooted on from outside that tree; null means nothing is
        /// selected.
        /// </summary>
        private AMLNodeViewModel _root;
        /// <summary>
        /// Registers the grid columns in display order, then assigns the shared attribute tree
        /// through the TreeViewModel setter so the SelectionChanged listener is installed.
        /// </summary>
        public CAEAttributesEditorViewModel(MainViewModel instance)
            : base(instance)
        {
            Name = "Attributes";
            IsMasterDetail = true;
            FieldSelection = new AttributeFieldSelectionViewModel();
            FieldSelection.AddField("Name");
            FieldSelection.AddField("Description");
            FieldSelection.AddField("Value");
            FieldSelection.AddField("DefaultValue");
            FieldSelection.AddField("Unit");
            FieldSelection.AddField("AttributeDataType");
            FieldSelection.AddField("RefSemantic");
            FieldSelection.AddField("Constraint");
            FieldSelection.AddField("RefAttributeType");
            TreeViewModel = MainViewModel.Instance.AttributeTree;
        }

        /// <summary>
        /// With no root, _root?.Tree gives null, and null == false is false, so nothing is editable
        /// until a root from a writable library exists.
        /// </summary>
        public bool IsEditable =>
            IsEnabled &&
            ((AMLLibraryViewModel)_root?.Tree)?.IsReadonly ==
            false && TreeViewModel?.IsReadonly == false;
        public bool IsReadOnly => !IsEditable;

        /// <summary>
        /// Clears the property editor first. If the root is still selected and is an attribute
        /// family, a family editor is rebuilt. The grids and the tree are only emptied when there
        /// is no root or the root cannot carry attributes.
        /// </summary>
        internal void Reset()
        {

            PropertyEditor = null;
            if (_root?.IsSelected ?? false)
            {
                if (_root.CAEXObject is AttributeFamilyType attrfamily)
                {
                    PropertyEditor = new CAEXCustomTypeAttributeEditor(attrfamily, Expansions, () => IsEnabled,
                    TreeViewModel.IsReadonly, LoadImage);
                }
            }
            if (_root == null || _root.CAEXObject is not IObjectWithAttributes )
            {

                AllAttributes?.Clear();
                Attributes = null;
                TreeViewModel?.ClearAll();
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Without a base-class-capable root, only an attribute with a non-null Master is read
        /// only. Otherwise the attribute is also read only when the panel is not editable or when
        /// the root inherits that attribute.
        /// </summary>
        private bool IsReadOnlyInheritedAttribute(AttributeType at)
        {
            if (TreeViewModel?.Root?.CAEXObject is not IClassWithBaseClassReference iat) return
                at.Master != null;
            return !IsEditable || at.Master != null || iat.IsInherited(at);
        }

        /// <summary>
        /// _root is nulled before Reset so that Reset takes its clearing branch and DisplayName
        /// falls back to "no object selected".
        /// </summary>
        public override void ReInit()
        {
            base.ReInit();
            _root = null;
            Reset();
        }


        internal override AMLNodeViewModel SelectedObject
        {
            get { return base.SelectedObject; }
            set
            {
                // The base value is set first, because EditStateOfSelectedObject reads
                // SelectedObject.
                base.SelectedObject = value;
                IsEnabled = EditStateOfSelectedObject;
            }
        }

        public string Notification
        {
            get => _message;
            set => Set(ref _message, value);
        }

        /// <summary>
        /// Starts from the current IsEnabled, so it can only yield true if the panel is already
        /// enabled. A mirror selection, or any derived or mirror ancestor, gives false. When the
        /// walk reaches the attribute tree, that tree's read-only flag decides. Example: a node
        /// whose grandparent is derived returns false whatever the tree flag says.
        /// </summary>
        private bool EditStateOfSelectedObject
        {
            get
            {
                bool editResult = IsEnabled;
                AMLNodeViewModel parent = SelectedObject?.Parent;

                editResult &= SelectedObject?.IsMirror != true;

                while (editResult && parent != null)
                {
                    if (parent.IsDerived || parent.IsMirror)
                    {
                        editResult = false;
                        break;
                    }

                    parent = parent.Parent;
                    if (parent is AMLAttributeTreeViewModel modelObj)
                    {
                        editResult = !modelObj.IsReadonly;
                    }
                }

                return editResult;
            }
        }

        public CAEXAttributeGridSequenceEditor Attributes
        {
            get => _attribute;
            set
            {
                // Assigning the same instance is a no-op; otherwise the old sequence editor's
                // updater is unsubscribed and the editor cleared before it is replaced.
                if (ReferenceEquals(_attribute, value))
                    return;
                if (_attribute != null)
                {
                    _attribute.Updater?.Unsubscribe();
                    _attribute.Clear();
                }

                _attribute = value;
                RaisePropertyChanged(nameof(Attributes));
            }
        }

        public ObservableCollection<CAEXAttributeGridEditor> AllAttributes
        {
            get => _allAttributes;
            set => Set(ref _allAttributes, value);
        }

        /// <summary>
        /// Created lazily on first access; its CanExecute always returns true.
        /// </summary>
        public ICommand AttributeTableSelectionChangedCommand => _attributeTableSelectionChangedCommand ??= new RelayCommand<object>(AttributeTableSelectionChangedCommandExecute, AttributeTableSelectionChangedCommandCanExecute);

        /// <summary>
        /// Three cases: no root gives "no object selected", a root without attributes gives "not
        /// defined for &lt;name&gt;", any other root gives its plain name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (_root != null)
                {
                    if (_root.CAEXObject is not IObjectWithAttributes)
                    {
                        return "not defined for " + _root.Name;
                    }
                    else
                    {
                        return _root.Name;
                    }
                }
                return "no object selected";
            }
        }

        public bool HasContent => PropertyEditor != null;

        public AMLAttributeTreeViewModel TreeViewModel
        {
            get => _treeViewModel;
            set
            {
                if (ReferenceEquals(_treeViewModel, value))
                {
                    return;
                }

                // The listener is removed from the old tree before the swap so that tree no longer
                // drives this view model.
                if (_treeViewModel != null)
                {
                    GenericWeakEventManager.RemoveListener(_treeViewModel, "SelectionChanged", _treeViewModelSelectionChanged);
                    _treeViewModel = null;
                }

                _treeViewModel = value;

                if (_treeViewModel != null)
                {
                    _treeViewModelSelectionChanged = new DelegatingWeakEventListener(TreeViewModelSelectionChanged);
                    GenericWeakEventManager.AddListener(_treeViewModel, "SelectionChanged", _treeViewModelSelectionChanged);
                }

                RaisePropertyChanged(nameof(TreeViewModel));
                RaisePropertyChanged(nameof(HasContent));
            }
        }

        public double ImageWidth
        {
            get => _imageWidth;
            set => Set(ref _imageWidth, value);
        }

        public double ImageHeight
        {
            get => _imageHeight;
            set => Set(ref _imageHeight, value);
        }

        public bool HasImage
        {
            get => _hasImage;

            set => Set(ref _hasImage, value);
        }

        /// <summary>
        /// Plain auto-property with no notification; LoadImage raises ImageSource changes
        /// explicitly after setting it.
        /// </summary>
        public BitmapImage ImageSource { get; set; }

        internal void SelectNode(AMLNodeViewModel amlNode)
        {
            ChangeSelectedObject(amlNode);
        }

        /// <summary>
        /// Image and notification state are cleared before the base call so a stale preview never
        /// survives a selection change. Returns false when the base rejects the node, or when the
        /// current root is reselected.
        /// </summary>
        protected override bool ChangeSelectedObject(AMLNodeViewModel amlNode)
        {
            Notification = null;
            ImageSource = null;
            HasImage = false;
            Copyright = null;
            if (!base.ChangeSelectedObject(amlNode))
            {
                return false;
            }

            // Reselecting the current root drops the property editor, unless the root is itself an
            // attribute type.
            if (_root != null && ReferenceEquals(_root, amlNode) && amlNode.CAEXObject is not AttributeTypeType)
            {
                PropertyEditor = null;
                return false;
            }

            // True when the node comes from a different tree than the attribute tree, i.e. from
            // the main object trees rather than from an attribute row.
            var clearEditor = !ReferenceEquals(amlNode?.Tree, TreeViewModel);
            if (TreeViewModel != null && !ReferenceEquals(TreeViewModel.Root, amlNode) && clearEditor && amlNode != null)
            {
                _root = amlNode;
                // _root is set before this check, so for an object without attributes the Reset
                // shows "not defined for <name>".
                if (amlNode.CAEXObject is not IObjectWithAttributes objecy)
                {
                    Reset();
                }
                else
                {
                    TreeViewModel.SetRoot(amlNode);
                    TreeViewModel.IsActive= true;
                    // Read only when the node is derived, lies in a read-only library, has no
                    // tree, or its library view is read only.
                    TreeViewModel.IsReadonly = amlNode.IsDerived || MainViewModel.IsElementInReadonlyLibrary(amlNode.CAEXObject) || _root.Tree == null ||
                                               ((AMLLibraryViewModel)_root.Tree).IsReadonly;
                    // An object that its parent inherits through a base-class reference is also
                    // read only.
                    if (amlNode.Parent?.CAEXObject is IClassWithBaseClassReference iuat && iuat.IsInherited(objecy as CAEXBasicObject))
                    {
                        TreeViewModel.IsReadonly = true;
                    }

                    // The grids are built before the property editor is created. For
                    // non-attribute-type roots, clearEditor is always true here, so Reset just
                    // nulls the editor or rebuilds an attribute-family editor.
                    CreateAttributeTreeGrid(objecy);
                    if (objecy is AttributeTypeType attributeTypeType)
                    {
                        PropertyEditor = new CAEXCustomTypeAttributeEditor(attributeTypeType, Expansions, () => IsEnabled,
                            TreeViewModel.IsReadonly, LoadImage);
                    }
                    else if (clearEditor)
                    {
                        Reset();
                    }
                }
            }
            else if (clearEditor)
            {
                Reset();
            }
            else if (TreeViewModel != null)
            {
                // Attribute changed
                var attributeTypeType = amlNode?.CAEXObject as AttributeTypeType;
                // Only AttributeType instances get the inheritance check; other attribute type
                // types use just the tree's read-only flag.
                if (attributeTypeType is AttributeType attributeType)
                {
                    PropertyEditor = new CAEXCustomTypeAttributeEditor(attributeTypeType, Expansions, () => IsEnabled,
                        IsReadOnlyInheritedAttribute(attributeType) || TreeViewModel.IsReadonly, LoadImage);
                }
                else
                {
                    PropertyEditor = new CAEXCustomTypeAttributeEditor(attributeTypeType, Expansions, () => IsEnabled,
                        TreeViewModel.IsReadonly, LoadImage);
                }

                // Runs after the editor is built, because LoadImage reads
                // PropertyEditor.CAEXObject.
                LoadImage();
            }

            // Dependent bindings are refreshed together at the end, once every state change above
            // is complete.
            RaisePropertyChanged(nameof(IsEditable));
            RaisePropertyChanged(nameof(IsReadOnly));
            RaisePropertyChanged(nameof(IsEnabled));
            RaisePropertyChanged(nameof(HasContent));
            RaisePropertyChanged(nameof(DisplayName));
            RaisePropertyChanged(nameof(Attributes));
            return true;
        }

        /// <summary>
        /// The flat list and the sequence editor each get their own updater. The CollectionChanged
        /// hook mirrors additions and removals in the sequence into AllAttributes.
        /// </summary>
        private void CreateAttributeTreeGrid(IObjectWithAttributes oat)
        {
            _updater = new PropertyEditorUpdater(Expansions);
            AllAttributes =
                new ObservableCollection<CAEXAttributeGridEditor>(LoadAttributes());
            Attributes = new CAEXAttributeGridSequenceEditor(PropertyEditor, new PropertyEditorUpdater(Expansions), oat.Attribute,
                args => IsReadOnlyInheritedAttribute(args) || TreeViewModel.IsReadonly,
                 () => IsEnabled);
            Attributes.CollectionChanged += Attributes_CollectionChanged;
        }

        /// <summary>
        /// Lazily builds a row editor for each distinct model child under the tree root, wrapping
        /// every node with AttributeType.Constructor. Each row gets RebuildAttributeList as its
        /// ReArrange callback. The read-only check runs when the sequence is enumerated, not when
        /// it is created. A root without attributes yields an empty sequence.
        /// </summary>
        private IEnumerable<CAEXAttributeGridEditor> LoadAttributes()
        {
            var wrapper = TreeViewModel?.Root?.CAEXObject;
            if (wrapper is IObjectWithAttributes oat)
            {
                return TreeViewModel.ModelChilds(TreeViewModel.Root, true).Distinct().Select(s =>
                    new CAEXAttributeGridEditor(_updater, (AttributeTypeType)AttributeType.Constructor(s),
                        () => IsEnabled,
                        IsReadOnlyInheritedAttribute(AttributeType.Constructor(s)) || TreeViewModel.IsReadonly)
                    { Parent = oat, ReArrange = RebuildAttributeList });
            }
            return Enumerable.Empty<CAEXAttributeGridEditor>();
        }

        /// <summary>
        /// Only acts when two or more rows share the editor's CaexName. Each of those rows that is
        /// not overridden is then removed. Example: two "Length" rows, one overridden, leave only
        /// the overridden one.
        /// </summary>
        private void RebuildAttributeList(CAEXAttributeGridEditor editor)
        {
            List<CAEXAttributeGridEditor> attributes = AllAttributes.Where(a => a.CaexName == editor.CaexName).ToList();
            if (attributes.Count <= 1) return;
            foreach (CAEXAttributeGridEditor attribute in attributes.Where(attribute => !attribute.IsOverridden))
            {
                AllAttributes.Remove(attribute);
            }
        }


        /// <summary>
        /// Add appends the new rows. Remove deletes rows that are in AllAttributes; when a removed
        /// row is not found there, the whole list is reloaded from the tree. Replace, Move and
        /// Reset actions are ignored.
        /// </summary>
        private void Attributes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (CAEXAttributeGridEditor attr in e.NewItems.OfType<CAEXAttributeGridEditor>())
                    {
                        AllAttributes.Add(attr);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

                    { 
                        if (e.OldItems == null)
                            break;
                        foreach (CAEXAttributeGridEditor attr in e.OldItems.OfType<CAEXAttributeGridEditor>())
                        {
                            if (!AllAttributes.Contains(attr))
                            {
                                // The list is rebuilt in place rather than reassigned, so bindings
                                // to the existing collection stay attached.
                                AllAttributes.Clear();
                                foreach (CAEXAttributeGridEditor a in LoadAttributes())
                                {
                                    AllAttributes.Add(a);
                                }
                                continue;
                            }
                            AllAttributes.Remove(attr);
                        }
                        
                    }
                    break;
            }
        }

        public string Copyright
        {
            get
            {
                return _copyright;
            }
            set
            {
                Set(ref _copyright, value);
            }
        }

        /// <summary>
        /// Resets the preview, then looks for the first refURI attribute of the edited object. If
        /// none exists, the object itself is used when it is named "refURI"; the as-cast leaves
        /// null for non-AttributeType objects, which the next check returns on.
        /// </summary>
        private void LoadImage()
        {
            HasImage = false;
            Notification = "";

            if (PropertyEditor?.CAEXObject is not IObjectWithAttributes iat)
            {
                return;
            }

            var attribute = iat.Attribute.FirstOrDefault(at => AutomationMLBaseAttributeTypeLib.IsRefUri(at));
            if (attribute == null)
            {
                if (iat is CAEXObject { Name: "refURI" })
                {
                    attribute = iat as AttributeType;
                }
                else
                {
                    return;
                }

            }
            if (attribute == null)
            {
                return;
            }
            RefURIAttributeType refUriAttributeType = new RefURIAttributeType(attribute.Node);
            // Only references whose file extension maps to an image MIME type are previewed.
            if (!IsImageRef(refUriAttributeType))
            {
                return;
            }
            AnyReference refFile = new AnyReference(refUriAttributeType);
            // Container parts are read through the package; anything else is treated as a URI.
            if (ExternalDataWithMimeTypeEditorViewModel.IsPartInAMLContainer(
                    refUriAttributeType.Value,
                    AutomationMLContainer.RelationshipType.AnyContent, out System.IO.Packaging.PackagePart part))
            {
                using (var streamThumbnail = part.GetStream())
                {
                    try
                    {
                        // The part stream is copied into a memory stream because the part stream
                        // is disposed when the using block ends. OnLoad decodes the full image at
                        // EndInit, and Freeze makes the bitmap usable from other threads.
                        var ms = new System.IO.MemoryStream();
                        streamThumbnail.CopyTo(ms);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = ms;
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        bitmap.Freeze();
                        ImageSource = bitmap;
                        HasImage = true;
                        ImageWidth = bitmap.Width;
                        ImageHeight = bitmap.Height;
                        Copyright = refUriAttributeType.Copyright;
                        RaisePropertyChanged(nameof(ImageSource));
                    }
                    catch (Exception ex)
                    {
                        // A decode failure shows the broken-link icon at a fixed 30 by 30 size,
                        // with the exception message as the notification.
                        Notification = ex.Message;
                        ImageSource = BrokenLinkImage;
                        HasImage = true;
                        ImageWidth = 30;
                        ImageHeight = 30;
                        RaisePropertyChanged(nameof(ImageSource));
                    }
                }
            }
            else
            {
                try
                {
                    // The existence check applies only to file references; other URIs go straight
                    // to BitmapImage and fail into the catch block.
                    if (refUriAttributeType.IsFile() && !System.IO.File.Exists(refFile.InputFile))
                    {
                        Notification = "File not found";
                        ImageSource = BrokenLinkImage;
                        HasImage = true;
                        ImageWidth = 30;
                        ImageHeight = 30;
                        RaisePropertyChanged(nameof(ImageSource));
                        return;
                    }
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new System.Uri(refFile.InputFile);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    ImageSource = bitmap;
                    HasImage = true;
                    ImageWidth = bitmap.Width;
                    ImageHeight = bitmap.Height;
                    Copyright = refUriAttributeType.Copyright;
                    RaisePropertyChanged(nameof(ImageSource));
                }
                catch (Exception ex)
                {
                    Notification = ex.Message;
                    ImageSource = BrokenLinkImage;
                    HasImage = true;
                    ImageWidth = 30;
                    ImageHeight = 30;
                    RaisePropertyChanged(nameof(ImageSource));
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances; a relative pack resource URI inside the editor
        /// assembly.
        /// </summary>
        private static BitmapImage BrokenLinkImage { get;  } = new(new Uri("/AMLEditor;component/Resources/Images/BrokenlinktoFile.png", UriKind.Relative));
        
        /// <summary>
        /// An empty path gives false. Otherwise the extension is looked up in the MIME map, and any
        /// returned type containing "image" qualifies, for example a .png path when the map lists
        /// image/png.
        /// </summary>
        private bool IsImageRef(RefURIAttributeType refURIAttributeType)
        {
            if (string.IsNullOrEmpty(refURIAttributeType.FilePath))
                return false;
            return MimeType.MimeTypeMap.GetMimeType(System.IO.Path.GetExtension(refURIAttributeType.FilePath)).
                    Any(m => m.Contains("image"));
        }

        private bool AttributeTableSelectionChangedCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Ignores anything but selection events from a XamTreeGrid while a tree root exists. A
        /// selected row switches the editor. Without one, the active cell's row is used unless it
        /// equals the last selection. With neither, all tree and grid selection is cleared.
        /// </summary>
        private void AttributeTableSelectionChangedCommandExecute(object parameter)
        {

            if (parameter is not SelectedItemsChangedEventArgs args) return;
            if (args.Source is not XamTreeGrid grid) return;
            if (TreeViewModel?.Root == null) return;
            if (grid.SelectedDataItem is CAEXAttributeGridEditor editor)
            {
                ChangeEditor(editor);
            }
            else
            {
                if (grid.ActiveCell != null)
                {
                    CAEXAttributeGridEditor attribute = grid.ActiveCell?.Record.DataItem as CAEXAttributeGridEditor;
                    if (attribute == null) return;
                    if (!ReferenceEquals(attribute, _lastSelected))
                    {
                        ChangeEditor(attribute);
                    }
                    return;
                }
                TreeViewModel.ClearSelections();
                grid.ActiveRecord = null;
            }
        }

        /// <summary>
        /// Repeats of the same row, by Equals, are skipped. The work runs synchronously through the
        /// current thread's dispatcher. The row's CAEX node is selected in the attribute tree; a
        /// mirror or derived node disables the panel and the row, otherwise IsEnabled is recomputed
        /// from the selection's ancestry.
        /// </summary>
        internal void ChangeEditor(CAEXAttributeGridEditor editor)
        {
            if ( _lastSelected is {} && _lastSelected.Equals(editor))
                return;
            _lastSelected = editor;
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                AMLNodeViewModel idx = TreeViewModel?.SelectCaexNode(editor.CAEXObject.Node, true, true, false, false, false);
                if (idx != null)
                {
                    if (idx.IsMirror || idx.IsDerived)
                    {
                        IsEnabled = false;
                        editor.IsEditable = false;
                        RaisePropertyChanged(nameof(IsEditable));
                        RaisePropertyChanged(nameof(IsReadOnly));
                        return;
                    }
                }
                IsEnabled = EditStateOfSelectedObject;
            });
        }

        /// <summary>
        /// IsEditable and IsReadOnly depend on IsEnabled, so both are re-raised on every
        /// assignment.
        /// </summary>
        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            set
            {
                base.IsEnabled = value;
                RaisePropertyChanged(nameof(IsEditable));
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// When IsReactive is set, tree selections are only followed while SelectTreeNode is true.
        /// The event's source node is used when available, else the tree root.
        /// </summary>
        private void TreeViewModelSelectionChanged(object sender, EventArgs e)
        {
            if (IsReactive && !SelectTreeNode)
            {
                return;
            }
            var amlEventArgs = e as AmlNodeEventArgs;
            ChangeSelectedObject(amlEventArgs?.Source ?? TreeViewModel?.Root);
        }

        /// <summary>
        /// Gate for TreeViewModelSelectionChanged when the view model is reactive.
        /// </summary>
        internal bool SelectTreeNode { get; set; }
    }
}
