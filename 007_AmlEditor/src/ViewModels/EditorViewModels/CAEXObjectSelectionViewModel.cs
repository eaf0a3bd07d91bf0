using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel; // IDataErrorInfo
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.TreeViewModels;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// This class represents the view model of a library or a role class collection to be imported in an AutomationML document.<br />
    /// It is used in <see cref="ImportDialogViewModel"/> to support library or role class collection import.
    /// </summary>
    public class CAEXObjectSelectionViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Constructors

        /// <summary>
        /// Creates and initializes a new instance based on a <see cref="CAEXObject"/>
        /// </summary>
        /// <param name="caexObject">A <see cref="CAEXObject"/></param>
        public CAEXObjectSelectionViewModel(CAEXObject caexObject): this()
        {
            // The constructor chains to the parameterless one first, so HasDependencies is already
            // false before the import state is derived from the object.
            Caex = caexObject;
            IsSelected = false; // default
            // An object whose schema differs from the active document's starts disabled, because
            // Transform is still false at this point.
            IsEnabled = !(NeedsSchemaTransformation && !Transform);

            // Name reads through Caex, so bindings are told once the object is set; the setter
            // only fills the fallback used when Caex is null.
            RaisePropertyChanged(nameof(Name));
        }

        private string _name = "";
        
        /// <summary>
        /// Creates an empty instance of <see cref="CAEXObjectSelectionViewModel"/>
        /// </summary>
        public CAEXObjectSelectionViewModel()
        {
            HasDependencies = false;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// The library or role class collection to be imported
        /// </summary>
        public CAEXObject Caex { get; set; }

        private string _category;
        
        /// <summary>
        /// Category of the library
        /// </summary>
        public string Category
        {
            get => _category;
            set => Set(ref _category, value);
        }

        private bool _deleteExisting;

        /// <summary>
        /// Indicates that an existing library or role class collection should be deleted if found in the active document
        /// </summary>
        public bool DeleteExisting
        {
            get => _deleteExisting;
            set
            {
                // Set returns false when the value is unchanged, so reassigning the same value
                // never forces a selection.
                if (!Set(ref _deleteExisting, value)) return;
                // Marking an existing entry for deletion also selects it, since deleting without
                // importing the replacement would leave a gap.
                if (DeleteExisting)
                    IsSelected = true;
            }
        }

        private ObservableCollection<ExternalReferenceImportModel> _dependencies;
        
        /// <summary>
        /// Any dependencies to other library or role class collections
        /// </summary>
        public ObservableCollection<ExternalReferenceImportModel> Dependencies
        {
            get => _dependencies;
            set => Set(ref _dependencies, value);
        }

        /// <inheritdoc cref="IDataErrorInfo.Error"/>
        public string Error => "";

        /// <summary>
        /// The version of the existing library or role class collection (if found)
        /// </summary>
        public string ExistingVersion { get; internal set; }

        private bool _hasDependencies;

        /// <summary>
        /// Indicates that there are dependency references
        /// </summary>
        public bool HasDependencies
        {
            get => _hasDependencies;
            set => Set(ref _hasDependencies, value);
        }
        #region Implementation of IDataErrorInfo

        public string this[string columnName]
        {
            get { return ""; }
        }

        #endregion

        private bool _isDouble;

        /// <summary>
        /// Indicates that the same library or role class collection exists more than once in the import set
        /// </summary>
        public bool IsDouble
        {
            get => _isDouble;
            set => Set(ref _isDouble, value);
        }

        private bool _isEnabled;

        /// <summary>
        /// Indicates if the selection is enabled, say that the element can be really imported
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        private bool _isExisting;
        
        /// <summary>
        /// Indicates that the library or role class collection exists already in the active document
        /// </summary>
        public bool IsExisting
        {
            get => _isExisting;
            set
            {
                // IsExisting compares and raises by hand instead of using Set, so that clearing
                // the selection happens before listeners hear of the change.
                if (_isExisting == value) return;
                _isExisting = value;
                // An entry already present in the active document starts unselected;
                // DeleteExisting is the way to opt back in.
                if (_isExisting) IsSelected = false;
                RaisePropertyChanged(nameof(IsExisting));
            }
        }

        private bool _isSelected;
        
        /// <summary>
        /// Indicates that the library should be imported
        /// </summary>
        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The guard looks at the requested value, so a blocked selection leaves IsEnabled
                // untouched until a real change is requested.
                if (_isSelected == value) return;

                //Is the library improtable due to the selected workflow?
                if (NeedsSchemaTransformation && !Transform)
                {
                    _isSelected = false;
                    IsEnabled = false;
                }
                else
                {
                    _isSelected = value;
                    IsEnabled = true;
                }

                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Indicates that the library or role class collection has been transformed
        /// </summary>
        public bool IsTransformed { get; internal set; }

        private bool _merge;
        
        /// <summary>
        /// Indicates whether the referenced external library or role class collection should be merged with the active file
        /// </summary>
        public virtual bool Merge
        {
            get => _merge;
            set
            {
                if (_merge == value) return;
                // Merge can be turned on only when dependencies exist and at least one has an
                // empty "Reference" entry; otherwise the request is silently ignored. Turning it
                // off is always accepted.
                if (value)
                    if (!HasDependencies || !Dependencies.Any(d => string.IsNullOrEmpty(d["Reference"]))) return;

                _merge = value;
                RaisePropertyChanged(nameof(Merge));
            }
        }

        /// <summary>
        /// The name of the library or role class collection
        /// </summary>
        public string Name
        {
            // Caex takes precedence; the stored name is used only when no object is attached, for
            // example after the parameterless constructor.
            get => Caex?.Name ?? _name;
            set => _name = value;
        }

        /// <summary>
        /// Indicates that the CAEX schema of the current library or role class collection doesn't match the CAEX schema of the active document
        /// </summary>
        public bool NeedsSchemaTransformation => Caex != null && Caex.CAEXSchema() != MainViewModel.Instance.CAEXDocument?.Schema;

        /// <summary>
        /// The CAEX schema of the active document
        /// </summary>
        public static string Schema => MainViewModel.Instance.CAEXDocument?.Schema.ToString();

        private string _sourceFileName;
        
        /// <summary>
        /// The name of the file the library or role class collection was imported from
        /// </summary>
        public string SourceFileName
        {
            get => _sourceFileName;
            set => Set(ref _sourceFileName, value);
        }

        private bool _transform;

        /// <summary>
        /// Indicates that the library or role class collection should be transformed during importation
        /// </summary>
        public bool Transform
        {
            get => _transform;
            set
            {
                if (_transform == value) return;
                _transform = value;
                // Enabled means either the schemas already match or transformation was requested.
                IsEnabled = !NeedsSchemaTransformation || Transform;
                // Turning Transform off on a mismatched entry drops a selection that can no longer
                // be imported.
                if (IsSelected && !IsEnabled)
                    IsSelected = false;
                RaisePropertyChanged(nameof(Transform));
            }
        }

        private string _version;
        
        /// <summary>
        /// The version of the library or role class collection
        /// </summary>
        public string Version
        {
            get => _version;
            set => Set(ref _version, value);
        }

        /// <summary>
        /// Indicates whether the existing version of the library or role class collection is equal with that to be imported
        /// </summary>
        public bool VersionIsEqual => IsExisting &&
                                      System.Version.TryParse(ExistingVersion, out Version v1) && 
                                      System.Version.TryParse(Version, out Version v2) && v1 == v2;

        /// <summary>
        /// Indicates whether the existing version of the library or role class collection is newer than that to be imported
        /// </summary>
        public bool VersionIsNew => IsExisting &&
                                      System.Version.TryParse(ExistingVersion, out Version v1) && 
                                      System.Version.TryParse(Version, out Version v2) && v1 < v2;

        /// <summary>
        /// Indicates whether the existing version of the library or role class collection is older than that to be imported
        /// </summary>
        public bool VersionIsOld => IsExisting &&
                                      System.Version.TryParse(ExistingVersion, out Version v1) && 
                                      System.Version.TryParse(Version, out Version v2) && v1 > v2;

        #endregion Properties
    }
}
