/*
 * Edits the revision list of a CAEX object and keeps the owner's Version in step when revisions
 * are deleted. Before a single removal or a clear-all is passed to the base sequence editor,
 * ResetVersion restores the parent's version from the deleted revision's old-version object.
 */
using Aml.Editor.ViewModels;
using Aml.Engine.CAEX;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXRevisionSequenceEditor : CAEXElementSequenceEditor<CAEXRevisionEditor, RevisionType>
    {
        public CAEXRevisionSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater, CAEXSequence<RevisionType> CaexValues)
            : base(editor, updater, CaexValues, CaexValues.Select(c => new CAEXRevisionEditor(updater, c)))
        { }

        /// <summary>
        /// Resets the version for the supplied <see cref="CAEXRevisionEditor"></see>
        /// </summary>
        /// <param name="deletedItem">The editor from which to reset the version</param>
        private void ResetVersion(CAEXRevisionEditor deletedItem)
        {
            // Nothing changes if the revision names no old version or its old-version object
            // cannot be found. An empty Version on that object falls back to "1.0.0".
            if (!string.IsNullOrEmpty(deletedItem.OldVersion))
            {
                CAEXObject oldVersionObject = ((RevisionType)deletedItem.CAEXObject).OldVersionObject;

                if (oldVersionObject != null)
                {
                    string version = string.IsNullOrEmpty(oldVersionObject.Version) ? "1.0.0" : oldVersionObject.Version;

                    CAEXBasicObject parent = deletedItem.CAEXObject.CAEXParent as CAEXBasicObject;
                    if (parent != null)
                    {
                        parent.Version = version;
                    }
                }
            }
        }

        protected override void RemoveElement(CAEXRevisionEditor deletedItem)
        {
            ResetVersion(deletedItem);

            base.RemoveElement(deletedItem);
        }

        protected override void ClearAllCommandExecute(object parameter)
        {
            // If several revisions share a parent, the last one enumerated decides the version
            // left on it.
            foreach (CAEXRevisionEditor item in this)
            {
                ResetVersion(item);
            }
            base.ClearAllCommandExecute(parameter);
        }
    }
}
