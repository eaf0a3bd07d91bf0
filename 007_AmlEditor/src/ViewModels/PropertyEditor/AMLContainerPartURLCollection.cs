/*
 * Keeps the list of part URIs shown in the property editor, either for the container's root-level
 * content (when no root part editor is given) or for the content related to one root document.
 * Through ICustomTypeDescriptor each entry becomes its own ContainerPartDescriptor row, found by
 * index. The add command opens a new part of the chosen relation and then re-reads the matching
 * content list from the container. Removing one entry or clearing all asks for confirmation, then
 * deletes the part and drops it from AMLContainerEditor.AMLContainerParts, a dictionary keyed by
 * URI that this list must stay in step with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.PropertyEditor.Descriptors;
using Aml.Engine.AmlObjects;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class AMLContainerPartURLCollection : ExpandableObservableCollection<string>, IList, ICollection,
        IEnumerable, ICustomTypeDescriptor
    {
        /// <summary>
        /// Created on first read of AddSelectedItemCommand, so every addible item built in
        /// CreateAddibleItems shares this one command instance.
        /// </summary>
        private ICommand _addSelectedItemCommand;
        private RelayCommand<object> _clearAllCommand;
        /// <summary>
        /// Cached descriptor rows, rebuilt only when the entry count changes; with an equal count,
        /// e.g. one removal followed by one insertion, the cached rows are returned as they are.
        /// </summary>
        private PropertyDescriptorCollection propertyCollection;

        /// <summary>
        /// A null relatedPartEditor makes this the root-level list, and that choice decides which
        /// relations CreateAddibleItems offers, so RootPartEditor must be set before it runs.
        /// </summary>
        public AMLContainerPartURLCollection(AMLContainerEditor editor, AMLContainerPartEditor relatedPartEditor)
        {
            AMLContainerEditor = editor;
            RootPartEditor = relatedPartEditor;
            IsExpanded = true;
            CreateAddibleItems();
        }

        public ObservableCollection<AMLNodeCommand> AddibleItemsList { get; set; }

        public ICommand AddSelectedItemCommand =>
            _addSelectedItemCommand ??
            (_addSelectedItemCommand =
                new RelayCommand<object>(AddSelectedItemCommandExecute, AddSelectedItemCommandCanExecute));

        public AMLContainerEditor AMLContainerEditor { get; }

        public ICommand ClearAllCommand =>
            _clearAllCommand ?? (_clearAllCommand = new RelayCommand<object>(ClearAllCommandExecute, ClearAllCommandCanExecute));

        internal void ChangePartUri(ContainerPartDescriptor containerPartDescriptor, string newUri)
        {
            // The package URI changes first, using the old URI still held by the part editor; then
            // the list entry is replaced at the descriptor's index by the URI the part now has.
            var partEditor = containerPartDescriptor.PartEditor;
            // When the part editor has no container editor, the package is left untouched and the
            // entry below is rewritten with the unchanged PartURI.
            partEditor.AMLContainerEditor?.ChangeFileUri(partEditor.PartURI, newUri);
            this[containerPartDescriptor.Index] = partEditor.PartURI;
        }

        public static bool IsMultipleChoice => true;

        public static bool IsValidator => false;

        public AMLContainerPartEditor RootPartEditor { get; }

        /// <summary>
        /// Strips the directory and the last extension, e.g. "dir/name.ext" gives "name".
        /// </summary>
        public static string RelationName(string relation) => System.IO.Path.GetFileNameWithoutExtension(relation);

        #region ICustomTypeDescriptor

        /// <summary>
        /// The ICustomTypeDescriptor members pass true for noCustomTypeDesc, so TypeDescriptor
        /// reads the plain type information instead of calling back into this implementation.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// The attribute filter is ignored; the same index-based rows are returned.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        /// <summary>
        /// One descriptor per entry index, e.g. three URIs give rows for indexes 0, 1 and 2.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (propertyCollection?.Count == Count)
                return propertyCollection;
            propertyCollection = new PropertyDescriptorCollection(null);
            for (var i = 0; i < Count; i++)
            {
                var pd = new ContainerPartDescriptor(this, i);
                propertyCollection.Add(pd);
            }

            return propertyCollection;
        }

        /// <summary>
        /// The collection itself owns every row, since each descriptor reads its value from this
        /// list by index.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only a Yes answer deletes anything, and a URI the container does not know returns at
        /// once, before the expand toggle, leaving the list unchanged; a non-string value makes the
        /// cast throw.
        /// </summary>
        void IList.Remove(object value)
        {
            if (MessageBox.Show("Do you want to delete this part?\nThis action can not be reversed!", "AMLEditor",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The part is looked up before anything changes, so the list, the dictionary and
                // the package are edited together or not at all.
                if (!AMLContainerEditor.AMLContainerParts.TryGetValue((string)value, out var part))
                        return;
                Remove((string)value);
                AMLContainerEditor.AMLContainerParts.Remove((string)value);
                part.DeletePart();
            }

            // Setting IsExpanded false and then true leaves the list expanded; the same pair
            // follows each insert in AddSelectedItemCommandExecute.
            IsExpanded = false;
            IsExpanded = true;
        }

        /// <summary>
        /// No confirmation is asked here; ClearAllCommandExecute and the root document collection
        /// ask before calling this. URIs without a known part are skipped but still leave the list.
        /// </summary>
        internal void ClearAll()
        {
            foreach (string url in this)
            {
                if (!AMLContainerEditor.AMLContainerParts.TryGetValue(url, out var part))
                    continue;
                AMLContainerEditor.AMLContainerParts.Remove(url);
                part.DeletePart();
            }

            // The list is cleared once after the loop, because removing entries while enumerating
            // this collection would break the enumeration.
            Clear();
        }

        /// <summary>
        /// Only appends URIs not yet listed, at the end; entries no longer in the container are
        /// neither removed nor reordered.
        /// </summary>
        internal void Update()
        {
            IEnumerable<string> urlList;
            if (RootPartEditor != null)
                urlList = AMLContainerEditor.AMLContainerParts.RelatedContent(RootPartEditor).ToList();
            else
            {
                urlList = AMLContainerEditor.AMLContainerParts.RootContent().ToList();
            }

            foreach (var url in urlList.Where(url => !Contains(url)))
                Add(url);
        }

        #endregion

        #region Commands

        private bool AddSelectedItemCommandCanExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// The parameter is the relation name set in CreateAddibleItems; a null, empty or
        /// non-string parameter, or a part that fails to open, changes nothing.
        /// </summary>
        private void AddSelectedItemCommandExecute(object parameter)
        {
            if (!(parameter is string relation) || string.IsNullOrEmpty(relation))
                return;
            var part = AMLContainerPartEditor.OpenPartFile(AMLContainerEditor, RootPartEditor, relation);

            if (part == null) return;
            List<string> urlList;
            if (RootPartEditor != null)
                urlList = AMLContainerEditor.AMLContainerParts.RelatedContent(RootPartEditor).ToList();
            else
            {
                urlList = AMLContainerEditor.AMLContainerParts.RootContent().ToList();
            }

            // Each missing URI is inserted at the index it has in the container's list, so the
            // order follows the container: with container [a, new, b] and list [a, b], "new" goes
            // to index 1.
            for (var i = 0; i < urlList.Count; i++)
            {
                if (!Contains(urlList[i]))
                {
                    Insert(i, urlList[i]);
                    IsExpanded = false;
                    IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Clearing is offered only while at least one URI is listed.
        /// </summary>
        private bool ClearAllCommandCanExecute(object parameter)
        {
            return Count > 0;
        }

        private void ClearAllCommandExecute(object parameter)
        {
            if (MessageBox.Show("Do you want to delete the listed parts?\nThis action can not be reversed!",
                    "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;
            ClearAll();
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Root-level content offers library and schema relations; content under a root document
        /// offers library, PLCopen XML, COLLADA and any-content relations. Each command name, and
        /// its parameter, is the relation name without its extension.
        /// </summary>
        private void CreateAddibleItems()
        {
            // A null RootPartEditor marks the root-level list, the same test that Update and
            // AddSelectedItemCommandExecute use to choose between RootContent and RelatedContent.
            if (RootPartEditor == null)
                AddibleItemsList = new ObservableCollection<AMLNodeCommand>
                {
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.Library.Name)
                    },
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.CAEXSchema.Name)
                    },
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.PLCopenXmlSchema.Name)
                    },
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.ColladaSchema.Name)
                    }
                };
            else
                AddibleItemsList = new ObservableCollection<AMLNodeCommand>
                {
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.Library.Name)
                    },
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.PLCopenXml.Name)
                    },
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.Collada.Name)
                    },
                    new AMLNodeCommand(AddSelectedItemCommand)
                    {
                        Name = RelationName(AutomationMLContainer.RelationshipType.AnyContent.Name)
                    }
                };
            // The command takes the relation's name as its parameter.
            foreach (var item in AddibleItemsList)
                item.Parameter = item.Name;
        }

        #endregion
    }
}
