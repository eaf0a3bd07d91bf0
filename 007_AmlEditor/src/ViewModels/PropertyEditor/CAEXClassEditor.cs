/*
 * Exposes a CAEX class's base-class reference as an editable property-grid row and validates it.
 * RefBaseClassPath reads and writes through ClassWithReference, which casts the wrapped Caex
 * object to IClassWithBaseClassReference<T>. The indexer reports errors for that property and
 * defers to the base header editor for every other name.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Controls.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Ranks the grid categories by these numbers, with Information (10) first and Relations (50)
    /// last.
    /// </summary>
    [CategorySortOrderAttribute("Information", 10)]
    [CategorySortOrderAttribute("Source", 20)]
    [CategorySortOrderAttribute("Versioning", 30)]
    [CategorySortOrderAttribute("Identification", 40)]
    [CategorySortOrderAttribute("Relations", 50)]
    public class CAEXClassEditor<T> : CAEXObjectHeaderEditor where T : CAEXObject
    {
        public CAEXClassEditor(ICAEXWrapper basicObject, HashSet<(XElement, string)> expansions, Func<bool> isEnabled) : base(basicObject, expansions, isEnabled) { }

        [Category("Relations")]
        [DisplayName("Class reference")]
        [Browsable(true)]
        [Description("Stores the reference of a class to its base class. References contain the full path to the referred class object.")]
        public string RefBaseClassPath
        {
            get
            {
                return ClassWithReference.RefBaseClassPath;
            }
            set
            {
                ClassWithReference.RefBaseClassPath = value;
            }
        }

        /// <summary>
        /// Recomputed on each access; the as-cast yields null when Caex does not implement the
        /// interface for T.
        /// </summary>
        private IClassWithBaseClassReference<T> ClassWithReference
        {
            get
            {
                return Caex as IClassWithBaseClassReference<T>;
            }
        }

        /// <summary>
        /// Returns an error text for the named property, or an empty string when IsEnabled reports
        /// false; a null IsEnabled counts as enabled, since null == false is false. For
        /// RefBaseClassPath, a missing document gives "Document not found", and a non-empty path
        /// whose BaseClass is null gives "Class not found". An empty path falls through to the base
        /// result.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (IsEnabled?.Invoke() == false)
                {
                    return "";
                }

                if (columnName == nameof(RefBaseClassPath))
                {
                    if (Caex.CAEXDocument() == null)
                    {
                        return "Document not found";
                    }
                    else
                    {
                        if (Caex.CAEXDocument() != null)
                        {
                            if (!string.IsNullOrEmpty(RefBaseClassPath))
                            {
                                if (ClassWithReference.BaseClass == null)
                                {
                                    return "Class not found";
                                }
                            }
                        }
                    }
                }
                return base[columnName];
            }
        }
    }
}
