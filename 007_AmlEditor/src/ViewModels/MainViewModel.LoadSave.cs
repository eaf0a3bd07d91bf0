/*
 * Loads AutomationML documents into the editor from a file, a stream, an already parsed
 * CAEXDocument or an .amlx container, and writes them back to an .aml file or a container. It also
 * merges external references, checks license object limits, passes tree selections to plugins,
 * selects nodes in the library trees and unloads the current document. The load paths parse a
 * CAEXDocument and validate it when the SET_CHECK_CAEX setting is on. They then hand it to
 * ViewDocument on the view's dispatcher thread. The save paths go through SaveAMLFile, which picks
 * a Save As dialog or a direct save from FilePath, IsTempfile and the container state, while
 * SaveIfModified and UnloadFile ask the user first. The methods share CAEXDocument, FilePath,
 * IsTempfile, AMLContainerEditor and CAEXFileEditor.Editor.AutomationMLContainer as state.
 */
using Aml.Editor.API;
using Aml.Editor.MVVMBase;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Properties;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Editor.Views;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Signing;
using Aml.Engine.XML;
using Aml.Tools.Licensing.Model;
using Aml.Toolkit.ViewModel;
using Infragistics;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using static Aml.Editor.Util.Licensing;

namespace Aml.Editor.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        #region ///// Methods /////

        /// <summary>
        /// Parses a whole container from a raw stream and hands it to the container overload with
        /// no file name, so the recent files history is not touched. Any exception is shown to the
        /// user instead of being rethrown, and the method then returns false.
        /// </summary>
        internal bool LoadContainer(Stream containerStream)
        {
            var loadSuccess = false;
            try
            {
                // Paired with ResumeUpdate in the finally block, so updates resume even when
                // parsing or showing the container throws.
                SuspendUpdate();

                // Load all parts prior to showing root documents, so that connections can be resolved
                loadSuccess = LoadContainer(AMLContainerEditor.LoadFromContainerStream(containerStream), null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ResumeUpdate();
            }

            return loadSuccess;
        }

        /// <summary>
        ///     Loads the specified container and returns if all parts are valid
        /// </summary>
        internal bool LoadContainer(AMLContainerEditor container, string file, bool isTempfile = false)
        {
            CAEXDocument document;
            try
            {
                // Only the first root part is opened as the visible document; other parts stay in
                // the container. A null RootParts collection also ends up in the warning branch
                // through the null-conditional operator.
                var doc = container.RootParts?.FirstOrDefault();
                if (doc == null)
                {
                    MessageBox.Show("The selected container doesn't contain any root parts", "AMLEditor",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // FilePath is set here because AddSchemaFile inside the dispatcher call reads it.
                // It is set again after ViewDocument, so the part URI is its final value whatever
                // ViewDocument does with it.
                FilePath = doc.PartURI;
                // The part stream is disposed when this block ends; the document has already been
                // parsed from it by then, and Invoke is synchronous, so the view work also
                // finishes first.
                using (var stream = doc.PackagePart?.GetStream())
                {
                    document = CAEXDocument.LoadFromStream(stream, false);

                    // Show the document in the correct thread
                    View.Dispatcher?.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        ViewDocument(document, true);
                        // The container takes over the schema of the document that is now shown.
                        container.Schema = CAEXDocument.Schema;
                        container.AddSchemaFile(FilePath);
                        FilePath = doc.PartURI;

                        // Registers this container with the shared editor; the parameterless
                        // SaveToContainer later saves exactly this instance.
                        CAEXFileEditor.Editor.AutomationMLContainer = container;
                        // A temp file makes SaveAMLFile go to the Save As dialog instead of
                        // writing back to this path.
                        IsTempfile = isTempfile;
                        // only update the recent file history when we reload the same file again
                        if (!string.IsNullOrEmpty(file))
                            AMLUtils.UpdateRecentFilesHistory(file);

                        RaisePropertyChanged("HasMultipleDocuments");
                    });

                    // Only return true when the document is set
                    return document != null;
                }
            }
            catch (Exception e)
            {
                // A failure to parse or show the part is reported and yields false, so callers
                // only need the return value.
                MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Reloads and shows one part of the current container. The argument is only used for its
        /// PartURI: the part is looked up again in AMLContainerEditor, and the method returns
        /// quietly when that lookup fails or the part has no PackagePart.
        /// </summary>
        internal void LoadContainerPart(AMLContainerPartEditor part)
        {
            try
            {
                // Only update the PackagePart from the reloaded container
                if (!AMLContainerEditor.AMLContainerParts.TryGetValue(part.PartURI, out var newPart))
                    return;

                // Switches to the container's own part object so the freshly loaded PackagePart is
                // used, not the caller's copy.
                part = newPart;
                if (part.PackagePart == null)
                    return;
                SuspendUpdate();
                // Opened read-only; the part is only parsed here, never written.
                using (var stream = part.PackagePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    // The part URI is passed on so the shown document is tied to this part.
                    ViewDocument(CAEXDocument.LoadFromStream(stream, false), true, false, part.PartURI);

                    // The document has changed internally, but not modified...
                    UndoRedoService.Pause(CAEXDocument);
                    // The file name is changed while undo tracking is paused, so the rename does
                    // not become an undoable step or a visible edit.
                    CAEXDocument.CAEXFile.FileName = part.PartURI;
                    UndoRedoService.Resume(CAEXDocument);

                    FilePath = part.PartURI;
                }

                // Lets bound views refresh the document count and the list of root documents after
                // the shown part changed.
                RaisePropertyChanged("HasMultipleDocuments");
                RaisePropertyChanged("AmlContainerRootDocuments");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows an already parsed document; no file is involved. When SET_CHECK_CAEX is false,
        /// validation is skipped. The result is whether the editor's CAEXDocument is set
        /// afterwards, so a document rejected by Validate can still return true if another document
        /// was loaded before.
        /// </summary>
        internal bool LoadFromDocument(CAEXDocument document, bool autoSwitch)
        {
            SuspendUpdate();
            try
            {
                // GetPropertyValue returns an object that is cast to bool; if the cast throws, the
                // catch block reports it like a load failure.
                if (!(bool)AMLConfig.Instance.GetPropertyValue(AMLConfig.SET_CHECK_CAEX) ||
                    Instance.Validate(document))
                {
                    // Show the document in the correct thread
                    View.Dispatcher?.Invoke(() => { ViewDocument(document, autoSwitch, true); });
                }
            }
            catch (Exception e)
            {
                // Builds the error text from the outer message and, if present, the first inner
                // message, then a closing line.
                var msg = new StringBuilder();
                msg.AppendLine(e.Message);
                if (e.InnerException != null)
                    msg.AppendLine(e.InnerException.Message);
                msg.AppendLine("\n\rThe document is not loaded!\n\r");
                MessageBox.Show(msg.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // No file backs this document, so the active document is given an empty name.
            AMLApplication.ActiveDocument = new AMLDocument("");
            return CAEXDocument != null;
        }

        /// <summary>
        ///     Loads a CAEX file. The passed string has to be a valid filename
        ///     that points to a CAEX file on the local hard disk.
        /// </summary>
        /// <param name="filename"></param>
        internal bool LoadFromFile(string filename, bool autoSwitch)
        {
            // A missing file raises FileLoaded with false and returns before any update suspension
            // or parsing.
            if (!File.Exists(filename))
            {
                FileLoaded?.Invoke(this, false);
                return false;
            }

            SuspendUpdate();
            bool success;

            // The extension check is case-sensitive, so a name ending in ".AMLX" is parsed as a
            // plain CAEX file. Container files go to the LoadContainer overload that takes a file
            // name.
            if (filename.EndsWith(".amlx"))
            {
                success = LoadContainer(filename, false);
            }
            else
            {
                try
                {
                    var document = CAEXDocument.LoadFromFile(filename, false);
                    // success only records that parsing produced a document; a document rejected
                    // by Validate is still counted as loaded.
                    success = document != null;
                    if (success)
                    {
                        if (!(bool)AMLConfig.Instance.GetPropertyValue(AMLConfig.SET_CHECK_CAEX) ||
                            Instance.Validate(document))
                        {
                            // Show the document in the correct thread
                            View.Dispatcher?.Invoke(() => { ViewDocument(document, autoSwitch, true); });
                            // The last document path and the external reference redirections are
                            // set up only after the document passed the optional validation and
                            // was shown.
                            Settings.Default.LastDocumentPath = filename;
                            // Redirections are read from the external library folder next to the
                            // loaded file, for example the folder inside "C:\plant" for
                            // "C:\plant\line.aml".
                            DeserializeRedirections(document, ExternalLibFolder(Path.GetDirectoryName(filename)));
                        }
                    }
                }
                catch (Exception e)
                {
                    var msg = new StringBuilder();
                    msg.AppendLine(e.Message);
                    if (e.InnerException != null)
                        msg.AppendLine(e.InnerException.Message);
                    msg.AppendLine("\n\rThe document is not loaded!\n\r");
                    MessageBox.Show(msg.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                    success = false;
                }
            }

            // A successful load publishes the file as the active document; a failed load raises
            // FileLoaded with false. This method never raises FileLoaded with true.
            if (success)
                AMLApplication.ActiveDocument = new AMLDocument(filename);
            else
                FileLoaded?.Invoke(this, false);
            return success;
        }

        /// <summary>
        ///     Loads an CAEX file from a given Stream.
        /// </summary>
        /// <param name="fileContent"></param>
        internal bool LoadFromStream(Stream fileContent, bool autoSwitch)
        {
            // Parses a CAEX document from a stream the caller owns; the stream is neither closed
            // nor disposed here. As with LoadFromDocument, the result reflects whether the editor
            // holds any CAEXDocument afterwards.
            SuspendUpdate();
            try
            {
                var doc = CAEXDocument.LoadFromStream(fileContent, false);
                if (!(bool)AMLConfig.Instance.GetPropertyValue(AMLConfig.SET_CHECK_CAEX) ||
                    Instance.Validate(doc))
                {
                    // Show the document in the correct thread
                    View.Dispatcher?.Invoke(() => { ViewDocument(doc, autoSwitch, true); });
                }
            }
            catch (Exception e)
            {
                var msg = new StringBuilder();
                // Stream content can be anything, so the message starts with a hint to check that
                // the content is well-formed CAEX.
                msg.AppendLine("The AMLDocument is not loaded. Check if it's a well formed CAEX-file!\n\r");
                msg.AppendLine(e.Message);
                if (e.InnerException != null)
                    msg.AppendLine(e.InnerException.Message);
                msg.AppendLine("\n\rThe document is not loaded!\n\r");
                MessageBox.Show(msg.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return CAEXDocument != null;
        }

        /// <summary>
        /// Merges one external reference into the current document inside a transaction named after
        /// its alias. Three routes exist: a Library part of an open container is merged from its
        /// package stream and then removed from the container; everything else is merged through
        /// the reference itself. After a successful merge, views of the external are closed.
        /// </summary>
        internal async Task MergeExternalAsync(ExternalReferenceType external)
        {
            BeginTransaction("Merge " + external.Alias);

            bool success;
            string[] messages;

            // Is the external part inside a container?
            AMLContainerPartEditor part = null;
            // The Library relationship type is what selects the container-stream route; parts with
            // other relationship types use the plain merge below.
            if (AMLContainerEditor != null &&
                AMLContainerEditor.AMLContainerParts.TryGetValue(external.Path, out part) &&
                part != null && part.RelationsShipType == AutomationMLContainer.RelationshipType.Library)
            {
                // If the external is part of a system library then always replace it while merge
                using var stream = part.PackagePart?.GetStream();
                // A part without a PackagePart or stream falls back to the path-based merge in the
                // else branch.
                if (stream != null)
                {
                    // merge representations in single part of library from AML-container
                    success = MergeService.Merge(CAEXDocument, external, stream, out messages, true);
                    // The stream is closed before the part is removed from the container; the
                    // using declaration disposes it again at the end of the scope.
                    stream.Close();
                    if (success)
                    {
                        CloseExternalViews(external);
                        // The content now lives in the main document, so the library part is
                        // dropped from the container.
                        AMLContainerEditor.Remove(part);
                    }
                }
                else
                {
                    // Same merge as for externals outside a container, used when no package stream
                    // is available.
                    success = MergeService.Merge(CAEXDocument, external, out messages, true);
                    if (success)
                        CloseExternalViews(external);
                }
            }
            else
            {
                success = MergeService.Merge(CAEXDocument, external, out messages, true);
                if (success)
                    CloseExternalViews(external);
            }

            // A failed merge shows its messages as a warning; a successful merge shows any
            // messages only as information.
            if (!success)
            {
                MessageBox.Show(string.Join("\n", messages), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (messages != null && messages.Length > 0)
            {
                MessageBox.Show(string.Join("\n", messages), "AMLEditor", MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }

            // The transaction is closed before the library signatures are updated, so that update
            // is not part of the merge transaction.
            EndTransaction();
            await UpdateLibrarySignaturesAsync();
        }

        /// <summary>
        /// Checks the current document against the licensed object counts and returns true when any
        /// limit is exceeded, with a user message in message. When CheckLimit is false it returns
        /// false at once and message stays empty. Each exceeded limit adds one line, e.g. 120
        /// InternalElements with MaxCount 100 gives "  - 120 of 100 InternalElements."
        /// </summary>
        internal bool ObjectLimitReached(CAEXFileStatisticService statisticService, out string message)
        {
            var result = new StringBuilder();
            message = "";
            var limitReached = false;
            if (!CheckLimit)
                return false;

            // Check max OTMP instances
            if (EditorLicense[FeatureTypeEnum.MaxInternalElementCount].IsLimited)
            {
                var numberOfInternalElements = statisticService.NumberOfInternalElements(CAEXDocument.CAEXFile);
                if (numberOfInternalElements > EditorLicense[FeatureTypeEnum.MaxInternalElementCount].MaxCount)
                {
                    result.AppendLine(
                        $"  - {numberOfInternalElements} of {EditorLicense[FeatureTypeEnum.MaxInternalElementCount].MaxCount} InternalElements.");
                    limitReached = true;
                }
            }

            // Check max PPRs instances
            if (EditorLicense[FeatureTypeEnum.MaxEditLibTypesCount].IsLimited)
            {
                // Groups the objects enumerated from CAEXFile by TagName, so each tag name is
                // checked on its own against the same MaxCount.
                var pprInstances = CAEXDocument.CAEXFile
                    .ToLookup(l => l.TagName, l => l)
                    .Select(l => new { Class = l.Key, Instances = l.ToList() });

                foreach (var ppr in pprInstances)
                {
                    if (ppr.Instances.Count > EditorLicense[FeatureTypeEnum.MaxEditLibTypesCount].MaxCount)
                    {
                        limitReached = true;
                        // The plural is formed by appending "s" to the tag name, e.g. 12 elements
                        // tagged SystemUnitClass with MaxCount 10 give "  - 12 of 10
                        // SystemUnitClasss."
                        result.AppendLine(
                            $"  - {ppr.Instances.Count()} of {EditorLicense[FeatureTypeEnum.MaxEditLibTypesCount].MaxCount} {ppr.Class}s.");
                    }
                }
            }

            // Check Total count of classes
            if (EditorLicense[FeatureTypeEnum.MaxClassesCount].IsLimited)
            {
                // Role classes, system unit classes, interface classes and attribute types share
                // one limit. For example, 40 + 30 + 20 + 15 = 105 is over a MaxCount of 100.
                var numberOfClasses = statisticService.NumberOfRoleClasses(_document.CAEXFile);
                numberOfClasses += statisticService.NumberOfSystemUnitClasses(_document.CAEXFile);
                numberOfClasses += statisticService.NumberOfInterfaceClasses(_document.CAEXFile);
                numberOfClasses += statisticService.NumberOfAttributeTypes(_document.CAEXFile);
                if (numberOfClasses > EditorLicense[FeatureTypeEnum.MaxClassesCount].MaxCount)
                {
                    result.AppendLine(
                        $"  - {numberOfClasses} of {EditorLicense[FeatureTypeEnum.MaxClassesCount].MaxCount} classes and types.");
                    limitReached = true;
                }
            }

            // Create limit message
            if (limitReached)
            {
                var msg = new StringBuilder();
                msg.AppendLine("This AML document contains too many elements");
                msg.AppendLine(result.ToString());
                msg.AppendLine(
                    "Recommendation: decrease the number of objects or contact the AML association to request a suited license or membership.");

#pragma warning disable CS8601 // Possible null reference assignment.
                // The message is built only when a limit is exceeded; otherwise it keeps the empty
                // string set at the start.
                message = msg.ToString();
#pragma warning restore CS8601 // Possible null reference assignment.
            }

            return limitReached;
        }

        /// <summary>
        /// Passes a tree selection to every plugin that is both reactive and active. Plugins that
        /// handle externals also receive the external content when the selection is an
        /// InterfaceClassType with a RefURI attribute and the plugin accepts that interface's kind.
        /// The selection is cast to CAEXBasicObject, so a wrapper of another type is passed on as
        /// null.
        /// </summary>
        internal void PropagateSelectionEventToPlugins(CAEXWrapper caex)
        {
            foreach (var plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
                if (plugin.IsReactive && plugin.IsActive)
                {
                    // Provide selected CAEX object
                    PlugInChangeSelectedObject(plugin, caex as CAEXBasicObject);
                    // Handle external part loading in case of external interfaces
                    if (plugin is IAMLEditorExternalsPlugin externalsPlugin)
                        // Only handle external interfaces that are defined by the plugin
                        if (caex is InterfaceClassType iface && iface.RefURIAttribute != null)
                        {
                            if (!string.IsNullOrEmpty(externalsPlugin.MIMEType))
                            {
                                // The plugin's MIMEType is a semicolon-separated list; each entry
                                // is compared whole, so "a;b" accepts exactly "a" and "b".
                                var mimeTypes = externalsPlugin.MIMEType.Split(';');
                                // First tries the two well-known kinds: PLCopen XML and COLLADA
                                // interfaces match when the plugin lists the MIME type of that
                                // relationship type.
                                var contains = (mimeTypes.Contains(AutomationMLContainer.RelationshipType.PLCopenXml
                                                    .MimeType) &&
                                                AutomationMLInterfaceClassLib.IsPLCopenXMLInterface(iface)) ||
                                               (mimeTypes.Contains(AutomationMLContainer.RelationshipType.Collada
                                                    .MimeType) &&
                                                AutomationMLInterfaceClassLib.IsCOLLADAInterface(iface));
                                if (!contains)
                                {
                                    // If neither well-known kind matched, the MIME type attribute
                                    // on the interface decides, by exact value.
                                    var mimeType = iface.Attribute.FirstOrDefault(a =>
                                        AutomationMLBaseAttributeTypeLib.IsMIMEType(a));
                                    contains = mimeType != null && mimeTypes.Contains(mimeType.Value);
                                }

                                if (contains)
                                    if (!IsContainer)
                                    {
                                        // Outside a container, the RefURI file path is resolved
                                        // relative to the current document's URI and passed as a
                                        // path.
                                        externalsPlugin.ViewExternal(iface.RefURIAttribute,
                                            AMLContainerEditor.FilePathFromValue(iface.RefURIAttribute.FilePath,
                                                AMLContainerEditor.DocumentUri(CAEXDocument)));
                                    }
                                    else
                                    {
                                        // Inside a container, the referenced part is found by its
                                        // local path and passed as a stream. The stream is
                                        // disposed as soon as ViewExternal returns, so the plugin
                                        // has to read it during that call.
                                        if (AMLContainerEditor.AMLContainerParts.TryGetValue(
                                            LocalPath(iface.RefURIAttribute.FilePath), out var part))
                                        {
                                            using (var stream = part.PackagePart?.GetStream())
                                            {
                                                externalsPlugin.ViewExternal(iface.RefURIAttribute, stream);
                                            }
                                        }
                                    }
                            }
                            else // No MIMEType specified
                            {
                                // A plugin that declares no MIMEType receives every referenced
                                // external interface, by path or stream as above.
                                if (!IsContainer)
                                {
                                    externalsPlugin.ViewExternal(iface.RefURIAttribute,
                                        AMLContainerEditor.FilePathFromValue(iface.RefURIAttribute.FilePath,
                                            AMLContainerEditor.DocumentUri(CAEXDocument)));
                                }
                                else
                                {
                                    if (AMLContainerEditor.AMLContainerParts.TryGetValue(
                                        LocalPath(iface.RefURIAttribute.FilePath), out var part))
                                    {
                                        using (var stream = part.PackagePart?.GetStream())
                                        {
                                            externalsPlugin.ViewExternal(iface.RefURIAttribute, stream);
                                        }
                                    }
                                }
                            }
                        }
                }
        }

        /// <summary>
        /// Clears the cached library type, web page and help page lists on the UI thread, since
        /// views are bound to them.
        /// </summary>
        internal void ResetWebResources()
        {
            View?.Dispatcher.Invoke(() =>
            {
                LibTypes?.Clear();
                WebPages?.Clear();
                HelpPages?.Clear();
            });
        }

        /// <summary>
        /// Entry point for saving. It returns false when the license check fails. Otherwise it
        /// chooses Save As whenever there is no usable target: no path, the NOFILE marker, a
        /// relative path, a temp file, or a container without a file name. Because &amp;&amp; binds
        /// tighter than ||, the last test applies only to containers. Otherwise the document is
        /// written back in place.
        /// </summary>
        internal bool SaveAMLFile(string fileName = "", CAEXDocument externalDocument = null,
            Predicate<string> SelectFileCondition = null)
        {
            if (!CanSaveWithoutLicense())
                return false;

            if (string.IsNullOrEmpty(FilePath) || FilePath == NOFILE || !Path.IsPathRooted(FilePath) || IsTempfile ||
                IsContainer && string.IsNullOrEmpty(AMLContainerEditor.ContainerFilename))
                return SaveAsCurrentAMLFileToDisk(fileName, externalDocument, SelectFileCondition);
            return SaveCurrentAMLFileToDiskOrContainer(externalDocument);
        }

        /// <summary>
        /// Asks for a target with a save dialog, then writes either a container or an .aml file
        /// plus its externals. The result is false on cancel, a rejected target, a failed
        /// validation or an IOException. Other exceptions are not caught here.
        /// </summary>
        internal bool SaveAsCurrentAMLFileToDisk(string fileName = "", CAEXDocument externalDocument = null,
            Predicate<string> SelectedFileCondition = null)
        {
            // Holds the user's answer from the local directory check, which captures it.
            MessageBoxResult answer = MessageBoxResult.None;

            /// <summary>
            /// Recommend to select an empty directory when saving the AML file
            /// to avoid accidentally merging/modifying external AutomationMLDocuments,
            /// but provide an option to select a  non-empty directory anyway.
            /// </summary>
            bool DefaultSelectFileCondition(string filePath)
            {
                // Accepts a directory with no .aml files at once. If it has some, the user is only
                // asked when the external library subfolder also holds .aml files; otherwise the
                // directory is accepted. Answering Yes rejects it so the dialog is shown again.
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    var dir = new DirectoryInfo(directory);
                    if (!dir.GetFiles("*.aml").Any())
                        return true; // Directory has no AML files. AML file can be safely created inside.

                    //Check for extra folder _AMLExternalLibraries that might be created by an older version of AMLEditor.    
                    var filesInExtraFolder = dir.GetDirectories(ExternalLibFolderName).FirstOrDefault();
                    if (filesInExtraFolder != null && filesInExtraFolder.GetFiles("*.aml").Any())
                    {
                        //Directory has AML-files -> Ask user for confirmation.
                        const string msg =
                            "It is recommended to select a directory that does not yet contain any external AutomationML files. Would you like to select a different directory?";
                        answer = MessageBox.Show(msg, "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (answer == MessageBoxResult.Yes)
                            return false; // Reopen the file dialog to select a different directory.
                    }
                }

                return true;
            }

            // Filter index 1 is the .aml file type and index 2 the .amlx container.
            var filter = "AML File (*.aml)|*.aml|AML Container (*.amlx)|*.amlx";
            // Without a given name, the dialog starts with the document's own file name.
            if (string.IsNullOrEmpty(fileName))
                fileName = CAEXDocument.CAEXFile.FileName;
            var dialog = new SaveFileDialog
            {
                DefaultExt = IsContainer ? ".amlx" : ".aml",
                Filter = filter,
                FileName = fileName,
                Title = "Save current document as AML file or AML container."
            };

            // Use the last filter index as default
            UseDefaultExtAsFilterIndex(dialog);

            // Display the Dialog
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; both cancel (false) and null end the save.
            if (result != true)
                return false;

            // A caller-supplied condition that rejects the file ends the save with false; the
            // dialog is not reopened.
            if (SelectedFileCondition != null && SelectedFileCondition(dialog.FileName) == false)
            {
                return false;
            }

            // Rejection by the default check reopens the dialog by recursion. No condition is
            // passed, so the default check applies again, and the loop ends when a directory is
            // accepted or the dialog is cancelled.
            if (SelectedFileCondition == null && DefaultSelectFileCondition(dialog.FileName) == false)
                return SaveAsCurrentAMLFileToDisk(fileName, externalDocument);

            try
            {
                // The document must pass validation before anything is written.
                if (CAEXDocument == null || !Validate(CAEXDocument, true))
                    return false;

                // The chosen extension decides the format, compared case-sensitively; only ".amlx"
                // creates a container.
                if (Path.GetExtension(dialog.FileName) == ".amlx")
                {
                    SaveToContainer(dialog.FileName);
                }
                else
                {
                    // Copies the reference path before SaveToFile changes it, so SaveExternals
                    // receives both the old and the new location.
                    var referenceFilepath = new string(ReferenceFilePath);
                    //Save current document to disk
                    if (SaveToFile(dialog.FileName))
                    {
                        // referenceFilePath was set when saving current file to disk
                        var newReferenceFilePath = ReferenceFilePath;

                        // If there have been external files before it's time to save them now...

                        if (ReferenceResolverService != null && AMLConfig.CanSaveExternals &&
                            CAEXDocument.CAEXFile.ExternalReference.Any())
                            SaveExternals(Path.GetDirectoryName(dialog.FileName), referenceFilepath, newReferenceFilePath,
                                externalDocument);
                    }
                }

                return true;
            }
            catch (IOException e)
            {
                // An IOException is shown and also written to the console, and the method falls
                // through to return false.
                MessageBox.Show(e.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                Console.WriteLine(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Asks whether to save a modified container. It returns false only on Cancel, meaning the
        /// caller should stop. continueWithSave is false when nothing was modified or the user
        /// chose No. Yes saves through SaveAMLFile and ignores its result.
        /// </summary>
        internal bool SaveContainerIfModified(out bool continueWithSave)
        {
            continueWithSave = true;
            if (!AMLContainerEditor.IsModified)
            {
                continueWithSave = false;
                return true;
            }

            var message = "The edited AutomationML container contains unsaved changes. Do you want to save?";
            const MessageBoxButton buttons = MessageBoxButton.YesNoCancel;
            const MessageBoxImage icon = MessageBoxImage.Question;

            switch (MessageBox.Show(message, "AMLEditor", buttons, icon))
            {
                case MessageBoxResult.Yes:
                    SaveAMLFile();
                    break;
                case MessageBoxResult.No:
                    continueWithSave = false;
                    break;
                case MessageBoxResult.Cancel: //The user doesn't want to save the document
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same contract as the container variant: the return value means the caller may go on, and
        /// continueWithSave tells whether saving was chosen. Containers are delegated to
        /// SaveContainerIfModified, which always offers Cancel regardless of allowCancel.
        /// </summary>
        internal bool SaveIfModified(bool allowCancel, out bool continueWithSave)
        {
            continueWithSave = true;
            if (IsContainer)
                return SaveContainerIfModified(out continueWithSave);
            if (!IsModified)
            {
                continueWithSave = false;
                return true;
            }

            var message = "Do you want to save the changes of the currently edited document";
            // The path is shown only when it is real, e.g. "… currently edited document to
            // C:\data\plant.aml?"; the NOFILE marker is left out.
            if (!string.IsNullOrEmpty(FilePath) && FilePath != NOFILE)
                message += " to " + FilePath;
            message += "?";
            // Without allowCancel the prompt has only Yes and No, so this method then always
            // returns true.
            var buttons = allowCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;
            var icon = MessageBoxImage.Question;

            switch (MessageBox.Show(message, "AMLEditor", buttons, icon))
            {
                case MessageBoxResult.Yes:
                    // Yes runs the save command rather than calling SaveAMLFile directly.
                    SaveAMLCommand.Execute(null);
                    break;
                case MessageBoxResult.No:
                    continueWithSave = false;
                    break;
                case MessageBoxResult.Cancel: //The user doesn't want to save the document
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the container already registered with the editor in place, then updates the
        /// modification date, bound properties, recent files history and plugins. It does nothing
        /// when the license check fails.
        /// </summary>
        internal void SaveToContainer()
        {
            if (!CanSaveWithoutLicense())
                return;

            CAEXFileEditor.Editor.AutomationMLContainer.Save();
            FileModificationDate = DateTime.Now;
            RaisePropertyChanged("IsModified");
            RaisePropertyChanged("AmlContainerRootDocuments");
            AMLContainerEditor?.RaisePropertyChanged("IsModified");
            AMLUtils.UpdateRecentFilesHistory(CAEXFileEditor.Editor.AutomationMLContainer.ContainerFilename);
            NotifyPluginsWhenDocumentSaved(CAEXFileEditor.Editor.AutomationMLContainer.ContainerFilename);
        }

        /// <summary>
        /// Saves to a given container path. An open container is written to that path directly. A
        /// plain document gets a new container at the path, after any previous container editor is
        /// closed; the new container is saved and registered with the editor.
        /// </summary>
        internal void SaveToContainer(string containerPath)
        {
            if (!CanSaveWithoutLicense())
                return;

            if (IsContainer)
            {
                AMLContainerEditor.SaveToFile(containerPath, true);
                NotifyPluginsWhenDocumentSaved(containerPath);
                return;
            }

            // The previous container editor is closed before the new container replaces it in the
            // editor.
            AMLContainerEditor?.Close();
            var container = new AMLContainerEditor(containerPath);
            container.Save();
            CAEXFileEditor.Editor.AutomationMLContainer = container;
            FileModificationDate = DateTime.Now;
            RaisePropertyChanged("IsModified");
            RaisePropertyChanged("AMLContainerEditor");
            AMLContainerEditor?.RaisePropertyChanged("IsModified");
            AMLUtils.UpdateRecentFilesHistory(CAEXFileEditor.Editor.AutomationMLContainer.ContainerFilename);
            NotifyPluginsWhenDocumentSaved(CAEXFileEditor.Editor.AutomationMLContainer.ContainerFilename);
        }

        /// <summary>
        /// Selects the tree node for a CAEX object and returns its view model, or null when nothing
        /// fits. Attribute types are looked up in the attribute tree; all other objects in the view
        /// model of their library. A library whose tag names do not include the object's element
        /// name is rejected. The select flag is passed to SelectCaexNode in two argument positions.
        /// </summary>
        internal AMLNodeViewModel Select(ICAEXWrapper caexObject, bool activate = false, bool notify = true,
            bool select = true, bool expand = true)
        {
            switch (caexObject)
            {
                case null:
                    return null;
                case AttributeType:
                    AttributeTree.RaiseNotifySelection = notify;
                    return Select(AttributeTree.SelectCaexNode(caexObject.Node, select, select, expand));
                default:
                    var library = LibraryViewModel(caexObject.Library());
                    if (library == null)
                        return null;

                    // Verify if library tag matches
                    if (!library.CAEXTagNames.Contains(caexObject.Node.Name.LocalName))
                        return null;

                    // The notify flag is applied to the library only when the node is actually
                    // selected.
                    if (select)
                        library.RaiseNotifySelection = notify;

                    var result = library.SelectCaexNode(caexObject.Node, select, select, expand);
                    // The library is asked to activate only when this was requested and a node was
                    // found.
                    if (activate && result != null)
                        library.RaisePropertyChanged("Activate");
                    return Select(result);
            }
        }

        /// <summary>
        /// Runs Select on the dispatcher thread so it can be awaited from any thread. It returns
        /// null while the dispatcher is shutting down or after it has shut down, and when the
        /// queued call is cancelled.
        /// </summary>
        internal async Task<AMLNodeViewModel> SelectAsync(ICAEXWrapper caexObject, bool activate = false,
            bool notify = true, bool select = true, bool expand = true)
        {
            try
            {
                if (View.Dispatcher.HasShutdownStarted || View.Dispatcher.HasShutdownFinished)
                    return null;
                return await View.Dispatcher.InvokeAsync(() => Select(caexObject, activate, notify, select, expand));
            }
            catch (TaskCanceledException)
            {
                // Documents has changed so that object isn't found.
                return null;
            }
        }

        /// <summary>
        /// Closes the current document. It returns false only when the user cancels the save
        /// prompt; with no document loaded it returns true at once. savedFilePath is set before the
        /// prompt and again after it, because a Save As during the prompt can change FilePath.
        /// </summary>
        internal bool UnloadFile(out string savedFilePath, bool closeApplication = false, bool ask = true)
        {
            savedFilePath = FilePath; // default return value
            if (CAEXDocument == null) //Cannot unload something that is already unloaded
                return true;

            var continueWithSave = true;
            if (ask)
            {
                // With ask set to false no prompt appears and continueWithSave stays true for the
                // container unload below.
                if (!SaveIfModified(true, out continueWithSave))
                    return false;
            }

            savedFilePath = FilePath; // Return value used for restoring document when AMLEditor crashes
            if (closeApplication)
            {
                // Close plugins if appropriate
                PropagateCloseApplicationEventToPlugins();
            }

            // The user's save decision is passed to the container unload; without a registered
            // container this line does nothing.
            CAEXFileEditor.Editor?.AutomationMLContainer?.Unload(continueWithSave);

            // The document is cleared before plugins are told that an empty path is now open, so
            // plugins see no loaded document.
            CAEXDocument = null;
            PropagateFileOpenEventToPlugins(string.Empty, closeApplication);
            return true;
        }

        #endregion
    }
}
