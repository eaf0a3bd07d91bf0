/*
 * Backs a WPF view that shows CAEX attributes in two places: a property grid and a tree grid with
 * one row per attribute. The static constructor subscribes once to editor and library events.
 * Those handlers reach the live view through `_instance`, and most of them end in `UpdateControl`.
 * `UpdateControl` records which property-grid items are expanded, regenerates the grid, restores
 * that expansion, and then resets the Value and Default cell editors of matching tree-grid rows.
 * Each cell editor is chosen from the attribute's XML type code, with styles taken from a merged
 * resource dictionary. Tree-row expansion is remembered by editor name, so it survives records
 * being initialized again.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Schema;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.EditorViewModels;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.CAEX;
using Aml.Toolkit;
using Aml.Toolkit.ViewModel;
using Aml.Toolkit.XamlClasses;
using Infragistics.Controls.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DataRecord = Infragistics.Windows.DataPresenter.DataRecord;
using XamComboEditor = Infragistics.Windows.Editors.XamComboEditor;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaction logic for CAEXAttributeView.xaml
    /// </summary>
    public partial class CAEXAttributeView
    {
        /// <summary>
        /// A helper class to present the expansion status of a list of CAEXAttribute Grid Editors
        /// </summary>
        internal class Expansion
        {
            /// <summary>
            /// Expansion snapshot of this item's children, taken one level down. `ExpandedItems`
            /// always fills it with a list, which is empty when no child is expanded.
            /// </summary>
            internal List<Expansion>? ExpandedChildren;
            /// <summary>
            /// Position of the expanded item in its sibling list at snapshot time. Expansion is
            /// restored by position, so after regeneration it applies to whatever item then sits at
            /// this index.
            /// </summary>
            internal int Index;
        }

        /// <summary>
        /// Set by every constructor call, so the static handlers always act on the most recently
        /// created view. `AMLLibraryViewSelectionChangedHandler` checks it for null. The other
        /// static paths use it directly and assume a view has been constructed.
        /// </summary>
        private static CAEXAttributeView? _instance;

        /// <summary>
        /// Created per view around `MainViewModel.Instance`. It receives library selections,
        /// active-cell editor changes and table selection changes.
        /// </summary>
        private readonly CAEAttributesEditorViewModel _viewModel;

        /// <summary>
        /// Runs once, before the first use of the type. These static subscriptions therefore exist
        /// once, however many views are created. Nothing shown unsubscribes them.
        /// </summary>
        static CAEXAttributeView()
        {
            DummyPropertiesView.Instance.DummyEditor.Background = null;
            // A CAEX element added in a property editor triggers a re-expansion of its
            // property-grid item. Data-type and editor changes on an attribute trigger
            // `UpdateControl` for that attribute.
            CAEXPropertyEditor.ElementAddedEvent += CAEXPropertyEditor_ElementAddedEvent;
            CAEXAttributeEditor.AttributeDataTypeChanged += RegeneratePropertiesHandler;
            CAEXAttributeEditor.EditorChanged += RegeneratePropertiesHandler;
            // Constraint-sequence and nominal-constraint changes also trigger `UpdateControl`, so
            // the grids reflect the new constraints, for example switching cells to combo editors.
            CAEXConstraintSequenceEditor.ConstraintChanged += CAEXConstraintSequenceEditor_ConstraintChanged;
            CAEXNominalConstraintEditor.ConstraintChanged += CAEXNominalConstraintEditor_ConstraintChanged;
            AMLLibraryViewModel.AttributeSelectionChanged += AMLLibraryViewSelectionChangedHandler;
        }

        /// <summary>
        /// Forwards a selection made in the attribute library to the current view's view model.
        /// Nothing happens while no view exists.
        /// </summary>
        private static void AMLLibraryViewSelectionChangedHandler(object? sender, AMLNodeViewModel? selectedObject)
        {
            if (_instance == null) return;
            _instance._viewModel?.SetSelectedObject(selectedObject);
        }

        /// <summary>
        /// Maps an attribute editor's `Name` to its last known tree-row expansion state. Only
        /// attributes that contain nested attributes get entries. Two editors with the same name
        /// share one entry.
        /// </summary>
        private readonly Dictionary<string, bool> _expandedFields = new();

        /// <summary>
        /// Creates an <see cref="CAEXAttributeView"/>
        /// </summary>
        public CAEXAttributeView()
        {
            // Makes this view the target of all static event handlers, replacing any earlier view.
            _instance = this;
            _viewModel = new CAEAttributesEditorViewModel(MainViewModel.Instance);
            InitializeComponent();
            Init(_viewModel);
        }

        /// <summary>
        /// Expands the clicked row in the visualization attribute row
        /// </summary>
        /// <param name="sender">The object that has fired the event on pressing the left mouse button</param>
        /// <param name="e">MouseButtonEventArgs</param>
        public void DoCheckRow(object sender, MouseButtonEventArgs e)
        {
            // Ignores senders that are not data-grid cells. It also ignores cells in edit mode, so
            // clicks inside an active editor still reach that editor.
            if (!(sender is DataGridCell cell) || cell.IsEditing) return;

            var dataGridRow = cell.FindVisualParent<DataGridRow>();

            // Prevent manually selecting a row while an edittextbox in that row is being edited
            if (dataGridRow == null) return;

            // Toggles the row's selection, so clicking a selected row deselects it.
            dataGridRow.IsSelected = !dataGridRow.IsSelected;

            // Marks the routed mouse event handled, so the grid's own click handling does not also
            // change the selection.
            e.Handled = true;
        }

        private static void CAEXConstraintSequenceEditor_ConstraintChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not CAEXConstraintSequenceEditor cCSE) return;

            // `CAEXOwner` is converted with `as`. An owner that is not an `AttributeType` yields
            // null, which `UpdateControl` ignores.
            UpdateControl(cCSE.CAEXOwner as AttributeType);
        }

        private static void CAEXNominalConstraintEditor_ConstraintChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not CAEXNominalConstraintEditor ncEditor) return;
            // Uses a direct cast, so the nominal constraint's parent must be an
            // `AttributeTypeType`.
            UpdateControl((AttributeTypeType)ncEditor.CAEXObject.CAEXParent);
        }

        private static void CAEXPropertyEditor_ElementAddedEvent(object sender, CAEXPropertyEditor.AddedEventArgs e)
        {
            // Looks up the property-grid item that belongs to the sending editor and the name of
            // the added element. The handler stops if the item is not found.
            var item = _instance.Editor.PropertyGrid.FindPropertyItem(sender, e.Name);
            if (item == null) return;

            /* Special case, expand AttributeList of CAEXClass editor so that the AttributeGridEditors are regenerated too */
            item.IsExpanded = false;
            // Collapsing and then re-expanding forces the item's children to be rebuilt, so the
            // new element appears with fresh grid editors.
            item.IsExpanded = true;
        }
        
        private static void RegenerateCellEditors(DataRecord? dr)
        {
            // Finds the record's cells by their field labels "Value" and "Default". With a null
            // record both lookups yield null through the null-conditional operator, and
            // `SetCellEditor` skips null cells.
            var valueCell = dr?.Cells.FirstOrDefault(c => Equals(c.Field.Label, "Value"));
            var defaultCell = dr?.Cells.FirstOrDefault(c => Equals(c.Field.Label, "Default"));

            if (dr == null) return;
            var dataItem = (CAEXAttributeGridEditor)dr.DataItem;
            var typeCode = dataItem.TypeCode;

            // When the attribute has nominal constraints and attribute verification is on, both
            // cells become combo editors using the nominal value style, whatever their type code.
            // Boolean is the exception, because that case ignores the requested editor.
            if (dataItem.HasNominalConstraints && AMLConfig.IsAttributeVerification)
            {
                SetCellEditor(typeCode, valueCell, typeof(XamComboEditor));
                SetCellEditor(typeCode, defaultCell, typeof(XamComboEditor));
                return;
            }
            SetCellEditor(typeCode, valueCell);
            SetCellEditor(typeCode, defaultCell);
        }

        private static void RegeneratePropertiesHandler(object sender, EventArgs e)
        {
            if (sender is not CAEXAttributeEditor caexAttributeEditor) return;

            UpdateControl(caexAttributeEditor.CAEXObject as AttributeType);
        }

        /// <summary>
        /// Sets up one cell's editor from an XML type code. The cell is tagged with the code and
        /// re-enabled on every call, so a cell disabled earlier recovers once its type becomes
        /// known. If no merged dictionary's source contains "PropertyStyles", the cell is tagged
        /// and enabled but its editor is left unchanged.
        /// </summary>
        private static void SetCellEditor(XmlTypeCode typeCode, Cell? vcell, Type? editorType = null)
        {
            if (vcell == null) return;

            vcell.Tag = typeCode;

            vcell.IsEnabled = true;
            if (_instance.Resources.MergedDictionaries.FirstOrDefault(md =>
                md.Source.OriginalString.Contains("PropertyStyles")) is not { } propertyStyles)
            {
                return;
            }

            // The nominal style is used only when a caller forces an editor type. For example,
            // `Int` with `XamComboEditor` resolves to `XamComboEditor`, the style
            // "NominalScaledValueStyle" and edit type `int`. Without a forced editor, `Int`
            // resolves to `XamTextEditor` with the style "IntStyle".
            var cellEditorType = editorType == null ? null : propertyStyles["NominalScaledValueStyle"] as Style;

            switch (typeCode)
            {
                case XmlTypeCode.Date:
                    // The date and time types edit as `DateTime` in a date-time editor. Only their
                    // styles differ.
                    SetEditorSettings(vcell, editorType ?? typeof(XamDateTimeEditor), cellEditorType ?? propertyStyles["DateStyle"] as Style, typeof(DateTime));
                    break;
                case XmlTypeCode.DateTime:
                    SetEditorSettings(vcell, editorType ?? typeof(XamDateTimeEditor), cellEditorType ?? propertyStyles["DateTimeStyle"] as Style, typeof(DateTime));
                    break;
                case XmlTypeCode.Time:
                    SetEditorSettings(vcell, editorType ?? typeof(XamDateTimeEditor), cellEditorType ?? propertyStyles["TimeStyle"] as Style, typeof(DateTime));
                    break;
                case XmlTypeCode.GDay:
                    // Day, month and year parts use a masked editor and edit as `ushort`.
                    SetEditorSettings(vcell, editorType ?? typeof(XamMaskedEditor), cellEditorType ?? propertyStyles["DayStyle"] as Style, typeof(ushort));
                    break;
                case XmlTypeCode.GMonth:
                    SetEditorSettings(vcell, editorType ?? typeof(XamMaskedEditor), cellEditorType ?? propertyStyles["MonthStyle"] as Style, typeof(ushort));
                    break;
                case XmlTypeCode.GYear:
                    SetEditorSettings(vcell, editorType ?? typeof(XamMaskedEditor), cellEditorType ?? propertyStyles["YearStyle"] as Style, typeof(ushort));
                    break;
                case XmlTypeCode.None:
                    // `None` and `Text` get a plain text editor with no style unless a style was
                    // forced. They edit as `string`.
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType, typeof(string));
                    break;
                case XmlTypeCode.Text:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType, typeof(string));
                    break;
                case XmlTypeCode.GMonthDay:
                    SetEditorSettings(vcell, editorType ?? typeof(XamDateTimeEditor), cellEditorType ?? propertyStyles["MonthDayStyle"] as Style, typeof(DateTime));
                    break;
                case XmlTypeCode.GYearMonth:
                    SetEditorSettings(vcell, editorType ?? typeof(XamDateTimeEditor), cellEditorType ?? propertyStyles["YearMonthStyle"] as Style, typeof(DateTime));
                    break;
                case XmlTypeCode.Duration:
                    // Durations use a text editor but edit as `TimeSpan`.
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["DurationStyle"] as Style, typeof(TimeSpan));
                    break;
                case XmlTypeCode.AnyUri:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["UriStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.Name:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["NameStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.QName:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["QNameStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.NCName:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["NCNameStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.NmToken:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["NMTokenStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.Language:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["LanguageStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.Token:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["TokenStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.String:
                case XmlTypeCode.NormalizedString:
                case XmlTypeCode.Id:
                case XmlTypeCode.Idref:
                    // Four string-like XML types share one text editor and the "StringStyle"
                    // style.
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["StringStyle"] as Style, typeof(string));
                    break;
                case XmlTypeCode.Integer:
                    // The unbounded XML integer types use a numeric editor and edit as `decimal`.
                    // Fixed-width types such as `Int` or `Long` use a text editor typed to the
                    // matching CLR type.
                    SetEditorSettings(vcell, editorType ?? typeof(XamNumericEditor), cellEditorType ?? propertyStyles["IntegerStyle"] as Style, typeof(decimal));
                    break;
                case XmlTypeCode.NonNegativeInteger:
                    SetEditorSettings(vcell, editorType ?? typeof(XamNumericEditor), cellEditorType ?? propertyStyles["NonNegIntStyle"] as Style, typeof(decimal));
                    break;
                case XmlTypeCode.NonPositiveInteger:
                    SetEditorSettings(vcell, editorType ?? typeof(XamNumericEditor), cellEditorType ?? propertyStyles["NonPosIntStyle"] as Style, typeof(decimal));
                    break;
                case XmlTypeCode.Byte:
                    // XML `byte` is signed (-128 to 127), so it edits as `sbyte`. `UnsignedByte`
                    // maps to `byte`.
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["ByteStyle"] as Style, typeof(sbyte));
                    break;
                case XmlTypeCode.UnsignedByte:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["UByteStyle"] as Style, typeof(byte));
                    break;
                case XmlTypeCode.Short:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["ShortStyle"] as Style, typeof(short));
                    break;
                case XmlTypeCode.Int:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["IntStyle"] as Style, typeof(int));
                    break;
                case XmlTypeCode.UnsignedShort:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["UShortStyle"] as Style, typeof(ushort));
                    break;
                case XmlTypeCode.Long:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["LongStyle"] as Style, typeof(long));
                    break;
                case XmlTypeCode.Decimal:
                    SetEditorSettings(vcell, editorType ?? typeof(XamNumericEditor), cellEditorType ?? propertyStyles["DecimalStyle"] as Style, typeof(decimal));
                    break;
                case XmlTypeCode.UnsignedInt:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["UIntStyle"] as Style, typeof(uint));
                    break;
                case XmlTypeCode.UnsignedLong:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["ULongStyle"] as Style, typeof(ulong));
                    break;
                case XmlTypeCode.PositiveInteger:
                    SetEditorSettings(vcell, editorType ?? typeof(XamNumericEditor), cellEditorType ?? propertyStyles["PosIntStyle"] as Style, typeof(decimal));
                    break;
                case XmlTypeCode.Float:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["FloatStyle"] as Style, typeof(float));
                    break;
                case XmlTypeCode.Double:
                    SetEditorSettings(vcell, editorType ?? typeof(XamTextEditor), cellEditorType ?? propertyStyles["DoubleStyle"] as Style, typeof(double));
                    break;
                case XmlTypeCode.NegativeInteger:
                    SetEditorSettings(vcell, editorType ?? typeof(XamNumericEditor), cellEditorType ?? propertyStyles["NegIntStyle"] as Style, typeof(decimal));
                    break;
                case XmlTypeCode.Boolean:
                    // Boolean always gets a check editor and its own style. This case ignores both
                    // the forced editor type and the nominal style.
                    SetEditorSettings(vcell, typeof(XamCheckEditor), propertyStyles["BooleanEditorStyle"] as Style, typeof(bool));
                    break;
                // These codes keep whatever editor the cell already has. The cell stays enabled.
                case XmlTypeCode.Item:
                case XmlTypeCode.Node:
                case XmlTypeCode.Document:
                case XmlTypeCode.Element:
                case XmlTypeCode.Attribute:
                case XmlTypeCode.Namespace:
                case XmlTypeCode.ProcessingInstruction:
                case XmlTypeCode.Comment:
                case XmlTypeCode.AnyAtomicType:
                case XmlTypeCode.UntypedAtomic:
                case XmlTypeCode.HexBinary:
                case XmlTypeCode.Base64Binary:
                case XmlTypeCode.Notation:
                case XmlTypeCode.Entity:
                case XmlTypeCode.YearMonthDuration:
                case XmlTypeCode.DayTimeDuration:
                    //No Action
                    break;
                // Any type code not matched by a case disables the cell, so it cannot be edited.
                default:
                    vcell.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Applies editor settings only when they differ from the current ones. Repeated calls for
        /// an unchanged type then leave the existing editor alone. The style is compared by
        /// reference.
        /// </summary>
        private static void SetEditorSettings(Cell editCell, Type? editorType,
            Style? editorStyle, Type? editAsType)
        {
            if (editCell.EditorType == editorType && editCell.EditorStyle == editorStyle && editCell.EditAsType == editAsType) return;
            // Each caller in this view passes a non-null editor type. The null-forgiving operator
            // only silences the nullable warning.
            editCell.SetEditorSettings(editorType!, editorStyle, editAsType);
        }

        /// <summary>
        /// Records, depth first, the indices of expanded items and of their expanded descendants.
        /// The children of a collapsed item are not inspected. Example: items A (collapsed) and B
        /// (expanded), where B's second child is expanded, give [{Index=1,
        /// ExpandedChildren=[{Index=1, ExpandedChildren=[]}]}].
        /// </summary>
        internal static List<Expansion> ExpandedItems(List<PropertyGridItem> items)
        {
            var result = new List<Expansion>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].IsExpanded)
                    result.Add(new Expansion
                    {
                        Index = i,
                        ExpandedChildren = CAEXAttributeView.ExpandedItems(items[i].Children.Cast<PropertyGridItem>().ToList())
                    });
            }
            return result;
        }

        /// <summary>
        /// Re-expands items whose index appears in the snapshot, then recurses into their children.
        /// Each parent is expanded before its children are listed, so those children exist when
        /// they are reached. Items are never collapsed here, and snapshot indices beyond the item
        /// count are ignored.
        /// </summary>
        internal static void ExpandItems(List<Expansion> expansions, List<PropertyGridItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var e = expansions.FirstOrDefault(e => e.Index == i);
                if (e != null)
                {
                    items[i].IsExpanded = true;
                    CAEXAttributeView.ExpandItems(e.ExpandedChildren, items[i].Children.Cast<PropertyGridItem>().ToList());
                }
            }
        }

        /// <summary>
        /// Refreshes both grids for one attribute. A null attribute is ignored.
        /// </summary>
        private static void UpdateControl(AttributeTypeType attribute)
        {
            if(attribute == null) return;
            // Test if the PropertyGrid contains the current element.
            if (_instance.Editor.PropertyGrid.SelectedObject is CAEXPropertyEditor propertyEditor && propertyEditor.CAEXObject.Equals(attribute))
            {
                // The expansion snapshot must be taken before `RegenerateProperties`, because
                // regeneration rebuilds the items and their expansion state. The snapshot is
                // reapplied afterwards by index.
                var expansions = CAEXAttributeView.ExpandedItems(_instance.Editor.PropertyGrid.Items.ToList());
                _instance.Editor.PropertyGrid.RegenerateProperties();
                CAEXAttributeView.ExpandItems(expansions, _instance.Editor.PropertyGrid.Items.ToList());
            }

            // Every record whose attribute editor wraps this same attribute gets its cell editors
            // rebuilt. Records for other attributes are skipped.
            foreach (var record in _instance.treeGrid.Records)
            {
                if (record is not DataRecord dr) continue;
                if (dr.DataItem is not CAEXAttributeGridEditor editor) continue;
                if (!editor.CAEXObject.Equals(attribute)) continue;

                RegenerateCellEditors(dr);
            }
        }

        /// <summary>
        /// Records a row's new expansion state after it collapses. Only rows of attributes with at
        /// least one nested attribute are tracked. Existing entries are overwritten and new names
        /// are added.
        /// </summary>
        private void HandleCollapsing(object? sender, RecordCollapsedEventArgs e)
        {
            if (e.Record is not DataRecord dr) return;
            if (dr.DataItem is not CAEXAttributeGridEditor editor) return;
            if (editor.CAEXObject is not AttributeType attributeType) return;
            if ((attributeType).Attribute.Count <= 0) return;

            // Keep track of Expandstatus attributes
            if (_expandedFields.TryGetValue(editor.Name, out bool expand))
                _expandedFields[editor.Name] = e.Record.IsExpanded;
            else
                _expandedFields.Add(editor.Name, e.Record.IsExpanded);
        }

        /// <summary>
        /// Same bookkeeping as `HandleCollapsing`, for expansion. Together the two handlers keep
        /// `_expandedFields` in step with the user's clicks.
        /// </summary>
        private void HandleExpansion(object? sender, RecordExpandedEventArgs e)
        {
            if (e.Record is not DataRecord dr) return;
            if (dr.DataItem is not CAEXAttributeGridEditor editor) return;
            if (editor.CAEXObject is not AttributeType attributeType) return;
            if ((attributeType).Attribute.Count <= 0) return;

            // Keep track of Expandstatus attributes
            if (_expandedFields.TryGetValue(editor.Name, out bool expand))
                _expandedFields[editor.Name] = e.Record.IsExpanded;
            else
                _expandedFields.Add(editor.Name, e.Record.IsExpanded);
        }

        /// <summary>
        /// Runs as the tree grid initializes each record. It sets up the row's cell editors and
        /// restores its saved expansion state.
        /// </summary>
        private void InitAttributeGrid(object? sender, InitializeRecordEventArgs e)
        {
            // Listen to expansion and collapsing events
            if (sender is XamTreeGrid treeGrid)
            {
                // Removing each handler before adding it keeps exactly one subscription, even
                // though this method runs for every record.
                treeGrid.RecordExpanded -= HandleExpansion;
                treeGrid.RecordExpanded += HandleExpansion;
                treeGrid.RecordCollapsed -= HandleCollapsing;
                treeGrid.RecordCollapsed += HandleCollapsing;
            }

            // Records that are being re-initialized keep their editors and expansion state. Only
            // the handler wiring above runs for them.
            if (e.ReInitialize) return;

            if (e.Record is not DataRecord dr) return;
            if (dr.DataItem is not CAEXAttributeGridEditor editor) return;

            // Every newly initialized attribute row gets its cell editors. This happens before the
            // nested-attribute check, so rows without children are covered too.
            RegenerateCellEditors(dr);

            if (editor.CAEXObject is not AttributeType attributeType) return;
            // Expansion is remembered only for attributes that contain nested attributes.
            if ((attributeType).Attribute.Count <= 0) return;

            // Retain the expanded status
            if (_expandedFields.TryGetValue(editor.Name, out bool expand))
                dr.IsExpanded = expand;
            else
            {
                // For a name not seen before, the editor's own `IsExpanded` value is stored and
                // applied. After that, the stored value wins over the editor's.
                _expandedFields.Add(editor.Name, editor.IsExpanded);
                dr.IsExpanded = editor.IsExpanded;
            }
        }

        private void TreeGrid_CellActivated(object? sender, CellActivatedEventArgs e)
        {
            // When the active cell belongs to an attribute row, the view model switches to that
            // row's editor. Other rows are ignored.
            if (treeGrid.ActiveCell?.Record.DataItem is not CAEXAttributeGridEditor editor) return;
            _viewModel.ChangeEditor(editor);
        }
        private void TreeGrid_SelectedItemsChanged(object? sender, SelectedItemsChangedEventArgs e)
        {
            // Passes the raw selection-change arguments to the view model's command.
            _viewModel.AttributeTableSelectionChangedCommand.Execute(e);
        }

        private void TreeGridRecordActivating(object? sender, RecordActivatingEventArgs e)
        {
            // Rebuilds the row's cell editors as it becomes active, so they match the attribute's
            // current type and constraints before editing starts.
            if (e.Record is DataRecord dr)
                RegenerateCellEditors(dr);
        }

        private void TreeGridRecordsDeleting(object sender, RecordsDeletingEventArgs e)
        {
            // Deleting records does not show the grid's confirmation prompt.
            e.DisplayPromptMessage = false;
        }
    }
}
