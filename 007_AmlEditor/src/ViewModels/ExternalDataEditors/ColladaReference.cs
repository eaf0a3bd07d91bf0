using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.ExternalDataEditors
{
    /// <summary>
    /// Viewmodel for <see cref="RefURIAttributeType"/>.
    /// </summary>
    public class ColladaReference : ExternalDataWithMimeTypeEditorViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ColladaReference"/> class. 
        /// </summary>
        /// <param name="attribute">The attribute that contains the reference.</param>
        public ColladaReference(RefURIAttributeType attribute) : base(attribute)
        {
            Relationship = AutomationMLContainer.RelationshipType.Collada;
            HasOkButton = true;
            HasCancelButton = true;

            // The view is populated only when an attribute is supplied.
            if (attribute != null!)
            {
                PopulateView();
            }
        }

        #endregion

        #region Editor
        /// <summary>
        /// Edit the _reference
        /// </summary>
        public override string EditReference(string? value, IObjectWithAttributes? extInf, bool init = true)
        {
            // Without an owning element there is nothing to edit, so an empty reference is
            // returned.
            if (extInf == null)
            {
                return string.Empty;
            }

            Window window = new Views.Dialogs.EditColladaReference(this)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                Title = "Edit COLLADA Reference"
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

        #endregion

        /// <summary>
        /// Returns true if the ExternalInterface can be visualized
        /// </summary>
        public override bool IsExternalInterface(ExternalInterfaceType element)
        {
            // Only COLLADA interfaces are handled by this editor.
            return AutomationMLInterfaceClassLib.IsCOLLADAInterface(element);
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

            // A path that does not exist as given is retried relative to the folder of the open
            // document, after removing leading slashes.
            if (!File.Exists(filename) && File.Exists(MainViewModel.Instance.FilePath))
            {
                var relativename = filename.TrimStart('/');
                var filepath = Path.GetDirectoryName(MainViewModel.Instance.FilePath);
                // If the document path has no folder the unresolved name is kept, and the
                // existence check below normally rejects it.
                if (filepath != null)
                {
                    resolvedFileName = Path.Combine(filepath, relativename);
                }
            }

            if (!File.Exists(resolvedFileName))
            {
                return false;
            }

            // Files are tracked by original and resolved name together, so one file reached
            // through different names is listed twice.
            var newFile = (filename, resolvedFileName);
            if (ExternalFiles.Contains(newFile))
            {
                return true;
            }
            ColladaDocument doc = new ColladaDocument();
            ExternalFiles.Add(newFile);
            RaisePropertyChanged("Files");
            // Adding an original name that is already a key throws when it was resolved to a
            // different path before.
            _documents.Add(filename, doc);
            return true;
        }

        /// <summary>
        /// Create a document from the stream.
        /// </summary>
        /// <param name="s">The stream</param>
        public override IDocument LoadFromStream(Stream s)
        {
            return new ColladaDocument();
        }

        /// <summary>
        /// Placeholder document; the geometry is only referenced, never parsed or saved.
        /// </summary>
        public class ColladaDocument : IDocument
        {
            public XDocument? XDocument => null;

            public Stream? SaveToStream(bool prettyPrint) => null;
        }
    }
}
