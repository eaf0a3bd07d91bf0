using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.Util;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// This view model supports the handling of the editing of the relations in an AutomationML document / container and its libraries
    /// </summary>
    public class CAEXRelationEditorViewModel : PropertyEditorViewModel
    {
        /// <summary>
        /// Creates and initializes a new instance of <see cref="CAEXRelationEditorViewModel"/>
        /// </summary>
        /// <param name="instance"><see cref="MainViewModel"/></param>
        public CAEXRelationEditorViewModel(MainViewModel instance) : base(instance)
        {
            // Registering on the main view model lets other parts reach this panel; a second
            // instance would replace the first.
            Name = @"Relations";
            MainViewModel.Instance.RelationsViewModel = this;
        }

        /// <summary>
        /// The base model that supports editing of the relations
        /// </summary>
        public CAEXRelationEditor CAEXRelationEditor => PropertyEditor as CAEXRelationEditor;

        /// <inheritdoc cref="PropertyEditorViewModel.DisplayName"/>
        public override string DisplayName =>
            LibraryDependencies != null
                ? LibraryDependencies.SelectedObject.Node.IsLibrary()
                    ? LibraryDependencies.SelectedObject.Name() + @" Dependencies"
                    : ((CAEXFileType) LibraryDependencies.SelectedObject).FileName +
                      @" Library Dependencies""" : base.DisplayName;

        /// <summary>
        /// Indicates that the relations editor has no field chooser
        /// </summary>
        public override bool HasFieldChooser => false;

        /// <summary>
        /// Indicates that the relations editor is always enabled
        /// </summary>
        public override bool IsEnabled
        {
            get => true;
            set {}
        }

        private LibraryDependencyGraph _libraryDependencies;
        
        /// <summary>
        /// The dependency graph model, used to editor the external references of the active library
        /// </summary>
        public LibraryDependencyGraph LibraryDependencies
        {
            get => _libraryDependencies;
            set => Set(ref _libraryDependencies, value);
        }

        private bool _showDependencyGraph;
        
        /// <summary>
        /// Indicates to show the dependency graph
        /// </summary>
        public bool ShowDependencyGraph
        {
            get => _showDependencyGraph;
            set => Set(ref _showDependencyGraph, value);
        }

        /// <inheritdoc cref="PropertyEditorViewModel.ReInit"/>
        public override void ReInit()
        {
            base.ReInit();
            PropertyEditor = null;
            LibraryDependencies = null;
            ShowDependencyGraph = false;
        }

        /// <inheritdoc cref="PropertyEditorViewModel.ChangeSelectedObject"/>
        protected override bool ChangeSelectedObject(AMLNodeViewModel amlNode)
        {
            // amlNode is null both for a cleared selection and for an escape reset; in that case
            // the document root takes its place below.
            CAEXWrapper caexObject = amlNode?.CAEXObject; 

            // Any old dependency graph is cleared before the reactivity check, so a locked panel
            // never keeps showing a stale graph.
            LibraryDependencies = null;

            //Is it reactive?
            if (SelectedObject?.CAEXObject != null && IsNonReactive && !SelectedObject.CAEXObject.IsDeleted)
                return false;

            //This resets the property view if the user has pressed escape during the editing of an attribute
            if (amlNode == null)
                caexObject = MainViewModel.Instance.CAEXDocument?.CAEXFile;

            //Prepare the library dependencies and make them visible
            if (caexObject != null &&
                (caexObject.Node.IsLibrary() || caexObject is CAEXFileType) && AMLConfig.ShowDependencyGraph)
            {
                // Libraries and the file root are shown as a dependency graph instead of a
                // relation editor, and only when the setting allows it.
                LibraryDependencies = new LibraryDependencyGraph(caexObject);
                ShowDependencyGraph = true;
                // With a real node, returning true reports a change without updating
                // SelectedObject; with no node, the base clears the selection.
                return amlNode != null || base.ChangeSelectedObject(null);
            }
            
            LibraryDependencies = null;
            ShowDependencyGraph = false;

            //Base on a selected library structure we're synching to the main model
            if (amlNode == null)
            {
                // With no document open there is nothing to edit, so the editor is cleared instead
                // of being built on a null file.
                PropertyEditor = MainViewModel.Instance.CAEXDocument != null
                    ? new CAEXRelationEditor(MainViewModel.Instance.CAEXDocument.CAEXFile, Expansions)
                    : null;
                
                return base.ChangeSelectedObject(null);
            }

            // Selections that are not the main view model's current object are ignored, which
            // keeps this panel in step with the global selection.
            if (!amlNode.CAEXObject.Equals(MainViewModel.Instance.CurrentSelectedObject))
                return false;

            // The editor is rebuilt only after the base accepts the change, so a rejected
            // selection keeps the previous editor.
            if (!base.ChangeSelectedObject(amlNode)) return false;

            PropertyEditor = new CAEXRelationEditor(amlNode.CAEXObject, Expansions);
            
            return true;
        }
    }
}
