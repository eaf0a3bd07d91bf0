/*
 * Edits a nominal scaled constraint, the list of required values that an attribute may take. The
 * constructor wraps the constraint's RequiredValue elements in a ValueSequence, connects
 * converters between XML elements and CaexValue, and exposes the sequence as an editable
 * collection. Collection changes keep the per-item PropertyChanged subscriptions in step and raise
 * a static event shared by every instance. When one value editor reports a RequiredValue change,
 * every other item editor is told to refresh, and a flag stops this from feeding back into itself.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Schema;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Constraint element: "NominalScaledType" element
    /// </summary>
    public class CAEXNominalConstraintEditor : CAEXConstraintEditor //for NominalScaledType
    {
        /// <summary>
        /// Static, so one subscriber hears changes from every nominal constraint editor. The sender
        /// tells which editor raised it.
        /// </summary>
        public static event EventHandler<NotifyCollectionChangedEventArgs>? ConstraintChanged;
        [Category("Value")]
        [DisplayName("Required value")]
        [Infragistics.Controls.Editors.PropertySortOrder(10)]
        [Browsable(true)]
        [Description("Element to define a required value of an attribute. It may be defined multiple times in order to define a discrete value range of the attribute.")]
        public CAEXSequenceOfNominalValuesEditor RequiredValue { get; set; }

        /// <summary>
        /// Caex is expected to be the attribute value requirement handed to the constructor. All
        /// converters and the value sequence read the constraint through it.
        /// </summary>
        private NominalScaledTypeType NominalConstraint => Caex.NominalScaledType;

        #region Constructors
        /// <summary>
        /// With this constructor RequiredValue stays null. The event wiring only happens in the
        /// other constructor.
        /// </summary>
        public CAEXNominalConstraintEditor()
        {
        }

        /// <summary>
        /// Re-entrancy guard for Editor_PropertyChanged. It is false while sibling editors are
        /// being notified.
        /// </summary>
        private bool _updateEnabled = true;
        public CAEXNominalConstraintEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caex, bool isDerived) : base(updater, caex, isDerived)
        {
            // The sequence covers the "RequiredValue" child elements of the constraint node.
            ValueSequence<CaexValue> values = new(NominalConstraint.Node, "RequiredValue");
            // The first converter maps an XML element to its CaexValue, and the second maps a
            // CaexValue back to a raw value.
            values.ValueConverter.SetConverters(ConvertFromValue, ConvertToValue);
            RequiredValue = new CAEXSequenceOfNominalValuesEditor(updater, values);
            RequiredValue.CollectionChanged += RequiredValue_CollectionChanged;
            // Items present at construction get their handler here. Items added later get it in
            // RequiredValue_CollectionChanged.
            foreach (CAEXCaexValueEditor editor in RequiredValue)
            {
                editor.PropertyChanged += Editor_PropertyChanged;
            }
        }

        private void RequiredValue_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                        foreach (INotifyPropertyChanged item in e.NewItems)
                        {
                            // Removing before adding ensures an item never holds the handler
                            // twice, even if it was already subscribed.
                            item.PropertyChanged -= Editor_PropertyChanged;
                            item.PropertyChanged += Editor_PropertyChanged;
                        }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                        foreach (INotifyPropertyChanged item in e.OldItems)
                        {
                            item.PropertyChanged -= Editor_PropertyChanged;
                        }
                    break;
                default:
                    break;
            }
            // Add, Remove and Reset leave one side null and raise ConstraintChanged. Replace and
            // Move fill both lists and raise nothing.
            if (e.OldItems == null || e.NewItems == null)
                ConstraintChanged?.Invoke(this, e);
        }

        private void Editor_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Without this guard, a sibling's RaisePropertyChange could re-enter the handler and
            // notify the others again and again.
            if (!_updateEnabled)
                return;

            _updateEnabled = false;
            if (e.PropertyName == "RequiredValue")
            {
                foreach (CAEXCaexValueEditor editor in RequiredValue)
                {
                    // The editor that triggered the change is skipped, since it already raised its
                    // own notification.
                    if (!editor.Equals(sender))
                        editor.RaisePropertyChange("RequiredValue");
                }
            }
            // Re-enabled after the loop, so the next user edit is propagated again.
            _updateEnabled = true;
        }

        private object ConvertToValue(CaexValue arg)
        {
            // When arg or its Value is null, a default encoded value is built from the type code
            // of the attribute that defines the constraint. A temporary CaexValue with an empty
            // string supplies that type code.
            return arg?.Value ?? XmlTypeCodeExtensions.DefaultEncodedValue(new CaexValue(NominalConstraint.Node, "", NominalConstraint.AttributeTypeDefiningAttribute.Node).TypeCodeOfAttribute);
        }

        private CaexValue ConvertFromValue(XElement arg)
        {
            // Returns the value attribute whose ValueElement equals the given element, or null if
            // none matches.
            return NominalConstraint.ValueAttributes.FirstOrDefault(v => v.ValueElement.Equals(arg));
        }
        #endregion

        public override string ToString()
        {
            return "Nominal scaled constraint";
        }
    }
}
