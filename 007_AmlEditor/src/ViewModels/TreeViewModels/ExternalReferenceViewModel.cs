/*
 * Tracks one external reference of the open CAEX document, loads its libraries into tree views and
 * unloads them again. The Libraries array records, per library kind, whether the external document
 * contains that kind and which view model currently shows it, if any. IsViewed summarises that
 * state: true when every present kind has a view, null when only some do, and false when nothing
 * is loaded. Setting it to true or false asks MainViewModel to load or unload the external views.
 * Show/HideLibraryView update the slots as views appear and disappear, and the last hide saves and
 * releases the document.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.Views.Controls;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.XML;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Aml.Editor.ViewModels.TreeViewModels
{
    public class ExternalReferenceViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for IsViewed; null means the library views are only partly shown.
        /// </summary>
        private bool? _isViewed;

        public ExternalReferenceViewModel(ExternalReferenceType eRef)
        {
            ExternalReference = eRef;
            IsViewed = false;
        }

        public string CommandToolTip
        { 
            get
            {
                if (IsViewed != true)
                {
                    return "Load and show Libraries from " + ExternalReference.Path;
                }
                else
                {
                    return "Unload Libraries for " + ExternalReference.Path;
                }
            }
        }

        public string DisplayName => ExternalReference.Alias + "@";
        /// <summary>
        /// Changes only act when Set reports a new value, so assigning the current state does
        /// nothing and cannot trigger a second load.
        /// </summary>
        public bool? IsViewed
        {
            get
            {
                return _isViewed;
            }
            set
            {
                if (Set(ref _isViewed, value))
                {
                    if (IsViewed == true)
                    {
                        // Loads when the document is not open yet, or when a kind the document
                        // contains still has no view.
                        if ((ExternalDocument == null )|| Libraries.Any((l) =>l.Item1 && l.Item2 == null))
                        {
                            // Queued on the current dispatcher so the async load runs after the
                            // setter returns, not inside the property change.
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                            { 
                                await MainViewModel.Instance.LoadExternalsAsync(this);
                            });                                                       
                        }
                    }
                    else if (IsViewed == false && ExternalDocument != null)
                    {
                        MainViewModel.Instance.UnloadExternalViews(this);
                    }
                    // The tooltip text depends on IsViewed, so bindings must be told to refresh
                    // it.
                    RaisePropertyChanged("CommandToolTip");
                }
            }
        }

        public string Name => Path.GetFileName(ExternalReference.Path);

        /// <summary>
        /// Fixed six slots indexed by the MainViewModel kind constants; Item1 means the document
        /// has that kind and Item2 is the view showing it.
        /// </summary>
        internal (bool, AMLLibraryViewModel)[] Libraries { get; } = new (bool, AMLLibraryViewModel)[6];

        /// <summary>
        /// Gets or sets the external reference.
        /// </summary>
        /// <value>
        /// The external reference.
        /// </value>
        internal ExternalReferenceType ExternalReference { get; set; }

        internal void HideLibraryView(AMLLibraryViewModel libraryViewModel)
        {
            // Tags that map to no slot return -1 and are ignored.
            int libIndex = LibraryViewIndex(libraryViewModel.TagName);
            if (libIndex < 0)
            {
                return;
            }

            Libraries[libIndex] = (true, null);

            // Once no slot holds a view, the document is saved before its signature and the
            // document itself are unloaded. It must still be loaded when it is saved.
            if (Libraries.All((l) => l.Item2 == null) && ExternalDocument != null)
            {
                MainViewModel.Instance.SaveExternal(ExternalDocument);
                MainViewModel.Instance.LibrarySignature.UnloadDocument(ExternalDocument);
                ExternalDocument.Unload();
                ExternalDocument = null;
                IsViewed = false;
                return;
            }

            if (ExternalDocument != null)
            {
                // Some views remain, so the reference is marked as partly viewed.
                IsViewed = null;
            }
        }

        private int LibraryViewIndex(string tagName)
        {
            // Maps an AML library tag to its slot index; any other tag gives -1.
            return tagName switch
            {
                "RoleClassLib" => MainViewModel.RC,
                "SystemUnitClassLib" => MainViewModel.SC,
                "InstanceHierarchy" => MainViewModel.IH,
                "InterfaceClassLib" => MainViewModel.IC,
                "AttributeTypeLib" => MainViewModel.AT,
                _ => -1,
            };
        }

        internal void ShowLibraryView(string tagName, AMLLibraryViewModel libraryViewModel)
        {
            int libIndex = LibraryViewIndex(tagName);

            if (libIndex < 0)
            {
                return;
            }

            Libraries[libIndex].Item2 = libraryViewModel;
            // If any kind the document contains still has no view, the reference counts as only
            // partly shown.
            if (Libraries.Any((l) => (l.Item1 && l.Item2 == null)))
            {
                IsViewed = null;
                return;
            }

            IsViewed = true;
        }

        public List<VersionUpdateViewModel.DocVersion> NewVersions { get; internal set; } = new();

        /// <summary>
        /// Gets or sets the external document.
        /// </summary>
        /// <value>
        /// The external document.
        /// </value>
        internal CAEXDocument ExternalDocument { get; private set; }

        /// <summary>
        /// Clears all six slots, then flags each library kind the new document actually contains.
        /// It must run before views are shown, because Show/Hide compare against these flags.
        /// </summary>
        internal void InitLibraryViews(CAEXDocument externalDocument)
        {
            ExternalDocument = externalDocument;
            for (int i = 0; i < 6; i++)
            {
                Libraries[i] = (false, null);
            }

            if (externalDocument.InstanceHierarchy.Any())
            {
                Libraries[MainViewModel.IH] = (true, null);
            }

            if (externalDocument.SystemUnitClassLib.Any())
            {
                Libraries[MainViewModel.SC] = (true, null);
            }

            if (externalDocument.RoleClassLib.Any())
            {
                Libraries[MainViewModel.RC] = (true, null);
            }

            if (externalDocument.InterfaceClassLib.Any())
            {
                Libraries[MainViewModel.IC] = (true, null);
            }

            if (externalDocument.AttributeTypeLib.Any())
            {
                Libraries[MainViewModel.AT] = (true, null);
            }
        }

        internal bool IsLibraryView(AMLLibraryViewModel libViewModel)
        {
            return Libraries.Any((l) => l.Item2 == libViewModel);
        }

        /// <summary>
        /// Deactivates every other loaded view and clears its selections, leaving only the given
        /// view active.
        /// </summary>
        internal void MakeInactive(AMLLibraryViewModel activeLibraryView)
        {
            for (int i = 0; i < Libraries.Length; i++)
            {
                if (Libraries[i].Item2 != activeLibraryView)
                {
                    if (Libraries[i].Item2 != null)
                    {
                        Libraries[i].Item2.IsActive = false;
                        Libraries[i].Item2.ClearSelections();
                    }
                }
            }
        }

        internal void UpdateDisplay()
        {
            for (int i = 0; i < Libraries.Length; i++)
            {
                if (Libraries[i].Item2 != null)
                {
                    string tagName = Libraries[i].Item2.TagName;
                    // Prefixes each view's tag with the reference's display name, e.g. alias "Lib"
                    // and tag "RoleClassLib" give "Lib@RoleClassLib".
                    Libraries[i].Item2.DisplayName = DisplayName + tagName;
                    Libraries[i].Item2.TagName = tagName;
                }
            }
        }

        internal bool IsLibraryViewLoaded(string tagName)
        {
            var libIndex = LibraryViewIndex(tagName);

            if (libIndex < 0)
            {
                // Unknown tags have no slot, so they are reported as loaded.
                return true;
            }

            return Libraries[libIndex].Item2 != null;
        }

        internal bool AllLibrariesAreLoaded()
        {
            if (ExternalDocument == null)
            {
                return false;
            }

            // A present kind without a view means loading is incomplete.
            if (Libraries.Any((l) => l.Item1 && l.Item2 == null))
            {
                return false;
            }

            return true;
        }
    }
}
