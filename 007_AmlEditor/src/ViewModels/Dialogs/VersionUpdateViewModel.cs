/*
 * Drives a dialog that offers newer versions of documents referenced through external references
 * and, on request, repoints those references. Each offered version is a DocVersion row; rows are
 * grouped by referenced document, only one row per document can stay ticked, and an information
 * text is built from how many documents and versions are offered. The upgrade command may first
 * create a new document version, then saves, rewrites the ticked references inside one transaction
 * and records each row's State. It can then run a conformance check whose reviews appear in a
 * message box, and it runs at most once per dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Aml.Editor.API;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;



namespace Aml.Editor.ViewModels.Dialogs
{
    public class VersionUpdateViewModel : DialogViewModel
    {
        /// <summary>
        /// Flattens the newer versions of all references into one list, gives each row a
        /// back-reference to this dialog and subscribes to its changes, so the one-per-document
        /// rule is enforced here.
        /// </summary>
        public VersionUpdateViewModel(ObservableCollection<ExternalReferenceViewModel> externalReferenceFiles)
        {

            DocumentVersions = externalReferenceFiles.SelectMany(e => e.NewVersions).ToList();
            DocumentVersions.ForEach(e => e.UpdateModel = this);
            SaveToFile = true;
            SaveToVersion = false;

            foreach(var v in DocumentVersions)
            {
                v.PropertyChanged += DocVersionPropertyChanged;
            }

            SetInformation();

            // Groups the default collection view by each row's Document property, so views bound
            // to DocumentVersions show one group per referenced document.
            var gDesc = new PropertyGroupDescription("Document");
            var gdocuments = (CollectionView)CollectionViewSource.GetDefaultView(DocumentVersions);
            gdocuments.GroupDescriptions.Add(gDesc);

        }

        string _information;

        /// <summary>
        /// Several documents, or one document with several versions, ask the user to pick a
        /// version; a single row only asks to confirm the upgrade. IsVersioning switches between
        /// wording for a created document version and for this AML document.
        /// </summary>
        private void SetInformation()
        {
            string infoPart0 = "A newer version of a referenced external document";
            string infoPart1 = "used in the created document version is available.";
            string infoPart2 = "used in this AML document is available.";
            string infoPart3 = "Please check the version upgrade option, if you want to upgrade.";
            string infoPart4 = $"Please check the version upgrade option of the document version, to which you want to upgrade.";


            var groups = DocumentVersions.GroupBy(d => d.Document);

            if (groups.Count() > 1)
            {
                if (MainViewModel.IsVersioning)
                {
                    Information = "Newer versions of referenced external documents used in the created document version are available. "
                        + infoPart4;
                }
                else
                {
                    Information = "Newer versions of referenced external documents used in this AML document are available. "
                        + infoPart4;
                }
                return;

            }


            if (MainViewModel.IsVersioning)
            {
                if (groups.First().Count() == 1)
                {
                    Information = $"{infoPart0} {infoPart1} {infoPart3}";
                }
                else
                {
                    Information = $"{infoPart0} {infoPart1} {infoPart4}";
                }
            }
            else
            {
                if (groups.First().Count() == 1)
                {
                    Information = $"{infoPart0} {infoPart2} {infoPart3}";
                }
                else
                {
                    Information = $"{infoPart0} {infoPart2} {infoPart4}";
                }
            }
        }

        private bool _saveToVersion;

        public bool SaveToVersion
        {
            get { return _saveToVersion; }
            set { Set(ref _saveToVersion, value); }
        }

        private bool _saveToFile;

        public bool SaveToFile
        {
            get { return _saveToFile; }
            set { Set(ref _saveToFile, value); }
        }

        /// <summary>
        /// Reacts to any property change of a row, but acts only while that row is ticked,
        /// unticking every other row of the same document. Unticking re-enters this handler with
        /// Update false, so it stops there.
        /// </summary>
        void DocVersionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(sender is DocVersion docVersion)
            {
                if (docVersion.Update)
                {
                    // uncheck all other same document versions only one new document version supported
                    var others = DocumentVersions.Where(d => d.Document == docVersion.Document && d != docVersion);

                    foreach(var item in others)
                    {
                        item.Update = false;
                    }
                }
            }
        }

        void Validation_CheckCompleted(object sender, EventArgs e)
        {
            if (sender is StandardConformance conformance)
            {
                StringBuilder sb = new StringBuilder();
                // The Select is forced with ToList only for its AppendLine side effects, giving
                // one review description per line.
                _ = conformance.ReviewProtokoll.Reviews.Select(r => sb.AppendLine(r.Description)).ToList();
                MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

        private RelayCommand<object> _upgradeCommand;

        public ICommand UpgradeCommand
        {
            // Created once and kept, so RaiseCanExecuteChanged after the upgrade reaches the same
            // command the view is bound to.
            get { return _upgradeCommand ?? (_upgradeCommand = new RelayCommand<object>(UpgradeCommandExecute, UpgradeCommandCanExecute)); }
        }

        /// <summary>
        /// The optional version is created before any reference changes, and a failed creation
        /// returns before saving or editing anything. NoUpgrades is set only for the duration of
        /// CreateVersion.
        /// </summary>
        private async void UpgradeCommandExecute(object parameter)
        {
            if (SaveToVersion)
            {
                MainViewModel.NoUpgrades = true;

                bool created = await MainViewModel.Instance.CreateVersion();

                MainViewModel.NoUpgrades = false;

                if (!created)
                {
                    MessageBox.Show("No new document version created", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // The file is written again only when SaveIfModified reports isSaved.
            MainViewModel.Instance.SaveIfModified(false, out bool isSaved);
            if (isSaved)
            {
                MainViewModel.Instance.SaveAMLFile();
            }

            // create a transaction
            MainViewModel.BeginTransaction("Upgrade External Document Versions");

            // Iterates a snapshot of the rows. Each ticked row finds its external reference by the
            // original alias. If the document already references the new URL, the row is marked
            // unchanged instead of adding a second reference to it; otherwise the path and the
            // possibly edited alias are replaced.
            foreach (var version in DocumentVersions.ToList())
            {
                if (version.Update)
                {

                    ExternalReferenceType er = MainViewModel.Instance.CAEXDocument.ExternalReferenceFromAlias(version.VersionReference);
                    if (er != null)
                    {
                        if(MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Any(e=>e.PathAreEqual(version.NewVersion.URL)))
                        {
                            version.State = "unchanged";
                            continue;
                        }
                        er.Path = version.NewVersion.URL;
                        er.Alias = version.Alias;

                        version.State = "done";
                        // Refreshes the editor's list of external references for the changed
                        // entry.
                        MainViewModel.Instance.UpdateExternalReferenceList(er, true);

                    }
                    else
                    {
                        version.State = "not found";
                    }
                }
            }

            // and end the transaction
            MainViewModel.EndTransaction( );

            // Runs a conformance check over the upgraded document; Validation_CheckCompleted shows
            // its reviews.
            if(Validate)
            {
                StandardConformance validation = new StandardConformance()
                {

                    IsApplicable = true,
                    ReviewProtokoll = new ConformanceReviewProtocollViewModel(),
                   
                };
                validation.CheckConformance(MainViewModel.Instance.CAEXDocument, null);
                validation.CheckCompleted += Validation_CheckCompleted;
            }
            // Disables the command after one run, whether or not any reference changed.
            _isUpgraded = true;
            _upgradeCommand?.RaiseCanExecuteChanged();
        }
 
        bool _isUpgraded;
        private bool UpgradeCommandCanExecute(object parameter)
        {
            return  DocumentVersions.Any( (v)=> v.Update) && ! _isUpgraded;
        }

        public string Information
        {
            get
            {
                return _information;
            }
            set
            {
                Set(ref _information, value);
            }
        }

        public List<DocVersion> DocumentVersions { get; set; }


        bool _validate;

        public bool Validate
        {
            get
            {
                return _validate;
            }
            set
            {
                Set(ref _validate, value);
            }
        }

        /// <summary>
        /// One offered newer version of a referenced document: Update is the user's choice, State
        /// reports the upgrade outcome, and Alias may be edited before upgrading.
        /// </summary>
        public class DocVersion : ViewModelBase, IDataErrorInfo
        {
            bool _update;
            string _state;
            string _alias;

            public string Name { get; set; }
            public string VersionReference { get; }
            public AMLFileMetaModel NewVersion { get; }
            public string Version { get; set; }

            public string Document { get; set; }

            public string State
            {
                get
                {
                    return _state;
                }
                set
                {
                    Set(ref _state, value);
                }
            }

            /// <summary>
            /// VersionReference keeps the reference's original alias so the upgrade can still find
            /// the reference after Alias is edited. Alias starts with that same value, and Document
            /// is the reference name that groups rows.
            /// </summary>
            public DocVersion(ExternalReferenceViewModel versionReference, AMLFileMetaModel newVersion)
            {
                Document = versionReference.Name;
                Version = newVersion.Version;
                Name = newVersion.FileNameFromParts;
                VersionReference = versionReference.ExternalReference.Alias;
                NewVersion = newVersion;
                Alias = VersionReference;
            }

            public bool Update
            {
                get
                {
                    return _update;
                }

                set
                {
                    Set(ref _update, value);
                }
            }

            public string Alias
            {
                get
                {
                    return _alias;
                }
                set
                {
                    Set(ref _alias, value);
                }
            }

            /// <summary>
            /// An empty string means there is no object-level error.
            /// </summary>
            public string Error => "";


            public VersionUpdateViewModel UpdateModel { get; internal set; }

            /// <summary>
            /// Only Alias is validated: it must be non-empty and pass
            /// CAEXExternalReferenceEditor.IsUnique, which is given the reference found through the
            /// original alias. An empty string means valid.
            /// </summary>
            public string this[string columnName]
            {
                get 
                {
                    if("Alias" == columnName)
                    {
                        if (string.IsNullOrEmpty(Alias))
                        {
                            return "Alias shall not be empty";
                        }

                        if (!CAEXExternalReferenceEditor.IsUnique(Alias, MainViewModel.Instance.CAEXDocument.ExternalReferenceFromAlias(VersionReference)))
                        {
                            return "Alias shall be unique.";
                        }
                    }

                    return "";
                }
            }
        }


    }
}
