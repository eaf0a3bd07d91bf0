/*
 * Wraps one part of an AutomationML container package for editing in a property grid, and holds
 * the static helpers that bring files into that container. Each editor keeps its package part, a
 * cached copy of the part's bytes, its URI and relationship type, and an optional parent part.
 * Files reach the container along one path: OpenPartFile asks for a file and checks that its part
 * name is free. TransformPartFile then converts CAEX documents whose schema version differs from
 * the container's and hands the file or stream to the AMLContainerEditor. GetExternals and
 * EditExternals offer a document's external files as further parts and rewrite its references to
 * the new part URIs. CreatePartURI and CreateURIFromFileName derive part names, and DeletePart
 * removes a part with its relationships.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using Infragistics.Controls.Editors;
using Microsoft.Win32;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Represents a single part of the AutomationML container in an editable form. Used for the <see cref="AMLContainerEditor"/> type property.
    /// </summary>
    /// <seealso cref="Aml.Editor.ViewModels.ExpandableViewModel" />
    public class AMLContainerPartEditor : ExpandableViewModel
    {
        #region data

        #region Privates

        private string _partURI;
        /// <summary>
        /// Created on first read of RelatedContent and kept for the editor's lifetime.
        /// </summary>
        private AMLContainerPartURLCollection _relatedContent;

        /// <summary>
        /// Maps relationship names to the file extension used as the default and filter in
        /// OpenPartFile's file dialog; Library and RootDocument both map to .aml, and AnyContent
        /// gives the filter "*.*".
        /// </summary>
        internal static readonly Dictionary<string, string> Extensions = new()
        {
            {"CAEXSchema", ".xsd"},
            {"Collada", ".dae"},
            {"ColladaSchema", ".xsd"},
            {"Library", ".aml"},
            {"PLCopenXml", ".xml"},
            {"PLCopenXmlSchema", ".xsd"},
            {"RootDocument", ".aml"},
            {"AnyContent", ".*"},
        };

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the package part.
        /// </summary>
        /// <value>
        /// The package part.
        /// </value>
        [Browsable(false)]
        internal PackagePart PackagePart { get; set; }

        /// <summary>
        /// Cache for AMLContainerPartContent; null means the part has not been read yet or must be
        /// read again.
        /// </summary>
        private byte[] _partContent;

        /// <summary>
        /// The content of the part, read from the container when it is first asked for (by plug-ins
        /// that load container parts on demand); set to null, it is read anew at the next request.
        /// </summary>
        [Browsable(false)]
        public byte[] AMLContainerPartContent
        {
            get
            {
                // The part is read only while nothing is cached; without a package part, e.g.
                // after DeletePart, the getter returns whatever was last assigned, possibly null.
                if (_partContent == null && PackagePart != null)
                {
                    // Both streams are disposed when the getter's block ends, after the whole part
                    // has been copied into the byte array.
                    using var stream = PackagePart.GetStream(FileMode.Open, FileAccess.Read);
                    using var memory = new MemoryStream();
                    stream.CopyTo(memory);
                    _partContent = memory.ToArray();
                }
                return _partContent;
            }
            set => _partContent = value;
        }

        /// <summary>
        /// Drops the content read so far; with refreshPart the package part is taken again from the
        /// container (e.g. after the container was saved), so its current content is read.
        /// </summary>
        internal void ReloadPartContent(bool refreshPart)
        {
            // With no container editor or container, the part is not refreshed, but the cache is
            // still cleared below.
            var container = AMLContainerEditor?.AMLContainer;
            // The part is replaced only when the container still has a part at the same URI;
            // otherwise the old PackagePart is kept.
            if (refreshPart && PackagePart != null && container != null && container.PartExists(PackagePart.Uri))
                PackagePart = container.GetPart(PackagePart.Uri);
            // Clearing the cache makes the next read of AMLContainerPartContent load the part
            // again.
            _partContent = null;
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Check whether the container contains a packagepart referenced by the URI.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="uriSource">The uri source.</param>
        /// <returns>
        ///   <c>true</c> if there is no package part using the URI; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsUnique(AutomationMLContainer container, string uriSource)
        {
            // The name is converted with CreatePartURI first, so "/lib/My File.aml" is checked as
            // the escaped part URI "/lib/My%20File.aml".
            return !container.PartExists(CreatePartURI(uriSource));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AMLContainerPartEditor"/> class.
        /// </summary>
        public AMLContainerPartEditor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AMLContainerPartEditor"/> class.
        /// </summary>
        /// <param name="part">The part.</param>
        public AMLContainerPartEditor(PackagePart part)
        {
            this.PackagePart = part;
            // The original, possibly escaped, string is stored; the PartURI getter unescapes it,
            // and the unescaped form is what AMLContainerPartDictionary uses as key.
            this._partURI = part.Uri.OriginalString;
            this.IsExpanded = true;
        }

        #endregion

        /// <summary>
        /// Gets the AML container editor containing the <see cref="AMLContainerPartEditor"/>.
        /// </summary>
        /// <value>
        /// The AML container editor.
        /// </value>
        [Browsable(false)]
        public AMLContainerEditor AMLContainerEditor { get; internal set; }

        /// <summary>
        /// "#edit#" is a marker value: writing it from the grid opens the part as the current
        /// document instead of changing the URI.
        /// </summary>
        [Category("Container")]
        [PropertySortOrder(10)]
        [DisplayName("URI")]
        [Browsable(true)]
        [DefaultValue("#edit#")]
        [Description("The URI of the part relative to the package root. The Uri property is automatically set when the PackagePart is added. After it is set, the Uri of the part cannot be changed. The displayed option button can be clicked to edit the part.")]
        public string PartURI
        {
            // Returns the stored URI unescaped, e.g. "/lib/My%20File.aml" becomes "/lib/My
            // File.aml"; null stays null.
            get => _partURI == null ? default : System.Uri.UnescapeDataString(_partURI);
            set
            {
                if (_partURI == value) return;
                if (value == "#edit#")
                {
                    EditDocument();
                    return;
                }

                // A part of the container is renamed in it, the open document through its file
                // path; the rename sets the part's new URI here.
                if (!string.IsNullOrEmpty(value) && AMLContainerEditor?.AMLContainerParts.TryGetValue(PartURI, out _) == true)
                {
                    // When this part is the open document, the rename goes through the main view
                    // model's file path, with a leading slash added if missing: "lib/a.aml"
                    // becomes "/lib/a.aml".
                    if (MainViewModel.Instance.FilePath == PartURI)
                        MainViewModel.Instance.ChangeFilePath(value[0] != '/' ? '/' + value : value);
                    else
                        AMLContainerEditor.ChangeFileUri(PartURI, value);
                    return;
                }

                // Reached only when the value is empty or the part is not registered in the
                // container's part dictionary; then the URI is just stored and the container is
                // marked as modified.
                _partURI = value;
                RaisePropertyChanged("PartURI");
                AMLContainerEditor.IsModified = true;
            }
        }

        internal void EditDocument()
        {
            // Nothing happens when this part is already the open document.
            if (MainViewModel.Instance.FilePath == PartURI)
                return;

            // BeginContainerAction and EndContainerAction bracket the save prompt and the load,
            // and EndContainerAction is reached whether or not the part is loaded.
            MainViewModel.Instance.CAEXFileEditor.BeginContainerAction();
            // The part is loaded unless the user cancels when asked to save the current document.
            // EndContainerAction runs in every case to balance BeginContainerAction.
            if (MainViewModel.Instance.SaveIfModified(true, out _))
            {
                MainViewModel.Instance.LoadContainerPart(this);
            }
            MainViewModel.Instance.CAEXFileEditor.EndContainerAction();
        }

        [PropertySortOrder(100)]
        [DisplayName("Related Content")]
        [Category("Container")]
        [Description("Parts, stored in an AutomationML container, related to the selected root document.")]
        public AMLContainerPartURLCollection RelatedContent
        {
            get
            {
                // The collection takes the AMLContainerEditor at its first access, so
                // AMLContainerEditor has to be set before RelatedContent is read.
                return _relatedContent ?? (_relatedContent = new AMLContainerPartURLCollection(AMLContainerEditor, this));
            }
        }

        /// <summary>
        /// Null for parts linked directly to the package; otherwise the part whose relationship
        /// leads to this one.
        /// </summary>
        [Browsable(false)]
        public AMLContainerPartEditor RelatedPartEditor { get; set; }

        /// <summary>
        /// Orders the dictionary's content lists, and its Name is the relationship type that
        /// DeletePart searches for.
        /// </summary>
        [Browsable(false)]
        public AutomationMLContainer.RelationshipType RelationsShipType { get; internal set; }

        #region Managing the AMLContainer

        /// <summary>
        /// Gets the externals.
        /// </summary>
        /// <param name="editor">The editor.</param>
        /// <param name="relatedEditor">The related editor.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void GetExternals(AMLContainerEditor editor, AMLContainerPartEditor relatedEditor, string fileName)
        {
            // Any exception from loading, validating, the import dialog or adding parts ends in
            // the error message below; nothing is rethrown.
            try
            {
                CAEXDocument document = CAEXDocument.LoadFromFile(fileName, false);
                // Validation runs only when the CheckCAEX setting is on; a document that fails it
                // is dropped without looking for external files.
                if ((bool)AMLConfig.Instance.GetPropertyValue("CheckCAEX"))
                {
                    if (!MainViewModel.Instance.Validate(document, false))
                        return;
                }

                EditExternals(editor, relatedEditor, document);
                // Lets bound views refresh the related-content list of the part that received the
                // new parts.
                relatedEditor.RaisePropertyChanged("RelatedContent");
            }
            catch (System.Exception e)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"The AMLDocument {fileName} is not a well formed CAEX file!\n\r");
                sb.AppendLine(e.Message);
                if (e.InnerException != null)
                {
                    sb.AppendLine(e.InnerException.Message);
                }

                sb.AppendLine("\n\rThe document is not loaded?\n\r");
                MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Edits the externals.
        /// </summary>
        /// <param name="editor">The editor.</param>
        /// <param name="relatedEditor">The related editor.</param>
        /// <param name="document">The document.</param>
        public static void EditExternals(AMLContainerEditor editor, AMLContainerPartEditor relatedEditor, CAEXDocument document)
        {
            // The model collects the document's external references and external data links that
            // EditExternals offers for import.
            EditPartImportViewModel model = new(document);
            if (!model.HasExternalReference && !model.HasExternalData)
                return;

            if (model.HasExternalData)
            {
                // Entries whose URI is already a key of the container's part dictionary are
                // dropped, since those files are in the container already.
                model.ExternalData.RemoveAll(i => editor.AMLContainerParts.TryGetValue(i.UriString, out _));
            }

            if (model.HasExternalReference)
            {
                model.ExternalReferences.RemoveAll(i => editor.AMLContainerParts.TryGetValue(i.UriString, out _));
            }

            // If filtering emptied one list and the other kind is absent, the method ends here
            // without showing the dialog; e.g. two data links both already in the container and no
            // references return at this point.
            if (model.HasExternalData && model.ExternalData.Count == 0)
            {
                model.HasExternalData = false;
                if (!model.HasExternalReference)
                    return;
            }

            if (model.HasExternalReference && model.ExternalReferences.Count == 0)
            {
                model.HasExternalReference = false;
                if (!model.HasExternalData)
                    return;
            }

            EditPartImport dialog = new(model) { Owner = MainViewModel.Instance.View };
            dialog.ShowDialog();

            // Anything but OK leaves the document and the container unchanged.
            if (model.Result != System.Windows.Forms.DialogResult.OK)
                return;

            if (model.ExternalData is not null)
            {
                // Only links that point to an existing local file and that the user marked for
                // adding become parts.
                foreach (ExternalLinkViewModel data in model.ExternalData.Where(data => data.IsLocated && data.AddAsPart))
                {
                    PackagePart part =  TransformPartFile(editor, relatedEditor, data.Relationship, data.LocalizedFile, data.FilePath, false);
                    if (part is not null)
                    {
                        foreach (ExternalInterfaceType e in data.Group)
                        {
                            RefURIAttributeType att = e.RefURIAttribute;
                            if (att == null)
                                continue;

                            // Keeps a fragment only when the URI holds exactly one '#':
                            // "lib/x.dae#node1" becomes the new part URI plus "#node1"; without a
                            // '#' only the part URI is written.
                            var newUri = "";
                            var refUri = att.Value.Split('#');
                            if (refUri.Length ==2)
                                newUri =  "#" + refUri[1];

                            att.Value = part.Uri.OriginalString + newUri;
                        }
                    }
                }
            }

            // Without a reference list the method ends; otherwise the block below processes the
            // references.
            if (model.ExternalReferences == null) return;
            {
                foreach (ExternalLinkViewModel data in model.ExternalReferences.Where(data => data.IsLocated && data.AddAsPart))
                {
                    // This overload can reuse the document the link has already loaded instead of
                    // reading the file again.
                    PackagePart part = TransformPartFile(editor, relatedEditor, data.Relationship, data, false);
                    if (part is not null)
                    {
                        ((ExternalReferenceType)data.CAEXObject).Path = part.Uri.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Creates or edits the AML container with an external data or reference location.
        /// </summary>
        /// <param name="editor">The editor.</param>
        /// <param name="relatedEditor">The related editor.</param>
        /// <param name="name">The name.</param>
        public static PackagePart OpenPartFile(AMLContainerEditor editor, AMLContainerPartEditor relatedEditor,
            string name)
        {
            // A name missing from Extensions makes the indexer throw KeyNotFoundException before
            // any dialog is shown.
            OpenFileDialog openFileDialog = new()
            {
                DefaultExt = Extensions[name],
                Filter = name + " file (*" + Extensions[name] + ")|*" + Extensions[name],
                Title = "Select a file to be added to the AML Container."
            };

            bool? result = openFileDialog.ShowDialog();
            // Both false and null from the dialog count as cancel.
            if (result is not true)
                return null;

            // With no file reference, CreateURIFromFileName yields "/" plus the file name, or an
            // empty string when a part of that name exists, which is reported here.
            if (string.IsNullOrEmpty(CreateURIFromFileName(editor, openFileDialog.FileName, null)))
            {
                MessageBox.Show("URL is not unique in this container. Use a different file name!", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            // A RootDocument part is added without a parent part; any other relation is linked to
            // relatedEditor.
            PackagePart part = TransformPartFile(editor, name == "RootDocument" ? null : relatedEditor, name, openFileDialog.FileName, null, true);
            // Only CAEX documents, Library or RootDocument, are scanned for external files, and
            // only when a parent editor was given.
            if (relatedEditor != null && part != null && (name == "Library" || name == "RootDocument"))
            {
                GetExternals(editor, relatedEditor, openFileDialog.FileName);
            }

            return part;
        }

        /// <summary>
        /// Transforms the file to the version used to edit the container.
        /// </summary>
        /// <param name="editor">The editor.</param>
        /// <param name="relatedEditor">The related editor.</param>
        /// <param name="name">The name.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="reference">The file reference.</param>
        /// <param name="ask">The ask.</param>
        public static PackagePart TransformPartFile(AMLContainerEditor editor, AMLContainerPartEditor relatedEditor, string name, string fileName, string reference, bool ask)
        {
            // Files that are not CAEX documents are added as they are, without any version check.
            if (name != "Library" && name != "RootDocument")
                return editor.AddPartFromFile(name, fileName, reference, relatedEditor);

            // The reader walks the start elements up to the first one with a SchemaVersion
            // attribute, which decides whether a transformation is needed.
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                while (reader.Read())
                {
                    if (!reader.IsStartElement())
                        continue;

                    string version = reader["SchemaVersion"];

                    if (version == null)
                        continue;

                    // Breaks without transforming when the version matches the container's schema
                    // or is neither "2.15" nor "3.0"; e.g. a file with "2.15" in a CAEX 3.0
                    // container falls through to the transformation.
                    if (version != "2.15" || editor.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
                    {
                        if (version != "3.0" || editor.Schema == CAEXDocument.CAEXSchema.CAEX3_0)
                            break;
                    }

                    // With ask set, the user may refuse the transformation, and then no part is
                    // added at all.
                    if (ask && MessageBox.Show("The AML file is based on a different CAEX version. A schema transformation will be performed.", "AutomationML container",
                            MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                        return null;
                    try
                    {
                        CAEXDocument document = CAEXDocument.LoadFromFile(fileName, false);
                        if ((bool)AMLConfig.Instance.GetPropertyValue("CheckCAEX"))
                        {
                            // A failed validation skips the transformation and the loop resumes
                            // reading; if no later element has a SchemaVersion, the file is added
                            // untransformed at the end.
                            if (!MainViewModel.Instance.Validate(document, false))
                                continue;
                        }

                        // The transformed document is saved to a stream and added in place of the
                        // file; the file name still goes along to the container editor.
                        CAEXDocument doc = MainViewModel.TransformationService.TransformTo(document, editor.Schema);
                        return editor.AddPartFromStream(name, fileName, doc.SaveToStream(true), relatedEditor);
                    }
                    catch (System.Exception e)
                    {
                        // After this message the loop goes on reading, and the file may end up
                        // added untransformed by the final call.
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine($"The AMLDocument {fileName} is not a well formed CAEX file!\n\r");
                        sb.AppendLine(e.Message);
                        if (e.InnerException != null)
                        {
                            sb.AppendLine(e.InnerException.Message);
                        }

                        sb.AppendLine("\n\rThe document is not loaded?\n\r");
                        MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK,
                            MessageBoxImage.Error);

                    }
                }
            }

            // Reached when the scan broke off or ended without a transformation; the file is added
            // unchanged.
            return editor.AddPartFromFile(name, fileName, reference, relatedEditor);
        }

        /// <summary>
        /// Transforms the file to the version used to edit the container.
        /// </summary>
        /// <param name="editor">The editor.</param>
        /// <param name="relatedEditor">The related editor.</param>
        /// <param name="name">The name.</param>
        /// <param name="externalData">The external data.</param>
        /// <param name="ask">The ask.</param>
        public static PackagePart TransformPartFile(AMLContainerEditor editor, AMLContainerPartEditor relatedEditor, string name, ExternalLinkViewModel externalData, bool ask)
        {
            // The localized file is the one read, while FilePath is the reference taken from the
            // document.
            string fileName = externalData.LocalizedFile;
            string reference = externalData.FilePath;
            if (name != "Library" && name != "RootDocument")
                return editor.AddPartFromFile(name, fileName, reference, relatedEditor);

            CAEXDocument document = externalData.LocalizedDocument;
            try
            {
                // A document the link already loaded is saved as it is; only a document loaded
                // here is compared with the container's schema and transformed.
                if (document == null && File.Exists(fileName))
                {
                    document = CAEXDocument.LoadFromFile(fileName, false);
                    if (editor.Schema != document.Schema)
                    {

                        if (ask && MessageBox.Show("The AML file is based on a different CAEX version. A schema transformation will be performed.",
                                "AutomationML container",
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                            return null;

                        document = MainViewModel.TransformationService.TransformTo(document, editor.Schema);

                    }
                }

                // CAEX content is always added from the saved stream of the document, transformed
                // or not.
                return editor.AddPartFromStream(name, fileName, document.SaveToStream(true), relatedEditor);
            }
            catch (System.Exception e)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"The AMLDocument {fileName} is not a well formed CAEX file!\n\r");
                sb.AppendLine(e.Message);
                if (e.InnerException != null)
                {
                    sb.AppendLine(e.InnerException.Message);
                }

                sb.AppendLine("\n\rThe document is not loaded?\n\r");
                MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK,
                    MessageBoxImage.Error);

            }

            // Reached only after an exception; the file is then added unchanged from disk.
            return editor.AddPartFromFile(name, fileName, reference, relatedEditor);
        }

        #endregion

        public override string ToString()
        {
            // Every part editor shows the same fixed label, whatever its URI.
            return "Root Document";
        }

        internal static Uri CreatePartURI(string uriSource)
        {
            // Empty segments are dropped, so "//lib//a.aml" and "lib/a.aml" give the same part
            // URI; a string of only slashes returns null.
            string[] parts = uriSource.Split(new[] {'/'}, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return default;

            // Each segment is escaped on its own so the separating slashes survive: "lib/My
            // File.aml" becomes "lib/My%20File.aml".
            uriSource = string.Join('/', parts.Select(System.Uri.EscapeDataString));
            Uri uri;
            if (!Uri.TryCreate(uriSource, System.UriKind.Relative, out uri))
                return default;

            // Turns the relative URI into a package part URI with a leading slash, e.g.
            // "/lib/My%20File.aml".
            return PackUriHelper.CreatePartUri(uri);
        }

        internal static string CreateURIFromFileName(AMLContainerEditor container, string partFileName, string fileReference)
        {
            // Default segments: the Windows path split at backslashes, used unless a file
            // reference replaces them below.
            string[] splitted = partFileName.Split(new[] { '\\' });
            string name = "";
            string uriSource = "";

            // For the root document only the file name counts; "C:\x\plant.aml" gives
            // "/plant.aml", or "/plant1.aml", "/plant2.aml" and so on until no such part exists.
            if (fileReference == "/Root")
            {
                int i = 0;
                name = "/" + System.IO.Path.GetFileName(partFileName);
                string partNameShort = System.IO.Path.GetFileNameWithoutExtension(partFileName);
                string partNameExt = System.IO.Path.GetExtension(partFileName);
                while (!IsUnique(container.AMLContainer, name))
                {
                    i++;
                    name = "/" + partNameShort + i + partNameExt;
                }

                return name;

            }

            // relative path?
            bool useSplitted = true;
            // With a saved container and a file reference, the name is based on the file's
            // location relative to the container's folder.
            if (!string.IsNullOrEmpty(container.ContainerFilename) && !string.IsNullOrEmpty(fileReference))
            {
                // full path from partFitleName or relative path from fileReference
                string fielNameToCheck;
                // An existing file on disk wins over the reference text.
                if (!string.IsNullOrEmpty(partFileName) && File.Exists(partFileName))
                    fielNameToCheck = partFileName;
                else if (!string.IsNullOrEmpty(fileReference)) fielNameToCheck = fileReference;
                else fielNameToCheck = partFileName;

                string containerFolder =
                    System.IO.Path.GetDirectoryName(
                        System.IO.Path.GetFullPath(System.Uri.UnescapeDataString(container.ContainerFilename)));
                string fileNamekolder = System.IO.Path.GetFullPath(System.Uri.UnescapeDataString(fielNameToCheck));

                // Example: container "C:\proj\plant.amlx" and file "C:\proj\lib\a.aml" turn the
                // reference into "\lib\a.aml", which is split into "lib" and "a.aml" below.
                if (fileNamekolder.Contains(containerFolder ?? throw new System.InvalidOperationException()))
                {
                    fileReference = fileNamekolder.Replace(containerFolder, "");
                }
                else
                {
                    // Outside the container folder, the common leading folders of both paths are
                    // counted segment by segment.
                    string[] containerdir = containerFolder.Trim(new[] { '.' })
                        .Split(new char[] { '\\', '/' }, System.StringSplitOptions.RemoveEmptyEntries);
                    string[] filedir = fileNamekolder.Trim(new[] { '.' })
                        .Split(new char[] { '\\', '/' }, System.StringSplitOptions.RemoveEmptyEntries);
                    int i = 0;
                    while (i < containerdir.Length && i < filedir.Length && containerdir[i] == filedir[i])
                        i++;

                    // No common root: the backslash segments of partFileName stay in use and the
                    // reference is not split.
                    if (i == 0)
                    {
                        // other roots
                        useSplitted = false;
                    }
                    else if (i < filedir.Length)
                    {
                        // Example: folder "C:\proj\out" and file "C:\proj\lib\a.aml" share "C:"
                        // and "proj", leaving "lib" and "a.aml".
                        splitted = filedir.Skip(i).ToArray();
                        useSplitted = false;
                    }
                }

            }

            if (!string.IsNullOrEmpty(fileReference) && useSplitted)
                splitted =
                    fileReference.Trim(new[] { '.' })
                        .Split(new char[] { '\\', '/' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Builds the name from the last segment backwards: "/a.aml", then "/lib/a.aml",
            // checking each for a free part name.
            int l = 0;
            for (int i = splitted.Length - 1; i >= 0; i--)
            {
                // special handling for windows 
                if (splitted[i].EndsWith(':'))
                    return uriSource;

                uriSource = "/" + splitted[i].Trim(new[] { '/' }) + uriSource;
                l++;
                if (IsUnique(container.AMLContainer, uriSource))
                {
                    name = uriSource;
                    // Without a reference the shortest free name is returned; with one the name
                    // grows to at most four segments.
                    if (string.IsNullOrEmpty(fileReference) || l > 3)
                        return name;
                }
                else
                    // not unique
                    return name;
            }

            return name;
        }

        internal void DeletePart()
        {
            // The URI is kept because PackagePart is cleared at the end and the relationships
            // below are matched against it.
            Uri partUri = PackagePart.Uri;
            AMLContainerEditor.AMLContainer.Package.DeletePart(partUri);
            // ToList takes a snapshot, so deleting relationships does not change the sequence
            // being enumerated.
            foreach (PackageRelationship relation in
                AMLContainerEditor.AMLContainer.Package.GetRelationshipsByType(this.RelationsShipType.Name).ToList()
                .Where(r => r.TargetUri == partUri))
            {
                AMLContainerEditor.AMLContainer.Package.DeleteRelationship(relation.Id);
            }
            if (RelatedPartEditor != null)
            {
                // Relationships of the same type from the parent part to this part are removed as
                // well.
                foreach (PackageRelationship relation in this.RelatedPartEditor.PackagePart.GetRelationshipsByType(this.RelationsShipType.Name).ToList().Where(r=>r.TargetUri == partUri))
                {
                    this.RelatedPartEditor.PackagePart.DeleteRelationship(relation.Id); 
                }
            }
            // Afterwards the editor has no part; AMLContainerPartContent then returns only what is
            // cached, and ReloadPartContent cannot refresh the part.
            PackagePart = null;
        }
    }
}
