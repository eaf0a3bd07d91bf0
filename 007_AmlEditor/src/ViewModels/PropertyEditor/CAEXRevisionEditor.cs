/*
 * Shows a CAEX revision in the property grid, with each simple property reading and writing
 * straight through to the wrapped RevisionType. Nested revisions are shown through a
 * CAEXRevisionSequenceEditor. Init rebuilds that editor from the current object and runs again
 * whenever CAEXObject is replaced, first unsubscribing the old editor from its updater.
 */
using System;
using System.ComponentModel;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXRevisionEditor : CAEXPropertyEditor
    {
        /// <summary>
        /// Null when the wrapped object is not a RevisionType, so every pass-through property below
        /// assumes a revision is wrapped.
        /// </summary>
        private RevisionType Caex => CAEXObject as RevisionType;

        public override string ToString()
        {
            return "Revision";
        }

        /// <summary>
        /// Does not call Init, so Revision stays null until CAEXObject is set.
        /// </summary>
        public CAEXRevisionEditor()
        {
        }

        public CAEXRevisionEditor(PropertyEditorUpdater updater, RevisionType revision) : base(updater, revision)
        {
            Init();
        }

        [DisplayName("Author"), PropertySortOrder(40), Description("The name of the author of the revision.")]
        public string AuthorName { get => Caex.AuthorName; set => Caex.AuthorName = value; }

        public override ICAEXWrapper CAEXObject
        {
            get => base.CAEXObject;
            set
            {
                // The base object is set before Init so that the nested editor is built from the
                // new revision.
                base.CAEXObject = value;
                Init();
            }
        }

        protected override void Init()
        {
            // The replaced editor is unsubscribed so that its updater stops serving it; on the
            // first call Revision is null and this step is skipped.
            Revision?.Updater.Unsubscribe(Revision);
            Revision = new CAEXRevisionSequenceEditor(this, Updater, Caex.Revision);
        }

        [PropertySortOrder(50), Description("A comment giving some information about the revision changes.")]
        public string Comment { get => Caex.Comment; set => Caex.Comment = value; }

        [PropertySortOrder(20), Description("Changes of a source class should lead to a new version of the class with another name. Within the old class, the full path of the new version of the class should be stored in the revision attribute 'NewVersion'.")]
        public string NewVersion { get => Caex.NewVersion; set => Caex.NewVersion = value; }

        [PropertySortOrder(15), Description("Changes of a source class should lead to a new version of the class with another name. Within the new class, the full path of the old version of the class should be stored in the revision attribute 'OldVersion'.")]
        public string OldVersion { get => Caex.OldVersion; set => Caex.OldVersion = value; }

        /// <summary>
        /// Displayed with the revision converter of CAEXHeaderEditor.
        /// </summary>
        [PropertySortOrder(60), Description("Organizational information about the state of a revision of the revision."), TypeConverter(typeof(CAEXHeaderEditor.RevisionTypeConverter))]
        public CAEXRevisionSequenceEditor Revision { get; set; }

        [PropertySortOrder(10), Description("The date, the revision was created.")]
        public DateTime RevisionDate { get => Caex.RevisionDate; set => Caex.RevisionDate = value; }
    }
}
