/*
 * Collects the validation results of a CAEX document into ten result sequences and shows them as
 * property grid rows under the Validation category. CreateValidationResults splits one flat result
 * list into categories through the ValidationResults filters and wraps each item in a
 * ValidationResultElement. It then calls Refresh so bound views re-read every sequence and the
 * CanRepair flag. ClearValidationResults swaps in empty sequences in the same way, and RepairAll
 * runs the repairs of seven of the sequences inside one MainViewModel transaction. The nested
 * converter turns each sequence into the short summary text shown in its row.
 */
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Infragistics.Controls.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using WEF = Aml.Engine.Xml.Extensions;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Places the Validation category at sort position 10 among the editor's categories.
    /// </summary>
    [CategorySortOrder("Validation", 10)]
    public class CAEXValidator : CAEXPropertyEditor
    {
        /// <summary>
        /// Produces the one-line summary text for a result sequence property, chosen for each
        /// property through its TypeConverter attribute.
        /// </summary>
        public class ValidationResultSequenceConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // A value that is not a sequence, and an empty sequence, both show the fixed text;
                // ClearValidationResults relies on this because it installs empty sequences rather
                // than null.
                if (value is not ValidationResultSequenceEditor sequence || sequence.Count == 0)
                    return "nothing invalid";
                // Each nonzero count adds a word with a trailing space, e.g. InvalidCount 2,
                // WarningCount 1, RepairedCount 3 gives "2 invalid 1 warning 3 repaired ". If
                // Count is above zero but all three counts are zero, the result is an empty
                // string.
                StringBuilder sb = new();
                if (sequence.InvalidCount > 0)
                    sb.Append($"{sequence.InvalidCount} invalid ");
                // Only warnings switch between singular and plural: a count of 1 gives "1 warning
                // ", 2 gives "2 warnings ".
                if (sequence.WarningCount > 1)
                    sb.Append($"{sequence.WarningCount} warnings ");
                else if (sequence.WarningCount > 0)
                    sb.Append($"{sequence.WarningCount} warning ");
                if (sequence.RepairedCount > 0)
                    sb.Append($"{sequence.RepairedCount} repaired ");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Hands the base editor a new PropertyEditorUpdater built on the expansion set, together
        /// with the document. The result properties stay null until ClearValidationResults or
        /// CreateValidationResults runs, which is why RepairAll uses null-conditional calls.
        /// </summary>
        public CAEXValidator(CAEXFileType caex, HashSet<(XElement, string)> expansions) : base(new PropertyEditorUpdater(expansions), caex)
        {
            
        }

        /// <summary>
        /// Does nothing; all result state is built by ClearValidationResults and
        /// CreateValidationResults.
        /// </summary>
        protected override void Init()
        {

        }

        /// <summary>
        /// Replaces every sequence with a new empty one instead of null, so each row still has a
        /// value to summarize, then resets CanRepair and notifies the views.
        /// </summary>
        internal void ClearValidationResults()
        {
            MetaResults = new ValidationResultSequenceEditor(this, []);
            IDResults = new ValidationResultSequenceEditor(this, []);
            ClassPathResults = new ValidationResultSequenceEditor(this, []);
            IDReferenceResults = new ValidationResultSequenceEditor(this, []);
            NameResults = new ValidationResultSequenceEditor(this, []);
            PathReferenceResults = new ValidationResultSequenceEditor(this, []);
            AliasReferenceResults = new ValidationResultSequenceEditor(this, []);
            FileReferenceResults = new ValidationResultSequenceEditor(this, []);
            NameReferenceResults = new ValidationResultSequenceEditor(this, []);
            CardinalityValidationResults = new ValidationResultSequenceEditor(this, []);
            CanRepair = false;
            Refresh();
        }

        /// <summary>
        /// Each category gets a new sequence object built from the same allResults list, so
        /// anything still holding an earlier sequence keeps the old results.
        /// </summary>
        internal void CreateValidationResults(List<ValidationElement> allResults)
        {
            // True as soon as any result offers a nonzero repair option; an empty list gives
            // false.
            CanRepair = allResults.Any(r => r?.AvailableRepairOptions != 0);
            MetaResults = new ValidationResultSequenceEditor(this, ValidationResults.MetaDataValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            IDResults = new ValidationResultSequenceEditor(this, ValidationResults.IDValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            ClassPathResults = new ValidationResultSequenceEditor(this, ValidationResults.ClassPathValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            IDReferenceResults = new ValidationResultSequenceEditor(this, ValidationResults.IDReferenceValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            CardinalityValidationResults = new ValidationResultSequenceEditor(this, ValidationResults.CardinalityValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            NameResults = new ValidationResultSequenceEditor(this, ValidationResults.NameValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            PathReferenceResults = new ValidationResultSequenceEditor(this, ValidationResults.PathReferenceValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            AliasReferenceResults = new ValidationResultSequenceEditor(this, ValidationResults.AliasReferenceValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            FileReferenceResults = new ValidationResultSequenceEditor(this, ValidationResults.ExternalReferenceValidationResults(allResults).Select(s => new ValidationResultElement(s)));
            // Distinct drops repeated name reference results, using the default equality of the
            // items, before they are wrapped.
            NameReferenceResults = new ValidationResultSequenceEditor(this, ValidationResults.NameReferenceValidationResults(allResults).Distinct().Select(s => new ValidationResultElement(s)));
            Refresh();
        }

        /// <summary>
        /// Raises a change for CanRepair and for every sequence property so the grid re-reads the
        /// replaced objects; a new result property also needs a line here to show up after a run.
        /// </summary>
        internal void Refresh()
        {
            RaisePropertyChanged(nameof(CAEXValidator.CanRepair));
            RaisePropertyChanged(nameof(CAEXValidator.MetaResults));
            RaisePropertyChanged(nameof(CAEXValidator.IDResults));
            RaisePropertyChanged(nameof(CAEXValidator.ClassPathResults));
            RaisePropertyChanged(nameof(CAEXValidator.IDReferenceResults));
            RaisePropertyChanged(nameof(CAEXValidator.NameResults));
            RaisePropertyChanged(nameof(CAEXValidator.PathReferenceResults));
            RaisePropertyChanged(nameof(CAEXValidator.NameReferenceResults));
            RaisePropertyChanged(nameof(CAEXValidator.CardinalityValidationResults));
            RaisePropertyChanged(nameof(CAEXValidator.AliasReferenceResults));
            RaisePropertyChanged(nameof(CAEXValidator.FileReferenceResults));
        }

        /// <summary>
        /// Repairs run in a fixed order: class paths, ID references, IDs, meta data, then path,
        /// alias and name references. They run between BeginTransaction and EndTransaction, so they
        /// are recorded under the single description given.
        /// </summary>
        internal void RepairAll()
        {
            MainViewModel.BeginTransaction("Repair all invalid objects", null);
            ClassPathResults?.RepairAll();
            IDReferenceResults?.RepairAll();
            IDResults?.RepairAll();
            MetaResults?.RepairAll();
            PathReferenceResults?.RepairAll();
            AliasReferenceResults?.RepairAll();
            NameReferenceResults?.RepairAll();
            MainViewModel.EndTransaction();
        }

        /// <summary>
        /// PropertySortOrder sets the row order within Validation: meta 10, IDs 20, class paths 30,
        /// names 34, ID references 40, path 50, name references 52, cardinality 53, alias 60,
        /// external 70.
        /// </summary>
        [PropertySortOrder(60)]
        [DisplayName("Alias reference validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding the use of alias names in object references.")]
        public ValidationResultSequenceEditor AliasReferenceResults { get; private set; }

        /// <summary>
        /// Kept out of the grid; within this class it is set only by ClearValidationResults and
        /// CreateValidationResults and announced through Refresh.
        /// </summary>
        [Browsable(false)]
        public bool CanRepair { get; internal set; }

        [PropertySortOrder(30)]
        [DisplayName("Class path validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding names of CAEX objects which may cause ambiguous paths.")]
        public ValidationResultSequenceEditor ClassPathResults { get; private set; }

        /// <summary>
        /// Filled from ExternalReferenceValidationResults; this sequence is not part of RepairAll.
        /// </summary>
        [PropertySortOrder(70)]
        [DisplayName("External reference validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding to not locatable external references.")]
        public ValidationResultSequenceEditor FileReferenceResults { get; private set; }

        [PropertySortOrder(40)]
        [DisplayName("ID reference validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding references of IDs of CAEX objects.")]
        public ValidationResultSequenceEditor IDReferenceResults { get; private set; }

        [PropertySortOrder(34)]
        [DisplayName("Name validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding Names of CAEX objects.")]
        public ValidationResultSequenceEditor NameResults { get; private set; }

        [PropertySortOrder(20)]
        [DisplayName("ID validation")]
        [Category("Validation")]
        [Description("Collection of all validation issues regarding the definition of IDs for CAEX objects.")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        public ValidationResultSequenceEditor IDResults { get; private set; }

        [PropertySortOrder(10)]
        [DisplayName("Meta data validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding the definition of meta information in a CAEX file.")]
        public ValidationResultSequenceEditor MetaResults { get; private set; }

        [PropertySortOrder(50)]
        [DisplayName("Path reference validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding the references of CAEX objects using the object's CAEX path.")]
        public ValidationResultSequenceEditor PathReferenceResults { get; private set; }

        [PropertySortOrder(52)]
        [DisplayName("Name reference validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding the references of CAEX objects using the object's Name. The Current implementation only checks name references from mapping objects.")]
        public ValidationResultSequenceEditor NameReferenceResults { get; private set; }

        /// <summary>
        /// Filled from CardinalityValidationResults; like NameResults and FileReferenceResults, it
        /// is not repaired by RepairAll.
        /// </summary>
        [PropertySortOrder(53)]
        [DisplayName("Cardinalty validation")]
        [Category("Validation")]
        [TypeConverter(typeof(CAEXValidator.ValidationResultSequenceConverter))]
        [Description("Collection of all validation issues regarding the allowed number of InternalLinks attached to an ExternalInterface, defining a cardinality.")]
        public ValidationResultSequenceEditor CardinalityValidationResults { get; private set; }
    }
}
