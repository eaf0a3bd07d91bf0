using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.ExternalDataEditors;

/// <summary>
/// Viewmodel for a reference to any external file.
/// </summary>
public class AnyReference : ExternalDataWithMimeTypeEditorViewModel
{
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="AnyReference"/> class for a general file reference. 
    /// </summary>
    /// <param name="attribute">The attribute that contains the reference.</param>
    public AnyReference(RefURIAttributeType attribute) : base(attribute)
    {
        // This constructor always uses the generic relationship; the other one sets it only when
        // no MIME type is given.
        Relationship = AutomationMLContainer.RelationshipType.AnyContent;
        HasOkButton = true;
        HasCancelButton = true;

        // The null check allows construction without an attribute, in which case the view is not
        // populated.
        if (attribute != null!)
        {
            PopulateView();
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnyReference"/> class for a general file reference.
    /// </summary>
    /// <param name="attribute">The attribute that contains the reference.</param>
    /// <param name="mimeType">The MIME type of the file.</param>
    public AnyReference(RefURIAttributeType attribute, string? mimeType) : base(attribute)
    {
        if (string.IsNullOrEmpty(mimeType))
        {
            Relationship = AutomationMLContainer.RelationshipType.AnyContent;
        }
        HasOkButton = true;
        HasCancelButton = true;
        MimeType = mimeType;

        if (attribute != null!)
        {
            PopulateView();
        }
    }
    #endregion

    /// <summary>
    /// A general file reference is never resolved to a project, so no global ID is ever produced.
    /// </summary>
    protected override bool SelectProject(string referenceUri, out string? globalID)
    {
        globalID = null;

        return false;
    }

    #region Editor
    /// <summary>
    /// Edit the _reference.
    /// </summary>
    /// <param name="value">The filename of the local (browsed) file.</param>
    /// <param name="extInf">Information about the file for the ExternalDataAttribute e.g. Interface</param>
    /// <param name="init">If true, the editor is opened initially.</param>
    public override string EditReference(string? value, IObjectWithAttributes? extInf, bool init = true)
    {
        // Without an owning element there is nothing to edit and an empty reference is returned.
        if (extInf == null)
        {
            return string.Empty;
        }

        // The COLLADA reference dialog is reused for general files with its own title.
        Window window = new Views.Dialogs.EditColladaReference(this)
        {
            Owner = System.Windows.Application.Current.MainWindow,
            Title = "Edit External Reference"
        };
        window.ShowDialog();
        if (Result == DialogResult.OK)
        {
            if (IsRelativeReference)
            {
                return RelativeReference!;
            }

            return AbsoluteReference!;
        }

        // Cancelling keeps the previous value unchanged.
        return value!;
    }

    /// <summary>
    /// Returns true if the ExternalInterface can be visualized
    /// </summary>
    public override bool IsExternalInterface(ExternalInterfaceType element)
    {
        // Accepts every external data connector that is neither PLCopen XML nor COLLADA, as those
        // have their own editors.
        if (!AutomationMLInterfaceClassLib.IsExternalDataConnector(element))
        {
            return false;
        }

        if (AutomationMLInterfaceClassLib.IsPLCopenXMLInterface(element))
        {
            return false;
        }

        if (AutomationMLInterfaceClassLib.IsCOLLADAInterface(element))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads an external referenced file. If a relative file name is used it tries to find
    /// the file relative to the directory of the current CAEXDocument.
    /// </summary>
    /// <param name="filename">The absolute or relative path.</param>
    /// <param name="resolvedFileName"></param>
    /// <returns>true if the file was loaded or already was loaded before.</returns>
    /// <remarks>True when Document is not needed, or not supported.</remarks>
    public override bool LoadFromFile(string? filename, out string? resolvedFileName)
    {
        resolvedFileName = filename;

        if (string.IsNullOrEmpty(filename))
        {
            return false;
        }

        // A path that does not exist as given is retried relative to the folder of the currently
        // open document, after removing leading slashes.
        if(!File.Exists(filename) && File.Exists(MainViewModel.Instance.FilePath))
        {
            var relativename = filename.TrimStart('/');
            // Unlike the COLLADA editor, a document path without a folder throws here instead of
            // keeping the unresolved name.
            var filepath = Path.GetDirectoryName(MainViewModel.Instance.FilePath) ?? throw new ArgumentNullException(nameof(resolvedFileName));
            resolvedFileName = Path.Combine(filepath, relativename);
        }

        if(!File.Exists(resolvedFileName))
        {
            return false;
        }

        // Files are tracked by the pair of original and resolved name, so the same file reached
        // through different names is added twice.
        var newFile = (filename, resolvedFileName);
        if (ExternalFiles.Contains(newFile))
        {
            // An already loaded pair returns true without adding a second document.
            return true;
        }
        // The document is only a placeholder with no XML content and no stream to save.
        var doc = new AnyDocument();
        ExternalFiles.Add(newFile);
        RaisePropertyChanged("Files");
        if (string.IsNullOrEmpty(filename) == false)
        {
            // Adding a name that is already a key throws if the same original name resolved to a
            // different path earlier.
            _documents.Add(filename, doc);
        }
        return true;
    }

    /// <summary>
    /// Create a document from the stream.
    /// </summary>
    /// <param name="s">The stream</param>
    public override IDocument LoadFromStream(Stream s)
    {
        return new AnyDocument();
    }

    #endregion
    /// <summary>
    /// Placeholder document for file types whose content is not parsed or written back.
    /// </summary>
    public class AnyDocument : IDocument
    {
        public XDocument? XDocument => null;

        public Stream? SaveToStream(bool prettyPrint) => null;
    }
}
