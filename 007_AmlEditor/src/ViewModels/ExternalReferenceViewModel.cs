/*
 * Tracks one external reference of the open document and which of its libraries are shown as
 * library views. Each of the six Libraries slots pairs a flag saying the external document
 * contains that kind of library with the view model currently showing it, or null.
 * InitLibraryViews must run first to set the flags. ShowLibraryView and HideLibraryView then fill
 * or clear slots and move IsViewed between true (all included libraries shown), null (some shown)
 * and false (none shown). Setting IsViewed to true asks MainViewModel to load any missing views;
 * setting it to false asks it to unload them.
 */
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels
{
    public class ExternalReferenceViewModel : MVVMBase.ViewModelBase
    {
        /// <summary>
        /// Backing field for the three-state IsViewed; it starts as null so the constructor's
        /// assignment to false counts as a change.
        /// </summary>
        private bool? _isViewed;

        public ExternalReferenceViewModel( ExternalReferenceType eRef )
        {
            ExternalReference = eRef;
            // Because the field starts as null, this runs the setter's false branch, which only
            // raises CommandToolTip here because ExternalDocument is still null.
            IsViewed = false;
        }

        #region Properties

        /// <summary>
        /// Slot index comes from LibraryViewIndex, e.g. slot 3 holds the RoleClassLib view;
        /// isIncluded stays true after a view is hidden, so hidden libraries can be loaded again.
        /// </summary>
        internal (bool isIncluded, AMLLibraryViewModel library)[] Libraries { get; } = new (bool, AMLLibraryViewModel)[6];
 
        /// <summary>
        /// The text depends on IsViewed, so the IsViewed setter raises a change for this property;
        /// null counts as not viewed and offers loading.
        /// </summary>
        public string CommandToolTip => IsViewed != true ? $"Load and show Libraries from {ExternalReference.Path}" : $"Unload Libraries for {ExternalReference.Path}";

        /// <summary>
        /// Combined with a library tag name in UpdateDisplay, e.g. alias "Ext" gives
        /// "Ext@RoleClassLib".
        /// </summary>
        public string DisplayName => ExternalReference.Alias + "@";

        public bool? IsViewed 
        {
            get => _isViewed;
            set
            {
                // Set returns false when the value does not change, so repeated assignments
                // trigger no loading or unloading.
                if (Set(ref _isViewed, value))
                {
                    if (IsViewed == true)
                    {
                        // Loads when nothing is loaded yet, or when some library the document
                        // contains has no view yet.
                        if ( ExternalDocument == null || Libraries.Any(l => l.isIncluded && l.library == null) )
                            MainViewModel.Instance.LoadExternals( this );
                    }
                    else if ( IsViewed == false )
                        if ( ExternalDocument != null )
                            MainViewModel.Instance.UnloadExternalViews( this );
                    // Raised on every real change, including to null, because the tooltip reads
                    // IsViewed.
                    RaisePropertyChanged( "CommandToolTip" );
                }
            }
        }
        public string Name => Path.GetFileName(ExternalReference.Path);

        internal ExternalReferenceType ExternalReference { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// Clears the view from its slot. Once no slot holds a view, it releases the external
        /// document and reports false; otherwise it reports the partial state null.
        /// </summary>
        internal void HideLibraryView(AMLLibraryViewModel libraryViewModel)
        {
            var idx = LibraryViewIndex(libraryViewModel.TagName);
            // Tag names without a slot are ignored.
            if (idx < 0) return;
            Libraries[idx] = (true, null);
            if (Libraries.All(l => null == l.library) && ExternalDocument != null)
            {
                var xDocument = ExternalDocument.XDocument;
                MainViewModel.Instance.LibrarySignature.UnloadDocument(ExternalDocument);
                ExternalDocument.Unload();
                // Clearing the document before setting IsViewed to false keeps the setter from
                // calling UnloadExternalViews on views that are already gone.
                ExternalDocument = null;
                IsViewed = false;
            }
            else if (ExternalDocument != null)
            {
                IsViewed = null;
            }

        }

        /// <summary>
        /// Maps library tag names to fixed slots: InstanceHierarchy 0, InterfaceClassLib 1,
        /// SystemUnitClassLib 2, RoleClassLib 3, AttributeTypeLib 4; any other tag gives -1.
        /// </summary>
        private int LibraryViewIndex(string tagName)
        {
            switch (tagName)
            {
                case "RoleClassLib":
                    return 3;
                case "SystemUnitClassLib":
                    return 2;
                case "InstanceHierarchy":
                    return 0;
                case "InterfaceClassLib":
                    return 1;
                case "AttributeTypeLib":
                    return 4;
            }
            return -1;
        }

        internal void ShowLibraryView(string tagName, AMLLibraryViewModel libraryViewModel)
        {
            var idx = LibraryViewIndex(tagName);

            if (idx < 0) return;
            // The array element is a variable, so this changes the tuple's field in place and
            // keeps the isIncluded flag.
            Libraries[idx].library = libraryViewModel;

            // With instance hierarchy and role libraries included but only the role view shown,
            // IsViewed becomes null. Once both are shown it becomes true, and the setter then
            // finds nothing left to load.
            if (Libraries.Any(l => l.isIncluded && l.library == null))
                IsViewed = null;
            else
                IsViewed = true;
        }

        internal CAEXDocument ExternalDocument { get; private set; }

        /// <summary>
        /// Stores the loaded document and marks a slot as included only when the document has at
        /// least one library of that kind.
        /// </summary>
        internal void InitLibraryViews( CAEXDocument externalDocument )
        {
            ExternalDocument = externalDocument;
            // Clears every slot first, so views from a previous load are dropped before the flags
            // are set again.
            for (var i = 0; i < 6; i++)
                Libraries[i] = (false, null);
            if (externalDocument.InstanceHierarchy.Any())
                Libraries[0] = (true, null);
            if (externalDocument.SystemUnitClassLib.Any())
                Libraries[2] = (true, null);
            if (externalDocument.RoleClassLib.Any())
                Libraries[3] = (true, null);
            if (externalDocument.InterfaceClassLib.Any())
                Libraries[1] = (true, null);
            if (externalDocument.AttributeTypeLib.Any())
                Libraries[4] = (true, null);
        }

        internal bool IsLibraryView(AMLLibraryViewModel libViewModel)
        {
            return Libraries.Any(l => l.library == libViewModel);
        }

        /// <summary>
        /// Deactivates and clears the selection of every other view of this reference; empty slots
        /// are skipped.
        /// </summary>
        internal void MakeInactive( AMLLibraryViewModel activeLibraryView )
        {
            for ( var i = 0; i < Libraries.Length; i++ )
                if ( Libraries[i].library != activeLibraryView && Libraries[i].library != null )
                {
                    Libraries[i].library.IsActive = false;
                    Libraries[i].library.ClearSelections();
                }
        }

        /// <summary>
        /// Renames each shown view to the alias-prefixed form, e.g. "Ext@InterfaceClassLib", using
        /// the tag name read before the display name is changed.
        /// </summary>
        internal void UpdateDisplay()
        {
            for (var i = 0; i < Libraries.Length; i++)
                if (Libraries[i].library != null)
                {
                    var libTagName = Libraries[i].library.TagName;
                    Libraries[i].library.DisplayName = DisplayName + libTagName;
                    Libraries[i].library.TagName = libTagName;
                }
        }

        internal bool IsLibraryViewLoaded(string tagName)
        {
            var idx = LibraryViewIndex(tagName);
            // Unknown tag names count as loaded, so callers find nothing to load for them.
            if (idx < 0) return true;
            return (Libraries[idx].library != null);
        }

        /// <summary>
        /// True only after a document is loaded and every library it contains has a view.
        /// </summary>
        internal bool AllLibrariesAreLoaded()
        {
            if ( ExternalDocument == null )
                return false;
            if ( Libraries.Any( l => l.isIncluded && l.library == null ) )
                return false;
            return true;
        }

        #endregion
    }
}
