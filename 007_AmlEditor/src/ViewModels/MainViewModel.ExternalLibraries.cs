/*
 * Keeps the library trees of the open AML document and of its external references in step with the
 * UI, and writes referenced libraries to disk on save. InitLibraries fills the shared Libraries
 * array (slots IH, IC, SC, RC, AT, AR) and creates the commands, and LoadLibraries roots those
 * trees in the current CAEXDocument. The reference commands append an ExternalReference to the
 * CAEX file and, when AllowShowExternals is set, load it into ExternalReferenceFiles.
 * LoadExternalLibs then docks one read-only tree per library kind. On save, SaveExternals copies
 * each referenced document into the external library folder, recursing when configured, and writes
 * the path redirections to JSON and into ReferenceResolverService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels;

/// <summary>
/// Hauptansicht
/// </summary>
public partial class MainViewModel : MVVMBase.ViewModelBase
{
    #region Methods

    /// <summary>
    /// Each slot starts with no root; LoadLibraries attaches the document later. The two reference
    /// commands are enabled only while a document is open, and loading an external file needs a
    /// resolver and online mode.
    /// </summary>
    private void InitLibraries()
    {
        Libraries[IH] = new AMLLibraryViewModel(null,
                                                LibTemplate("InstanceHierarchy"));
        Libraries[IC] = new AMLLibraryViewModel(null,
                                                LibTemplate("InterfaceClassLib"));
        Libraries[SC] = new AMLLibraryViewModel(null,
                                                LibTemplate("SystemUnitClassLib"));
        Libraries[RC] = new AMLLibraryViewModel(null,
                                                LibTemplate("RoleClassLib"));
        Libraries[AT] = new AMLLibraryViewModel(null,
                                                LibTemplate("AttributeTypeLib"));
        Libraries[AR] = new AMLAttributeTreeViewModel(null,
                                                      LibTemplate("Attribute"));

        // LoadExternalLibs finds a library's docked pane by comparing DisplayName with the tag
        // name, so these names must stay equal to the tags.
        InstanceHierarchy.DisplayName = "InstanceHierarchy";
        InterfaceClassLib.DisplayName = "InterfaceClassLib";
        SystemUnitClassLib.DisplayName = "SystemUnitClassLib";
        RoleClassLib.DisplayName = "RoleClassLib";
        AttributeTypeLib.DisplayName = "AttributeTypeLib";

        // External trees subscribe the same handler in LoadExternalLibs, so a selection in any
        // tree, main or external, reaches LibrarySelectionChanged.
        foreach (AMLLibraryViewModel library in Libraries)
        {
            library.SelectionChanged += LibrarySelectionChanged;
        }

        ReferenceToAMLCommand = new Plugin.Contracts.RelayCommand<object>(ReferenceToAMLCommandCanExecute, ReferenceToAMLCommandExecute);
        LoadExternalFileCommand = new Plugin.Contracts.RelayCommand<object>(LoadExternalFileCommandCanExecute, LoadExternalFileCommandExecute);
        ReferenceToServerCommand = new Plugin.Contracts.RelayCommand<object>(
                                                                             o => CAEXDocument != null,
                                                                             ReferenceToServerCommandExecute);
        ReferenceToFileCommand = new Plugin.Contracts.RelayCommand<object>(
                                                                           o => CAEXDocument != null,
                                                                           ReferenceToFileCommandExecute);
    }

    /// <summary>
    /// Finds the tree view model whose tree contains the node of lib, choosing the slot from the
    /// library's CAEX type.
    /// </summary>
    private AMLLibraryViewModel LibraryViewModel(CAEXObject lib)
    {
        bool IsTreeNode(AMLLibraryViewModel libraryViewModel)
        {
            // The null-conditional makes an empty slot count as "not found" instead of throwing.
            return libraryViewModel?.GetCaexNodeFromTree(lib.Node) != null;
        }

        AMLLibraryViewModel GetLibraryViewModel(int index)
        {
            // The main document's tree is checked first, so it wins over an external tree that
            // also holds the node.
            if (IsTreeNode(Libraries[index]))
            {
                return Libraries[index];
            }

            // External references are searched in collection order, and only those with a view
            // model in the same slot; the first match is returned, and null if none matches.
            foreach (var ext in ExternalReferenceFiles.Where(l => l.Libraries[index].Item2 != null))
            {
                if (IsTreeNode(ext.Libraries[index].Item2))
                {
                    return ext.Libraries[index].Item2;
                }
            }

            return null;
        }

        // For example, a RoleClassLibType searches slot RC. Any other type, including
        // attribute-related objects (no AR case), yields null.
        return lib switch
               {
                   InstanceHierarchyType _ => GetLibraryViewModel(IH),
                   RoleClassLibType _ => GetLibraryViewModel(RC),
                   SystemUnitClassLibType _ => GetLibraryViewModel(SC),
                   InterfaceClassLibType _ => GetLibraryViewModel(IC),
                   AttributeTypeLibType _ => GetLibraryViewModel(AT),
                   _ => null
               };
    }

    /// <summary>
    /// All loads are started before any is awaited, so they run concurrently. If any load fails,
    /// the await rethrows; with no references it completes at once.
    /// </summary>
    internal async Task LoadAllExternalsAsync()
    {
        List<Task> tasks = new List<Task>(ExternalReferenceFiles.Count);
        foreach (var extRef in ExternalReferenceFiles)
        {
            tasks.Add(LoadExternalsAsync(extRef));
        }

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Loading external files needs a resolver and is blocked in offline mode.
    /// </summary>
    private bool LoadExternalFileCommandCanExecute(object arg)
    {
        return ReferenceResolverService != null && !IsOffline;
    }

    /// <summary>
    /// Builds a read-only, external tree of one library kind for the document vm refers to and
    /// registers it with vm. Its display name is vm's name plus the tag; a vm named "Base" and the
    /// tag "RoleClassLib" give "BaseRoleClassLib".
    /// </summary>
    private void LoadExternalLibs(string tagName, CAEXDocument document, ExternalReferenceViewModel vm)
    {
        AMLLibraryViewModel extLibViewModel = new AMLLibraryViewModel(null,
                                                                      LibTemplate(tagName))
                                              {
                                                  DisplayName = vm.DisplayName + tagName,
                                                  TagName = tagName
                                              };
        // The root is the whole CAEXFile node; the template given by the tag decides which
        // libraries the tree shows.
        extLibViewModel.SetRoot(document.CAEXFile.Node);
        extLibViewModel.IsReadonly = true;
        extLibViewModel.SelectionChanged += LibrarySelectionChanged;
        extLibViewModel.IsExternal = true;
        extLibViewModel.ExternalReference = vm.ExternalReference;
        // The view is registered with vm before docking, so IsLibraryViewLoaded reports it even
        // when no pane is found below.
        vm.ShowLibraryView(tagName, extLibViewModel);
        Infragistics.Windows.DockManager.TabGroupPane parentGroupPane = null;
        // This picks a default tab group per kind. A tag not listed leaves it null, and then the
        // tree is registered but not docked.
        switch (tagName)
        {
            case "InstanceHierarchy":
                parentGroupPane = View.TopGroup;
                break;
            case "RoleClassLib":
                parentGroupPane = View.RoleClassLibViewPane;
                break;
            case "SystemUnitClassLib":
                parentGroupPane = View.SystemUnitClassLibPane;
                break;
            case "InterfaceClassLib":
                parentGroupPane = View.InterfaceClassLibPane;
                break;
            case "AttributeTypeLib":
                parentGroupPane = View.AttributeTypeLibPane;
                break;
        }

        // If the library's own pane (its name, which the pane's header shows, is the tag name) is
        // docked somewhere, the external view joins that pane's tab group instead of the default
        // group chosen above.
        foreach (var pane in View.DockingManager.GetPanes(Infragistics.Windows.DockManager.PaneNavigationOrder.VisibleOrder).OfType<Editor.Views.AMLLibraryView>())
        {
            if ((pane.DataContext as AMLLibraryViewModel)?.DisplayName == tagName)
            {
                if (pane.Parent is Infragistics.Windows.DockManager.TabGroupPane tgp)
                {
                    parentGroupPane = tgp;
                    break;
                }
            }
        }

        // Closing the pane removes it, and OnExternalLibViewClosed tells the owning reference that
        // the view is hidden.
        if (parentGroupPane != null)
        {
            var libView = new Editor.Views.AMLLibraryView
                          {
                              DataContext = extLibViewModel,
                              AllowClose = true,
                              AllowDrop = false,
                              CloseAction = Infragistics.Windows.DockManager.PaneCloseAction.RemovePane
                          };
            parentGroupPane.Items.Add(libView);
            libView.Closed += OnExternalLibViewClosed;
        }
    }

    /// <summary>
    /// Version references are never shown as externals.
    /// </summary>
    private async Task LoadExternalReferenceAsync(Engine.CAEX.ExternalReferenceType extRef)
    {
        if (extRef.IsVersionReference)
        {
            return;
        }

        // An existing view model that equals extRef is reused and added only once, so repeated
        // calls for the same reference don't duplicate entries.
        var vm = ExternalReferenceFiles?.FirstOrDefault(e => e.ExternalReference.Equals(extRef)) ?? new ExternalReferenceViewModel(extRef);
        if (!ExternalReferenceFiles.Contains(vm))
        {
            ExternalReferenceFiles.Add(vm);
        }

        await LoadExternalsAsync(vm);
        // This is raised after the load has finished, so bindings see the new entry already
        // populated.
        RaisePropertyChanged("HasExternals");
    }

    /// <summary>
    /// Empty slots are skipped, and with no open document each tree gets a null root.
    /// </summary>
    private void LoadLibraries()
    {
        for (var i = 0; i < Libraries.Length; i++)
        {
            Libraries[i]?.SetRoot(CAEXDocument?.CAEXFile.Node);
        }
    }

    /// <summary>
    /// The first call (ExternalDocument still null) sets up the view slots. Later calls add only
    /// the kinds not yet loaded, and a kind with no libraries in the document gets no view.
    /// </summary>
    private void LoadLibrariesFromExternal(Engine.CAEX.CAEXDocument document, ExternalReferenceViewModel vm)
    {
        if (vm.AllLibrariesAreLoaded())
        {
            return;
        }

        if (vm.ExternalDocument == null)
        {
            vm.InitLibraryViews(document);
        }

        if (document.CAEXFile.InstanceHierarchy.Any() && !vm.IsLibraryViewLoaded("InstanceHierarchy"))
        {
            LoadExternalLibs("InstanceHierarchy", document, vm);
        }

        if (document.CAEXFile.SystemUnitClassLib.Any() && !vm.IsLibraryViewLoaded("SystemUnitClassLib"))
        {
            LoadExternalLibs("SystemUnitClassLib", document, vm);
        }

        if (document.CAEXFile.RoleClassLib.Any() && !vm.IsLibraryViewLoaded("RoleClassLib"))
        {
            LoadExternalLibs("RoleClassLib", document, vm);
        }

        if (document.CAEXFile.InterfaceClassLib.Any() && !vm.IsLibraryViewLoaded("InterfaceClassLib"))
        {
            LoadExternalLibs("InterfaceClassLib", document, vm);
        }

        if (document.CAEXFile.AttributeTypeLib.Any() && !vm.IsLibraryViewLoaded("AttributeTypeLib"))
        {
            LoadExternalLibs("AttributeTypeLib", document, vm);
        }
    }

    /// <summary>
    /// Maps a closed pane back to the external reference that owns its tree. Panes whose tree
    /// belongs to no reference are ignored.
    /// </summary>
    private void OnExternalLibViewClosed(object sender, Infragistics.Windows.DockManager.Events.PaneClosedEventArgs e)
    {
        if (sender is not Editor.Views.AMLLibraryView libView)
        {
            return;
        }

        var el = ExternalReferenceFiles.FirstOrDefault(a => a.IsLibraryView((AMLLibraryViewModel)libView.DataContext));
        if (el == null)
        {
            return;
        }

        el.HideLibraryView((AMLLibraryViewModel)libView.DataContext);
        // Hiding a view may let the user show externals again, so the flag is re-evaluated.
        RaisePropertyChanged("CanShowExternals");
    }

    private bool ReferenceToAMLCommandCanExecute(object arg)
    {
        return CAEXDocument != null;
    }

    /// <summary>
    /// The dialog lists the libraries offered by the library service. If the list can't be loaded,
    /// a warning is shown and no dialog opens.
    /// </summary>
    private async void ReferenceToAMLCommandExecute(object obj)
    {
        Dialogs.AMLExternalsViewModel vm = new Dialogs.AMLExternalsViewModel();

        if (!await vm.LoadFilesFromAMLAsync(Aml.Engine.Resources.Files.AMLFileContentType.Library))
        {
            MessageBox.Show("AutomationML Library Space is not connected or offline!\nCheck Options/General regarding offline mode.", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The handlers are attached before the modal dialog opens, because files are added while
        // it is shown. Each added file becomes a new reference with the dialog's alias and path.
        vm.AMLFileAdded += async (o, e) =>
                           {
                               var extRef = CAEXDocument.CAEXFile.ExternalReference.Append(new ("Alias",
                                                                                                 vm.Alias),
                                                                                           new ("Path",
                                                                                                vm.Path));
                               if (AllowShowExternals)
                               {
                                   await LoadExternalReferenceAsync(extRef);
                               }

                               // Extension references are imported even when AllowShowExternals is
                               // off; only displaying them depends on it.
                               LoadReferencedExtensions(extRef);
                               vm.UpdateExternalUse();
                           };
        vm.CreateVersionRequest += CreateVersionRequestHandler;
        Views.Dialogs.AMLExternalDialog dlg = new Views.Dialogs.AMLExternalDialog(vm);
        dlg.ShowDialog();
    }

    /// <summary>
    /// Only for libraries whose metadata marks them as extensions: their own non-version references
    /// are copied into the open document, so the base libraries they extend are referenced too.
    /// </summary>
    private void LoadReferencedExtensions(Engine.CAEX.ExternalReferenceType extRef)
    {
        var libInFocus = new Engine.Resources.Files.AMLFileMetaModel(extRef.Path);
        if (!libInFocus.IsExtension)
        {
            return;
        }

        var libDoc = ReferenceResolverService?.LoadOrGetReferencedDocument(extRef).Item1;
        if (libDoc == null)
        {
            return;
        }

        foreach (var eternalReference in libDoc.CAEXFile.ExternalReference)
        {
            if (eternalReference.IsVersionReference)
            {
                continue;
            }

            // Check whether the External Reference is already included into the CAEX file
            if (!CAEXDocument.CAEXFile.ExternalReference.Any(e => e.PathAreEqual(eternalReference.Path)))
            {
                string alias = eternalReference.Alias;
                // The set is rebuilt for each reference, so aliases appended earlier in this loop
                // also count. With "Base" and "Base_0" taken, the loop tries "Base", then
                // "Base_0", and appends "Base_1".
                HashSet<string> existingAlias = CAEXDocument.CAEXFile.ExternalReference.Select(e => e.Alias).ToHashSet();
                int unifier = 0;
                while (existingAlias.Contains(alias))
                {
                    alias = $"{eternalReference.Alias}_{unifier++}";
                }
                _ = CAEXDocument.CAEXFile.ExternalReference.Append(new("Alias", alias), new("Path", eternalReference.Path));
            }
        }
    }

    /// <summary>
    /// The version request is cancelled when CreateLibraryVersions reports failure.
    /// </summary>
    private async void CreateVersionRequestHandler(object sender, CancelEventArgs e)
    {
        e.Cancel = !await CreateLibraryVersions((Dialogs.AMLExternalsViewModel)sender);
    }

    /// <summary>
    /// Adds a reference to a file chosen in the split dialog. Nothing changes unless the dialog
    /// closes with OK and valid input. Unlike the library dialog, this path does not import
    /// extension references.
    /// </summary>
    private async void ReferenceToFileCommandExecute(object obj)
    {
        Dialogs.SplitDialogViewModel vm = new Dialogs.SplitDialogViewModel("RefToFile");
        vm.Mode = "File";
        Views.Dialogs.SplitDialog dlg = new Views.Dialogs.SplitDialog(vm);
        dlg.ShowDialog();
        if (vm.Result != System.Windows.Forms.DialogResult.OK || !vm.IsValid)
        {
            return;
        }

        var extRef = CAEXDocument.CAEXFile.ExternalReference.Append(new("Alias", vm.Alias),
                                                                     new("Path", vm.Path));
        if (AllowShowExternals)
        {
            await LoadExternalReferenceAsync(extRef);
        }
    }

    /// <summary>
    /// Same as the file variant, but the dialog runs in server mode.
    /// </summary>
    private async void ReferenceToServerCommandExecute(object obj)
    {
        Dialogs.SplitDialogViewModel vm = new Dialogs.SplitDialogViewModel("RefToServer");
        vm.Mode = "Server";
        Views.Dialogs.SplitDialog dlg = new Views.Dialogs.SplitDialog(vm);
        dlg.ShowDialog();
        if (vm.Result != System.Windows.Forms.DialogResult.OK || !vm.IsValid)
        {
            return;
        }

        var extRef = CAEXDocument.CAEXFile.ExternalReference.Append(new("Alias", vm.Alias),
                                                                     new("Path", vm.Path));
        if (AllowShowExternals)
        {
            await LoadExternalReferenceAsync(extRef);
        }
    }

    /// <summary>
    /// A change in the resolver can alter whether externals can be shown, so both dependent
    /// bindings are refreshed.
    /// </summary>
    private void ResolverPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(CanShowExternals));
        RaisePropertyChanged(nameof(ShowExternalsToolTip));
    }

    /// <summary>
    /// Copies every document referenced by CaexDocument into the external library folder and
    /// records an old-path to new-path redirection for each copy. With deep saving it recurses into
    /// the copied documents, sharing one redirection list.
    /// </summary>
    private void SaveExternals(string documentFolder,
                               CAEXDocument         CaexDocument,
                               List<ExternalRedirection> redirections,
                               string oldDocumentReference,
                               string newDocumentReference,
                               Engine.CAEX.CAEXDocument usedExternalDocument = null)
    {
        // - Use absolute path, because caex files can be in different subfolders
        // - Check where the references are used and check for existing/saved signatures
        foreach (var externalReference in CaexDocument.CAEXFile.ExternalReference)
        {
            //
            // The version references are an internal function of the C# library
            // During save operations the version refs must not be saved into the CAEX files
            //
            if (externalReference.IsVersionReference)
            {
                //
                // Keep existing version references of other documents or references to existing local files
                //
                if ((externalReference.CAEXDocument != MainViewModel.Instance.CAEXDocument) || (Uri.TryCreate(externalReference.Path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeFile) && !string.IsNullOrEmpty(uri.LocalPath) && File.Exists(uri.LocalPath)))
                {
                    // The version reference stays in the file as it is and is not copied.
                    continue;
                }

                //
                // Keep existing version references if they are only used inside signable elements, that are "locked" with a signature
                //
                if (LookupService.ElementsWithAliasReference(CAEXDocument.CAEXFile, externalReference.Alias)
                                 .Where(r => r.ReferenceAttributeName == "OldVersion")
                                 .Where(r => r.CaexObject.CAEXParent is IDigitalSigned)
                                 .ToList()
                                 .All(r => LibrarySignature.IsSigned(r.CaexObject.CAEXParent)))
                {
                    // We can keep this version reference inside the CAEX file
                    continue;
                }
            }

            // Only the file name is kept, so "x/y/Roles.aml" becomes
            // ExternalLibFolderName/Roles.aml under documentFolder. Two references with the same
            // file name map to the same copy.
            string libFileRelPath = Path.Combine(ExternalLibFolderName, Path.GetFileName(externalReference.Path));
            string externalLibPath = Path.Combine(documentFolder, libFileRelPath);

            // An existing redirection for this target means it was already saved, which stops
            // repeated copies and endless recursion through cyclic references. The document's own
            // reference file is never copied.
            if (!redirections.Any(r => r.RedirectionAddress == libFileRelPath) && !externalReference.PathAreEqual(ReferenceFilePath))
            {
                var (impLib, _) = ReferenceResolverService.LoadOrGetReferencedDocument(externalReference);
                if (impLib != null)
                {
                    ExternalRedirection redirection = new ExternalRedirection
                    {
                        ExternalAddress    = externalReference.Path,
                        RedirectionAddress = libFileRelPath,
                    };

                    // The copied library's reference back to the saved document is moved from the
                    // old to the new document path.
                    if (!string.IsNullOrEmpty(oldDocumentReference))
                    {
                        Engine.CAEX.ExternalReferenceType refToChange = impLib.CAEXFile.ExternalReference.FirstOrDefault(e => e.PathAreEqual(oldDocumentReference));
                        if (refToChange != null)
                        {
                            refToChange.Path = newDocumentReference;
                        }
                    }

                    // A failed write only shows a message. The redirection is still recorded, and
                    // deep saving still goes on.
                    try
                    {
                        impLib.SaveToFile(externalLibPath, true);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message,
                                        "AMLEditor",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                    }

                    redirections.Add(redirection);

                    if (Util.AMLConfig.SaveExternalsDeep)
                    {
                        // The recursive call passes no usedExternalDocument and reuses the same
                        // redirection list.
                        SaveExternals(documentFolder, impLib, redirections, oldDocumentReference, newDocumentReference);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry point used on save: it makes sure the library folder exists, collects redirections for
    /// the open document, and persists them. It returns false after showing a message if anything
    /// throws, and true without any work when the document has no external references.
    /// </summary>
    private bool SaveExternals(string directory,
                               string oldDocumentReference,
                               string newDocumentReference,
                               Engine.CAEX.CAEXDocument externalDocument = null)
    {
        try
        {
            if (!CAEXDocument.CAEXFile.ExternalReference.Any())
            {
                return true;
            }

            string libFolder = ExternalLibFolder(directory);
            if (!Directory.Exists(libFolder))
            {
                _ = Directory.CreateDirectory(libFolder);
            }

            // A fresh list per save means Redirections.json and the resolver reflect only this
            // save.
            List<ExternalRedirection> redirections = new List<ExternalRedirection>();
            SaveExternals(directory, CAEXDocument, redirections, oldDocumentReference, newDocumentReference, externalDocument);
            SerializeRedirections(libFolder, redirections);

            return true;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Overwrites Redirections.json in the folder with indented JSON. It then clears the resolver's
    /// redirections and refills them from the same list, so the file and the resolver agree.
    /// </summary>
    private void SerializeRedirections(string folder, List<ExternalRedirection> redirections)
    {
        var options = new System.Text.Json.JsonSerializerOptions()
                      {
                          WriteIndented = true
                      };
        string content = System.Text.Json.JsonSerializer.Serialize(redirections, options);
        File.WriteAllText(Path.Combine(folder, "Redirections.json"), content);
        ReferenceResolverService?.ClearRedirection();
        foreach (var i in redirections)
        {
            ReferenceResolverService?.SetRedirection(i.ExternalAddress,
                                                     i.RedirectionAddress);
        }
    }

    /// <summary>
    /// Only plugins implementing INotifyAMLDocumentLoad are told about the close. A plugin that
    /// throws is reported, and the remaining plugins are still notified.
    /// </summary>
    private void NotifyPlugInsApplicationClose()
    {
        foreach (Plugin.Contracts.IAMLEditorPlugin plugin in PlugInManager.ViewModels.PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
        {
            if (plugin is Plugin.Contracts.INotifyAMLDocumentLoad notifier)
            {
                try
                {
                    PugInApplicationClose(notifier);
                }
                catch (Exception ex)
                {
                    PlugInShowException(plugin, ex);
                }
            }
        }
    }

    /// <summary>
    /// Computes the document type through a new DocumentTypeViewModel and returns whether it allows
    /// publishing.
    /// </summary>
    internal static bool DocumentIsSatisfiyingLatestDIN104() {
        var dt = new DocumentTypeViewModel(null);
        dt.CalculateDocumentType();
        return dt.CanPublish;
    }

    #endregion Methods
}
