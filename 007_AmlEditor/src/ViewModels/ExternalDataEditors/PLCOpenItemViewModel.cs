/*
 * Wraps one PLCopen XML element for the external-data editor, exposing its name and global ID and
 * writing its owning PLCopen document back when it has changed. GlobalID creates and stores a
 * missing ID and sets IsModified, and SaveChanges writes nothing unless that flag is set. The save
 * goes into an AML container part when the supplied lookup finds one, and to the file path
 * otherwise.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.AmlObjects;
using Aml.Engine.PLCopen;
using Aml.Engine.PLCopen.Extensions;
using Aml.Engine.XML;
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Aml.Editor.ViewModels.ExternalDataEditors
{
    public class PLCOpenItemViewModel : ViewModelBase
    {
        #region Constructor

        public PLCOpenItemViewModel(XElement plcNode)
        {
            PlcNode = plcNode;
        }
        #endregion
        #region Properties

        internal pouType Pou()
        {
            return new pouType(PlcNode);
        }

        /// <summary>
        /// A direct cast, so the node must belong to a PLCopenDocument or reading this property
        /// throws.
        /// </summary>
        public PLCopenDocument Document => (PLCopenDocument)PlcNode.Document;

        public bool IsModified { get; private set; }

        public string Name
        {
            get
            {
                // Elements without a name give an empty string.
                return PlcNode.CreatePLCopenWrapper() is not INamed item ? "" : item.name;
            }
        }

        public XElement PlcNode { get; set; }

        #region Methods

        /// <summary>
        /// Returns the element's globalId or, if it has none, a new ID that is stored on the
        /// element and marks the item modified. Elements without an identifier give an empty
        /// string.
        /// </summary>
        public string GlobalID()
        {
            if(PlcNode.CreatePLCopenWrapper() is not IIDentifier wrapper)
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(wrapper.globalId))
            {
                return wrapper.globalId;
            }

            IsModified = true;
            return wrapper.globalId = PLCopenExtensions.CreateGlobalID();

        }

        /// <summary>
        /// filename is an ExternalFiles entry: Item1 is checked as a container part, and Item2 is
        /// the file path written otherwise.
        /// </summary>
        public void SaveChanges((string, string)? filename, ExternalDataWithMimeTypeEditorViewModel.IsInContainer<string, AutomationMLContainer.RelationshipType, PackagePart, bool> isPartInAMLContainer)
        {
            if(!IsModified)
            {
                return;
            }

            if(filename.HasValue && isPartInAMLContainer(filename.Value.Item1, AutomationMLContainer.RelationshipType.PLCopenXml, out var part))
            {
                

                var stream = Document.SaveToStream(true) as MemoryStream;
                using (var partStream = part.GetStream())
                {
                    // The part is emptied before writing so that a shorter document leaves no old
                    // bytes behind.
                    partStream.Position = 0;
                    partStream.SetLength(0);
                    if (stream == null)
                        return;
                    stream.WriteTo(partStream);
                }
            }
            else if (filename.HasValue)
            {
                try
                {
                    Document.SaveToFile(filename.Value.Item2, true);
                }
                catch (Exception ex)
                {
                    // File errors are shown to the user rather than propagated.
                    MessageBox.Show(ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);

                }
            }
        }

        #endregion
        #endregion

    }
}
