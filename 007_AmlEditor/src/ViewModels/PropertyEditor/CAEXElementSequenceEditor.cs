/*
 * Keeps a list of CAEXPropertyEditor items in step with a CAEXSequence of CAEX objects, one editor
 * per object and in the same order. Adds and removes through the non-generic IList are refused
 * while disabled; otherwise they also append or remove the model object. Clear all removes the
 * whole sequence and empties the list. UpdateCollection drops editors whose object left the
 * sequence and creates editors for new objects through CreateEditor. It then tells the owning
 * Editor that the property named after the sequence element changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Editor.Util;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    // Diese Klasse dient zur Beschreibung einer Liste von Elementen.
    // Dabei können Elemente hinzugefügt & entfernt werden

    public class CAEXElementSequenceEditor<EDITTYPE, OBJECTTYP> : CAEXCollectionBase<EDITTYPE>, System.Collections.IList
        where EDITTYPE : CAEXPropertyEditor, new() where OBJECTTYP : CAEXWrapper
    {
        protected CAEXSequence<OBJECTTYP> _sequence;

        public CAEXElementSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater,
            CAEXSequence<OBJECTTYP> caexValues, IEnumerable<EDITTYPE> initialList) : base(updater, initialList)
        {
            if (AMLConfig.AutoExpand)
            {
                IsExpanded = true;
            }

            Editor = editor;
            _sequence = caexValues;
            Owner = _sequence.Owner;

            // New items share this list's updater, get a freshly appended model object and start
            // expanded.
            AddModelElement = newItem =>
            {
                newItem.Updater = Updater;
                newItem.CAEXObject = _sequence.Append();
                newItem.IsExpanded = true;
            };
            
            RemoveModelElement = RemoveElement;
        }

        [Browsable(false)]
        public new CAEXWrapper CAEXOwner => _sequence?.CAEXOwner;

        public virtual CAEXPropertyEditor Editor { get; }

        public override string Name => _sequence.ElementName.LocalName;

        /// <summary>
        /// Virtual so derived lists can change how an object is deleted; here it calls Remove(true)
        /// on the item's object.
        /// </summary>
        protected virtual void RemoveElement(EDITTYPE deletedItem)
        {
            deletedItem.CAEXObject.Remove(true);
        }

        int System.Collections.IList.Add(object value)
        {
            if (AddModelElement == null || !IsEnabled)
            {
                return Count;
            }

            IsUpdating = true;
            var itemValue = (EDITTYPE)value;
            AddModelElement(itemValue);
            Add(itemValue);
            IsUpdating = false;
            return Count;
        }

        void System.Collections.IList.Remove(object value)
        {
            if (RemoveModelElement == null || !IsEnabled)
            {
                return;
            }

            IsUpdating = true;
            var itemValue = (EDITTYPE)value;
            RemoveModelElement(itemValue);
            Remove(itemValue);
            IsUpdating = false;
        }

        public override void UpdateCollection()
        {
            // A call made while an add, remove or clear is in progress does nothing.
            if (IsUpdating)
            {
                return;
            }

            IsUpdating = true;
            var loadedElements = Items.Select(e => e.CAEXObject).ToList();
            foreach ( var loadedElement in loadedElements.Where(loadedElement => !_sequence.Contains(loadedElement)).ToList())
            {
                // The index comes from the current items, taken after earlier removals.
                RemoveAt(Items.Select(e => e.CAEXObject).ToList().IndexOf(loadedElement));
            }

            loadedElements = Items.Select(e => e.CAEXObject).ToList();
            // Equal counts after removal return early, without base.UpdateCollection or the Editor
            // notice.
            if (loadedElements.Count == _sequence.Count)
            {
                IsUpdating = false;
                return;
            }

            for (var i = 0; i < _sequence.Count; i++)
            {
                // Past the end of the loaded list, an editor for the object is appended.
                if (i > loadedElements.Count - 1)
                {
                    Add(CreateEditor(Updater, _sequence[i]));
                    loadedElements = Items.Select(e => e.CAEXObject).ToList();
                    continue;
                }

                if (loadedElements[i].Equals(_sequence[i]))
                {
                    continue;
                }

                // A mismatch inserts a new editor rather than moving one; items A,C with sequence
                // A,B,C insert B at 1, giving A,B,C.
                Insert(i, CreateEditor(Updater, _sequence[i]));
                loadedElements = Items.Select(e => e.CAEXObject).ToList();
            }

            IsUpdating = false;

            base.UpdateCollection();
            // Editor may be null, as the null-conditional call allows.
            Editor?.RaisePropertyChanged(Name);
        }

        public override void UpdateItem()
        {
            if (Items.Count != _sequence.Count)
            {
                return;
            }
            
            for (var i = 0; i < _sequence.Count; i++)
            {
                this[i].CAEXObject = _sequence[i];
            }
        }

        protected override void ClearAllCommandExecute(object parameter)
        {
            if (!IsEnabled)
            {
                return;
            }

            IsUpdating = true;
            _sequence.Remove();
            base.ClearAllCommandExecute(parameter);
            IsUpdating = false;
        }

        /// <summary>
        /// Activator looks for a public constructor taking an updater and an object, so EDITTYPE
        /// without one throws at run time.
        /// </summary>
        protected virtual EDITTYPE CreateEditor(PropertyEditorUpdater updater, OBJECTTYP caexObject)
        {
            return (EDITTYPE) Activator.CreateInstance(typeof(EDITTYPE),
                new object[] {updater, caexObject});
        }
    }
}
