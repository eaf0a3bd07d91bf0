/*
 * Base for property editor panels that follow the selection in the active library view. The
 * constructor weakly subscribes to the main model's ActiveHierarchy changes. Each time that
 * changes, the handler subscribes to the new library's SelectionChanged, and selections flow
 * through ChangeSelectedObject into SelectedObject, which decides IsEnabled. IsNonReactive stops
 * this flow while a live object is selected. The panel owns its CAEXPropertyEditor and disposes
 * the previous one when a new one is assigned.
 */
using System;
using Aml.Toolkit.ViewModel;
using Aml.Engine.CAEX;
using System.Xml.Linq;
using System.Collections.Generic;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.Views;
using System.ComponentModel;
using System.Windows.Input;

namespace Aml.Editor.ViewModels
{
    public abstract class PropertyEditorViewModel : MVVMBase.ViewModelBase
    {
        private AttributeFieldSelectionViewModel _fieldSelection;
        private RelayCommand<object> _fieldSelectionChangedCommand;
        private bool _isEnabled;
        private bool _isMasterDetail;
        private bool _isNonReactive;
        /// <summary>
        /// The library whose SelectionChanged event this panel currently listens to; it is updated
        /// in MainModelChangedHandler.
        /// </summary>
        protected AMLLibraryViewModel ActiveLibrary;
        private CAEXPropertyEditor _propertyEditor;
        private AMLNodeViewModel _selectedObject;

        protected PropertyEditorViewModel(INotifyPropertyChanged instance)
        {
            // The weak event manager keeps the panel from holding the main model alive, and it
            // reacts only to ActiveHierarchy notifications.
            if (instance != null)
                PropertyChangedEventManager.AddHandler(instance, MainModelChangedHandler, "ActiveHierarchy");

            // Holds (element, property name) pairs; as a set, it stores each pair only once.
            Expansions = new HashSet<(XElement, string)>();
        }


        #region Properties

        /// <summary>
        /// Setting a node enables editing only when the node is not derived and does not belong to
        /// a read-only library; null disables the panel.
        /// </summary>
        internal virtual AMLNodeViewModel SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                // Same reference: IsEnabled is left untouched.
                if (_selectedObject == value)
                    return;
                _selectedObject = value;

                if (_selectedObject == null)
                {
                    IsEnabled = false;
                    return;
                }
                IsEnabled = !_selectedObject.IsDerived && !MainViewModel.IsElementInReadonlyLibrary( _selectedObject.CAEXObject );

            }
        }

        protected HashSet<(XElement element , string propertyName)> Expansions { get; set; }


        #endregion


        #region Methods

        /// <summary>
        /// Starts over with no remembered expansions and no fallback selection for
        /// SetSelectedObject.
        /// </summary>
        public virtual void ReInit()
        {
            Expansions = new HashSet<(XElement element, string propertyName)>();
            LastSelectedObject = null;
        }

        #endregion

        #region related to UI - PropertyEditorView

        public virtual string DisplayName
        {
            get
            {
                // Shows the CAEX object's name when it has one, otherwise its tag name.
                if (PropertyEditor?.CAEXObject == null)
                    return "no object selected";
                return PropertyEditor.CAEXObject is CAEXObject caexObject
                       ? caexObject.Name
                       : PropertyEditor?.CAEXObject.TagName;
            }
        }

        public AttributeFieldSelectionViewModel FieldSelection
        {
            get { return _fieldSelection; }
            set { Set( ref _fieldSelection, value ); }
        }

        public ICommand FieldSelectionChangedCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _fieldSelectionChangedCommand ?? ( _fieldSelectionChangedCommand =
                                                           new RelayCommand<object>( FieldSelectionChangedCommandExecute,
                                                                                     FieldSelectionChangedCommandCanExecute ) );
            }
        }

        public virtual bool HasFieldChooser => true;

        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set( ref _isEnabled, value ); }
        }

        public bool IsMasterDetail
        {
            get => _isMasterDetail;
            set { Set( ref _isMasterDetail, value ); }
        }

        public bool IsNonReactive
        {
            get => _isNonReactive;
            set { Set( ref _isNonReactive, value ); }
        }

        public AMLNodeViewModel LastSelectedObject { get; private set; }

        public string Name { get; set; }

        public virtual bool PerformsValidation => false;

        public CAEXPropertyEditor PropertyEditor
        {
            get => _propertyEditor;
            // The panel owns the editor. Replacing it disposes the old one, while assigning the
            // same instance again does nothing, so a live editor is never disposed.
            set
            {
                if ( _propertyEditor == value )
                    return;
                _propertyEditor?.Dispose();
                _propertyEditor = value;
                RaisePropertyChanged( "PropertyEditor" );
            }
        }

        public CAEXPropertiesView View { get; internal set; }

        /// <summary>
        /// Returns false when nothing changes: the node is already selected, or the panel is
        /// non-reactive and the current object still exists. If the current CAEX object is deleted,
        /// or there is none, the new node is taken even in non-reactive mode.
        /// </summary>
        protected virtual bool ChangeSelectedObject(AMLNodeViewModel amlNode)
        {
            if (SelectedObject != null)
            {
                if (SelectedObject == amlNode)
                    return false;

                if (IsNonReactive && SelectedObject.CAEXObject?.IsDeleted == false)
                    return false;
            }


            SelectedObject = amlNode;
            RaisePropertyChanged("DisplayName");
            return true;
        }

        protected virtual void MainModelChangedHandler( object sender, PropertyChangedEventArgs e )
        {
            if ( IsNonReactive ) return;
            if ( e.PropertyName == "ActiveHierarchy" )
            {
                // The assignment inside the condition updates ActiveLibrary even when it becomes
                // null.
                if ( ( ActiveLibrary = MainViewModel.Instance.ActiveHierarchy ) != null )
                {
                    // Removing before adding keeps one subscription when the same library becomes
                    // active again.
                    ActiveLibrary.SelectionChanged -= ActiveHierarchyOnSelectionChangedHandler;
                    ActiveLibrary.SelectionChanged += ActiveHierarchyOnSelectionChangedHandler;
                }
            }
        }


        /// <summary>
        /// A null node falls back to LastSelectedObject, so clearing the attribute tree's selection
        /// shows the last library node again.
        /// </summary>
        protected void SetSelectedObject(AMLNodeViewModel amlNode)
        {
            if (SelectedObject != null && SelectedObject.Equals(amlNode))
                return;
            ChangeSelectedObject(amlNode ?? LastSelectedObject);
        }

        private void ActiveHierarchyOnSelectionChangedHandler( object sender, AmlNodeEventArgs e )
        {
            if ( IsNonReactive ) return;
            // Selections from library trees also update LastSelectedObject; selections from the
            // attribute tree leave it alone, so it keeps pointing at the owning library node.
            if ( !( sender is AMLAttributeTreeViewModel ) )
            {
                if ( !ChangeSelectedObject(e.Source) )
                    return;
                // Runs only when the selection really changed, so a rejected node never becomes
                // the fallback.
                LastSelectedObject = SelectedObject;
                RaisePropertyChanged( "DisplayName" );
            }
            else
            {
                this.SetSelectedObject(e.Source);
            }
        }

        private bool FieldSelectionChangedCommandCanExecute( object parameter )
        {
            return true;
        }

        private void FieldSelectionChangedCommandExecute( object parameter )
        {
            // Tells bindings to read FieldSelection again after the user changes the chosen
            // fields.
            RaisePropertyChanged( "FieldSelection" );
        }

        #endregion
    }
}
