/*
 * Creates a new version of an externally referenced AML document and makes it the current
 * document. With a new edition selected, a log dialog runs an edition transformation through the
 * server's library service, falling back to a CAEX 3.0 schema transformation; otherwise the
 * document is copied. Version references and matching source information are stripped, then a
 * single transaction adds a back-reference to the old document, records revisions on the selected
 * libraries and rewrites the file name and writer metadata before saving and re-signing. Active
 * plugins are told about saved files on the UI dispatcher.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.ViewModels;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.Publication;
using Aml.Editor.Views.Controls;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using Aml.Engine.Services.AMLTransformer;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Xml.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns false when no new document results or loading it fails, otherwise true once the
        /// version is saved and signatures are updated. newDocument is assigned inside the dialog's
        /// dispatched callback and read after ShowDialog returns.
        /// </summary>
        private async Task<bool> CreateDocumentVersionAsync(AMLExternalsViewModel externalFilesViewModel, CAEXDocument externalDocument, VersionSelectionViewModel versionSelection)
        {
            // Signature updating stays off until the new document has been loaded, and is switched
            // back on right after.
            _updateSignatures = false;
            CAEXDocument newDocument = null;

            if (versionSelection.IsNewEdition)
            {
                new LogView(logViewer =>
                {
                    View.Dispatcher.InvokeAsync(async () =>
                    {
                        // Without a library service newDocument stays null, so the method returns
                        // false after the dialog. This early return comes before Register, so
                        // there is nothing to unregister.
                        IAMLLibraryService libraryService = await externalFilesViewModel.SelectedServer.GetLibraryService();
                        if (libraryService == null)
                        {
                            logViewer.WriteLine("Edition transformation not possible. Connection to library service denied.", StringStyleEnum.errorText);
                            return;
                        }

                        AMLEditionTransformer transformer = AMLEditionTransformer.Register();
                        logViewer.WriteLine("Edition Transformation Begin", StringStyleEnum.header1);

                        bool withError = false;
                        // Each transformation message goes to the log; any message for which
                        // TransformationProtocol returns false marks the result as needing manual
                        // work, but the transformed document is still used.
                        newDocument = transformer.TransformToEdition(libraryService, externalDocument, versionSelection.NewEdition, (transform, message) =>
                        {
                            if (!TransformationProtocol(transform, message, logViewer))
                            {
                                withError = true;
                            }
                        });

                        // Getting the same instance back means no edition change was made, so only
                        // the schema is raised to CAEX 3.0; a null result there makes the method
                        // return false.
                        if (ReferenceEquals(newDocument, externalDocument))
                        {
                            logViewer.WriteLine("Edition transformation not successful", StringStyleEnum.errorText);
                            logViewer.WriteLine("Caex Schema transformation is started");
                            newDocument = TransformationService.TransformTo(externalDocument, CAEXDocument.CAEXSchema.CAEX3_0);
                            if (newDocument != null)
                            {
                                logViewer.WriteLine("Caex Schema transformation done");
                            }
                        }
                        else
                        {
                            newDocument.CAEXFile.FileName = versionSelection.FileName;
                            if (withError)
                            {
                                logViewer.WriteLine("Not all elements could be upgraded automatically. Some manual postprocessing is required.", StringStyleEnum.errorText);
                            }
                            logViewer.WriteLine("Edition Transformation End", StringStyleEnum.header1);
                        }

                        AMLEditionTransformer.UnRegister();
                    });
                })
                {
                    Owner = View
                }.ShowDialog();
            }
            else
            {
                // Saving to a stream and loading it again gives an independent copy, so the later
                // edits never touch externalDocument.
                newDocument = CAEXDocument.LoadFromStream(externalDocument.SaveToStream(true), false);
            }

            if (newDocument == null)
                return false;

            // Only the first entry whose OriginVendorURL ends with the old file name is removed,
            // e.g. a URL ending in "Lib.aml" for file name "Lib.aml".
            SourceDocumentInformationType sourceInformation = newDocument.CAEXFile.SourceDocumentInformation
                .FirstOrDefault(s => !string.IsNullOrEmpty(s.OriginVendorURL) && s.OriginVendorURL.EndsWith(externalDocument.CAEXFile.FileName));
            if (sourceInformation != null)
            {
                sourceInformation.Remove(false);
            }

            // Editor meta information is added only when no source information is left, so the
            // loaded document still has an entry.
            if (newDocument.CAEXFile.SourceDocumentInformation.Count == 0)
            {
                MetaDataInformationViewModel.SetAmlEditorMetaInformation(newDocument.CAEXFile);
            }

            if (!LoadFromDocument(newDocument, true) || CAEXDocument == null)
                return false;

            _updateSignatures = true;

            // Aliases of the old document's version references would not resolve in the new
            // version. Every element using such an alias is removed, or the parent XML element
            // when the reference has no CAEX object, and then the reference itself. ToList copies
            // the collections so removal during iteration is possible.
            var aliasReferences = QueryResult.AllElementsWithAliasReference(newDocument);
            foreach (ExternalReferenceType versionReference in newDocument.CAEXFile.ExternalReference.Where(e => e.IsVersionReference).ToList())
            {
                foreach (CAEXReference reference in aliasReferences[versionReference.Alias].ToList())
                {
                    CAEXWrapper element = reference.CaexObject
                        ?? (reference.Element?.Parent is XElement parent ? XmlOperation.CreateCAEXWrapper(parent) : null);
                    if (element != null)
                    {
                        element.Remove(false);
                    }
                }
                versionReference.Remove(false);
            }

            bool isExtension = false;
            // The content type is left at its default; version and optional extension come from
            // the selection.
            AMLFileMetaModel meta = new AMLFileMetaModel(newDocument.CAEXFile.FileName, default(AMLFileContentType));
            meta.Version = versionSelection.NewVersion;
            if (versionSelection.IsExtension)
            {
                meta.Extension = versionSelection.ExtensionText;
                isExtension = true;
            }

            // All changes up to EndTransaction are recorded under the one transaction "Create
            // Document Version".
            BeginTransaction("Create Document Version", newDocument);

            string alias = externalFilesViewModel.Alias;
            int index = 0;
            if (CAEXDocument != null)
            {
                // The alias is made unique among existing external references: if "Lib" is taken,
                // "Lib_0", then "Lib_1" and so on are tried.
                while (CAEXDocument.CAEXFile.ExternalReference.Any(e => e.Alias == alias))
                {
                    alias = $"{externalFilesViewModel.Alias}_{index++}";
                }
            }
            externalFilesViewModel.Alias = alias;

            ExternalReferenceType oldVersionReference;
            // Delta extensions reference the old document by alias and path only; other versions
            // also carry the VersionRef description and OldVersion marker.
            if (!versionSelection.IsDeltaExtension)
            {
                oldVersionReference = newDocument.CAEXFile.ExternalReference.Append(
                    ("Alias", externalFilesViewModel.Alias),
                    ("Path", externalFilesViewModel.Path),
                    ("Description", "VersionRef"),
                    ("Version", "OldVersion"));
            }
            else
            {
                oldVersionReference = newDocument.CAEXFile.ExternalReference.Append(
                    ("Alias", externalFilesViewModel.Alias),
                    ("Path", externalFilesViewModel.Path));
            }

            // Only libraries named in the selection are changed. Each loses its signature, gains a
            // revision stamped with the current time and user, takes the new version, and has
            // OldVersion point to the same library in the old document through the back-reference
            // alias.
            foreach (CAEXObject library in CAEXDocument.CAEXFile)
            {
                VersionSelectionViewModel.VersionInfoViewModel versionInfo = versionSelection.Libraries.FirstOrDefault(l => l.LibraryName == library.Name);
                if (versionInfo != null)
                {
                    CAEXSignatureHeader.DeleteSignature(library);
                    RevisionType revision = library.New_Revision(DateTime.Now, Environment.UserName, false);
                    library.Version = versionInfo.NewVersion;
                    revision.OldVersion = CAEXPathBuilder.ExternalPath(library, oldVersionReference.Alias);
                    if (isExtension)
                    {
                        revision.MakeExtension(versionSelection.ExtensionText);
                    }
                    else
                    {
                        CreateClassVersions(library, oldVersionReference.Alias, versionSelection);
                    }
                }
            }

            AMLFile amlFile = new AMLFile(newDocument.CAEXFile.Node);
            DocumentIdentification identification = new DocumentIdentification(meta, newDocument);
            // The file name is rebuilt from the meta parts, so the name taken from the selection
            // earlier does not survive.
            newDocument.CAEXFile.FileName = meta.FileNameFromParts + ".aml";
            // Editor meta information is removed before the writer information from the document
            // identification is written, with the current time as the timestamp and no time zone.
            MetaDataInformationViewModel.DeleteAmlEditorMetaInformation(newDocument.CAEXFile);
            identification.ProvideSourceDocumentInformation(newDocument, meta.ContentType,
                out string writerName, out string writerVersion, out string writerVendor, out string writerId, out string writerVendorUrl);
            amlFile.SetMetaInformation(writerName, writerId, writerVendor, writerVendorUrl, writerVersion, writerVersion,
                XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified), "", "");

            EndTransaction();
            // Saving happens after the transaction is closed.
            SaveVersion(meta);

            // Because of ConfigureAwait(false), the code after this await may not run on the UI
            // thread.
            await Instance.UpdateLibrarySignaturesAsync(newDocument, false).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Runs fire-and-forget as async void; the view's dispatcher is used, or the application's
        /// if there is no view.
        /// </summary>
        private async void NotifyPluginsDocumentSaved(string filePath)
        {
            Dispatcher dispatcher = View?.Dispatcher ?? Application.Current.Dispatcher;
            await dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Only active plugins implementing INotifyAMLDocumentSaved receive the path.
                    // The try wraps the whole loop, so an exception from one plugin silently skips
                    // the remaining ones.
                    foreach (IAMLEditorPlugin plugin in PluginManagerViewModel.Instance.Plugins.Select(p => p.Plugin))
                    {
                        if (plugin.IsActive && plugin is INotifyAMLDocumentSaved savedNotification)
                        {
                            savedNotification.DocumentSaved(filePath);
                        }
                    }
                }
                catch
                {
                }
            }));
        }
    }

    public class ExternalRedirection
    {
        public string ExternalAddress { get; set; }
        public string RedirectionAddress { get; set; }
    }
}
