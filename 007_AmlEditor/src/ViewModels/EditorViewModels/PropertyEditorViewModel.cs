using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Input;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// This base class represents the view model to edit document properties and attributes.<br />
    /// It also contains the data necessary to perform validation.<br />
    /// And it handles expansions of sub-nodes.
    /// </summary>
    public abstract class PropertyEditorViewModel : DialogViewModel
    {
        #region Construction and Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEditorViewModel" /> class.
        /// </summary>
        /// <param name="instance">A <see cref="ViewModelBase" /></param>
        protected PropertyEditorViewModel(INotifyPropertyChanged instance)
        {
            // A weak event subscription filtered to "ActiveHierarchy" keeps this panel from
            // holding the main model alive.
            if (instance != null)
                PropertyChangedEventManager.AddHandler(instance, MainModelChangedHandler, "ActiveHierarchy");
            Expansions = new HashSet<(XElement element, string type)>();
        }
        #endregion Construction and Initialization

        /// <summary>
        /// The active hierarchy whose selection changes are tracked
        /// </summary>
        internal AMLLibraryViewModel ActiveLibrary { get; set; }

        private AMLNodeViewModel _selectedObject;

        /// <summary>
        /// The current selected object of type <see cref="AMLNodeViewModel"/>
        /// </summary>
        internal virtual AMLNodeViewModel SelectedObject
        {
            get => _selectedObject;
            set
            {
                if (_selectedObject == value) return;
                _selectedObject = value;
                // A derived node or one inside a read-only library can be viewed but not edited.
                if (_selectedObject == null)
                    IsEnabled = false;
                else
                    IsEnabled =  !_selectedObject.IsDerived && !MainViewModel.IsElementInReadonlyLibrary(_selectedObject.CAEXObject);

            }
        }

        /// <summary>
        /// Holds the nodes that have been expanded by the user in for example a property editor
        /// </summary>
        protected HashSet<(XElement element, string type)> Expansions { get; set; }

        /// <summary>
        /// Resets the content. This is used to clear out the data stored, due to a new document being opened
        /// </summary>
        public virtual void ReInit()
        {
            // A fresh set is created instead of clearing the old one, so any editor that still
            // holds the old set keeps its own copy.
            Expansions = new HashSet<(XElement element, string type)>();
            LastSelectedObject = null;
        }

        /// <summary>
        /// The display name used by the panel
        /// </summary>
        public virtual string DisplayName => PropertyEditor?.CAEXObject == null
            ? "no object selected"
            : PropertyEditor.CAEXObject is CAEXObject editedObject
                ? editedObject.Name
                : PropertyEditor.CAEXObject.TagName;

        private AttributeFieldSelectionViewModel _fieldSelection;
        /// <summary>
        /// A model that supports a field chooser for extending the columns used in property editor panels
        /// </summary>
        public AttributeFieldSelectionViewModel FieldSelection
        {
            get => _fieldSelection;
            set => Set(ref _fieldSelection, value);
        }

        private RelayCommand<object> _fieldSelectionChangedCommand;
        /// <summary>
        /// A command that is executed after the user has chosen additional columns
        /// </summary>
        public ICommand FieldSelectionChangedCommand =>
            _fieldSelectionChangedCommand ?? (_fieldSelectionChangedCommand = new RelayCommand<object>(FieldSelectionChangedCommandExecute, FieldSelectionChangedCommandCanExecute));


        /// <summary>
        /// Indicates whether an editor model (panel) has a field chooser (column chooser)
        /// </summary>
        public virtual bool HasFieldChooser => true;

        private bool _isEnabled;
        /// <summary>
        /// Indicates whether an editor model (panel) is enabled or not
        /// </summary>
        public virtual bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        private bool _isMasterDetail;
        
        /// <summary>
        /// Indicates whether the property editor is master detail or not
        /// </summary>
        public bool IsMasterDetail
        {
            get => _isMasterDetail;
            set => Set(ref _isMasterDetail, value);
        }

        private bool _isReactive = true;
        /// <summary>
        /// Indicates whether an editor model (panel) will update when changes happen in the UI
        /// </summary>
        public bool IsReactive
        {
            get => _isReactive;
            set => Set(ref _isReactive, value);
        }

        /// <summary>
        /// Indicates whether an editor model (panel) will not update when changes happen in the UI
        /// </summary>
        public bool IsNonReactive => !IsReactive;
        public AMLNodeViewModel LastSelectedObject { get; private set; }
        /// <summary>
        /// The name of the editor model (panel)
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Indicates whether the editor model (panel) has a validation feature. If so it needs to handle
        /// caches such as lists of elements with ID's
        /// </summary>
        public virtual bool PerformsValidation => false;

        private CAEXPropertyEditor _propertyEditor;

        /// <summary>
        /// The property editor shown in the panel
        /// </summary>
        public CAEXPropertyEditor PropertyEditor
        {
            get => _propertyEditor;
            set
            {
                // The outgoing editor is disposed here, so callers must not dispose it again or
                // keep using it.
                if (_propertyEditor == value) return;
                _propertyEditor?.Dispose();
                _propertyEditor = value;
                RaisePropertyChanged(nameof(PropertyEditor));
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// The property view control associated to the editor model (panel)
        /// </summary>
        public CAEXPropertiesView PropertyView { get; internal set; }

        /// <summary>
        /// Changes the selected AML node
        /// </summary>
        /// <param name="amlNode">the <see cref="AMLNodeViewModel"/> to select</param>
        /// <returns>true if the node changed else false</returns>
        protected virtual bool ChangeSelectedObject(AMLNodeViewModel amlNode)
        {

            // An unchanged selection is rejected, and a non-reactive panel keeps its object until
            // that object is deleted.
            if (SelectedObject != null)
            {
                if (SelectedObject == amlNode)
                    return false;
                if (IsNonReactive && SelectedObject.CAEXObject?.IsDeleted == false)
                    return false;
            }

            SelectedObject = amlNode;
            RaisePropertyChanged(nameof(DisplayName));

            return true;
        }

        /// <summary>
        /// Handles changes of the active hierarchy of the main view model
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void MainModelChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (IsNonReactive) return;
            if (e.PropertyName == nameof(MainViewModel.Instance.ActiveHierarchy))
            {
                //Unsubscribe and resubscribe
                if ((ActiveLibrary = MainViewModel.Instance.ActiveHierarchy) != null)
                {
                    // Removing the handler before adding it again keeps it to one subscription
                    // when the same hierarchy becomes active twice.
                    ActiveLibrary.SelectionChanged -= ActiveHierarchyOnSelectionChangedHandler;
                    ActiveLibrary.SelectionChanged += ActiveHierarchyOnSelectionChangedHandler;
                }
            }

        }

        /// <summary>
        /// Sets the selected object
        /// </summary>
        /// <param name="amlNode">The <see cref="AMLNodeViewModel"/> that has been selected by the user</param>
        internal void SetSelectedObject(AMLNodeViewModel amlNode)
        {
            if (SelectedObject != null && SelectedObject.Equals(amlNode))
                return;
            // A null node falls back to the last selection from the hierarchy, so closing the
            // attribute tree restores the previous element.
            ChangeSelectedObject(amlNode ?? LastSelectedObject);
        }

        /// <summary>
        /// Handles selection changed events in the active hierarchy view model (<see cref="MainViewModel.ActiveHierarchy"/>)
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The <see cref="AmlNodeEventArgs"/></param>
        private void ActiveHierarchyOnSelectionChangedHandler(object sender, AmlNodeEventArgs e)
        {
            if (IsNonReactive) return;

            switch (sender)
            {
                // Attribute tree selections do not update LastSelectedObject, so they cannot
                // become the fallback used later.
                case AMLAttributeTreeViewModel attributeTreeViewModel:
                    SetSelectedObject(e.Source);
                    break;
                default:
                    if (!ChangeSelectedObject(e.Source)) return;
                    // Only hierarchy selections that were accepted are remembered as the fallback.
                    LastSelectedObject = SelectedObject;
                    RaisePropertyChanged(nameof(DisplayName));
                    break;
            }

        }

        /// <summary>
        /// Determines whether the <see cref="FieldSelectionChangedCommand" /> can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can execute the command; otherwise, <c>false</c>.</returns>
        private bool FieldSelectionChangedCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Performs the field selection changed command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void FieldSelectionChangedCommandExecute(object parameter)
        {
            RaisePropertyChanged(nameof(FieldSelection));
        }


    }
}
