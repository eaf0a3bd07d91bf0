/*
 * Repairs a revision whose OldVersion points through an alias to an earlier library version.
 * ChangeVersionReferenceViewModel resolves the alias to an external reference path and collects
 * every class with an OldVersion reference using that alias; a modal dialog then lets the user
 * choose. On OK, inside one transaction, either a new revision is added to the library pointing at
 * the aliased library name, or the matching revisions are removed from the collected classes,
 * which take the old version number where it can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.AmlObjects;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class MissingVersionReferenceIssue : ReviewIssue
    {

        public MissingVersionReferenceIssue(CAEXBasicObject caexObject, RevisionType revision)
        {
            CAEXObject = caexObject;
            Revision = revision;
        }
          public RevisionType Revision { get;  }

        protected override void RepairCommandExecute(object parameter)
        {
            var edit = new ChangeVersionReferenceViewModel(CAEXObject, Revision);


            var d = new ChangeVersionReferenceDialog(edit);

            // Open dialog
            d.Closed += (o, e) =>
            {
                if ((edit.Result == DialogResult.OK))
                {
                    MainViewModel.BeginTransaction("Change Version of " + CAEXObject.Name());
                    // AddReference is tested first, so it wins when both flags are set; with
                    // neither set nothing changes but the issue is still marked verified.
                    if (edit.AddReference) AddMissingReference(edit);
                    else if (edit.RemoveReference) RemoveClassReferences(edit);
                    
                    MainViewModel.EndTransaction();

                    ReviewResult = ReviewResultEnum.Verified;
                    HasRepairMethod = false;
                    Description = "Version reference changed";
                }
            };
            d.ShowDialog();
        }
        private void RemoveClassReferences(ChangeVersionReferenceViewModel edit)
        {
            // Only revisions using the same alias as the issue's revision are touched.
            var alias = CAEXPathBuilder.AliasFromReference(Revision.OldVersion);
            foreach (var c in edit.VersionedClasses)
            {
                // Only the first matching revision of each class is handled.
                var versionObject =
                    c.Revision.FirstOrDefault(r => CAEXPathBuilder.AliasFromReference(r.OldVersion) == alias);
                if (versionObject != null)
                {
                    var v = versionObject.OldVersionObject?.Version;
                    // The class keeps its version when the old version object cannot be resolved
                    // or has no version.
                    if (!string.IsNullOrEmpty(v))
                    {
                        c.Version = v;
                    }
                    versionObject.Remove(false);
                }
            }
        }

        private void AddMissingReference(ChangeVersionReferenceViewModel edit)
        {
            var alias = CAEXPathBuilder.AliasFromReference(Revision.OldVersion);
            var rev = CAEXObject.New_Revision(DateTime.Now,Revision.AuthorName, true);
            // The new revision is dated now and carries the author of the issue's revision; alias
            // Lib and library name Motors give OldVersion Lib@Motors.
            rev.OldVersion = $"{alias}@{CAEXObject.Name()}";
        }

        public override string RepairTip => "Change version references";

        public class ChangeVersionReferenceViewModel : DialogViewModel
        {
            private bool _removeReference;
            private bool _addReference;
            private readonly CAEXBasicObject _library;
            private readonly RevisionType _revision;

            public ChangeVersionReferenceViewModel(CAEXBasicObject cAEXObject, RevisionType revision)
            {
                Title = "Change backward version reference";
                _library = cAEXObject;
                _revision = revision;
                // Without an OldVersion the Reference path stays null.
                if (_revision.OldVersion != null)
                {
                    var alias = CAEXPathBuilder.AliasFromReference(_revision.OldVersion);
                    var externalRef = _library.CAEXDocument.CAEXFile.ExternalReference
                        .FirstOrDefault(e => e.Alias == alias);
                    
                    // The path of the external reference whose alias matches, or null if none
                    // does.
                    Reference = externalRef?.Path;
                }

                // Adding a reference is the preselected choice.
                AddReference = true;
                PopulateClassReferences();
            }

            private void PopulateClassReferences()
            {
                var alias = CAEXPathBuilder.AliasFromReference(_revision.OldVersion);
                VersionedClasses = new List<CAEXObject>();
                foreach (var ele in ServiceLocator.QueryService.ElementsWithAliasReference(_library, alias))
                {
                    var reference = (CAEXReference) ele;
                    // The cast assumes each returned element is a CAEXReference; only OldVersion
                    // elements are kept.
                    if (reference.Element.Name.LocalName != "OldVersion") continue;

                    // A class is collected only when the element's parent wraps as a revision
                    // whose own parent is a CAEXObject.
                    if (reference.Element.Parent.CreateCAEXWrapper() is RevisionType rev)
                    {
                        if (rev.CAEXParent is CAEXObject o)
                            VersionedClasses.Add(o);
                    }
                }
            }

            public string LibraryName => _library.Name();

            public string Reference { get;  }

            public bool RemoveReference
            {
                get => _removeReference;
                set => Set(ref _removeReference, value);
            }

            /// <summary>
            /// Class names shown in the dialog.
            /// </summary>
            public IEnumerable<string> ReferencedClasses => VersionedClasses?.Select(c => c.Name);

            internal List<CAEXObject> VersionedClasses { get; private set; }

            public bool AddReference
            {
                get => _addReference;
                set => Set(ref _addReference, value);
            }
        }
    }
}
