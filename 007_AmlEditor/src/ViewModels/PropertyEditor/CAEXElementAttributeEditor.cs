/*
 * Binds property editor items to one named XML attribute of CAEX elements. The base editor holds
 * the wrapped element and the attribute name, and raises change notices for "Value" and "Item"
 * when the element is replaced. The generic editor reads the attribute text through a CAEXWrapper
 * cast, giving text only when EDITTYPE is string, and writes values back the same way. The
 * sequence editor keeps a list of such editors aligned with a CAEXSequence. Adds and removes
 * through the non-generic IList also append or remove model elements. UpdateCollection reconciles
 * the list after model changes, with IsUpdating set around each batch.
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
    public class CAEXElementAttributeEditor : INotifyPropertyChanged
    {
        private ICAEXWrapper _element;

        public event PropertyChangedEventHandler PropertyChanged;

        public string AttributeName { get; set; }

        public ICAEXWrapper Element
        {
            get => _element;
            set
            {
                _element = value;
                // Both names are announced because the shown value depends on the element;
                // changing AttributeName alone raises nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
            }
        }
    }

    public class CAEXElementEditor<EDITTYPE> : CAEXElementAttributeEditor where EDITTYPE : class
    {
        public EDITTYPE Value
        {
            get => GetValue();
            set => SetValue(value);
        }

        public CAEXElementEditor()
        {
        }

        public CAEXElementEditor(ICAEXWrapper element, string attributeName)
        {
            Element = element;
            AttributeName = attributeName;
        }

        private EDITTYPE GetValue()
        {
            // An empty or missing attribute name throws here, before the element is touched.
            if (string.IsNullOrEmpty(AttributeName))
            {
                throw new ArgumentNullException(nameof(AttributeName));
            }

            // Element must really be a CAEXWrapper; any other ICAEXWrapper makes this cast throw
            // InvalidCastException.
            var stringValue = ((CAEXWrapper)Element).GetXAttributeValue(AttributeName);

            // Only string gets the attribute text; for every other class type the result is
            // default, which is null.
            switch (typeof(EDITTYPE))
            {
                case { } type when type == typeof(string):
                     return stringValue as EDITTYPE;
                default:
                    var value = default(EDITTYPE);
                    return value;
            }
        }

        /// <summary>
        /// Unlike GetValue there is no name check, and the value is passed on as given.
        /// </summary>
        private void SetValue(EDITTYPE value)
        {
            ((CAEXWrapper)Element).SetXAttributeValue(AttributeName, value);
        }
    }

    public class
        CAEXStringAttributeEditor : CAEXElementEditor<string>
    {
        public CAEXStringAttributeEditor(ICAEXWrapper element, string attributeName) : base(element, attributeName)
        {
        }

        public CAEXStringAttributeEditor()
        {
        }
    }

    public class CAEXElementAttributeSequenceEditor<EDITTYPE, OBJECTTYP> : CAEXCollectionBase<EDITTYPE>, System.Collections.IList
        where EDITTYPE : CAEXElementAttributeEditor, new() where OBJECTTYP : CAEXWrapper
    {
        #region Definitions

        protected CAEXSequence<OBJECTTYP> Sequence;
        private readonly string _attributeName;

        #endregion

        #region Constructor

        /// <summary>
        /// With isDerived true both model delegates stay null, so the IList Add and Remove below do
        /// nothing to the list or model.
        /// </summary>
        public CAEXElementAttributeSequenceEditor(PropertyEditorUpdater updater, CAEXSequence<OBJECTTYP> caexValues,
            string attribute, IEnumerable<EDITTYPE> initialList, bool isDerived = false) : base(updater, initialList)
        {
            Sequence = caexValues;
            Owner = Sequence.Owner;
            _attributeName = attribute;
            if (isDerived)
            {
                return;
            }

            // A new item gets a freshly appended sequence element and this editor's attribute
            // name.
            AddModelElement = (item) =>
            {
                item.Element = Sequence.Append();
                item.AttributeName = _attributeName;
            };
            RemoveModelElement = (item) => ((CAEXWrapper)item.Element).Remove(false);
        }

        #endregion

        #region Overrides of PropertyEditorBase

        public override string Name => Sequence.ElementName.LocalName;

        #endregion

        #region Overrides of CAEXListEditorBase

        /// <summary>
        /// The model elements go first, then the base clears the list; IsUpdating stays set through
        /// both.
        /// </summary>
        protected override void ClearAllCommandExecute(object parameter)
        {
            IsUpdating = true;
            Sequence.Remove();
            base.ClearAllCommandExecute(parameter);
            IsUpdating = false;
        }

        #endregion

        #region Overrides of CAEXCollectionBase

        /// <summary>
        /// Returns the Count after adding, which is also the result when no model delegate exists.
        /// </summary>
        int System.Collections.IList.Add(object value)
        {
            if (AddModelElement == null)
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
            if (RemoveModelElement == null)
            {
                return;
            }

            IsUpdating = true;
            var itemValue = (EDITTYPE)value;
            RemoveModelElement(itemValue);
            Remove(itemValue);
            IsUpdating = false;
        }

        #endregion

        #region Overrides of CAEXCollectionBase

        /// <summary>
        /// Runs in three steps: drop editors whose element left the sequence, stop if the counts
        /// now match, otherwise walk the sequence and append, move or insert editors so position i
        /// holds Sequence[i].
        /// </summary>
        public override void UpdateCollection()
        {
            IsUpdating = true;
            var loadedElements = Items.Select(e => e.Element).ToList();
            // Stale indices are removed highest first so earlier removals don't shift later ones;
            // stale at 1 and 3 removes 3, then 1.
            foreach (var item in (from loadedElement in loadedElements
                         where !Sequence.Contains(loadedElement)
                         select loadedElement).ToList()
                     .Select(element => loadedElements.IndexOf(element))
                     .Where(index => index >= 0)
                     .OrderByDescending(index => index))
            {
                RemoveAt(item);
            }

            loadedElements = Items.Select(e => e.Element).ToList();

            // Equal counts return early, skipping reordering and base.UpdateCollection.
            if (loadedElements.Count == Sequence.Count)
            {
                IsUpdating = false;
                return;
            }

            for (var i = 0; i < Sequence.Count; i++)
            {
                // Past the end of the loaded list the element is appended, unless some editor
                // already holds it.
                if (i > loadedElements.Count - 1)
                {
                    if (Items.Any(e => e.Element.Equals(Sequence[i])))
                    {
                        continue;
                    }

                    var newItem = new EDITTYPE {AttributeName = _attributeName, Element = Sequence[i]};
                    base.Add(newItem);
                    loadedElements = Items.Select(e => e.Element).ToList();
                    continue;
                }

                if (loadedElements[i].Equals(Sequence[i]))
                {
                    continue;
                }

                // An element already loaded elsewhere is moved to i; an unknown one gets a new
                // editor inserted at i.
                if (loadedElements.Contains(Sequence[i]))
                {
                    var index = loadedElements.IndexOf(Sequence[i]);
                    Move(index, i);
                }
                else
                {
                    var newItem = new EDITTYPE {AttributeName = _attributeName, Element = Sequence[i]};
                    base.Insert(i, newItem);
                }

                // The snapshot is refreshed so later index checks see the moved or inserted item.
                loadedElements = Items.Select(e => e.Element).ToList();
            }

            IsUpdating = false;

            base.UpdateCollection();
        }

        #endregion

        #region Overrides of CAEXCollectionBase

        /// <summary>
        /// Only when counts match, each editor is rebound by position to the sequence element at
        /// the same index.
        /// </summary>
        public override void UpdateItem()
        {
            if (Items.Count != Sequence.Count)
            {
                return;
            }

            for (var i = 0; i < Sequence.Count; i++)
            {
                this[i].Element = Sequence[i];
            }
        }

        #endregion
    }
}
