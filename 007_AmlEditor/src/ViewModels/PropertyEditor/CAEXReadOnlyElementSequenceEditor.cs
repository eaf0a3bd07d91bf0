/*
 * Read-only list of editor view models generated from a stored query over CAEX objects.
 * UpdateCollection clears the list, reruns the query and builds one editor per non-null result
 * through a constructor taking the updater and the object. It expands itself when it goes from
 * empty to filled. Owner is taken from the query's first result at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXReadOnlyElementSequenceEditor<EDITTYPE, OBJECTTYP> : CAEXCollectionBase<EDITTYPE>, IList
        where EDITTYPE : CAEXPropertyEditor, new()
        where OBJECTTYP : CAEXWrapper
    {
        private readonly Func<IEnumerable<OBJECTTYP>> _sequenceQuery;

        #region Constructor
        public CAEXReadOnlyElementSequenceEditor(PropertyEditorUpdater updater, Func<IEnumerable<OBJECTTYP>> queryValues, IEnumerable<EDITTYPE> initialList, string name) : base(updater, initialList)
        {
            Name = name;
            _sequenceQuery = queryValues;

            // The query runs once here; an empty result leaves Owner null.
            Owner = queryValues.Invoke().FirstOrDefault()?.Owner;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Uses the parameterless constructor and property setters; UpdateCollection uses a
        /// reflected constructor instead.
        /// </summary>
        protected virtual EDITTYPE CreateEditor(PropertyEditorUpdater updater, OBJECTTYP caexObject)
        {
            return new EDITTYPE() { CAEXObject = caexObject, Updater = updater };
        }
        #endregion

        #region IList
        bool IList.IsReadOnly => this.IsReadOnly;

        protected bool IsReadOnly => true;

        public override string Name { get; }
        #endregion

        #region Public Methods
        public override void UpdateCollection()
        {
            // IsUpdating brackets the rebuild and is cleared before the base update runs.
            this.IsUpdating = true;

            // Recorded before Clear, so auto-expansion happens only when the list was empty before
            // the rebuild.
            var isExpanded = this.Count > 0;

            this.Clear();

            var ctor = typeof(EDITTYPE).GetConstructor(new Type[] { typeof(PropertyEditorUpdater), typeof(OBJECTTYP) });
            // If EDITTYPE has no constructor taking the updater and the object, the list stays
            // empty after the rebuild.
            if (ctor != null)
            {
                var list = _sequenceQuery.Invoke()
                    .Where((e) => e != null)
                    .Select(element => ctor.Invoke(new object[] { Updater, element }))
                    .ToList();

                if (list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        base.Add(item as EDITTYPE);
                    }

                    if (!isExpanded)
                    {
                        this.IsExpanded = true;
                    }
                }
            }

            this.IsUpdating = false;

            base.UpdateCollection();
        }

        public override void UpdateItem()
        {
            
        }

        #endregion
    }
}
