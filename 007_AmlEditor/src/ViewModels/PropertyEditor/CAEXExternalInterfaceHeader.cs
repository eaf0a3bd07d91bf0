/*
 * Property-grid header for an external interface. It adds an editable class reference in the
 * Relations category on top of the base object header, and validates that reference through the
 * column indexer. The category attributes fix the order of the grid's groups. The constructor
 * passes all its arguments to the base unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    [CategorySortOrder("Information", 10)]
    [CategorySortOrder("Source", 20)]
    [CategorySortOrder("Versioning", 30)]
    [CategorySortOrder("Identification", 40)]
    [CategorySortOrder("Relations", 50)]
    public class CAEXExternalInterfaceHeader : CAEXObjectHeaderEditor
    {
        public CAEXExternalInterfaceHeader(CAEXBasicObject basicObject, HashSet<(XElement element, string columnName)> expansions, Func<bool> isEnabled) : base(
            basicObject, expansions, isEnabled)
        {
        }

        [DisplayName("Class reference")]
        [Description("Stores the reference of the ExternalInterface to its InterfaceClass. References contain the full path to the referred class object.")]
        [Browsable(true)]
        [Category("Relations")]
        public string RefBaseClassPath
        {
            get => ExternalInterface.RefBaseClassPath;
            set => ExternalInterface.RefBaseClassPath = value;
        }

        /// <summary>
        /// Assumes the wrapped Caex object is an ExternalInterfaceType; the cast yields null
        /// otherwise.
        /// </summary>
        private ExternalInterfaceType ExternalInterface => Caex as ExternalInterfaceType;

        #region IDataErrorInfo

        /// <summary>
        /// Returns the validation message for one column, where an empty string means valid. A
        /// disabled editor reports no errors. The class reference is checked only when a document
        /// exists, the path is non-empty and the path is not an alias reference. A mirror interface
        /// then needs its master to resolve, and any other interface needs its base class. Other
        /// columns, and a class reference that passes, fall through to the base validation.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (IsEnabled?.Invoke() == false)
                    return "";
                if (columnName == nameof(RefBaseClassPath))
                {
                    if (Caex.CAEXDocument() == null)
                        return $"Document not found";
                    if (Caex.CAEXDocument() != null && !string.IsNullOrEmpty(RefBaseClassPath) &&
                        !RefBaseClassPath.IsReferenceWithAlias(Caex.CAEXDocument().Schema))
                    {
                        if (ExternalInterface.IsMirror)
                        {
                            if (ExternalInterface.Master == null)
                            {
                                return $"Master not found";
                            }
                        }
                        else if (ExternalInterface.BaseClass == null)
                        {
                            return $"Class not found";
                        }
                    }
                }
                return base[columnName];
            }
        }

        #endregion
    }
}
