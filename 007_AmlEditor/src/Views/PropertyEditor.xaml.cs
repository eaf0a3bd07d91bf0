/*
 * Hosts a property grid that edits the CAEX object behind a CAEXPropertyEditor, under the
 * read-only and filter state of a PropertyEditorViewModel. The constructor wires the grid's
 * events. A DataContext change subscribes to the view model, whose FieldSelection then drives the
 * grid's ItemFilters. After the grid builds its rows, category expansion is restored from the
 * AMLConfig singleton, and rows the editor reports as invisible are hidden. Each row's Loaded
 * handler then adds descriptions, context menus and expansion syncing. Tree nodes dragged onto
 * reference rows are checked by CanDrop and written into the row by the Drop handler, and the
 * description area is rewritten to colour hints and explain XML schema data types.
 */
namespace Aml.Editor.Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Schema;
    using Aml.Editor.Logger;
    using Aml.Editor.Plugin.Contracts;
    using Aml.Editor.Util;
    using Infragistics.Controls.Editors;
    using Infragistics.Controls.Editors.Primitives;
    using Aml.Editor.ViewModels;
    using Aml.Engine.CAEX;
    using Aml.Engine.CAEX.Extensions;
    using Aml.Engine.Schema;
    using Aml.Toolkit.ViewModel;
    using Aml.Toolkit.XamlClasses;
    using Aml.Engine.AmlObjects;
    using Aml.Editor.ViewModels.CAEXEditors;
    using Aml.Editor.ViewModels.EditorViewModels;
    
    using Aml.Editor.ViewModels.PropertyEditor;
    using Aml.Editor.Views.Dialogs;


    /// <summary>
    /// Interaction logic for PropertyEditor.xaml
    /// </summary>
    public partial class PropertyEditor : UserControl
    {
        /// <summary>
        /// Wires the grid's events and makes Tab cycle inside the grid. Four grid commands are
        /// cancelled while the view model's IsEnabled is false: reset, value editing, and showing
        /// or hiding the description area. Every other command passes through unchanged.
        /// </summary>
        public PropertyEditor()
        {
            this.InitializeComponent();
            this.PropertyGrid.PropertiesGenerated += this.PropertyGrid_PropertiesGenerated;
            this.PropertyGrid.SelectedObjectsChanged += this.PropertyGrid_SelectedObjectsChanged;
            this.DataContextChanged += this.PropertyEditor_DataContextChanged;
            // With Cycle, pressing Tab on the last focusable element returns focus to the first
            // one inside the grid instead of leaving the control.
            KeyboardNavigation.SetControlTabNavigation(this.PropertyGrid,
                                                                KeyboardNavigationMode.Cycle);

            // PreviewKeyDown tunnels, so this handler sees Tab before the focused TextBox or the
            // grid's keyboard navigation does.
            this.PreviewKeyDown += PropertyEditor_PreviewKeyDown;
            this.PropertyGrid.CommandExecuting += (sender, args) =>
                                                  {
                                                      if ((args.Command == PropertyGridCommandType.ResetProperty) ||
                                                          (args.Command == PropertyGridCommandType.ShowDescriptionArea) ||
                                                          (args.Command == PropertyGridCommandType.PropertyValueEditing) ||
                                                          (args.Command == PropertyGridCommandType.HideDescriptionArea))
                                                      {
                                                          // When the grid's DataContext is not a
                                                          // PropertyEditorViewModel, Cancel is left untouched
                                                          // and the command runs.
                                                          if (this.PropertyGrid.DataContext is PropertyEditorViewModel ed)
                                                          {
                                                              args.Cancel = !ed.IsEnabled;
                                                          }
                                                      }

                                                  };
        }

        /// <summary>
        /// Turns Tab into a literal tab character for TextBoxes that accept tabs. Marking the event
        /// handled in the preview phase stops the cycling navigation from moving focus away. Any
        /// other key, or a focused element that is not such a TextBox, falls through to normal
        /// handling.
        /// </summary>
        private void PropertyEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
            {
                return;
            }

            if (Keyboard.FocusedElement is not TextBox tb)
            {
                return;
            }

            if (!tb.AcceptsTab)
            {
                return;
            }

            // The tab is inserted at the selection start and the caret moves one past it. With
            // text "ab" and the caret at 1, the text becomes "a\tb" and the caret sits at 2. Any
            // selected text is kept, not replaced.
            var caretIndex = tb.SelectionStart;
            tb.Text = tb.Text.Insert(caretIndex, "\t");
            tb.SelectionStart = caretIndex + 1;
            e.Handled = true;
        }

        /// <summary>
        /// Decides whether a dragged tree node may land on a property row. The row's hidden
        /// SourceObject must be a CAEXPropertyEditor, and a node is never dropped onto the editor
        /// of its own object. The node's CAEX type is then matched against the row's property name
        /// and, for some cases, the edited object's type.
        /// </summary>
        private static bool CanDrop(AMLNodeViewModel node, PropertyGridPropertyItemView pitem)
        {
            if (!(SourceObject(pitem.PropertyItem) is CAEXPropertyEditor peditor))
            {
                return false;
            }

            if (peditor.CAEXObject.Equals(node.CAEXObject))
            {
                return false;
            }

            // For example, an InterfaceFamilyType dropped on the RefBaseClassPath row of an
            // ExternalInterface gives true, while the same node on its Name row gives false.
            // RefAttributeType, RefBaseRoleClassPath and the partner rows accept their node type
            // whatever object is being edited. For an InternalElement node, no property name is
            // checked; the answer comes from Restrictions.CanAddMirror alone.
            return node.CAEXObject switch
            {
                AttributeFamilyType when (peditor.CAEXObject is AttributeFamilyType && pitem.PropertyItem?.PropertyName == "RefBaseClassPath") ||
                                         ((pitem.PropertyItem?.PropertyName == "RefAttributeType")) => true,

                SystemUnitFamilyType when (peditor.CAEXObject is SystemUnitFamilyType && pitem.PropertyItem?.PropertyName == "RefBaseClassPath") ||
                                       (peditor.CAEXObject is InternalElementType && pitem.PropertyItem?.PropertyName == "RefBaseSystemUnitPath") => true,

                InterfaceFamilyType when (peditor.CAEXObject is InterfaceFamilyType && pitem.PropertyItem?.PropertyName == "RefBaseClassPath") ||
                                         (peditor.CAEXObject is ExternalInterfaceType && pitem.PropertyItem?.PropertyName == "RefBaseClassPath") => true,

                InternalElementType i => peditor.CAEXObject is InternalElementType && Aml.Editor.ViewModels.CAEXEditors.Restrictions.CanAddMirror(i, peditor.CAEXObject),

                RoleFamilyType when (peditor.CAEXObject is IObjectWithRoleReference && pitem.PropertyItem?.PropertyName == "RefRoleClassPath") ||
                                    (pitem.PropertyItem?.PropertyName == "RefBaseRoleClassPath") ||
                                    (peditor.CAEXObject is RoleFamilyType && pitem.PropertyItem?.PropertyName == "RefBaseClassPath") => true,

                ExternalInterfaceType when pitem.PropertyItem?.PropertyName is "PartnerInterfaceA" or "PartnerInterfaceB" => true,
                _ => false,
            };
        }

        /// <summary>
        /// Persists a category's collapsed state. The Expander's string header is used as a key
        /// into AMLConfig. Only headers that already resolve to a bool setting are stored; other
        /// headers are ignored.
        /// </summary>
        private void CategoryExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (sender is Expander expander && expander.Header is string headerString)
            {
                if (AMLConfig.Instance.GetProperty(headerString) is SettingsObject<bool> settingsObject)
                {
                    settingsObject.PropertyValue = false;
                }
            }
        }

        /// <summary>
        /// Counterpart of the collapse handler: stores true under the header's bool setting so
        /// PropertiesGenerated can reopen the category later.
        /// </summary>
        private void CategoryExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is not Expander expander || expander.Header is not string header)
            {
                return;
            }

            if (AMLConfig.Instance.GetProperty(header) is SettingsObject<bool> settingsObject)
            {
                settingsObject.PropertyValue = true;
            }
        }

        /// <summary>
        /// Whenever a category expander becomes disabled, it is switched back on, so categories
        /// stay foldable even while their content is disabled. Becoming enabled returns early, so
        /// re-enabling does not loop back into this work.
        /// </summary>
        private void CategoryExpander_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                return;
            }

            // The re-enable is queued on the dispatcher at Normal priority instead of being set
            // inside the change notification itself.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<System.Windows.Controls.Expander>(o =>
            {
                o.IsEnabled = true;
            }
            ), sender as Expander);
        }

        /// <summary>
        /// Hooks the description area once its template has produced a TextBlock. If there is none
        /// yet, it waits for the next SizeChanged and retries from there. Each hook is removed
        /// before it is added, so repeated Loaded or resize calls never stack duplicate handlers.
        /// </summary>
        private void ConfigureDescriptionArea(PropertyGridDescriptionAreaControl descriptionAreaControl)
        {
                var tb = descriptionAreaControl.FindElementWithType<System.Windows.Controls.TextBlock>();

                if (tb == null)
                {
                    descriptionAreaControl.SizeChanged -= this.PropertyGridDescriptionAreaControl_SizeChanged;
                    descriptionAreaControl.SizeChanged += this.PropertyGridDescriptionAreaControl_SizeChanged;
                    return;
                }

                descriptionAreaControl.PropertyChanged -= this.DescriptionAreaControl_PropertyChanged;
                descriptionAreaControl.PropertyChanged += this.DescriptionAreaControl_PropertyChanged;
        }

        /// <summary>
        /// Rebuilds the description text each time the selected property's description changes.
        /// Other property notifications are ignored, as are layouts where the ScrollViewer's
        /// content is not a TextBlock.
        /// </summary>
        private void DescriptionAreaControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not PropertyGridDescriptionAreaControl descriptionAreaControl)
            {
                return;
            }

            if (e.PropertyName != "SelectedPropertyDescription")
            {
                return;
            }

            var tb = descriptionAreaControl.FindElementWithType<ScrollViewer>()?.Content as TextBlock;
            if (tb == null)
            {
                return;
            }

            tb.Inlines.Clear();
            // The description is split at "HINT:". For "Unique name HINT: must not be empty", the
            // first part is shown, then a line break, then " must not be empty" as a dark red run.
            // Only the first two parts are displayed. Without the marker, the whole text is set
            // plainly.
            string[] ss = descriptionAreaControl.SelectedPropertyDescription.Split(new string[] { "HINT:" }, StringSplitOptions.None);
            if (ss.Length > 1)
            {
                tb.Inlines.Add(ss[0]);
                tb.Inlines.Add(new LineBreak());
                tb.Inlines.Add(new Run() { Text = ss[1], Foreground = Brushes.DarkRed });
            }
            else
            {
                tb.Text = descriptionAreaControl.SelectedPropertyDescription;
            }

            // In dark mode the whole block turns AntiqueWhite, but the hint run keeps DarkRed
            // because its own Foreground is set locally.
            if (ChooseThemesDialogWindow.IsDarkMode)
            {
                tb.Foreground = Brushes.AntiqueWhite;
            }

            // Only descriptions that begin with "The AttributeDataType" get schema details. They
            // are added only when the view model's selected object is an AttributeTypeType.
            if (!descriptionAreaControl.SelectedPropertyDescription.StartsWith("The AttributeDataType"))
            {
                return;
            }

            if (((PropertyEditorViewModel)descriptionAreaControl.DataContext).SelectedObject?.CAEXObject is not AttributeTypeType sat)
            {
                return;
            }

            var attributeDataType = sat.AttributeDataType;
            // A null or empty data type maps to None, which leaves the description as already
            // built.
            var xmlSchemaTypeCode = string.IsNullOrEmpty(attributeDataType) ? XmlTypeCode.None : attributeDataType.XmlTypeCodeFromSchemaType();

            if (xmlSchemaTypeCode == XmlTypeCode.None)
            {
                return;
            }

            // From here the block is refilled through Text, which replaces the inlines and so
            // drops any red hint formatting applied above.
            var sb = new StringBuilder();
            sb.AppendLine(descriptionAreaControl.SelectedPropertyDescription);
            sb.AppendLine();
            // Each listed XmlTypeCode appends a short label for its schema type. Codes not listed
            // append nothing and still receive the mapping suffix below.
            switch (xmlSchemaTypeCode)
            {
                case XmlTypeCode.String:
                    sb.Append("xs:string — Any string ");
                    break;
                case XmlTypeCode.Boolean:
                    sb.Append("xsd:boolean — Boolean (true or false)");
                    break;
                case XmlTypeCode.Decimal:
                    sb.Append("xs:decimal — Decimal numbers");
                    break;
                case XmlTypeCode.Float:
                    sb.Append("xs:float — IEEE 32-bit floating-point ");
                    break;
                case XmlTypeCode.Double:
                    sb.Append("xs:double — IEEE 64-bit floating-point ");
                    break;
                case XmlTypeCode.Duration:
                    sb.Append("xs:duration — Time durations");
                    break;
                case XmlTypeCode.DateTime:
                    sb.Append("xs:dateTime — Instant of time (Gregorian calendar) ");
                    break;
                case XmlTypeCode.Time:
                    sb.Append("xs:time — Point in time recurring each day");
                    break;
                case XmlTypeCode.Date:
                    sb.Append("xs:date — Gregorian calendar date");
                    break;
                case XmlTypeCode.GYearMonth:
                    sb.Append("xs:gYearMonth — Period of one month ");
                    break;
                case XmlTypeCode.GYear:
                    sb.Append("xs:gYear — Period of one year");
                    break;
                case XmlTypeCode.GMonthDay:
                    sb.Append("xs:gMonthDay — Recurring period of time: yearly day");
                    break;
                case XmlTypeCode.GDay:
                    sb.Append("xs:gDay — Recurring period of time: monthly day");
                    break;
                case XmlTypeCode.GMonth:
                    sb.Append("xs:gMonth — Recurring period of time: yearly month");
                    break;
                case XmlTypeCode.AnyUri:
                    sb.Append("xs:anyURI — URI (Uniform Resource Identifier) ");
                    break;
                case XmlTypeCode.QName:
                    sb.Append("xs:QName — Namespaces in XML-qualified names");
                    break;
                case XmlTypeCode.Integer:
                    sb.Append("xs:integer — Signed integers of arbitrary length");
                    break;
                case XmlTypeCode.PositiveInteger:
                    sb.Append("xs:positiveInteger — Strictly positive integers of arbitrary length");
                    break;
                case XmlTypeCode.NonPositiveInteger:
                    sb.Append("xs:nonPositiveInteger — Integers of arbitrary length negative or equal to zero");
                    break;
                case XmlTypeCode.NegativeInteger:
                    sb.Append("xs:negativeInteger — Strictly negative integers of arbitrary length ");
                    break;
                case XmlTypeCode.NonNegativeInteger:
                    sb.Append("xs:nonNegativeInteger — Integers of arbitrary length positive or equal to zero");
                    break;
                case XmlTypeCode.Long:
                    sb.Append("xs:long — 64-bit signed integers");
                    break;
                case XmlTypeCode.Int:
                    sb.Append("xs:int — 32-bit signed integers");
                    break;
                case XmlTypeCode.Short:
                    sb.Append("xs:short — 16-bit signed integers");
                    break;
                case XmlTypeCode.Byte:
                    sb.Append("xs:byte — Signed value of 8 bits");
                    break;
                case XmlTypeCode.UnsignedLong:
                    sb.Append("xs:unsignedLong — Unsigned integer of 64 bits");
                    break;
                case XmlTypeCode.UnsignedInt:
                    sb.Append("xs:unsignedInt — Unsigned integer of 32 bits");
                    break;
                case XmlTypeCode.UnsignedShort:
                    sb.Append("xs:unsignedShort - Unsigned integer of 16 bits");
                    break;
                case XmlTypeCode.UnsignedByte:
                    sb.Append("xs:unsignedByte - Unsigned value of 8 bits");
                    break;
                case XmlTypeCode.NormalizedString:
                    sb.Append("xs:normalizedString — Whitespace-replaced strings");
                    break;
                case XmlTypeCode.Token:
                    sb.Append("xs:token - Whitespace-replaced and collapsed strings");
                    break;
                case XmlTypeCode.Name:
                    sb.Append("xs:Name — XML 1.O name ");
                    break;
                case XmlTypeCode.NCName:
                    sb.Append("xs:NCName — Unqualified names");
                    break;
                case XmlTypeCode.NmToken:
                    sb.Append("xs:NMTOKEN — XML 1.0 name token (NMTOKEN) ");
                    break;
                case XmlTypeCode.Language:
                    sb.Append("xs:language — RFC 1766 language codes");
                    break;
                case XmlTypeCode.None:
                    break;
                default:
                    break;
            }

            // Appends " - mapped to " and the Name of the type that AttributeType() returns for
            // the code. For example, a data type "xs:int" yields the int label followed by that
            // mapped type name.
            sb.AppendLine($" - mapped to {xmlSchemaTypeCode.AttributeType().Name} ");
            tb.Text = sb.ToString();
        }

        /// <summary>
        /// Reacts only to FieldSelection changes. This handler is attached to the view model and
        /// also to each selected CAEXPropertyEditor.
        /// </summary>
        private void EditorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "FieldSelection")
            {
                return;
            }

            // Setting null first makes the grid reapply its filters even when FieldSelection
            // returns the same collection instance. Assigning an identical reference alone would
            // not register as a change.
            this.PropertyGrid.ItemFilters = null;
            this.PropertyGrid.ItemFilters = ((PropertyEditorViewModel)sender).FieldSelection;



        }

        /// <summary>
        /// The weak event manager lets the view model raise events without keeping this control
        /// alive. The empty property name subscribes to every property change, and
        /// EditorViewModelPropertyChanged filters them.
        /// </summary>
        private void PropertyEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is PropertyEditorViewModel eNewValue)
            {
                PropertyChangedEventManager.AddHandler(eNewValue, this.EditorViewModelPropertyChanged, string.Empty);
            }
        }

        /// <summary>
        /// Shows a copy cursor only when CanDrop accepts the dragged AMLNodeViewModel for this row;
        /// anything else shows no drop. Marking the event handled keeps other drag handling from
        /// overriding Effects. Exceptions are written to the text logger and swallowed, leaving
        /// Effects at its last value.
        /// </summary>
        private void PropertyGrid_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (sender is not PropertyGridPropertyItemView pitem)
                {
                    return;
                }

                e.Effects = DragDropEffects.None;

                if (e.Data?.GetData(typeof(AMLNodeViewModel)) is AMLNodeViewModel node && CanDrop(node, pitem))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }

                e.Handled = true;
            }
            catch (Exception error)
            {
                LoggerService.GetTextLogger()?.WriteLog(LogLevel.Error, $"Error message: {error.Message}, Stack: {error.StackTrace} ");
            }

        }

        /// <summary>
        /// Applies a dropped tree node to the row under the cursor. It repeats the type and
        /// property-name checks itself, without calling CanDrop. A node dropped on its own editor
        /// is ignored.
        /// </summary>
        private void PropertyGrid_Drop(object sender, DragEventArgs e)
        {

            if (sender is not PropertyGridPropertyItemView pitem)
            {
                return;
            }


            var pitemItem = pitem.PropertyItem;
            if (SourceObject(pitemItem) is not CAEXPropertyEditor peditor)
            {
                return;
            }

            if (e.Data?.GetData(typeof(AMLNodeViewModel)) is not AMLNodeViewModel node)
            {
                return;
            }

            if (node.CAEXObject.Equals(peditor.CAEXObject))
            {
                return;
            }

            var targetCAEXObject = node.CAEXObject;
            var externalReference = targetCAEXObject as CAEXObject;
            string path;
            string library;
            // A node from an externally referenced document gets the returned file value and "@"
            // before its CAEX path. For file "Lib" and path "RoleLib/Robot", the result is
            // "Lib@RoleLib/Robot". Local nodes use the plain path.
            if (!MainViewModel.ReferenceResolverService.IsExternal(MainViewModel.Instance.CAEXDocument, externalReference.Node, out var file, out var root))
            {
                path = externalReference?.CAEXPath();
            }
            else
            {
                path = $"{file}@{externalReference?.CAEXPath()}";
            }

            // This reference string is what most branches below write into the row's value.
            library = path;
            if (node.CAEXObject is AttributeFamilyType attributeFamilyType)
            {
                if (pitemItem.PropertyName == "RefAttributeType")
                {
                    if (peditor.CAEXObject is AttributeType attributeType)
                    {
                        // Asks whether to rebuild the attribute when no answer is saved ('?') or
                        // when ShowAskForActionDialog is on. The dialog is owned by the main
                        // window so it stays modal to it.
                        if (AMLConfig.Instance.GetPropertyValue("RecreateAttributeInstance") is '?' ||
                            (bool)AMLConfig.Instance.GetPropertyValue("ShowAskForActionDialog"))
                        {
                            var questionViewModel = new MessageBoxViewModel
                            {
                                Title = "Attribute Instance Creation",
                                SaveAnswerProperty = "RecreateAttributeInstance",
                                MessageText = "Should the attribute instance be recreated? If not, only the type reference is replaced.",
                            };

                            var dialog = new WPFMessageBox(questionViewModel);
                            dialog.Owner = System.Windows.Application.Current.MainWindow;

                            dialog.ShowDialog();
                            // Cancel aborts the whole drop, leaving the attribute and its
                            // reference unchanged.
                            if (questionViewModel.Result is System.Windows.Forms.DialogResult.Cancel)
                            {
                                return;
                            }
                        }

                        // The setting is read again after the dialog closes, so any answer stored
                        // under it during the dialog is the one applied. 'Y' rebuilds the
                        // attribute from the dropped family type; any other answer only replaces
                        // the type reference text.
                        if ((char)AMLConfig.Instance.GetPropertyValue("RecreateAttributeInstance") is 'Y')
                        {
                            attributeType.RecreateAttributeInstance(attributeFamilyType);
                        }
                        else
                        {
                            pitemItem.Value = library;
                        }
                    }
                    else if (peditor.CAEXObject is AttributeFamilyType sourceAttributeFamilyType)
                    {
                        // For an attribute type being edited, both the BaseClass object and the
                        // reference text are set to the dropped type.
                        sourceAttributeFamilyType.BaseClass = attributeFamilyType;
                        pitemItem.Value = library;
                    }

                    // Regenerating rebuilds every row, so the expanded rows are captured first and
                    // re-expanded afterwards. Otherwise the grid would reopen fully collapsed.
                    var expansion = CAEXAttributeView.ExpandedItems(PropertyGrid.Items.ToList());
                    PropertyGrid.RegenerateProperties();
                    CAEXAttributeView.ExpandItems(expansion, PropertyGrid.Items.ToList());
                }
                else if (pitemItem.PropertyName == "RefBaseClassPath")
                {
                    // The RefBaseClassPath row is written here whatever kind of object is being
                    // edited.
                    pitemItem.Value = library;
                }
            }
            else if (node.CAEXObject is SystemUnitFamilyType)
            {
                if ((peditor.CAEXObject is SystemUnitFamilyType && pitemItem.PropertyName == "RefBaseClassPath") ||
                    (peditor.CAEXObject is InternalElementType && pitemItem.PropertyName == "RefBaseSystemUnitPath"))
                {
                    pitemItem.Value = library;
                }
            }
            else if (node.CAEXObject is InterfaceFamilyType)
            {
                if ((peditor.CAEXObject is InterfaceFamilyType || peditor.CAEXObject is ExternalInterfaceType) &&
                    pitemItem.PropertyName == "RefBaseClassPath")
                {
                    pitemItem.Value = library;
                }
            }
            else if (node.CAEXObject is InternalElementType ie)
            {
                if (peditor.CAEXObject is InternalElementType && pitemItem.PropertyName == "RefBaseSystemUnitPath")
                {
                    // An InternalElement dropped on an InternalElement's RefBaseSystemUnitPath
                    // stores the element's ID, not a path.
                    pitemItem.Value = ie.ID;
                }
            }
            else if (node.CAEXObject is RoleFamilyType)
            {
                if ((peditor.CAEXObject is IObjectWithRoleReference && pitemItem.PropertyName == "RefRoleClassPath") ||
                    (pitemItem.PropertyName == "RefBaseRoleClassPath") ||
                    (peditor.CAEXObject is RoleFamilyType && pitemItem.PropertyName == "RefBaseClassPath"))
                {
                    pitemItem.Value = library;
                }
            }
            else if (node.CAEXObject is ExternalInterfaceType exit)
            {
                if (pitemItem.PropertyName is "PartnerInterfaceA" or "PartnerInterfaceB")
                {
                    // The cast assumes the edited object is an InternalLink whenever a partner row
                    // is the drop target.
                    var il = (InternalLinkType)peditor.CAEXObject;
                    // If the interface is already either partner, nothing changes, so a link
                    // cannot join an interface to itself. Otherwise only the targeted side is
                    // replaced, and the other partner stays as it was.
                    if (il.AInterface != exit && il.BInterface != exit)
                    {
                        if (pitemItem.PropertyName == "PartnerInterfaceA")
                        {
                            il.AInterface = exit;
                        }
                        else
                        {
                            il.BInterface = exit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the grid builds its rows, and only when the selection is a
        /// CAEXPropertyEditor. Each category gets its expandable source linked to the category item
        /// and its expansion restored from AMLConfig by display name. Its children are filtered,
        /// and a category whose children are all hidden is hidden too. Because All is true on an
        /// empty sequence, categories with no children are also hidden.
        /// </summary>
        private void PropertyGrid_PropertiesGenerated(object sender, PropertiesGeneratedEventArgs e)
        {
            if (this.PropertyGrid.SelectedObject is not CAEXPropertyEditor)
            {
                return;
            }

            var items = this.PropertyGrid.Items.OfType<PropertyGridCategoryItem>();
            foreach (var item in items)
            {
                if (SourceObject(item) is IExpandable expandable)
                {
                    expandable.PropertyItem = item;
                }

                if (AMLConfig.Instance.GetProperty(item.DisplayName) is SettingsObject<bool> settingsObject)
                {
                    item.IsExpanded = settingsObject.PropertyValue;
                }


                ConfigurePropertyItems(item.Children);

                if (item.Children.All(v => v.HideFromDisplay))
                {
                    item.HideFromDisplay = true;
                }
            }
        }

        private HashSet<PropertyGridItem> _propertyItems = new ();

        /// <summary>
        /// Hides every row whose name the selected editor does not report as visible. A null
        /// PropertyEditor counts as not visible, so all rows are hidden then. Rows are only ever
        /// set hidden here, never shown again. Passing hide as false changes nothing.
        /// </summary>
        private void ConfigurePropertyItems(IEnumerable<PropertyGridPropertyItem> propertyItems, bool hide = true)
        {
            if (this.PropertyGrid.DataContext is not PropertyEditorViewModel dataContext)
            {
                return;
            }

            foreach (var pItem in propertyItems)
            {
                if (hide)
                {
                    if (dataContext.PropertyEditor?.IsVisible(pItem.PropertyName) != true)
                    {
                        pItem.HideFromDisplay = true;
                    }
                }

            }
        }

        private void ConfigurePropertyItem(PropertyGridPropertyItem item)
        {
        }

        /// <summary>
        /// Subscribes to the newly selected property editor. Removing before adding ensures a
        /// reselected editor never gets a second subscription.
        /// </summary>
        private void PropertyGrid_SelectedObjectsChanged(object sender, SelectedObjectsChangedEventArgs e)
        {

            if (this.PropertyGrid.SelectedObject is not CAEXPropertyEditor propertyEditor)
            {
                return;
            }

            PropertyChangedEventManager.RemoveHandler(propertyEditor, this.EditorViewModelPropertyChanged, string.Empty);
            PropertyChangedEventManager.AddHandler(propertyEditor, this.EditorViewModelPropertyChanged, string.Empty);
        }

        private void PropertyGridDescriptionAreaControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not PropertyGridDescriptionAreaControl descriptionAreaControl)
            {
                return;
            }

            // Configuration may not find the template's TextBlock yet; in that case it falls back
            // to waiting for a SizeChanged event.
            this.ConfigureDescriptionArea(descriptionAreaControl);
        }

        private void PropertyGridDescriptionAreaControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is not PropertyGridDescriptionAreaControl descriptionAreaControl)
            {
                return;
            }

            // The size hook is one-shot: it removes itself, and ConfigureDescriptionArea adds it
            // again if the TextBlock is still missing. The retry therefore repeats on each resize
            // until the text area exists.
            descriptionAreaControl.SizeChanged -= this.PropertyGridDescriptionAreaControl_SizeChanged;
            this.ConfigureDescriptionArea(descriptionAreaControl);
        }

        private void PropertyGridPropertyItemView_Loaded(object sender, RoutedEventArgs e)
        {
            // Customizes one row after its visual tree exists. The handler removes itself, so each
            // view instance is set up only once. Any exception is swallowed, which leaves the row
            // set up only as far as it got.
            try
            {
                if (sender is not PropertyGridPropertyItemView view)
                {
                    return;
                }

                view.Loaded -= this.PropertyGridPropertyItemView_Loaded;
                if (view.PropertyItem is not PropertyGridPropertyItem propertyItem)
                {
                    return;
                }

                var dataContext = view.PropertyGrid.DataContext as PropertyEditorViewModel;
                if (dataContext is null)
                {
                    return;
                }

                // For the LibraryDependencies row, the first child of the first Grid found is
                // hidden. The second child is moved to column 0 and spans two columns, filling the
                // row's width.
                if (propertyItem.PropertyName == "LibraryDependencies")
                {
                    var p = view.FindElementWithType<System.Windows.Controls.Grid>() as Panel;

                    p.Children[0].Visibility = Visibility.Hidden;
                    p.Children[1].SetCurrentValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    p.Children[1].SetCurrentValue(System.Windows.Controls.Grid.ColumnSpanProperty, 2);
                }


                // Rows the editor does not report as visible are hidden and get no further setup.
                if (dataContext.PropertyEditor?.IsVisible(propertyItem.PropertyName) != true)
                {
                    propertyItem.HideFromDisplay = true;
                    return;
                }
                
                // The editor site's IsEnabled is bound to the view model, so the row turns
                // read-only or editable live as IsEnabled changes.
                var contentControl = view.FindElementWithName<ContentControl>("PART_EditorSiteContentControl");
                if (contentControl != null)
                {
                    var binding = new Binding
                    {
                        Source = dataContext,
                        Path = new PropertyPath(nameof(PropertyEditorViewModel.IsEnabled))
                    };
                    contentControl.SetBinding(ContentControl.IsEnabledProperty, binding);
                }

                var toggleButton = view.FindElementWithType<ToggleButton>();

                // Rows without a toggle button skip the remaining setup: tags, expansion, menus
                // and descriptions.
                if (toggleButton == null)
                {
                    return;
                }
                // Instance and class reference editors keep their toggle button hidden.
                if (propertyItem.Value is CAEXInstanceEditor
                    or CAEXClassReferenceEditor)
                {
                    toggleButton.SetValue(UIElement.VisibilityProperty, Visibility.Hidden);
                    return;
                }

                // The source object is the owner the row was generated from, read through
                // reflection. Rows without one stop here.
                var value = SourceObject(propertyItem);

                if (value is null)
                {
                    return;
                }

                // Three property names get a fixed tag text; every other row keeps its existing
                // Tag.
                view.Tag = propertyItem.PropertyName switch
                {
                    nameof(AMLContainerEditor.ExtractionDirectory) => "Extract to folder",
                    nameof(AMLContainerEditor.ContainerFilename) => "Save container and all parts",
                    nameof(IExternalReferenceDefinition.Path) => "Merge into document",
                    _ => view.Tag
                }; 
                // Keeps the editor's expansion and the grid row's expansion in step. On the first
                // link, a sequence editor opens if any of its items is already expanded, and the
                // row copies that state. When the same row loads again, the row's state is copied
                // back into the editor. For example, a sequence with one expanded attribute opens
                // its row on first load.
                if (propertyItem.Value is IExpandable peditor)
                {
                    if (peditor.PropertyItem != propertyItem)
                    {
                        peditor.PropertyItem = propertyItem;
                        propertyItem.AllowExpansionWhenUsingCustomEditor = true;
                        if (peditor is IEnumerable sequenceEditor)
                        {
                            var expansion = sequenceEditor.OfType<IExpandable>().Any(item => item.IsExpanded);

                            if (expansion)
                            {
                                peditor.IsExpanded = true;
                            }

                        }

                        propertyItem.IsExpanded = peditor.IsExpanded;
                    }
                    else
                    {
                        peditor.IsExpanded = propertyItem.IsExpanded;
                    }
                }

                // A part list, and each of its parts, offers the list's entries for adding a part.
                if ((propertyItem.Value as AMLContainerPartURLCollection ?? value as AMLContainerPartURLCollection) is { } partList)
                {
                    // Each addible entry becomes a menu item carrying that entry's own command and
                    // parameter.
                    view.ContextMenu = new ();
                    foreach (var entry in partList.AddibleItemsList)
                        view.ContextMenu.Items.Add(new MenuItem { Header = entry.Name, Command = entry.Command, CommandParameter = entry.Parameter });
                }

                // Opens the header dialog for the CAEX object behind a property editor or an
                // element attribute editor. Any other parameter is ignored. CanExecute always
                // returns true.
                var showHeaderCommand = new RelayCommand<object>(o => true, ob =>
                {
                    if (ob is not CAEXPropertyEditor && ob is not CAEXElementAttributeEditor)
                    {
                        return;
                    }

                    var caexObject = (ob as CAEXPropertyEditor)?.CAEXObject as CAEXBasicObject ?? (ob as CAEXElementAttributeEditor)?.Element as CAEXBasicObject;

                    var dialog = new HeaderEditor(caexObject);
                    dialog.Owner = MainViewModel.Instance.View;
                    dialog.ShowDialog();
                });

                // Replaces any context menu already set on the row, including a part-list menu,
                // with a single Header entry.
                void AddContextMenu()
                {
                    view.ContextMenu = new ();
                    var item = new MenuItem
                    {
                        Header = "Header",
                        CommandParameter = propertyItem.Value,
                        Command = showHeaderCommand
                    };
                    view.ContextMenu.Items.Add(item);
                }

                // Chooses the row's description and menus from the owner object's type.
                switch (value)
                {
                    case CAEXRevisionEditor:
                        break;
                    case CAEXInternalLinksSequenceEditor a:
                        propertyItem.Description = "InternalLink of " +  (a.CAEXOwner as CAEXObject)?.Name;
                        break;
                    case CAEXSequenceOfStringAttributesEditor<RefSemanticType>:
                        propertyItem.Description = "Semantic definition of the attribute.";
                        AddContextMenu();
                        view.ContextMenu.Items.Add(new MenuItem { Header = "Show semantic definition", CommandParameter = propertyItem, Command = CAEXAttributeEditor.ShowSementicDefinitionCommand });
                        break;
                    case CAEXRevisionSequenceEditor:
                        propertyItem.Description = "Organizational information about the state of the revision.";
                        AddContextMenu();
                        break;
                    case CAEXExternalReferenceSequenceEditor:
                        propertyItem.Description = "Reference definition of external CAEX files";
                        AddContextMenu();
                        break;
                    case CAEXConstraintSequenceEditor a:
                        propertyItem.Description = "Constraint of " + (a.CAEXOwner as CAEXObject)?.Name;
                        AddContextMenu();
                        // The inner switch on the row's own value overrides the generic
                        // "Constraint of" text for the three known constraint kinds.
                        switch (propertyItem.Value)
                        {
                            case CAEXNominalConstraintEditor:
                                propertyItem.Description = "Element to define constraints of nominal scaled attribute values.";
                                break;
                            case CAEXUnknowConstraintEditor:
                                propertyItem.Description = "Element to define constraints for attribute values of an unknown scale type.";
                                break;
                            case CAEXOrdinalConstraintEditor:
                                propertyItem.Description = "Element to define constraints of ordinal scaled attribute values.";
                                break;
                        }
                        break;
                    case CAEXSequenceOfNominalValuesEditor:
                        propertyItem.Description = "required value of the attribute";
                        break;
                    case AMLContainerPartURLCollection a:
                        {
                            // A part row's value is its key into the container's parts. The
                            // display name becomes the relationship type name without its
                            // extension, and the description names that type and its MIME type.
                            if (propertyItem.Value is string key && a.AMLContainerEditor.AMLContainerParts.TryGetValue(key, out var part))
                            {
                                propertyItem.DisplayName = Path.GetFileNameWithoutExtension(part.RelationsShipType.Name);
                                propertyItem.Description = $"Relationships within an AutomationML Container file are represented by so called relationship types. This relationship type of this file is: '{part.RelationsShipType.Name}' with the associated Mime type: '{part.RelationsShipType.MimeType}'.";
                                if (part.RelationsShipType == Aml.Engine.AmlObjects.AutomationMLContainer.RelationshipType.Library)
                                {
                                    propertyItem.Description += "A Library AML file is an AutomationML library file that usually contains only RoleClassLibs, InterfaceClassLibs, and SystemUnitClassLibs. Like the Root AML file, a library file is always defined as an entry point for an AutomationML Container. In this manner, it is possible to create AutomationML Containers which only contain library files. The displayed option button can be clicked to edit the file.";
                                }

                                // The "Edit this document" tag is set only on rows whose value can
                                // be reset.
                                if (propertyItem.CanResetValue)
                                {
                                    view.Tag = "Edit this document";
                                }

                                var textBlock = view.FindElementWithType<System.Windows.Controls.TextBlock>();
                                if (textBlock != null)
                                {
                                    textBlock.TextWrapping = TextWrapping.Wrap;
                                }
                            }
                        }
                        break;
                    case AMLContainerRootDocumentCollection:
                        // A description that is already present is kept; only an empty one
                        // receives the default root-document text.
                        if (string.IsNullOrEmpty(propertyItem.Description))
                        {
                            propertyItem.Description = "This file is a Root AML file, which represents an AutomationML file that serves as the entry point for an AutomationML Container.";
                        }
                        break;
                    default:
                        break;
                }

                // validation result editor
                if (propertyItem.PropertyType == typeof(ValidationResultElement))
                {
                    if (propertyItem.Value is ValidationResultElement validationElement)
                    {

                        if (value is ValidationResultSequenceEditor sequence)
                        {
                            propertyItem.DisplayName = "[" + sequence.IndexOf(validationElement) + "] " + validationElement.ValidationInformation;
                            propertyItem.Description = validationElement.LongDescription;
                            var textBlock = view.FindElementWithType<System.Windows.Controls.TextBlock>();
                            if (textBlock != null)
                            {
                                textBlock.TextWrapping = TextWrapping.Wrap;
                            }
                        }

                        // The toggle button is hidden for every validation element, even when the
                        // owner is not a validation sequence.
                        toggleButton.SetValue(UIElement.VisibilityProperty, Visibility.Hidden);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
               
        private void View_Initialized(object sender, EventArgs e)
        {
            if (sender is not PropertyGridPropertyItemView view)
            {
                return;
            }

            if (view.PropertyItem is not PropertyGridPropertyItem propertyItem)
            {
                return;
            }
        }

        /// <summary>
        /// Unchecks the toggle button as soon as it is checked, as long as its DataContext is a
        /// property item. The button therefore acts as a momentary button that never stays pressed.
        /// </summary>
        private void Tb_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not ToggleButton tb)
            {
                return;
            }

            if (tb.DataContext is not PropertyGridPropertyItem propertyItem)
            {
                return;
            }
            tb.SetValue(ToggleButton.IsCheckedProperty, false);
        }

        /// <summary>
        /// Forwards a left click on the option element to the nearest enclosing Button by raising
        /// its Click event. Nothing happens when there is no such parent.
        /// </summary>
        private void OptionMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            var button = (sender as FrameworkElement)?.FindParentWithType<Button>();
            button?.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void xnn_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void PropertyGridPropertyItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not PropertyGridPropertyItemView view)
            {
                return;
            }

            if (view.PropertyItem is not PropertyGridPropertyItem propertyItem)
            {
                return;
            }
        }

        /// <summary>
        /// Reads the non-public instance property "SourceObject" through reflection. Returns null
        /// when the item's type has no such property.
        /// </summary>
        internal static object SourceObject(PropertyGridItem pItem)
        {
            return pItem.GetType().GetProperty("SourceObject", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(pItem);
        }

        /// <summary>
        /// The CAEX document of the object being edited, or null when the grid's selection is not a
        /// CAEXPropertyEditor.
        /// </summary>
        public CAEXDocument Current
        {
            get
            {
                if (this.PropertyGrid.SelectedObject is not CAEXPropertyEditor pe)
                {
                    return null;
                }

                return pe.CAEXObject.CAEXDocument();
            }
        }
    }
}
