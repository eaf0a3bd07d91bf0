/*
 * Edits a reference from an AutomationML interface to an element of a PLCopen XML document: a
 * program unit with an FBD or SFC body, or one of its interface variables. Loaded documents sit in
 * _documents keyed by the unresolved file name, and choosing SelectedExternalFile rebuilds the FBD
 * and SFC lists. The selected unit in turn rebuilds the variable and variable-type lists.
 * FBDIsSelected and SFCIsSelected are kept opposite, and each selection change calls MakeReference
 * with the file's second item and the item's GlobalID. EditReference prepares the view, preselects
 * from the current value, shows the modal dialog and on OK saves the item and returns the new
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Aml.Engine.CAEX;
using forms = System.Windows.Forms;
using Aml.Engine.AmlObjects;
using Aml.Engine.PLCopen;
using Aml.Engine.PLCopen.Extensions;
using Aml.Engine.XML;
using Aml.Editor.Views.Dialogs;
using System.Diagnostics.CodeAnalysis;

namespace Aml.Editor.ViewModels.ExternalDataEditors
{
    public class PlcOpenReferences : ExternalDataWithMimeTypeEditorViewModel
    {
        /// <summary>
        /// Created lazily by AllowedVarTypes; while empty, FilterVarTypes lets every type through.
        /// </summary>
        [AllowNull]
        private List<string> _allowedVarTypes;
        [AllowNull]
        private ObservableCollection<PLCOpenItemViewModel> _FBDCollection;
        [AllowNull]
        private PLCOpenItemViewModel _selectedFBD;
        [AllowNull]
        private PLCOpenItemViewModel _selectedSFC;
        [AllowNull]
        private PLCOpenItemViewModel _selectedVariable;
        /// <summary>
        /// Null or empty turns off the filtering in FilterVariables.
        /// </summary>
        [AllowNull]
        private string _selectedVariableType;
        [AllowNull]
        private ObservableCollection<PLCOpenItemViewModel> _SFCCollection;
        private bool _SFCIsSelected;
        /// <summary>
        /// Requested visibility only; the ShowSFC and ShowVariable getters also require a non-empty
        /// list.
        /// </summary>
        private bool _showSFC;
        private bool _showVariable;
        [AllowNull]
        private ObservableCollection<PLCOpenItemViewModel> _variableCollection;
        [AllowNull]
        private ObservableCollection<string> _variableTypes;

        //default to FBD
        private bool _FBDIsSelected = true;

        /// <summary>
        /// Leaves Relationship, the view filters and the dialog buttons unset.
        /// </summary>
        public PlcOpenReferences() : base(null)
        {
        }

        /// <summary>
        /// Sets the PLCopen relationship and calls PopulateView only for a non-null attribute. It
        /// then attaches the filters to the default views of VariableTypes and VariableCollection,
        /// which all bindings to those collections share.
        /// </summary>
        public PlcOpenReferences(RefURIAttributeType attribute) : base(attribute)
        {
            Relationship = AutomationMLContainer.RelationshipType.PLCopenXml;
            if (attribute != null)
            {
                PopulateView();
            }
            VariableTypesView.Filter = FilterVarTypes;
            VariableCollectionView.Filter = FilterVariables;

            HasOkButton = true;
            HasCancelButton = true;
        }

        ///<summary>Collection of allowed variable types (e.g. input,inout,output)</summary>
        public List<string> AllowedVarTypes => _allowedVarTypes ??= new List<string>();

        ///<summary>Collection of FBD functions</summary>
        public ObservableCollection<PLCOpenItemViewModel> FBDCollection =>
                _FBDCollection ??= new ObservableCollection<PLCOpenItemViewModel>();

        /// <summary>Collection view of <see cref="FBDCollection"/></summary>
        public ListCollectionView FBDCollectionView => CollectionViewSource.GetDefaultView(FBDCollection) as ListCollectionView;

        ///<summary>Find out if an FBD function is selected</summary>
        public bool FBDIsSelected
        {
            get => _FBDIsSelected;
            set
            {
                if (_FBDIsSelected == value)
                {
                    return;
                }

                // The field is written before SFCIsSelected is flipped, so the SFC setter's write
                // back to FBDIsSelected hits the equality check and stops.
                _FBDIsSelected = value;
                SFCIsSelected = !value;
                RaisePropertyChanged("FBDIsSelected");
                // Only a switch to FBD rebuilds the reference and variables here; a switch to SFC
                // leaves that work to the SFC setter.
                if (!FBDIsSelected)
                {
                    return;
                }

                UpdatePOUReference();
                UpdateVariables();
            }
        }

        public override (string , string)? SelectedExternalFile
        {
            get => base.SelectedExternalFile;
            set
            {
                if (_selectedExternalFile.Equals(value))
                {
                    return;
                }

                base.SelectedExternalFile = value;
                // A different file rebuilds both program-unit lists, which also reselects their
                // first entries.
                UpdatePOUs();
            }
        }

        /// <summary>Get/set selected FBD function</summary>
        public PLCOpenItemViewModel SelectedFBD
        {
            get => _selectedFBD;
            set
            {
                if (_selectedFBD == value)
                {
                    return;
                }

                // Variables are rebuilt only in FBD mode. UpdatePOUReference is still called,
                // since it checks the mode itself.
                _selectedFBD = value;
                if (FBDIsSelected)
                {
                    UpdateVariables();
                }
                RaisePropertyChanged("SelectedFBD");
                UpdatePOUReference();
            }
        }

        /// <summary>
        /// Points the reference at the active program unit: the FBD in FBD mode, else the SFC in
        /// SFC mode. Nothing is written without a selected external file.
        /// </summary>
        private void UpdatePOUReference()
        {
            //only for the inline comment, not for variables
            if (ShowVariable)
            {
                return;
            }
            //either a function or a SFC
            if (_selectedFBD != null)
            {
                if (SelectedExternalFile is { } ef && FBDIsSelected)
                {
                    MakeReference(ef.Item2, SelectedFBD.GlobalID());
                    return;
                }
            }
            if (_selectedSFC != null)
            {
                if (SelectedExternalFile is { } ef && SFCIsSelected)
                {
                    MakeReference(ef.Item2, SelectedSFC.GlobalID());
                }
            }
        }

        /// <summary>Get/set selected SFC</summary>
        public PLCOpenItemViewModel SelectedSFC
        {
            get => _selectedSFC;
            set
            {
                if (_selectedSFC == value)
                    return;
                _selectedSFC = value;
                if (SFCIsSelected)
                    UpdateVariables();
                // As with SelectedFBD, variables follow only in SFC mode, while the reference call
                // always runs and checks the mode itself.
                RaisePropertyChanged("SelectedSFC");
                UpdatePOUReference();
            }
        }

        /// <summary>Get/set selected variable</summary>
        public PLCOpenItemViewModel SelectedVariable
        {
            get => _selectedVariable;
            set
            {
                if (_selectedVariable == value)
                {
                    return;
                }

                _selectedVariable = value;
                RaisePropertyChanged("SelectedVariable");
                // ShowVariable is raised too, since bindings depend on it together with the
                // selection.
                RaisePropertyChanged("ShowVariable");
                if (_selectedVariable == null)
                {
                    return;
                }

                // Selecting a variable switches the type filter to that variable's var class,
                // which refreshes the variable view and moves its current item to the first.
                SelectedVariableType = _selectedVariable.PlcNode.Parent.VarClassName();
                // The reference follows the variable only while the variable view is shown and a
                // file is selected.
                if (SelectedExternalFile is { } ef && ShowVariable)
                {
                    MakeReference(ef.Item2, SelectedVariable.GlobalID());
                }
            }
        }

        /// <summary>Get/set selected variable type</summary>
        public string SelectedVariableType
        {
            get => _selectedVariableType;
            set
            {
                if (_selectedVariableType == value)
                {
                    return;
                }

                _selectedVariableType = value;
                RaisePropertyChanged("SelectedVariableType");
                // Refresh reruns FilterVariables against the new type, and the current item is
                // reset to the first visible variable.
                VariableCollectionView.Refresh();
                VariableCollectionView.MoveCurrentToFirst();
            }
        }

        ///<summary>Collection of SFC functions</summary>
        public ObservableCollection<PLCOpenItemViewModel> SFCCollection =>
            _SFCCollection ??= new ObservableCollection<PLCOpenItemViewModel>();

        /// <summary>Collection view of <see cref="SFCCollection"/></summary>
        public ListCollectionView SFCCollectionView => CollectionViewSource.GetDefaultView(SFCCollection) as ListCollectionView;

        public bool SFCIsSelected
        {
            get => _SFCIsSelected;
            set
            {
                if (_SFCIsSelected == value)
                {
                    return;
                }

                _SFCIsSelected = value;
                // Mirrors FBDIsSelected: the field is set first so the echo from the FBD setter
                // stops, and that setter runs the updates when FBD becomes active.
                FBDIsSelected = !_SFCIsSelected;
                if (SFCIsSelected)
                {
                    UpdatePOUReference();
                    UpdateVariables();
                }
                RaisePropertyChanged("SFCIsSelected");
            }
        }

        /// <summary>
        /// Computed from the count, so code that changes FBDCollection must raise ShowFBD itself.
        /// </summary>
        public bool ShowFBD => FBDCollection.Count > 0;

        public bool ShowSFC
        {
            // False whenever the SFC list is empty, even if requested.
            get => _showSFC && SFCCollection.Count > 0;
            set
            {
                if (_showSFC == value)
                {
                    return;
                }

                _showSFC = value;
                RaisePropertyChanged("ShowSFC");
            }
        }

        public bool ShowVariable
        {
            // Like ShowSFC, false for an empty variable list regardless of the stored flag.
            get => _showVariable && VariableCollection.Count > 0;
            set => Set(ref _showVariable, value);
        }

        /// <summary>Collection of variables</summary>
        public ObservableCollection<PLCOpenItemViewModel> VariableCollection =>
            _variableCollection ??= new ObservableCollection<PLCOpenItemViewModel>();

        /// <summary>Collection view of <see cref="VariableCollection"/></summary>
        public ListCollectionView VariableCollectionView => CollectionViewSource.GetDefaultView(VariableCollection) as ListCollectionView;

        /// <summary>Collection of variable types (e.g. inout,output)</summary>
        public ObservableCollection<string> VariableTypes => _variableTypes ??= new ObservableCollection<string>();

        /// <summary>Collection of variable type strings</summary>
        public ListCollectionView VariableTypesView => CollectionViewSource.GetDefaultView(VariableTypes) as ListCollectionView;

        /// <summary>
        /// Only interface classes are edited; any other object gets an empty string, not the
        /// incoming value.
        /// </summary>
        public override string EditReference(string value, IObjectWithAttributes objWithAttributes, bool init = true)
        {
            if (objWithAttributes is not InterfaceClassType interfaceClassType)
            {
                return string.Empty;
            }
            // The dialog is owned by the main window and works on this view model.
            Window referenceDialog = new EditPLCReference(this)
            {
                Owner = Application.Current.MainWindow
            };

            // A variable interface shows and preloads the variable of the current value, any
            // other interface its program unit.
            if (interfaceClassType.IsVariableInterface())
            {
                PrepareForAnyView(true);
                if (!string.IsNullOrEmpty(value))
                {
                    SelectVariable(value);
                }
            }
            else
            {
                PrepareForAnyView(false);
                if (!string.IsNullOrEmpty(value))
                {
                    SelectPOU(value);
                }
            }

            // ShowDialog blocks until the dialog closes, and the outcome is read from Result on
            // this view model.
            referenceDialog.ShowDialog();
            // Any result other than OK returns the incoming value unchanged.
            if (Result != forms.DialogResult.OK)
            {
                return value;
            }

            //make sure that we are about to save changes to a variable interface
            PLCOpenItemViewModel plcOpenItem = null;
            if (interfaceClassType.IsVariableInterface())
            {
                plcOpenItem = SelectedVariable;
            }
            else
            {
                // Program-unit interfaces save whichever of SFC or FBD is active.
                plcOpenItem = SFCIsSelected ? SelectedSFC : SelectedFBD;
            }

            // Having no variable or program unit selected also keeps the original value.
            if (plcOpenItem == null)
            {
                return value;
            }

            //everything is set for saving the variable
            plcOpenItem.SaveChanges(SelectedExternalFile, IsPartInAMLContainer);
            // The base class decides which reference form is returned.
            return IsRelativeReference ? RelativeReference : AbsoluteReference;
        }

        /// <summary>
        /// A selected variable's GlobalID becomes the fragment; without one the base class decides.
        /// </summary>
        public override string? GetFragment()
        {
            if(SelectedVariable == null)
            {
                return base.GetFragment();
            }

            return SelectedVariable.GlobalID();
        }

        public override bool IsExternalInterface(ExternalInterfaceType element)
        {
            return element.IsPLCopenXMLInterface();
        }

        /// <summary>
        /// Resolves the name, loads the PLCopen document once and registers it. Returns true if it
        /// is loaded or was already loaded, false if the file is missing or fails to load.
        /// </summary>
        public override bool LoadFromFile(string filename, out string resolvedFileName)
        {
            resolvedFileName = filename;
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            if (!File.Exists(filename))
            {
                // A name that does not exist as given is taken as relative to the directory of the
                // open AML file. For example, "/lib/plc.xml" with the AML file in C:\proj resolves
                // to C:\proj\lib\plc.xml.
                if (File.Exists(MainViewModel.Instance.FilePath))
                {
                    var amlDir = filename.TrimStart('/');
                    var directoryName = Path.GetDirectoryName(MainViewModel.Instance.FilePath);
                    // Path.GetDirectoryName returns null for a root path, which is turned into an
                    // exception here.
                    resolvedFileName = Path.Combine(directoryName ?? throw new InvalidOperationException(), amlDir);
                }
            }

            // When neither path exists, resolvedFileName still holds the last candidate.
            if (!File.Exists(resolvedFileName))
            {
                return false;
            }

            (string, string?) tuple = new(filename, resolvedFileName);

            // A pair that is already registered counts as success without loading again.
            if (ExternalFiles.Contains(tuple))
            {
                return true;
            }

            try
            {
                var plcDoc = PLCopenDocument.LoadFromFile(resolvedFileName);
                if (plcDoc == null)
                    return false;

                ExternalFiles.Add(tuple);
                // The document is keyed by the unresolved name, matching the Item1 and
                // SelectedFile lookups elsewhere.
                _documents.Add(filename, plcDoc);
                RaisePropertyChanged("Files");
            }
            catch
            {
                // Any exception from loading or registering is reported as false.
                return false;
            }

            return true;
        }

        ///<inheritdoc />
        public override IDocument LoadFromStream(Stream s)
        {
            return PLCopenDocument.LoadFromStream(s);
        }

        /// <summary>
        /// Sets FBD mode if any FBD exists, otherwise SFC mode if any SFC exists, and removes the
        /// type restriction. With both lists empty, the two setters flip twice and the view ends in
        /// FBD mode.
        /// </summary>
        internal void PrepareForAnyView(bool showVariables)
        {
            ShowVariable = showVariables;
            ShowSFC = true;
            FBDIsSelected = FBDCollection.Count > 0;
            if (!FBDIsSelected)
            {
                SFCIsSelected = SFCCollection.Count > 0;
            }
            AllowedVarTypes.Clear();
            // Views are refreshed so that both filters rerun after the restriction changes.
            VariableTypesView.Refresh();
            VariableCollectionView.Refresh();
            VariableTypesView.MoveCurrentToFirst();
            VariableCollectionView.MoveCurrentToFirst();
        }

        /// <summary>
        /// Shows only FBD program units, with no SFC list, no variables and no type restriction.
        /// </summary>
        internal void PrepareForInterlockingFunctionView()
        {
            FBDIsSelected = true;
            ShowSFC = false;
            ShowVariable = false;
            AllowedVarTypes.Clear();
        }

        /// <summary>
        /// Restricts the type list to "input". The variable list itself is still filtered by
        /// SelectedVariableType.
        /// </summary>
        internal void PrepareForInterlockingInputVariableView()
        {
            FBDIsSelected = true;
            ShowSFC = false;
            ShowVariable = true;
            AllowedVarTypes.Clear();
            AllowedVarTypes.Add("input");
            VariableTypesView.Refresh();
            VariableCollectionView.Refresh();
            VariableTypesView.MoveCurrentToFirst();
            VariableCollectionView.MoveCurrentToFirst();
        }

        /// <summary>
        /// Same as the input view but limited to the "output" type.
        /// </summary>
        internal void PrepareForInterlockingOutputVariableView()
        {
            FBDIsSelected = true;
            ShowSFC = false;
            ShowVariable = true;
            AllowedVarTypes.Clear();
            AllowedVarTypes.Add("output");
            VariableTypesView.Refresh();
            VariableCollectionView.Refresh();
            VariableTypesView.MoveCurrentToFirst();
            VariableCollectionView.MoveCurrentToFirst();
        }

        /// <summary>
        /// Takes the id from the reference and finds that program unit in the document of
        /// SelectedFile, then selects its FBD entry, or its SFC entry if no FBD matches.
        /// </summary>
        internal void SelectPOU(string referenceUri)
        {
            if (!SelectProject(referenceUri, out var projectId))
            {
                return;
            }

            if (string.IsNullOrEmpty(projectId))
            {
                return;
            }

            var plcDoc = _documents[SelectedFile] as PLCopenDocument;
            var pou = plcDoc?.project?.Node.FindPOUWithId(projectId);
            if (pou == null)
            {
                return;
            }

            SelectedFBD = FBDCollection.FirstOrDefault(f => f.PlcNode.Equals(pou));
            if (SelectedFBD == null)
            {
                // With no FBD match, SFC mode is on only if the SFC list matches. Otherwise it
                // falls back to FBD mode with nothing selected.
                SelectedSFC = SFCCollection.FirstOrDefault(f => f.PlcNode.Equals(pou));
                SFCIsSelected = SelectedSFC != null;
            }
            else
            {
                // Changes anything only if FBD mode was off; the SelectedFBD setter already
                // updated the variables.
                FBDIsSelected = true;
            }
        }

        /// <summary>
        /// Finds the referenced variable and first selects its owning program unit. That rebuilds
        /// VariableCollection for that unit, so the variable can then be looked up there.
        /// </summary>
        internal void SelectVariable(string referenceUri)
        {
            if (!SelectProject(referenceUri, out string projectId))
            {
                return;
            }

            if (string.IsNullOrEmpty(projectId))
            {
                return;
            }

            if (!SelectedExternalFile.HasValue)
            {
                return;
            }

            var plcDoc = _documents[SelectedExternalFile.Value.Item1] as PLCopenDocument;
            var variable = plcDoc?.project?.Node.FindVariableWithId(projectId);
            if (variable == null)
            {
                return;
            }

            //set FBD Or SFC to corresponding value
            var pou = variable.Pou();
            if (pou != null)
            {
                SelectedFBD = FBDCollection.FirstOrDefault(f => f.PlcNode.Equals(pou.Node));
                // Clearing FBD mode when no FBD matches switches to SFC mode before the SFC
                // lookup, so setting SelectedSFC rebuilds the variables.
                FBDIsSelected = SelectedFBD != null;
                if (SelectedFBD == null)
                {
                    SelectedSFC = SFCCollection.FirstOrDefault(f => f.PlcNode.Equals(pou.Node));
                    SFCIsSelected = SelectedSFC != null;
                }
            }

            // The lookup compares nodes, so it only succeeds once the owning unit's variables are
            // loaded.
            SelectedVariable = VariableCollection.FirstOrDefault(f => f.PlcNode.Equals(variable));
            if (SelectedVariable != null)
            {
                // The SelectedVariableType setter moved the view to its first item, so the current
                // item is set back to the chosen variable.
                VariableCollectionView.MoveCurrentTo(SelectedVariable);
            }
        }

        /// <summary>
        /// Shows every variable when no type is chosen, otherwise only those whose parent block's
        /// var class equals SelectedVariableType with a case-sensitive ordinal comparison.
        /// </summary>
        private bool FilterVariables(object obj)
        {
            if (string.IsNullOrEmpty(SelectedVariableType))
            {
                return true;
            }

            return obj is PLCOpenItemViewModel item 
                   && SelectedVariableType.Equals(item.PlcNode.Parent.VarClassName());
        }

        /// <summary>
        /// Shows every type while AllowedVarTypes is empty, otherwise only listed non-empty names.
        /// With ["input"], an "output" entry is hidden.
        /// </summary>
        private bool FilterVarTypes(object obj)
        {
            if (AllowedVarTypes.Count == 0)
            {
                return true;
            }

            return obj is string filterOn
                   && !string.IsNullOrEmpty(filterOn)
                   && AllowedVarTypes.Contains(filterOn);
        }

        /// <summary>
        /// Rebuilds the FBD list from all program units in all types blocks that have at least one
        /// FBD body.
        /// </summary>
        private void UpdateFBDs()
        {
            FBDCollection.Clear();
            if (string.IsNullOrEmpty(SelectedFile))
            {
                return;
            }

            IDocument doc = null;
            // Without a selected external file the document stays null, so the list ends empty and
            // SelectedFBD becomes null.
            if (SelectedExternalFile.HasValue)
            {
                if (!_documents.TryGetValue(SelectedExternalFile.Value.Item1, out doc))
                {
                    RaisePropertyChanged("ShowFBD");
                    return;
                }
            }

            if (doc is PLCopenDocument plcDoc)
            {
                foreach (var plcp in plcDoc.project.types.SelectMany(t => t.pous).SelectMany(p => p.pou))
                {
                    if (plcp.body.Any(b => b.FBD.Exists))
                    {
                        FBDCollection.Add(new PLCOpenItemViewModel(plcp.Node));
                    }
                }
            }

            // The first entry, or null, becomes selected, which in FBD mode rebuilds the variables
            // and reference.
            SelectedFBD = FBDCollection.FirstOrDefault();
            RaisePropertyChanged("ShowFBD");
        }

        /// <summary>
        /// With no file, empties all three lists and raises the Show flags, since those are
        /// computed from the counts.
        /// </summary>
        private void UpdatePOUs()
        {
            if (string.IsNullOrEmpty(SelectedFile))
            {
                FBDCollection.Clear();
                SFCCollection.Clear();
                VariableCollection.Clear();
                RaisePropertyChanged("ShowFBD");
                RaisePropertyChanged("ShowSFC");
                RaisePropertyChanged("ShowVariable");
                return;
            }

            // FBDs are built first, so in FBD mode the variable list reflects the new FBD
            // selection before the SFC list is touched.
            UpdateFBDs();
            UpdateSFCs();
        }

        /// <summary>
        /// Same as UpdateFBDs for program units with an SFC body.
        /// </summary>
        private void UpdateSFCs()
        {
            SFCCollection.Clear();
            if (string.IsNullOrEmpty(SelectedFile))
            {
                return;
            }

            IDocument doc = null;
            if (SelectedExternalFile.HasValue)
            {
                if (!_documents.TryGetValue(SelectedExternalFile.Value.Item1, out doc))
                {
                    RaisePropertyChanged("ShowSFC");
                    return;
                }
            }

            if (doc is PLCopenDocument plcDoc)
            {
                foreach (var plcp in plcDoc.project.types.SelectMany(t => t.pous).SelectMany(p => p.pou))
                {
                    if (plcp.body.Any(b => b.SFC.Exists))
                    {
                        SFCCollection.Add(new PLCOpenItemViewModel(plcp.Node));
                    }
                }
            }

            SelectedSFC = SFCCollection.FirstOrDefault();
            RaisePropertyChanged("ShowSFC");
        }

        /// <summary>
        /// Rebuilds the variables of the active program unit and the distinct var-class names of
        /// their blocks, in first-seen order. Three variables spread over two blocks yield three
        /// variables and two type entries.
        /// </summary>
        private void UpdateVariables()
        {
            VariableCollection.Clear();
            VariableTypes.Clear();
            RaisePropertyChanged("ShowVariable");

            if (string.IsNullOrEmpty(SelectedFile))
            {
                return;
            }

            if (SelectedExternalFile.HasValue)
            {
                // This lookup only checks that the selected file is loaded; the variables come
                // from the selected unit below.
                if (!_documents.TryGetValue(SelectedExternalFile.Value.Item1, out IDocument doc))
                {
                    RaisePropertyChanged("ShowVariable");
                    return;
                }
            }

            pouType pou = null;
            // SFC mode is used only with a selected SFC; otherwise FBD mode with a selected FBD.
            if (SFCIsSelected && SelectedSFC != null)
            {
                pou = SelectedSFC.Pou();
            }
            else if (FBDIsSelected && SelectedFBD != null)
            {
                pou = SelectedFBD.Pou();
            }
            if (pou == null)
            {
                RaisePropertyChanged("ShowVariable");
                return;
            }
            // A unit without an interface block leaves both lists empty.
            if (pou.interFace.Exists)
            {
                foreach (var node in pou.interFace.Vars())
                {
                    VariableCollection.Add(new PLCOpenItemViewModel(node.Node));
                    var type = node.Node.Parent.VarClassName();
                    if (!VariableTypes.Contains(type))
                    {
                        VariableTypes.Add(type);
                    }
                }
            }

            VariableTypesView.MoveCurrentToFirst();
            VariableCollectionView.MoveCurrentToFirst();
            // Order matters: setting the type refreshes the variable view and moves it to its
            // first match before that item is read as the selected variable.
            SelectedVariableType = VariableTypesView.CurrentItem as string;
            SelectedVariable = VariableCollectionView.CurrentItem as PLCOpenItemViewModel;
            RaisePropertyChanged("ShowVariable");
        }
    }
}
